/*
 * Drives a line-based bootloader console over a port_io link to query version data, load firmware,
 * read back an MD5 digest, write flash and restart the target, in two reply dialects. Most
 * commands clear the receive buffer, write an ASCII command, then read lines with a per-line
 * timeout, skipping everything until the device echoes "Command Enter:<name>." and then scanning
 * for result lines. boot_command expects CRLF-terminated replies and streams firmware through an
 * XModem-1K sender whose event handlers refill a shared trans_state. v133_boot_command expects
 * LF-only replies, streams raw 4096-byte chunks with BinarySend, and caches the MD5 line the
 * device reports afterwards. In both classes b_cancel is the shared stop flag: do_cmd_abort or a
 * port error sets it, the wait loops and the transfer poll check it, and it is cleared when a load
 * or flash write starts.
 */
using System;
using System.Threading;
using System.Management;
using System.Security.Cryptography;

namespace upgrade_tool.boot_protocol
{
    /// <summary>
    /// Speaks the CRLF dialect on one port. trans_state, file_data and FileTransProtocol carry a
    /// single transfer between do_cmd_fwload and the event handlers, so only one load should run on
    /// an instance at a time.
    /// </summary>
    internal class boot_command
    {
        // cmd:md5sum 表示MD5校验命令.1S内发送返回规定格式,否则协议失败.
        // ***->:md5sum [-d/-dev] <SFM Dev> [-l/-len] <strLengthHx>
        // <-* Command Enter:md5sum.<
        // <-* MD5=****

        /// <summary>
        /// 命令：MD5校验命令
        /// </summary>
        public byte[] do_cmd_md5_sum(int len)
        {

            //命令
            string strCmd = string.Format("md5sum -d 0x01010000 -l 0x{0:X8}\r\n",len);
            // The length is formatted as eight upper-case hex digits. For example, len 4660 yields
            // "md5sum -d 0x01010000 -l 0x00001234" followed by CRLF, and the -d value is sent
            // exactly as written.
            byte[] byCommand = System.Text.Encoding.ASCII.GetBytes(strCmd); ;


            // Clearing before the write discards output left over from earlier commands, so the
            // echo matched below belongs to this request.
            i_port.recv_buff_clear();

            //发送后读接受缓存队列
            i_port.write_bytes(byCommand, 0, byCommand.Length);//send data

            //等到一样的字符串
            while (true)
            {

                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000);
                //check time out?
                if (null == byLine)
                {
                    // Each read waits up to 1000 ms, and a null line is handled as a timeout that
                    // ends the command with null. A device that never echoes therefore fails the
                    // call about one second after its last line.
                    return null;
                }

                //byLine String
                String strStr = System.Text.Encoding.ASCII.GetString(byLine);
                // Received lines keep their own terminator, so Write rather than WriteLine prints
                // one per row.
                Console.Write("RECV--[--" + strStr);

                // Any other line is printed and skipped. Only a line beginning with the exact
                // CRLF-terminated echo moves on to the result phase.
                if (strStr.StartsWith("Command Enter:md5sum.<\r\n"))
                {
                    break;
                }
            }

            //等到另外一了字符串
            while (true)
            {


                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000);
                //check time out?
                if (null == byLine)
                {
                    return null;
                }

                //byLine String
                String strStr = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strStr);

                // The digest is taken from characters 4 to 35, the 32 hex digits after "MD5=".
                // Other lines are skipped until this one arrives or a read returns null.
                if (strStr.StartsWith("MD5="))
                {
                    //判断是否有返回值
                    try
                    {

                        //Get md5sum data
                        string string_md5 = strStr.Substring(4, 32);

                        //change str to byte
                        return (utils.hex_str_to_byte(string_md5, 32));

                    }
                    catch (Exception ex)
                    {
                        // An MD5 line shorter than 36 characters makes Substring throw, and errors
                        // from hex_str_to_byte also land here. In both cases the loop ends and the
                        // method returns null.
                        Console.WriteLine(ex.ToString());
                        break;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// 命令：进行FW数据下载
        /// </summary>
        public bool do_cmd_fwload(byte[] data)
        {
            // Clearing the flag first keeps an abort left from an earlier load from stopping this
            // one. do_cmd_abort can set it again while the loops below run, and either loop then
            // exits without reading further.
            b_cancel = false;

            //命令
            string strCmd = "fwload\r\n";
            byte[] byCommand = System.Text.Encoding.ASCII.GetBytes(strCmd); ;
            // Becomes true only when the device announces a download. Without that announcement no
            // data is sent.
            bool b_has_reply = false;

            i_port.recv_buff_clear();

            //发送后读接受缓存队列
            i_port.write_bytes(byCommand, 0, byCommand.Length);//send data

            //等到一样的字符串
            while (!b_cancel)
            {

                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000);
                //check time out?
                if (null == byLine)
                {
                    return false;
                }

                //byLine String
                String strStr = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strStr);

                if (strStr.StartsWith("Command Enter:fwload.<\r\n"))
                {
                    break;
                }
            }

            //等到一样的字符串
            while (!b_cancel)
            {


                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000);
                //check time out?
                if (null == byLine)
                {
                    return false;
                }

                //byLine String
                String strStr = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strStr);

                // Only "INFO: download start:" lets the transfer begin. If a "Command Finish:"
                // line comes first, the device ended fwload without taking data and the method
                // returns false without sending.
                if (strStr.StartsWith("INFO: download start:"))
                {
                    Console.Write("msg beging trans..\r\n");
                    b_has_reply = true;
                    break;
                }
                else if (strStr.StartsWith("Command Finish:"))
                {
                    break;
                }
            }

            //ok go
            if (b_has_reply && (!b_cancel))
            {
                //进行数据传输
                boot_file_trans_result_e result = boot_cmd_do_transfer_file(data);
                // Only RESULT_OK counts as success. Timeout, abort and the preset RESULT_ERR all
                // become false.
                if (result == boot_file_trans_result_e.RESULT_OK)
                {
                    return (true);
                }
                else
                {
                    return false;
                }
            }

            // Reached when a cancel stopped either wait loop, or when the device finished without
            // announcing a download.
            return false;
        }

        /// <summary>
        /// 命令：放弃下载
        /// </summary>
        public void do_cmd_abort()
        {
            // Only raises the flag. The wait loops, the transfer poll and EndOfTransmit see it on
            // their next check, and the poll in boot_cmd_do_transfer_file performs the actual
            // Abort.
            b_cancel = true;
        }


        /// <summary>
        /// 命令：FW校验
        /// </summary>
        public byte[] do_cmd_fw_md5sum(int ndata_len)
        {
            // Returns null for every ndata_len. The device digest is obtained through
            // do_cmd_md5_sum.
            return null;
        }

        /// <summary>
        /// 命令：运行FW程序
        /// </summary>
        public bool do_cmd_go()
        {
            //命令
            string strCmd = "go\r\n";
            string strRecv;
            byte[] byCommand = System.Text.Encoding.ASCII.GetBytes(strCmd);

            i_port.recv_buff_clear();

            //发送后读接受缓存队列
            i_port.write_bytes(byCommand, 0, byCommand.Length);//send data

            // Reading starts only after a one-second pause following the write. The buffer is
            // cleared before the write, not after, so the reply lines are expected to be waiting
            // when the loop begins.
            System.Threading.Thread.Sleep(1000);

            //等到一样的字符串
            while (true)
            {

                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000);
                //check time out?
                if (null == byLine)
                {
                    return false;
                }

                //byLine String
                strRecv = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strRecv);

                if (strRecv.StartsWith("Command Enter:go.<\r\n"))
                {
                    break;
                }
            }
            // Success means only that the go echo arrived. Nothing after it is read.
            return true;
        }

        /// <summary>
        /// 命令：重启
        /// </summary>
        public bool do_cmd_reboot()
        {
            string strCmd = "reboot\r\n";
            string strRecv;

            byte[] byCommand = System.Text.Encoding.ASCII.GetBytes(strCmd);

            i_port.recv_buff_clear();

            //发送
            i_port.write_bytes(byCommand, 0, byCommand.Length);//send data

            //等到一样的字符串
            while (true)
            {

                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000);
                //check time out?
                if (null == byLine)
                {
                    return false;
                }

                //byLine String
                strRecv = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strRecv);

                if (strRecv.StartsWith("Command Enter:reboot.<\r\n"))
                {
                    break;
                }
            }

            // The half-second pause after the echo is a fixed delay before control returns to the
            // caller. The reboot itself is not observed.
            System.Threading.Thread.Sleep(500);
            return true;

        }

        /// <summary>
        /// 命令：获得设备ID
        /// </summary>
        public boot_version_data do_cmd_version()
        {
            //命令
            string strCmd = "version\r\n";
            string strRecv;
            byte[] byCommand = System.Text.Encoding.ASCII.GetBytes(strCmd);
            // Both values stay null unless a matching line arrives. That lets the end tell
            // "nothing received" apart from "one field missing".
            string strData01 = null;
            string strData02 = null;

            i_port.recv_buff_clear();

            //发送
            i_port.write_bytes(byCommand, 0, byCommand.Length);//send data

            //等到一样的字符串
            while (true)
            {

                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000);
                //check time out?
                if (null == byLine)
                {
                    return null;
                }

                //byLine String
                strRecv = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strRecv);

                if (strRecv.StartsWith("Command Enter:version.<\r\n"))
                {
                    break;
                }
            }

            //等到另外一了字符串
            while (true)
            {

                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000);
                //check time out?
                if (null == byLine)
                {
                    // Unlike the echo phase, a timeout here is not a failure; it only ends
                    // collection. A device that omits the Finish line still returns whatever Data
                    // lines it sent.
                    break;
                }

                //byLine String
                strRecv = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strRecv);

                //判断是否有返回值
                if (strRecv.StartsWith("Data01:"))
                {
                    // Example: "Data01:ABC\r\n" leaves "ABC\r\n" in strRecv, IndexOf finds CRLF at
                    // position 3, and project_code becomes "ABC". A line without CRLF keeps the
                    // whole remainder.
                    strRecv = strRecv.Substring("Data01:".Length, strRecv.Length - "Data01:".Length);
                    int key_pos = strRecv.IndexOf("\r\n");
                    if (key_pos >= 0)
                    {
                        strData01 = strRecv.Substring(0, key_pos);
                    }
                    else
                    {
                        strData01 = strRecv.Substring(0, strRecv.Length);
                    }


                }
                //判断是否有返回值
                if (strRecv.StartsWith("Data02:"))
                {
                    strRecv = strRecv.Substring("Data02:".Length, strRecv.Length - "Data02:".Length);

                    int key_pos = strRecv.IndexOf("\r\n");
                    if (key_pos >= 0)
                    {
                        strData02 = strRecv.Substring(0, key_pos);
                    }
                    else
                    {
                        strData02 = strRecv.Substring(0, strRecv.Length);
                    }
                }

                // On Data lines strRecv has already been cut after the prefix, so this test sees
                // only the remainder. The Finish line itself starts with neither prefix and is
                // tested whole.
                if (strRecv.StartsWith("Command Finish:version.<\r\n"))
                {
                    break;
                }


            }

            // Returns null only when neither field arrived. A single missing field becomes an
            // empty string below.
            if (null == strData01 && null == strData02)
            {
                return null;
            }

            boot_version_data version_data;
            version_data = new boot_version_data();

            if (null != strData01)
            {
                version_data.project_code = strData01;
            }
            else
            {
                version_data.project_code = "";
            }

            if (null != strData02)
            {
                version_data.device_id = strData02;
            }
            else
            {
                version_data.device_id = "";
            }

            return version_data;
        }



        /// <summary>
        /// The port passed to the constructor. Every command and the transfer poll read and write
        /// it directly.
        /// </summary>
        private port_io i_port;
        /// <summary>
        /// A new sender is built for each transfer, and the handlers below call back into it to
        /// send packets or stop.
        /// </summary>
        private EVTERA.FileTransmit.IFileTransmit FileTransProtocol;
        /// <summary>
        /// Shared by boot_cmd_do_transfer_file and the handlers. It holds the packet number, file
        /// offset, current packet bytes, start time, result, and the is_transferring flag that ends
        /// the poll loop.
        /// </summary>
        private boot_file_trans_data trans_state;
        /// <summary>
        /// Public stop flag, see do_cmd_abort. A port error during a transfer also sets it.
        /// </summary>
        public bool b_cancel;
        /// <summary>
        /// Private copy of the firmware made when a transfer starts. Packets are cut from this copy
        /// rather than from the caller's array.
        /// </summary>
        private byte[] file_data;


        /// <summary>
        /// Forwards each frame the protocol produces to the port. A write error is logged and
        /// cancels the transfer instead of propagating out of the event call.
        /// </summary>
        private void FileTransProtocol_SendToUartEvent(object sender, EVTERA.FileTransmit.SendToUartEventArgs e)
        {
            try
            {
                i_port.write_bytes(e.Data, 0, e.Data.Length);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, ex.Message);
                b_cancel = true;
            }
        }
        /// <summary>
        /// Builds packet 1 from the start of the file. With packet_len_set 1024, a 700-byte file
        /// fills bytes 0..699 and pads 700..1023 with 0x1A, while a 3000-byte file copies its first
        /// 1024 bytes unpadded. An empty file sends a packet made only of 0x1A.
        /// </summary>
        private void FileTransProtocol_StartSend(object sender, EventArgs e)
        {
            trans_state.curr_packet_buff = new byte[trans_state.packet_len_set];
            trans_state.curr_packet_no = 1;
            trans_state.file_offset = 0;
            if (file_data.Length > trans_state.packet_len_set)
            {
                Buffer.BlockCopy(file_data, 0, trans_state.curr_packet_buff, 0, trans_state.packet_len_set);
            }else
            {
                for (int i = 0; i < trans_state.packet_len_set;i++)
                {
                    trans_state.curr_packet_buff[i] = 0x1A;
                }
                Buffer.BlockCopy(file_data, 0, trans_state.curr_packet_buff, 0, file_data.Length);
            }
            FileTransProtocol.SendPacket(new EVTERA.FileTransmit.PacketEventArgs(
                                    trans_state.curr_packet_no,
                                    trans_state.curr_packet_buff));
            // start_time is taken after the first packet is handed over. EndOfTransmit measures
            // the elapsed time from this point.
            trans_state.start_time = DateTime.Now;
            String msg = String.Format("send data start：{0:D}/{1:D}", trans_state.file_offset, file_data.Length);

            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, msg);
           
        }

        /// <summary>
        /// Clearing is_transferring releases the poll loop, which then returns the RESULT_TIMEOUT
        /// stored here.
        /// </summary>
        private void FileTransProtocol_TransmitTimeOut(object sender, EventArgs e)
        {
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer timeout");
            trans_state.trans_result = boot_file_trans_result_e.RESULT_TIMEOUT;
            trans_state.is_transferring = false;
        }

        /// <summary>
        /// Advances to the next packet before copying. Example with a 2500-byte file: packet 2
        /// starts at offset 1024 and copies 1024 bytes. Packet 3 starts at 2048, copies the last
        /// 452 bytes and pads 572 with 0x1A. The next call moves the offset to 3072, finds nothing
        /// left and calls Stop().
        /// </summary>
        private void FileTransProtocol_SendNextPacket(object sender, EventArgs e)
        {
            trans_state.curr_packet_buff = new byte[trans_state.packet_len_set];
            trans_state.curr_packet_no++;

            int byte_to_send = 0;
            trans_state.file_offset += trans_state.packet_len_set;
            // Progress is logged only when the packet number is a multiple of ten, in decimal.
            if (trans_state.curr_packet_no % 10 == 0)
            {
                String msg = String.Format("send data start：{0:D}/{1:D}", trans_state.file_offset, file_data.Length);

                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, msg);
                
            }
            if (trans_state.file_offset < file_data.Length)
            {
                byte_to_send = file_data.Length - trans_state.file_offset;
            }else
            {
                byte_to_send = 0x00;
            }
            

            if (byte_to_send > trans_state.packet_len_set)
            {
                byte_to_send = trans_state.packet_len_set;
            }
            
            if (byte_to_send > 0)
            {
                Buffer.BlockCopy(file_data, trans_state.file_offset, trans_state.curr_packet_buff, 0, byte_to_send);
                for (int i = byte_to_send;i<trans_state.packet_len_set;i++)//fill the data
                {
                    trans_state.curr_packet_buff[i] = 0x1A;
                }
                FileTransProtocol.SendPacket(new EVTERA.FileTransmit.PacketEventArgs(
                                        trans_state.curr_packet_no,
                                        trans_state.curr_packet_buff));
            }
            else
            {
                FileTransProtocol.Stop();
            }



        }

        /// <summary>
        /// Resends the packet held in trans_state unchanged. That buffer is replaced only when
        /// SendNextPacket or StartSend runs.
        /// </summary>
        private void FileTransProtocol_ReSendPacket(object sender, EventArgs e)
        {
            FileTransProtocol.SendPacket(new EVTERA.FileTransmit.PacketEventArgs(
                                    trans_state.curr_packet_no,
                                    trans_state.curr_packet_buff));
            Console.WriteLine(String.Format("retry send {0} packet data", trans_state.curr_packet_no));
        }

        /// <summary>
        /// A protocol-side abort is stored as RESULT_TIMEOUT, so do_cmd_fwload reports it as false,
        /// the same as a timeout.
        /// </summary>
        private void FileTransProtocol_AbortTransmit(object sender, EventArgs e)
        {
            Console.WriteLine("transfer abort");
            trans_state.trans_result = boot_file_trans_result_e.RESULT_TIMEOUT;
            trans_state.is_transferring = false;
        }

        /// <summary>
        /// Example: 75.5 s elapsed logs "00:01:15.500". When b_cancel is set, the result becomes
        /// RESULT_ABORT but is_transferring stays true, and the poll loop's cancel branch ends the
        /// wait. Otherwise RESULT_OK is stored only if no timeout or abort has already cleared
        /// is_transferring, so an earlier failure result is kept.
        /// </summary>
        private void FileTransProtocol_EndOfTransmit(object sender, EventArgs e)
        {
            TimeSpan elapsed = DateTime.Now - trans_state.start_time;
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, String.Format("transfer finish，time use:{0:D2}:{1:D2}:{2:D2}.{3:D3}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds));
            if(b_cancel)
            {
                trans_state.trans_result = boot_file_trans_result_e.RESULT_ABORT;
            }
            else if(trans_state.is_transferring)
            {
                trans_state.trans_result = boot_file_trans_result_e.RESULT_OK;
                trans_state.is_transferring = false;
            }
        }
        /// <summary>
        /// Runs one XModem-1K send of data and blocks until a handler ends it or b_cancel is seen.
        /// This method feeds the sender: it polls the port every 5 ms and passes all received bytes
        /// to ReceivedFromUart. The sender's reactions come back through the handlers attached
        /// below.
        /// </summary>
        private boot_file_trans_result_e boot_cmd_do_transfer_file(byte[] data)
        {

            Console.WriteLine("boot_cmd_do_transfer_file" + "\r\n");
            // A new sender is created on every call, so handlers attached to a sender from an
            // earlier call are not carried over.
            FileTransProtocol = new EVTERA.FileTransmit.XModem(EVTERA.FileTransmit.TransmitMode.Send, EVTERA.FileTransmit.XModemType.XModem_1K, 5);

            trans_state.curr_packet_no = 1;
            // Every packet buffer is built at this length, so it has to match the 1K packet type
            // chosen above.
            trans_state.packet_len_set = 1024;
            trans_state.file_offset = 0;
            file_data = new byte[data.Length];
            Buffer.BlockCopy(data, 0, file_data, 0, data.Length);


            //添加事件句柄
            FileTransProtocol.EndOfTransmit += new EventHandler(FileTransProtocol_EndOfTransmit);//event:send finish
            FileTransProtocol.AbortTransmit += new EventHandler(FileTransProtocol_AbortTransmit);//event:send termiate

            FileTransProtocol.ReSendPacket += new EventHandler(FileTransProtocol_ReSendPacket);//event:resend
            FileTransProtocol.SendNextPacket += new EventHandler(FileTransProtocol_SendNextPacket);//event:send next packet
            FileTransProtocol.TransmitTimeOut += new EventHandler(FileTransProtocol_TransmitTimeOut);//send timeout  
            FileTransProtocol.StartSend += new EventHandler(FileTransProtocol_StartSend);//send start

            FileTransProtocol.SendToUartEvent += new EVTERA.FileTransmit.SendToUartEventHandler(FileTransProtocol_SendToUartEvent);

            // RESULT_ERR remains the answer if the loop ends without any handler storing another
            // result.
            trans_state.trans_result = boot_file_trans_result_e.RESULT_ERR;
            FileTransProtocol.Start();//start the send progress
            trans_state.is_transferring = true;

            while (trans_state.is_transferring)
            {
                if (b_cancel) //user interrupt
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer cancel");
                    if (FileTransProtocol != null)
                    {
                        FileTransProtocol.Abort();
                        // A new delegate over the same method and instance compares equal to the
                        // one added, so each -= detaches the matching handler attached above.
                        FileTransProtocol.EndOfTransmit -= new EventHandler(FileTransProtocol_EndOfTransmit);
                        FileTransProtocol.AbortTransmit -= new EventHandler(FileTransProtocol_AbortTransmit);
                        FileTransProtocol.ReSendPacket -= new EventHandler(FileTransProtocol_ReSendPacket);
                        FileTransProtocol.SendNextPacket -= new EventHandler(FileTransProtocol_SendNextPacket);
                        FileTransProtocol.TransmitTimeOut -= new EventHandler(FileTransProtocol_TransmitTimeOut);
                        FileTransProtocol.StartSend -= new EventHandler(FileTransProtocol_StartSend);
                        FileTransProtocol.SendToUartEvent -= new EVTERA.FileTransmit.SendToUartEventHandler(FileTransProtocol_SendToUartEvent);
                    }
                    // After Abort the method pauses half a second, then returns RESULT_ABORT
                    // directly without reading trans_result.
                    Thread.Sleep(500);
                    return boot_file_trans_result_e.RESULT_ABORT;
                }

                Thread.Sleep(5);

                // All pending bytes are read in one call. A read error sets b_cancel, and the next
                // pass takes the abort path.
                if (i_port.recv_buff_count() > 0)
                {
                    try
                    {
                        byte[] by_rcv = i_port.read_bytes(i_port.recv_buff_count());

                        if (by_rcv != null)
                        {
                            FileTransProtocol.ReceivedFromUart(by_rcv);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, ex.Message);
                        b_cancel = true;
                    }
                }

                
            }

            return trans_state.trans_result;
        }

        private void boot_cmd_abort_transfer_file()
        {
        }



        /// <summary>
        /// Only stores the port; nothing is sent until a command method is called.
        /// </summary>
        public boot_command(port_io io_port)
        {
            this.i_port = io_port;
        }



    }

    /// <summary>
    /// Offers the same command set for the LF-only dialect. fwload announces the length, streams
    /// unpadded chunks with BinarySend and then waits for an MD5 line. write_flash sends a flash
    /// write command, follows its progress lines and also waits for an MD5 line. go sends nothing.
    /// </summary>
    internal class v133_boot_command
    {
        private port_io i_port;
        private EVTERA.FileTransmit.IFileTransmit FileTransProtocol;
        private boot_file_trans_data trans_state;
        public bool b_cancel;
        private byte[] file_data;
        /// <summary>
        /// Digest from the most recent successful do_cmd_fwload or do_cmd_write_flash; it is null
        /// until one of them succeeds.
        /// </summary>
        private byte[] g_by_md5;


        private void FileTransProtocol_SendToUartEvent(object sender, EVTERA.FileTransmit.SendToUartEventArgs e)
        {
            try
            {
                i_port.write_bytes(e.Data, 0, e.Data.Length);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, ex.Message);
                b_cancel = true;
            }
        }
        /// <summary>
        /// Builds a first packet numbered 1, padded with 0x1A to packet_len_set the same way as the
        /// XModem class. SendNextPacket here sends exact-length chunks instead.
        /// </summary>
        private void FileTransProtocol_StartSend(object sender, EventArgs e)
        {
            trans_state.curr_packet_buff = new byte[trans_state.packet_len_set];
            trans_state.curr_packet_no = 1;
            trans_state.file_offset = 0;
            if (file_data.Length > trans_state.packet_len_set)
            {
                Buffer.BlockCopy(file_data, 0, trans_state.curr_packet_buff, 0, trans_state.packet_len_set);
            }else
            {
                for (int i = 0; i < trans_state.packet_len_set;i++)
                {
                    trans_state.curr_packet_buff[i] = 0x1A;
                }
                Buffer.BlockCopy(file_data, 0, trans_state.curr_packet_buff, 0, file_data.Length);
            }
            FileTransProtocol.SendPacket(new EVTERA.FileTransmit.PacketEventArgs(
                                    trans_state.curr_packet_no,
                                    trans_state.curr_packet_buff));
            trans_state.start_time = DateTime.Now;

            String msg = String.Format("transfer start：{0:D}/{1:D}", trans_state.file_offset, file_data.Length);

            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, msg);
        }
        /// <summary>
        /// Stores RESULT_TIMEOUT and releases the poll loop in boot_cmd_do_transfer_file.
        /// </summary>
        private void FileTransProtocol_TransmitTimeOut(object sender, EventArgs e)
        {
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer timeout");
            trans_state.trans_result = boot_file_trans_result_e.RESULT_TIMEOUT;
            trans_state.is_transferring = false;
        }
        /// <summary>
        /// Sends the chunk at file_offset, then advances. Example with a 10000-byte file: the calls
        /// send bytes 0..4095 as packet 0 and 4096..8191 as packet 1. Packet 2 carries the last
        /// 1808 bytes in a buffer of exactly 1808, with no padding. The next call finds offset
        /// 10000 &gt;= length and calls Stop(). An empty file stops at once.
        /// </summary>
        private void FileTransProtocol_SendNextPacket(object sender, EventArgs e)
        {
            int byte_to_send = 0;
            if (trans_state.file_offset >= file_data.Length)
            {
                byte_to_send = 0;
                FileTransProtocol.Stop();
            }
            else
            {
                byte_to_send = file_data.Length - trans_state.file_offset;
                if (byte_to_send > trans_state.packet_len_set)
                {
                    byte_to_send = trans_state.packet_len_set;
                }
                trans_state.curr_packet_buff = new byte[byte_to_send];
                Buffer.BlockCopy(file_data, trans_state.file_offset, trans_state.curr_packet_buff, 0, byte_to_send);
                FileTransProtocol.SendPacket(new EVTERA.FileTransmit.PacketEventArgs(
                                        trans_state.curr_packet_no,
                                        trans_state.curr_packet_buff));
                if (trans_state.curr_packet_no % 10 == 0)
                {
                    // Offsets and length are logged in hex here, unlike the decimal log of the
                    // XModem class.
                    String msg = String.Format("transfer start：{0:X}/{1:X}", trans_state.file_offset, file_data.Length);
                    
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, msg);
                }
                // Counters move only after SendPacket, so while a chunk is outstanding
                // curr_packet_no and curr_packet_buff still describe it.
                trans_state.curr_packet_no++;
                trans_state.file_offset += byte_to_send;
            }



        }

        /// <summary>
        /// Repeats the last chunk with its number, as kept in trans_state.
        /// </summary>
        private void FileTransProtocol_ReSendPacket(object sender, EventArgs e)
        {
            FileTransProtocol.SendPacket(new EVTERA.FileTransmit.PacketEventArgs(
                                    trans_state.curr_packet_no,
                                    trans_state.curr_packet_buff));
            Console.WriteLine(String.Format("retry send {0} packet", trans_state.curr_packet_no));
        }

        /// <summary>
        /// As in the XModem class, an abort from the sender is stored as RESULT_TIMEOUT.
        /// </summary>
        private void FileTransProtocol_AbortTransmit(object sender, EventArgs e)
        {
            Console.WriteLine("transfer abort");
            trans_state.trans_result = boot_file_trans_result_e.RESULT_TIMEOUT;
            trans_state.is_transferring = false;
        }

        private void FileTransProtocol_EndOfTransmit(object sender, EventArgs e)
        {
            TimeSpan elapsed = DateTime.Now - trans_state.start_time;
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, String.Format("transfer finish，time use{0:D2}:{1:D2}:{2:D2}.{3:D3}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds, elapsed.Milliseconds));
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
        /// Streams data with BinarySend(0) in 4096-byte chunks and waits for the end. Unlike the
        /// XModem path, the poll never reads the port, so any device output is left for
        /// do_cmd_fwload to read afterwards.
        /// </summary>
        private boot_file_trans_result_e boot_cmd_do_transfer_file(byte[] data)
        {

            Console.WriteLine("boot_cmd_do_transfer_file" + "\r\n");

            FileTransProtocol = new EVTERA.FileTransmit.BinarySend(0);

            // Numbering starts at 0 here; SendNextPacket sends with the current number and then
            // increments it.
            trans_state.curr_packet_no = 0;
            trans_state.packet_len_set = 4096;
            trans_state.file_offset = 0;
            file_data = new byte[data.Length];
            Buffer.BlockCopy(data, 0, file_data, 0, data.Length);


            //添加事件句柄
            FileTransProtocol.EndOfTransmit += new EventHandler(FileTransProtocol_EndOfTransmit);//event:send finish
            FileTransProtocol.AbortTransmit += new EventHandler(FileTransProtocol_AbortTransmit);//event:send termiate
            FileTransProtocol.SendNextPacket += new EventHandler(FileTransProtocol_SendNextPacket);//event:send next packet

            FileTransProtocol.SendToUartEvent += new EVTERA.FileTransmit.SendToUartEventHandler(FileTransProtocol_SendToUartEvent);

            trans_state.trans_result = boot_file_trans_result_e.RESULT_ERR;
            trans_state.start_time = DateTime.Now;
            // Set before Start(): BinarySend sends on its own thread and can end before Start()
            // returns.
            trans_state.is_transferring = true;
            FileTransProtocol.Start();//start the send progress

            // Ends when EndOfTransmit or AbortTransmit clears is_transferring, or through the
            // cancel branch.
            while (trans_state.is_transferring)
            {
                if (b_cancel) //user interrupt
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer cancel");
                    if (FileTransProtocol != null)
                    {
                        // Detaches the four handlers attached above before returning RESULT_ABORT.
                        FileTransProtocol.Abort();
                        FileTransProtocol.EndOfTransmit -= new EventHandler(FileTransProtocol_EndOfTransmit);
                        FileTransProtocol.AbortTransmit -= new EventHandler(FileTransProtocol_AbortTransmit);
                        FileTransProtocol.SendNextPacket -= new EventHandler(FileTransProtocol_SendNextPacket);
                        FileTransProtocol.SendToUartEvent -= new EVTERA.FileTransmit.SendToUartEventHandler(FileTransProtocol_SendToUartEvent);
                    }
                    Thread.Sleep(500);
                    return boot_file_trans_result_e.RESULT_ABORT;
                }

                Thread.Sleep(5);

            }



            return trans_state.trans_result;
        }

        private void boot_cmd_abort_transfer_file()
        {
        }




        /// <summary>
        /// Only stores the port; nothing is sent until a command method is called.
        /// </summary>
        public v133_boot_command(port_io io_port)
        {
            this.i_port = io_port;
        }



        /// <summary>
        /// Ignores len and sends nothing. It returns the digest cached by the last successful
        /// fwload or write_flash.
        /// </summary>
        public byte[] do_cmd_md5_sum(int len)
        {
            return g_by_md5;
        }



        /// <summary>
        /// The length travels in the command. Example: 300000 bytes gives "loadf 0x000493E0"
        /// followed by LF. The handshake then mirrors the CRLF class but matches LF-only lines.
        /// </summary>
        public bool do_cmd_fwload(byte[] data)
        {
            //命令
            string strCmd = string.Format("loadf 0x{0:X8}\n",data.Length);
            b_cancel = false;

            //命令
            byte[] byCommand = System.Text.Encoding.ASCII.GetBytes(strCmd); ;
            // Set only when the device announces a download, which is the one case where data is
            // streamed.
            bool b_has_reply = false;

            i_port.recv_buff_clear();

            //发送后读接受缓存队列
            i_port.write_bytes(byCommand, 0, byCommand.Length);//send data

            //等到一样的字符串
            while (!b_cancel)
            {

                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000);
                //check time out?
                if (null == byLine)
                {
                    return false;
                }

                //byLine String
                String strStr = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strStr);

                if (strStr.StartsWith("Command Enter:loadf.\n"))
                {
                    break;
                }
            }

            //等到一样的字符串
            while (!b_cancel)
            {


                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000);
                //check time out?
                if (null == byLine)
                {
                    return false;
                }

                //byLine String
                String strStr = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strStr);

                if (strStr.StartsWith("INFO: download start:"))
                {
                    Console.Write("msg beging trans..\r\n");
                    b_has_reply = true;
                    break;
                }
                else if (strStr.StartsWith("Command Finish:"))
                {
                    break;
                }
            }

            //ok go
            if (b_has_reply && (!b_cancel))
            {
                //进行数据传输
                boot_file_trans_result_e result = boot_cmd_do_transfer_file(data);
                // A failed transfer returns false. After a successful transfer, or when the device
                // answered "Command Finish:" instead of starting a download, the method goes on to
                // wait for an MD5 line.
                if (result == boot_file_trans_result_e.RESULT_OK)
                {
                }
                else
                {
                    return false;
                }
            }

            //等到一样的字符串
            while (!b_cancel)
            {


                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000 * 10);
                //check time out?
                if (null == byLine)
                {
                    return false;
                }

                //byLine String
                String strStr = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strStr);

                // Each read in this phase allows 10 s instead of 1 s. On a valid line, the 32 hex
                // digits after "MD5=" are stored in g_by_md5 and the method returns true.
                if (strStr.StartsWith("MD5="))
                {
                    //判断是否有返回值
                    try
                    {
                        //Get md5sum data
                        String string_md5 = strStr.Substring(4, 32);
                        //change str to byte
                        g_by_md5 = utils.hex_str_to_byte(string_md5, 32);
                        return (true);
                    }
                    catch (Exception ex)
                    {
                        // A short or malformed MD5 line ends the wait and the method returns
                        // false, leaving the previous g_by_md5 in place.
                        Console.WriteLine(ex.ToString());
                        break;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Runs three phases with long per-line timeouts: the echo within 10 s, progress lines
        /// within 20 s each until the finished line, then the MD5 line within 20 s each. A timeout,
        /// a cancel or an early "Command Finish:" returns false.
        /// </summary>
        public bool do_cmd_write_flash()
        {
            //命令
            string strCmd = "hh_flash write 0 mbr\n";
            b_cancel = false;

            //命令
            byte[] byCommand = System.Text.Encoding.ASCII.GetBytes(strCmd);
            bool b_has_reply = false;

            i_port.recv_buff_clear();

            //发送后读接受缓存队列
            i_port.write_bytes(byCommand, 0, byCommand.Length);//send data

            //等到一样的字符串
            while (!b_cancel)
            {

                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000*10);
                //check time out?
                if (null == byLine)
                {
                    return false;
                }

                //byLine String
                String strStr = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strStr);

                if (strStr.StartsWith("Command Enter:flash write.\n"))
                {
                    break;
                }
            }

            //等到一样的字符串
            int Bar_progress = 0;
            while (!b_cancel)
            {


                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000 * 20);
                //check time out?
                if (null == byLine)
                {
                    return false;
                }

                //byLine String
                String strStr = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strStr);

                // Lines starting "Command exe:flash write" are copied to the log as they are.
                if(strStr.StartsWith("Command exe:flash write"))
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, strStr);
                }else if ((strStr.StartsWith("*")) || (strStr.StartsWith(".")))
                {
                    // Each line starting with "*" or "." counts as one more step in the logged
                    // erase message. The "/12" total is fixed text, so the counter can go past it.
                    Bar_progress++;
                    strStr = String.Format("Command exe:flash erase {0:D}/12 block\r\n", Bar_progress);
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, strStr);
                }
                else if (strStr.StartsWith("Command flash write finished\n"))
                {
                    Console.Write("msg beging trans..\r\n");
                    // Only this line unlocks the MD5 phase. A "Command Finish:" line first, a
                    // timeout or a cancel leads to false.
                    b_has_reply = true;
                    break;
                }
                else if (strStr.StartsWith("Command Finish:"))
                {
                    break;
                }
            }

            //ok go
            if (b_has_reply && (!b_cancel))
            {
            }
            else
            {
                return false;
            }

            //等到一样的字符串
            while (!b_cancel)
            {


                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000 * 20);
                //check time out?
                if (null == byLine)
                {
                    return false;
                }

                //byLine String
                String strStr = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strStr);

                // Parses the line as do_cmd_fwload does. On success g_by_md5 is replaced, so
                // do_cmd_md5_sum then returns the digest reported after the flash write.
                if (strStr.StartsWith("MD5="))
                {
                    //判断是否有返回值
                    try
                    {
                        //Get md5sum data
                        String string_md5 = strStr.Substring(4, 32);
                        //change str to byte
                        g_by_md5 = utils.hex_str_to_byte(string_md5, 32);
                        return (true);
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
        /// 命令：放弃下载
        /// </summary>
        public void do_cmd_abort()
        {
            // Only sets the flag. fwload, write_flash and the transfer poll check it on their next
            // pass.
            b_cancel = true;
        }


        /// <summary>
        /// 命令：FW校验
        /// </summary>
        public byte[] do_cmd_fw_md5sum(int ndata_len)
        {
            // Returns null for any ndata_len. The cached digest is read through do_cmd_md5_sum.
            return null;
        }

        /// <summary>
        /// 命令：运行FW程序
        /// </summary>
        public bool do_cmd_go()
        {

            // Sends nothing and reports success.
            return (true);
        }

        /// <summary>
        /// 命令：重启
        /// </summary>
        public bool do_cmd_reboot()
        {
            // Mirrors the CRLF reboot, but sends reset and expects an LF-only echo, followed by
            // the same half-second pause.
            string strCmd = "reset\n";
            string strRecv;

            byte[] byCommand = System.Text.Encoding.ASCII.GetBytes(strCmd);

            i_port.recv_buff_clear();

            //发送
            i_port.write_bytes(byCommand, 0, byCommand.Length);//send data

            //等到一样的字符串
            while (true)
            {

                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000);
                //check time out?
                if (null == byLine)
                {
                    return false;
                }

                //byLine String
                strRecv = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strRecv);

                if (strRecv.StartsWith("Command Enter:reset.\n"))
                {
                    break;
                }
            }

            System.Threading.Thread.Sleep(500);
            return true;

        }

        /// <summary>
        /// 命令：获得设备ID
        /// </summary>
        public boot_version_data do_cmd_version()
        {
            //命令
            string strCmd = "version\n";
            string strRecv;
            byte[] byCommand = System.Text.Encoding.ASCII.GetBytes(strCmd);
            string strData01 = null;
            string strData02 = null;

            i_port.recv_buff_clear();

            //发送
            i_port.write_bytes(byCommand, 0, byCommand.Length);//send data

            //等到一样的字符串
            while (true)
            {

                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000*10);
                //check time out?
                if (null == byLine)
                {
                    return null;
                }

                //byLine String
                strRecv = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strRecv);

                if (strRecv.StartsWith("Command Enter:version.\n"))
                {
                    break;
                }
            }

            //等到另外一了字符串
            while (true)
            {

                //获得字符串
                byte[] byLine = i_port.read_line_time_out(1000*10);
                //check time out?
                if (null == byLine)
                {
                    // Both phases allow 10 s per line. As in the CRLF class, a timeout after the
                    // echo ends collection rather than failing.
                    break;
                }

                //byLine String
                strRecv = System.Text.Encoding.ASCII.GetString(byLine);
                Console.Write("RECV--[--" + strRecv);

                //判断是否有返回值
                if (strRecv.StartsWith("Data01:"))
                {
                    strRecv = strRecv.Substring("Data01:".Length, strRecv.Length - "Data01:".Length);

                    // Fields are cut at LF here. A CR before it stays in the value, so
                    // "Data01:ABC\r\n" gives "ABC\r".
                    int key_pos = strRecv.IndexOf("\n");
                    if (key_pos >= 0)
                    {
                        strData01 = strRecv.Substring(0, key_pos);
                    }
                    else
                    {
                        strData01 = strRecv.Substring(0, strRecv.Length);
                    }


                }
                //判断是否有返回值
                if (strRecv.StartsWith("Data02:"))
                {
                    strRecv = strRecv.Substring("Data02:".Length, strRecv.Length - "Data02:".Length);

                    int key_pos = strRecv.IndexOf("\n");
                    if (key_pos >= 0)
                    {
                        strData02 = strRecv.Substring(0, key_pos);
                    }
                    else
                    {
                        strData02 = strRecv.Substring(0, strRecv.Length);
                    }


                }

                if (strRecv.StartsWith("Command Finish:version.\n"))
                {
                    break;
                }


            }

            // Returns null only when neither field arrived. A missing single field becomes an
            // empty string below.
            if (null == strData01 && null == strData02)
            {
                return null;
            }

            boot_version_data version_data;
            version_data = new boot_version_data();

            if (null != strData01)
            {
                version_data.project_code = strData01;
            }
            else
            {
                version_data.project_code = "";
            }

            if (null != strData02)
            {
                version_data.device_id = strData02;
            }
            else
            {
                version_data.device_id = "";
            }

            return version_data;
        }


    }
}
