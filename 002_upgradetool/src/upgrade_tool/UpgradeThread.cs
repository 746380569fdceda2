/*
 * Drives a firmware upgrade over a serial port on a background thread. start launches
 * upgrade_thread_main, which calls upgrade_thread_main_inter. That method first loops in
 * upgrade_thread_enter_boot, opening the port and probing with boot_entry until the device reports
 * its boot shell. It then runs a small state machine that builds a boot_command, checks the
 * device's project code against fw_file and transfers the image with an MD5 check. The worker and
 * stop share the b_quit flag: stop sets it through action_thread_abort and also aborts any
 * boot_cmd in progress, and each loop checks it between steps. Both normal exits of the worker
 * close the port and report ok, cancel or error through thread_quit.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;

using System.IO.Ports;
using log4net;

using upgrade_tool.boot_protocol;
using Force.Crc32;



 namespace upgrade_tool {



    /// <summary>
    /// Serial upgrader that relies on inherited members such as fw_file, m_port_name, m_serial,
    /// thread_quit and the serial open/close helpers, and supplies the device entry, transfer steps
    /// and worker thread.
    /// </summary>
    class UpgradeThread : UpgradeThreadBase
    {
        /// <summary>
        /// A new worker is created by each start call.
        /// </summary>
        private Thread tThread;
        /// <summary>
        /// Cancel flag read by both worker loops. action_thread_abort sets it, and start resets it
        /// to false before the thread runs.
        /// </summary>
        private bool b_quit;

        /// <summary>
        /// Probes the device's current mode. It sends jump_bytes, waits 500 ms, clears the receive
        /// buffer, then sends ten ESC bytes and classifies the reply. A null read result becomes
        /// mode_no_connect.
        /// </summary>
        private UpgradeThreadBase.device_mode_t boot_entry_test_esc(SerialPort port){
            {

                port_io boot_entry_port;

                byte[] esc_vector = new byte[10]{27,27,27,27,27,27,27,27,27,27};
                byte[] jump_bytes = new byte[10]{0x18,0x18,0x18,0x18,0x18,0x03,0x03,0x03,0x03,0x03};
                byte[] recd_buff;


               boot_entry_port=new port_io(port);

                boot_entry_port.write_bytes(jump_bytes,0,jump_bytes.Length);
                // Because it sleeps before recv_buff_clear, bytes the device sends back for
                // jump_bytes within that time are discarded, so only the answer to the ESC burst
                // is classified.
                Thread.Sleep(500);

                boot_entry_port.recv_buff_clear();
                boot_entry_port.write_bytes(esc_vector,0,esc_vector.Length);

                
                // Only this single read is classified. An empty but non-null result skips the loop
                // below and gives mode_unknown.
                recd_buff=boot_entry_port.read_time_out(5,100);
                if(recd_buff==null)
                { 
                    return device_mode_t.mode_no_connect;
                }


                // The first recognised byte in the reply decides the state. A byte of 21 means
                // application mode and an echoed ESC (27) means first boot stage. A reply holding
                // neither gives mode_unknown.
                for (int j = 0; (j < recd_buff.Length); j++)
                {
                    if (recd_buff[j] == 21) {
                        System.Console.WriteLine("in app mode");
                        return device_mode_t.mode_app;
                    }

                    if (recd_buff[j] == 27 ) {
                        System.Console.WriteLine("in boot mode");
                        return    device_mode_t.mode_boot_stage_1;
                    }
                }

                return device_mode_t.mode_unknown;
            }
        }


        /// <summary>
        /// Logs into the first-stage boot shell: one write of ten ESC bytes followed by the ASCII
        /// login text, then replies are read line by line. A line containing "Command Error:" or
        /// "Welcome" returns true and a null line read returns false. Other lines keep the loop
        /// going, so it ends only on one of these markers or on a null read.
        /// </summary>
        private bool boot_stage_1_entry_shell(SerialPort serial_port)
        {
            {
                port_io boot_entry_port;
                byte[] shell_passwd = System.Text.Encoding.ASCII.GetBytes("SHELL_LOGIN\r\nSHELL_PASSWORD\r\n");
                
                byte[] send_passwd_buff = new byte[10+shell_passwd.Length];
                byte[] recv_buff;
                string str_resp;
                     // The login text is 29 bytes, so the buffer is 39. Every byte is set to 27
                     // here, and BlockCopy then overwrites bytes 10..38 with the text, leaving
                     // bytes 0..9 as ESC.
                     for (int i = 0; i < send_passwd_buff.Length; i++)
                {
                    send_passwd_buff[i] = 27;
                }
                System.Buffer.BlockCopy(shell_passwd,0,send_passwd_buff,10,shell_passwd.Length);
                boot_entry_port = new port_io(serial_port);
                // Clearing before the write means only lines sent after the login attempt are
                // read.
                boot_entry_port.recv_buff_clear();
                boot_entry_port.write_bytes(send_passwd_buff,0,send_passwd_buff.Length);

               while (true)
               {
                    recv_buff = boot_entry_port.read_line_time_out(1000);
                   if (recv_buff == null)
                    {
                        return false;
                    }
                    str_resp =System.Text.Encoding.ASCII.GetString(recv_buff);
                    System.Console.WriteLine(str_resp);
                    // This match only prints the line a second time; it does not change the
                    // result.
                    if(str_resp.Contains(">. pass:\r\n"))
                    {
                        System.Console.WriteLine(str_resp);
                    }
                    // An error reply is accepted just like the welcome line, so either one makes
                    // boot_entry report mode_boot_stage_shell.
                    if(str_resp.Contains("Command Error:"))
                    {
                        return true;
                    }
                    if (str_resp.Contains("Welcome"))
                    {
                        return true;
                    }
               }
             }
        }

        /// <summary>
        /// Asks the running application, through crown_protocol on the same port, to enter boot
        /// mode, and returns EnterBootMode's result unchanged.
        /// </summary>
        private bool switch_app_to_boot(SerialPort serial_port)
        {
            crown_protocol.protocol tp = new crown_protocol.protocol(serial_port);

            if (tp.EnterBootMode() == true)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Runs one probe and acts on what it finds. From first stage it tries the shell login and,
        /// on success, changes the result to mode_boot_stage_shell. From application mode it
        /// requests boot mode, then closes the port and sleeps 2000 ms. Only mode_boot_stage_shell
        /// lets upgrade_thread_enter_boot stop looping.
        /// </summary>
        protected override device_mode_t boot_entry(Helpers.PnPEntityInfo pnp_entry, SerialPort ser_port)
        {
            UpgradeThreadBase.device_mode_t dev_mode = boot_entry_test_esc(ser_port);
            


            switch (dev_mode)
            {
                case device_mode_t.mode_boot_stage_1:
                    if (boot_stage_1_entry_shell(ser_port) == true)
                    {
                        dev_mode = device_mode_t.mode_boot_stage_shell;
                    }
                break;
                case device_mode_t.mode_boot_stage_shell:
                break;
                case device_mode_t.mode_app:
                    if (switch_app_to_boot(ser_port) == true)
                    {
                        // Closing here makes the next pass of upgrade_thread_enter_boot find the
                        // port closed and reopen it, possibly under a new name from
                        // wait_port_state_ok.
                        CloseSerialFix();
                        Thread.Sleep(2000);
                    }
                 break;
                // No reply and an unrecognised reply share this branch. A log-level setting is
                // sent through crown_protocol and the mode is returned unchanged, so the caller
                // simply retries.
                case device_mode_t.mode_no_connect:
                case device_mode_t.mode_unknown:
                {
                   crown_protocol.protocol tp = new crown_protocol.protocol(ser_port);
                    tp.SetLogLevel(127);
                }
                break;
            }
            
            return dev_mode;
        }

        /// <summary>
        /// Reads the version block from the boot shell and compares its project_code with the one
        /// in fw_file. Needs boot_cmd, which state 0 of upgrade_thread_main_inter builds. A null
        /// version returns false. A mismatch also sends do_cmd_reboot before returning false.
        /// </summary>
        protected override bool upgrade_test_project_code()
        {
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info");
            boot_version_data dev_version = boot_cmd.do_cmd_version();
            if (dev_version == null)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:FAILED");
                return false;
            }

            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:" + dev_version.project_code);
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:" + dev_version.device_id);

            // CompareTo must give 0, so only an equal project code lets the upgrade go on.
            if (dev_version.project_code.CompareTo(fw_file.FILE_BODY.PROJECT_code) == 0)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:verify success");
            }
            else
            {

                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:pkg file can not use in this device(" + fw_file.FILE_BODY.PROJECT_code +")");
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "*********pkg file can not use in this device，restart.......");
                boot_cmd.do_cmd_reboot();
                return false;
            }
           return true;
        }

        /// <summary>
        /// Sends the whole image with do_cmd_fwload, then asks the device for an MD5 over
        /// SRC_BYTES.Length bytes and compares it with the local digest. A match logs success and
        /// sends a reboot. A reboot failure is only logged, and true is still returned. A load
        /// failure or a digest mismatch returns false.
        /// </summary>
        protected override bool upgrade_trans_file()
        {
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:start");
            byte[] dev_md5 = boot_cmd.do_cmd_md5_sum(fw_file.SRC_BYTES.Length);
            if (boot_cmd.do_cmd_fwload(fw_file.SRC_BYTES) == true)
            {
                Console.WriteLine("fw file load success..\r\n");
            }
            else
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:failed");
                return false;
            }
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:finish");
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:get check sum");
            // This digest, taken after the load, is the one that is compared.
            dev_md5 = boot_cmd.do_cmd_md5_sum(fw_file.SRC_BYTES.Length);
            // md5_calc returns the MD5 digest of the data, the same algorithm as the device's MD5=
            // reply, so md5_test can match them.
            byte[] src_md5 = md5_calc(fw_file.SRC_BYTES);
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:device check sum");
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, BitConverter.ToString(dev_md5));
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:source sheck sum");
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, BitConverter.ToString(src_md5));
            

            if (md5_test(src_md5, dev_md5) == true)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:check sum ok.......");
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "*********upgrade success，restart device.......");
                // The reboot is wrapped so that an error sending it, or reading its reply, after a
                // verified transfer cannot turn the result into a failure.
                try
                {
                    boot_cmd.do_cmd_reboot();
                }
                catch(Exception ex)
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "send/recv reboot cmd error:"+ex.Message);
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "please restart the deivce manually");
                }
                return true;
            }
            else
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data: check sum failed");
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "*********upgrade failed.........");
                return false;
            }

        }


        /// <summary>
        /// Waits for the port, opens it and probes until the device reaches its boot shell. j
        /// counts passes: passes 1..19 do work, and the 20th only logs and breaks. Since j is never
        /// reset here, 19 working passes are allowed whatever their outcome. Exceptions other than
        /// ThreadAbortException are logged and the next pass starts. Returns the last mode seen, or
        /// mode_unknown if no probe ran.
        /// </summary>
        protected override device_mode_t upgrade_thread_enter_boot(ref SerialPort serial_port)
        {
            int j;

            string port_name_new = "";
            j = 0;
            UpgradeThreadBase.device_mode_t mode_found = UpgradeThreadBase.device_mode_t.mode_unknown;

            while (!b_quit)
            {
                try
                {
                    j++;
                    if (j >= 20)
                    {


                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, string.Format("Wait for devicec:{0:D}", j));

                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "*********upgrade failed.......");
                        break;
                    }
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, string.Format("Wait for devicec:{0:D}", j));
                    // wait_port_state_ok may hand back a different port name through
                    // port_name_new. When it reports no port, an open port is closed and the pass
                    // ends after 1000 ms, still counting toward the limit.
                    if (wait_port_state_ok(m_port_name, ref port_name_new) == false)
                    {
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, string.Format("Wait for devicec:port not connect", j));
                        if (serial_port.IsOpen == true)
                        {
                            CloseSerialFix();
                        }
                        Thread.Sleep(1000);
                        continue;
                    }

                    // Name and settings are applied only while the port is closed; an already open
                    // port keeps them. The settings are 115200 baud, 8 data bits, no parity and
                    // one stop bit, with a 3000 ms write timeout set after opening.
                    if (serial_port.IsOpen == false)
                    {
						// An empty port_name_new falls back to the name given to start.
						if(string.IsNullOrEmpty(port_name_new))
						{
                        	serial_port.PortName = m_port_name;
						}
						else
						{
                        	serial_port.PortName = port_name_new;                           
						}
                        serial_port.BaudRate = 115200;
                        serial_port.StopBits = StopBits.One;
                        serial_port.DataBits = 8;
                        serial_port.Parity = Parity.None;
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, string.Format("port open:{0}", serial_port.PortName));
                        OpenSerialFix();
                        serial_port.WriteTimeout = 3000;
                    }
                       
                    
                 
                    // Any mode but mode_boot_stage_shell moves on to the next pass, and the port
                    // stays open unless boot_entry closed it.
                    mode_found = boot_entry(null,serial_port);
                    switch (mode_found)
                    {
                        case device_mode_t.mode_boot_stage_shell:
                        break;
                        default:
                        continue;
                    }
                    break;//找到boot模式 退出循环
                }
                catch (Exception ex)
                {
                    // A thread abort is passed on so the worker ends. Any other error is logged
                    // and the loop retries.
                    if (ex.GetType() == typeof(ThreadAbortException))
                    {
                        throw ex;
                    }
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "Wait for devicec:failed" + ex.Message);
                }
            }
            return mode_found;

            
        }

        /// <summary>
        /// Boot shell command channel. It stays null until state 0 of the state machine, and
        /// action_thread_abort reads it from the caller's thread.
        /// </summary>
        private upgrade_tool.boot_protocol.boot_command boot_cmd=null;
        /// <summary>
        /// Runs one upgrade. A fresh SerialPort goes into m_serial, and boot_cmd is cleared so an
        /// abort before the shell is reached has no command to cancel. Once the shell is reached it
        /// waits 200 ms, then steps do_sta: 0 builds boot_cmd over a port_io on m_serial, 1 checks
        /// the project code, 2 transfers. 65535 marks failure and 65534 success, and both leave the
        /// loop.
        /// </summary>
        private void upgrade_thread_main_inter()
        {

            UpgradeThreadBase.device_mode_t dev_current_mode = UpgradeThreadBase.device_mode_t.mode_unknown;
           
            upgrade_result_t upgrade_res =  upgrade_result_t.result_error;
            m_serial = new SerialPort();
            boot_cmd = null;
            
            dev_current_mode = upgrade_thread_enter_boot(ref m_serial);
            // The port is closed with errors ignored, and result_cancel (b_quit) or the default
            // result_error is reported.
            if (dev_current_mode != device_mode_t.mode_boot_stage_shell)
            {
                
                try
                {
                    CloseSerialFix();
                }
                catch
                {
                }

                // Cancel is reported instead of error when b_quit is set.
                this.thread_quit(b_quit ? upgrade_result_t.result_cancel : upgrade_res);
                return;

            }
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "Wait for devicec ok");
            Thread.Sleep(200);
            int do_sta = 0;
            try
            {
      
                while (!b_quit)
                {
                    switch (do_sta)
                    {
                        case 0:
                            boot_cmd = new boot_command(new port_io(m_serial));
                            do_sta++;
                            break;
                        case 1:
                            if (upgrade_test_project_code() != true)
                            {
                                do_sta = 65535;
                            }
                            else
                            {
                                do_sta++;
                            }
                            break;
                        case 2:

                            if (upgrade_trans_file() == true)
                            {
                                upgrade_res = upgrade_result_t.result_ok;
                                do_sta = 65534;
                            }
                            else
                            {
                                do_sta = 65535;
                            }
                            break;

                        case 65535:
                            break;

                    }
                    if (do_sta == 65535)
                    {
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "exit upgrade");

                        break;
                    }
                    if (do_sta == 65534)
                    {

                        break;
                    }

                }

            }
            catch (Exception ex)
            {
                // An exception from any step leaves upgrade_res at result_error, or turns it into
                // cancel below if b_quit is set.
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "upgrade failed:" + ex.Message);
             
            }
            finally
            {
                try
                {
                    CloseSerialFix();
                }
                catch
                {
                    Console.WriteLine("dispose excep.");
                }
                // Cancel only replaces a non-ok result. If the transfer finished before b_quit was
                // seen, success is still reported.
                if (b_quit && upgrade_res != upgrade_result_t.result_ok)
                {
                    upgrade_res = upgrade_result_t.result_cancel;
                }
                if (upgrade_res == upgrade_result_t.result_ok)
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "upgrade result::::success");
                }
                else if (upgrade_res == upgrade_result_t.result_cancel)
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "upgrade result::::cancel");
                }
                else
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "upgrade result::::failed");
                }
                // Called once on this path, whether the loop ended by success, failure, exception
                // or cancel.
                thread_quit(upgrade_res);

            }
        }

        /// <summary>
        /// Thread entry that catches exceptions escaping the upgrade. A ThreadAbortException
        /// returns at once; other exceptions end the thread here without a thread_quit call.
        /// </summary>
        protected override void upgrade_thread_main() 
        {
            try
            {
                upgrade_thread_main_inter();
            }
            catch (Exception ex)
            {

                if (ex.GetType() == typeof(ThreadAbortException))
                {
                    return ;
                }
            }
        }
        /// <summary>
        /// Cancels from any thread. It sets b_quit so both loops stop at their next check, and, if
        /// a boot_cmd exists, calls do_cmd_abort so a command in progress can end early.
        /// </summary>
        protected override void action_thread_abort(object sender, EventArgs e)
        {

            b_quit = true;
            if (boot_cmd != null)
            {
                boot_cmd.do_cmd_abort();
            }
                
        }



        /// <summary>
        /// Starts a new worker named "upgrade". b_quit is cleared before Start so a stop from an
        /// earlier run does not end this one at once. Returns true without waiting; the outcome
        /// arrives later through thread_quit.
        /// </summary>
        public override bool start()
        {
           tThread = new Thread(upgrade_thread_main);
           if (this.tThread == null)
           {
               LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "Start Test error.");
           }
           this.tThread.Name = "upgrade";
           b_quit = false;
           this.tThread.Start();
           return true;
           
        }

        /// <summary>
        /// Requests cancellation through action_thread_abort with null EventArgs and returns true
        /// at once, without waiting for the worker to finish.
        /// </summary>
        public override bool stop()
        {
            Action<object,EventArgs> abort_action = action_thread_abort;
            abort_action.Invoke(this, null);
            return true;
        }
    }
}
