/*
 * Drives a bootloader over a serial port with text commands and streams a firmware image through a
 * packet transfer protocol. Each command clears the receive buffer and writes one ASCII line. It
 * then reads reply lines with a timeout on each line, first waiting for the echo "Command
 * Enter:<name>.<" and then for progress or result lines. During a transfer, protocol events are
 * answered from trans_state while the calling thread polls trans_state.is_transferring until a
 * handler clears it. b_cancel is the shared stop flag, and a successful fwload or write_flash
 * keeps the device's "MD5=" digest in g_by_md5.
 */
using System;
using System.Threading;
using System.Text;
using EVTERA.FileTransmit;
using upgrade_tool;

namespace upgrade_tool.boot_protocol
{

    /// <summary>
    /// Result of one packet transfer; abort reports RESULT_TIMEOUT too, and RESULT_ERR stays only if
    /// no end or abort event arrives before the wait loop ends.
    /// </summary>
    enum boot_file_trans_result_e
    {
        RESULT_OK = 0,
        RESULT_ABORT,
        RESULT_TIMEOUT,
        RESULT_ERR,
        RESULT_MAX
    };

    /// <summary>
    /// Progress shared between the waiting thread and the protocol event handlers. trans_state is a
    /// class field, so the handlers change it in place and do not work on a copy.
    /// </summary>
    struct boot_file_trans_data
    {
		
        /// <summary>
        /// Payload of the packet sent most recently. SendNextPacket replaces it with an array
        /// exactly as long as that packet.
        /// </summary>
        public byte[] curr_packet_buff;
        /// <summary>
        /// Number given to the next packet sent. boot_cmd_do_transfer_file sets it to 0, and it
        /// goes up by one after each send.
        /// </summary>
        public int curr_packet_no;
        /// <summary>
        /// Count of file_data bytes already handed to the protocol. It is also the start index of
        /// the next slice.
        /// </summary>
        public int file_offset;
        /// <summary>
        /// Largest payload per packet. boot_cmd_do_transfer_file sets it to 4096.
        /// </summary>
        public int packet_len_set;

		public bool is_transferring;
		public boot_file_trans_result_e trans_result;
		public DateTime start_time;
    };

    class x1500_boot_command
    {
		port_io i_port;
		IFileTransmit FileTransProtocol;
		boot_file_trans_data trans_state;

		/// <summary>
		/// Cleared at the start of do_cmd_fwload and do_cmd_write_flash, so an abort requested
		/// before either call is lost. do_cmd_reboot and do_cmd_version never read it.
		/// </summary>
		public bool b_cancel;
		/// <summary>
		/// Private copy of the image being sent, which the packet handlers slice.
		/// </summary>
		byte[] file_data;
        /// <summary>
        /// Digest bytes parsed from the last "MD5=" reply. It stays null until one has been parsed.
        /// </summary>
        byte[] g_by_md5 = null;

        /// <summary>
        /// Writes each frame from the protocol to the port. A write exception is logged and turned
        /// into a cancel, so the wait loop in boot_cmd_do_transfer_file returns RESULT_ABORT on its
        /// next 5 ms poll.
        /// </summary>
        private void FileTransProtocol_SendToUartEvent(object sender, SendToUartEventArgs e)
        {
			try
			{
				i_port.write_bytes(e.Data, 0, e.Data.Length);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, ex.Message);
                this.b_cancel = true;
            }
        }

		private void FileTransProtocol_StartSend(object sender, EventArgs e)
		{
			trans_state.curr_packet_buff = new byte[trans_state.packet_len_set];
			trans_state.curr_packet_no = 1;
			trans_state.file_offset = 0;

			if (file_data.Length > trans_state.packet_len_set)
			{
				Buffer.BlockCopy(file_data, 0, trans_state.curr_packet_buff, 0, trans_state.packet_len_set);
			}
			else
			{
				for (int i = 0; i < trans_state.packet_len_set; i++)
				{
					trans_state.curr_packet_buff[i] = 0x1a;
				}
				Buffer.BlockCopy(file_data, 0, trans_state.curr_packet_buff, 0, file_data.Length);
			}
			FileTransProtocol.SendPacket(new PacketEventArgs(trans_state.curr_packet_no, trans_state.curr_packet_buff));
			trans_state.start_time = System.DateTime.Now;

			string str = string.Format("transfer start：{0:D}/{1:D}", trans_state.file_offset, file_data.Length);
			LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, str);

		}


		private void FileTransProtocol_TransmitTimeOut(object sender, EventArgs e)
		{
			LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer timeout");
			trans_state.trans_result = boot_file_trans_result_e.RESULT_TIMEOUT;
			trans_state.is_transferring = false;
        }

        /// <summary>
        /// Hands the protocol the next slice of up to packet_len_set bytes. For a 10000-byte file:
        /// packet 0 covers bytes 0–4095, packet 1 covers 4096–8191, and packet 2 covers the last
        /// 1808 bytes, with offset reaching 10000. The fourth request then calls Stop. The last
        /// packet is not padded.
        /// </summary>
        private void FileTransProtocol_SendNextPacket(object sender, EventArgs e)
        {
			int len_send = 0;

			// All bytes have been handed over, or the file is empty, so the protocol is stopped
			// instead of given another packet.
			if (trans_state.file_offset >= file_data.Length)
			{
				len_send = 0;
				FileTransProtocol.Stop();
			}
			else
			{
				len_send = file_data.Length - trans_state.file_offset;
				if (len_send > trans_state.packet_len_set)
				{
					len_send = trans_state.packet_len_set;
				}

				trans_state.curr_packet_buff = new byte[len_send];
				Buffer.BlockCopy(file_data, trans_state.file_offset, trans_state.curr_packet_buff, 0, len_send);
				FileTransProtocol.SendPacket(new PacketEventArgs(trans_state.curr_packet_no, trans_state.curr_packet_buff));

				// Logs progress on every tenth packet number, with offsets in hex. Packet 0 passes
				// the test, so the first packet logs too.
				if (trans_state.curr_packet_no % 10 == 0)
				{
					string str = string.Format("transfer start：{0:X}/{1:X}", trans_state.file_offset, file_data.Length);

					LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, str);
				}
				// Both counters move only after SendPacket returns, so a resend reuses the same
				// number and buffer.
				trans_state.curr_packet_no++;
				trans_state.file_offset += len_send;
			}
		}

        private void FileTransProtocol_ReSendPacket(object sender, EventArgs e)
        {
			FileTransProtocol.SendPacket(new PacketEventArgs(trans_state.curr_packet_no, trans_state.curr_packet_buff));
			Console.WriteLine(string.Format("retry send {0} packet", trans_state.curr_packet_no));
        }


		private void FileTransProtocol_AbortTransmit(object sender, EventArgs e)
		{
			Console.WriteLine("transfer abort");
			trans_state.trans_result = boot_file_trans_result_e.RESULT_TIMEOUT;
			trans_state.is_transferring = false;
		}


		/// <summary>
		/// Logs the time elapsed since start_time. The result becomes RESULT_OK only if no cancel
		/// is pending and the transfer is still marked active. On cancel it records RESULT_ABORT
		/// but leaves is_transferring set, because the wait loop sees b_cancel on its own.
		/// </summary>
		private void FileTransProtocol_EndOfTransmit(object sender, EventArgs e)
		{
			TimeSpan ts1 = System.DateTime.Now - trans_state.start_time;

			LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, string.Format("transfer finish，time use{0:D2}:{1:D2}:{2:D2}.{3:D3}", ts1.Hours, ts1.Minutes, ts1.Seconds, ts1.Milliseconds));

			if (b_cancel)
			{
				trans_state.trans_result = boot_file_trans_result_e.RESULT_ABORT;
			}
			else if (trans_state.is_transferring)
			{
				trans_state.trans_result = boot_file_trans_result_e.RESULT_OK;
				trans_state.is_transferring = false;
			}
		}

        /// <summary>
        /// Runs one transfer and blocks until it ends. It builds a new protocol object, copies the
        /// data, subscribes four handlers and starts the protocol, then polls every 5 ms. The loop
        /// has no deadline of its own: it ends when a handler clears is_transferring or when
        /// b_cancel is set. The result is preset to RESULT_ERR, so it stays RESULT_ERR unless a
        /// handler records another value.
        /// </summary>
        boot_file_trans_result_e boot_cmd_do_transfer_file(byte[] data)
        {
			Console.WriteLine("boot_cmd_do_transfer_file\r\n");
			FileTransProtocol = new BinarySend(0);

			trans_state.curr_packet_no = 0;
			trans_state.packet_len_set = 4096;
			trans_state.file_offset = 0;

			file_data = new byte[data.Length];
			Buffer.BlockCopy(data, 0, file_data, 0, data.Length);

			FileTransProtocol.EndOfTransmit 
					+= new EventHandler(FileTransProtocol_EndOfTransmit);
			FileTransProtocol.AbortTransmit 
					+= new EventHandler(FileTransProtocol_AbortTransmit);

			FileTransProtocol.SendNextPacket
					+= new EventHandler(FileTransProtocol_SendNextPacket);
			FileTransProtocol.SendToUartEvent
					+= new SendToUartEventHandler(FileTransProtocol_SendToUartEvent);

			// Start is measured again here, so the elapsed time logged at the end covers the whole
			// transfer.
			trans_state.trans_result = boot_file_trans_result_e.RESULT_ERR;
			trans_state.start_time = System.DateTime.Now;
			// Set before Start(): BinarySend sends on its own thread and can end before Start()
			// returns, and its end event is only taken while the flag is set.
			trans_state.is_transferring = true;
			FileTransProtocol.Start();
			while (trans_state.is_transferring)
			{
				if (b_cancel)
				{
					LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer abort");
					if (FileTransProtocol != null)
					{
						// The handlers are removed after Abort so that later events from this
						// protocol object no longer change trans_state. Removing a new delegate
						// works because delegates compare equal by target and method.
						FileTransProtocol.Abort();
						FileTransProtocol.EndOfTransmit
								-= new EventHandler(FileTransProtocol_EndOfTransmit);
						FileTransProtocol.AbortTransmit
								-= new EventHandler(FileTransProtocol_AbortTransmit);

						FileTransProtocol.SendNextPacket
								-= new EventHandler(FileTransProtocol_SendNextPacket);
						FileTransProtocol.SendToUartEvent
								-= new SendToUartEventHandler(FileTransProtocol_SendToUartEvent);
					}
					Thread.Sleep(500);
					return boot_file_trans_result_e.RESULT_ABORT;
				}
				else
				{
					Thread.Sleep(5);
				}
			}
			return trans_state.trans_result;
		}

        private void boot_cmd_abort_transfer_file()
        {
        }




        public x1500_boot_command(port_io io_port)
		{
			i_port = io_port;
		}

        /// <summary>
        /// Returns the digest stored by the last successful do_cmd_fwload or do_cmd_write_flash, or
        /// null if there is none.
        /// </summary>
        public byte[] do_cmd_md5_sum(int len)
        {
            return g_by_md5;
		}
        /// <summary>
        /// Sends "loadf" with the image size, then waits for the echo and then for "loadbin
        /// start..." before streaming the image. A "Command Finish:" reply skips the transfer, but
        /// the method still waits for an MD5 line. Any read timeout, a failed transfer, a cancel or
        /// a malformed MD5 line returns false. A parsed digest returns true.
        /// </summary>
        public bool do_cmd_fwload( byte[] data)
        {
			// The size is written as eight hex digits; for example, 70000 bytes gives "loadf -n
			// 0x00011170\n".
			string str = string.Format("loadf -n 0x{0:X8}\n",data.Length);
			string str_reply;
			byte[] send_data, recv_data;

			b_cancel = false;

			bool trans_start = false;

			//	loadf cmd
			send_data = Encoding.ASCII.GetBytes(str);

			i_port.recv_buff_clear();
			i_port.write_bytes(send_data, 0, send_data.Length);

            while (!b_cancel)
            {
				recv_data = i_port.read_line_time_out(1000);
				if (recv_data == null)
					return  false;
				str_reply = Encoding.ASCII.GetString(recv_data);
				Console.Write("RECV--[--" + str_reply);
				if (str_reply.StartsWith("Command Enter:loadf.<"))
				{
					break;
				}
			}
			// This loop is skipped if a cancel ended the echo wait. With trans_start still false,
			// the method falls to the MD5 loop, which is also skipped, and returns false.
			while (!b_cancel)
			{
				recv_data = i_port.read_line_time_out(1000);
				if (recv_data == null)
					return  false;
		
				str_reply = Encoding.ASCII.GetString(recv_data);
				Console.Write("RECV--[--" + str_reply);
				if (str_reply.StartsWith("loadbin start..."))
				{
					Console.Write("msg beging trans..\r\n");
					trans_start = true;
					break;
				}
				else if (str_reply.StartsWith("Command Finish:"))
				{
					break;
				}
			}

			if (trans_start && (!b_cancel))
			{
				boot_file_trans_result_e trans_rslt = boot_cmd_do_transfer_file(data);

				if (trans_rslt != boot_file_trans_result_e.RESULT_OK)
				{
					return false;
				}
			}
			//	wait for MD5 check result
			while (!b_cancel)
			{
				// The wait for the MD5 line allows 10 seconds per line instead of 1.
				recv_data = i_port.read_line_time_out(10000);
				if (recv_data == null)
					return false;
				
				str_reply = Encoding.ASCII.GetString(recv_data);
				Console.Write("RECV--[--" + str_reply);
				if (str_reply.StartsWith("MD5="))
				{
					try
						{
						// Takes the 32 characters after "MD5=". A shorter line makes Substring
						// throw; the catch below ends the loop, and the method returns false.
						string md5_str = str_reply.Substring(4, 32);

						g_by_md5 = utils.hex_str_to_byte(md5_str,32);
                        return true;
					}
					catch (Exception ex)
					{
						Console.WriteLine(ex.ToString());
                        break;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// Sends a fixed "flashw" command and logs each erase or write progress line up to its
		/// first carriage return. It continues to the MD5 wait only after "flashw read success".
		/// "Command Finish:", a cancel or a timeout returns false. Lines are read with a 10-second
		/// limit for the echo and 20 seconds after that.
		/// </summary>
		public bool do_cmd_write_flash()
		{
			string str = "flashw -t 0 -d 0x50000\r\n";
			string str_reply;
			byte[] send_data, recv_data;

			b_cancel = false;

			bool flashw_start = false;

			//	flashw cmd
			send_data = Encoding.ASCII.GetBytes(str);

			i_port.recv_buff_clear();
			i_port.write_bytes(send_data, 0, send_data.Length);

			while (!b_cancel)
			{
				recv_data = i_port.read_line_time_out(10000);
				if (recv_data == null)
					return false;
				
				str_reply = Encoding.ASCII.GetString(recv_data);
				Console.Write("RECV--[--" + str_reply);
				if (str_reply.StartsWith("Command Enter:flashw.<"))
				{
					break;
				}
			}

			while (!b_cancel)
			{
				recv_data = i_port.read_line_time_out(20000);
				if (recv_data == null)
					return false;
				
				str_reply = Encoding.ASCII.GetString(recv_data);
				Console.Write("RECV--[--" + str_reply);

				if (str_reply.StartsWith("flashw write") || 
					    str_reply.StartsWith("flashw erase")
					)
				{
					int loc_end = str_reply.IndexOf("\r");
					string sublog = str_reply.Substring(0, loc_end);

					LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, sublog);
				}
				if (str_reply.StartsWith("flashw read success"))
				{
					Console.Write("flashw read success\r\n");
					flashw_start = true;
					break;
				}
				else if (str_reply.StartsWith("Command Finish:"))
				{
					break;
				}
			}

			// Only a "flashw read success" reply with no pending cancel goes on to the MD5 wait.
			// Every other way out of the loop above returns false here.
			if (flashw_start && (!b_cancel))
			{
			}
			else
				return false;

			//	wait for MD5 check result
			while (!b_cancel)
			{
				recv_data = i_port.read_line_time_out(20000);
				if (recv_data == null)
					return false;
				str_reply = Encoding.ASCII.GetString(recv_data);
				Console.Write("RECV--[--" + str_reply);
				if (str_reply.StartsWith("MD5="))
				{
					try
					{
						
						string md5_str = str_reply.Substring(4, 32);
	
						g_by_md5 = utils.hex_str_to_byte(md5_str,32);
                        return  true;                      
                    }
					catch (Exception ex)
					{
						Console.WriteLine(ex.ToString());
                        break;
                    }    
				}
			}
			return false;
		}
        /// <summary>
        /// Only sets the flag. Running loops notice it at their next check; a read that is already
        /// in progress is not interrupted.
        /// </summary>
        public void do_cmd_abort()
        {
            b_cancel = true;

		}
        public byte[] do_cmd_fw_md5sum(int ndata_len)
        {
			return null;
		}

        public bool do_cmd_go()
        {
			return true;
		}

        /// <summary>
        /// Returns false only when no line arrives within 1 second. Non-matching lines keep the
        /// loop going without a limit, and no reply after the echo is awaited.
        /// </summary>
        public bool do_cmd_reboot()
        {
			string str = "reboot\r\n";
			string str_reply;
			byte[] send_data, recv_data;

			//	reboot cmd
			send_data = Encoding.ASCII.GetBytes(str);

			i_port.recv_buff_clear();
			i_port.write_bytes(send_data, 0, send_data.Length);

			//	wait for reply
			while (true)
			{
				recv_data = i_port.read_line_time_out(1000);
				if (recv_data == null)
					return false;
				
				str_reply = Encoding.ASCII.GetString(recv_data);
				Console.Write("RECV--[--" + str_reply);
				if (str_reply.StartsWith("Command Enter:reboot.<"))
				{
					break;
				}
			}

			//	wait for started
			Thread.Sleep(500);

			return true;
		}

        /// <summary>
        /// Reads the version block after the echo. A "Data01:" line gives project_code and a
        /// "Data02:" line gives device_id, each up to its carriage return; for example,
        /// "Data01:AB12\r\n" gives "AB12". A 10-second silence or "Command Finish:version.&lt;"
        /// ends the block. Returns null if neither field arrived; a missing field becomes "".
        /// </summary>
        public boot_version_data do_cmd_version()
        {
			string str = "version\r\n";
			string str_reply;
			byte[] send_data, recv_data;
			boot_version_data resp = null;
		
			string project_code = null;
			string device_id = null;


			//	version cmd
			send_data = Encoding.ASCII.GetBytes(str);

			i_port.recv_buff_clear();
			i_port.write_bytes(send_data, 0, send_data.Length);

			//	wait for reply
			while (true)
			{
				recv_data = i_port.read_line_time_out(10000);
				if (recv_data == null)
					return null;
				
				str_reply = Encoding.ASCII.GetString(recv_data);
				Console.Write("RECV--[--" + str_reply);
				if (str_reply.StartsWith("Command Enter:version.<"))
				{
					break;
				}
			}

			while (true)
			{
				recv_data = i_port.read_line_time_out(10000);
				if (recv_data == null)
					break;
				str_reply = Encoding.ASCII.GetString(recv_data);

				Console.Write("RECV--[--" + str_reply);
				if (str_reply.StartsWith("Data01:"))
				{
					// str_reply now holds only the text after the prefix, so the Data02 and finish
					// checks below test that remainder and not the whole line.
					str_reply = str_reply.Substring("Data01:".Length, str_reply.Length - "Data01:".Length);
					int loc_end = str_reply.IndexOf("\r");

                    if (loc_end >= 0)
					{
						project_code = str_reply.Substring(0, loc_end);
					}
					else
					{
						project_code = str_reply.Substring(0, str_reply.Length);
					}
				}

				if (str_reply.StartsWith("Data02:"))
				{
					str_reply = str_reply.Substring("Data02:".Length, str_reply.Length - "Data02:".Length);
					int loc_end = str_reply.IndexOf("\r");

					if (loc_end >= 0)
					{
						device_id = str_reply.Substring(0, loc_end);
					}
					else
					{
						device_id = str_reply.Substring(0, str_reply.Length);
					}
				}

				if (str_reply.StartsWith("Command Finish:version.<"))
				{
					break;
				}
			}

			// Fields gathered before a timeout are still returned; null is returned only when
			// neither field was seen.
			if (project_code == null && device_id == null)
			{
				return null;
			}
			resp = new boot_version_data();
			if (project_code != null)
			{
				resp.project_code = project_code;
			}
			else
            {
				resp.project_code = "";
			}

			if (device_id != null)
			{
				resp.device_id = device_id;
			}else
			{
				resp.device_id = "";
			}	
			return resp;
		}

    }
}
