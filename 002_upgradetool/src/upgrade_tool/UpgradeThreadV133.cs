/*
 * Runs a serial firmware upgrade on its own worker thread through v133_boot_command.
 * upgrade_thread_enter_boot opens the port and probes with boot_entry until the device reaches its
 * boot shell. v133_upgrade_thread_main_inter then checks the project code, loads the image,
 * verifies its MD5, writes it to flash and verifies again. stop sets the shared b_quit flag and
 * aborts any boot_cmd in progress, and the loops check b_quit between steps. Both normal exits of
 * the worker close the port and report ok, cancel or error through thread_quit.
 */
using System;
using System.Linq;
using System.Text;
using System.Threading;

using System.IO.Ports;
using upgrade_tool.boot_protocol;
using Force.Crc32;
using log4net;





namespace upgrade_tool
{
    /// <summary>
    /// Upgrader that relies on inherited members such as fw_file, m_port_name, m_serial,
    /// m_SerialStream, thread_quit and the serial helpers, and adds the device entry, flash-writing
    /// transfer and worker thread.
    /// </summary>
    class UpgradeThreadV133 : UpgradeThreadBase
    {
    
        private Thread tThread;
        /// <summary>
        /// Cancel flag shared by the worker loops and action_thread_abort; start clears it before
        /// each run.
        /// </summary>
        private bool b_quit;

        /// <summary>
        /// Probes the device mode. jump_bytes are sent, and after 500 ms the receive buffer is
        /// cleared and ten ESC bytes go out. Two reads follow: the first only has to return
        /// something, otherwise mode_no_connect. The mode is then taken from the second read, which
        /// also gives mode_no_connect on null.
        /// </summary>
        private UpgradeThreadBase.device_mode_t boot_entry_test_esc(SerialPort port)
        {

            {

                port_io boot_entry_port;

                byte[] esc_vector = new byte[10] { 27, 27, 27, 27, 27, 27, 27, 27, 27, 27 };
                byte[] jump_bytes = new byte[10] { 0x18, 0x18, 0x18, 0x18, 0x18, 0x03, 0x03, 0x03, 0x03, 0x03 };
                byte[] recd_buff;


                boot_entry_port = new port_io(port);

                boot_entry_port.write_bytes(jump_bytes, 0, jump_bytes.Length);
                Thread.Sleep(500);

                boot_entry_port.recv_buff_clear();
                boot_entry_port.write_bytes(esc_vector, 0, esc_vector.Length);

                recd_buff = boot_entry_port.read_time_out(1, 100);//只要有一个回复就可以
                if (recd_buff == null)
                {
                    return device_mode_t.mode_no_connect;
                }
                // Only this second result is scanned. If it is null, the probe reports
                // mode_no_connect even though the first read succeeded.
                recd_buff = boot_entry_port.read_time_out(4, 1000);




                if (recd_buff == null)
                {
                    return device_mode_t.mode_no_connect;
                }

                // The first byte that matches decides the mode. 21 means application and 27 means
                // first boot stage. With no match, mode_unknown is returned.
                for (int j = 0; (j < recd_buff.Length); j++)
                {
                    if (recd_buff[j] == 21)
                    {
                        Console.WriteLine("in app mode");
                        return device_mode_t.mode_app;
                    }

                    if (recd_buff[j] == 27)
                    {
                        Console.WriteLine("in boot mode");
                        return device_mode_t.mode_boot_stage_1;
                    }
                }

                return device_mode_t.mode_unknown;
            }
        }


        /// <summary>
        /// Shell login: one write of ten ESC bytes plus the ASCII login text. Lines are then read
        /// until one holds "Command Error:" or "Welcome", which returns true, or a read returns
        /// null, which returns false.
        /// </summary>
        private bool boot_stage_1_entry_shell(SerialPort serial_port)
        {
            {
                port_io boot_entry_port;
                byte[] shell_passwd = System.Text.Encoding.ASCII.GetBytes("SHELL_LOGIN\r\nSHELL_PASSWORD\r\n");

                byte[] send_passwd_buff = new byte[10 + shell_passwd.Length];
                byte[] recv_buff;
                string str_resp;
                // The login text is 29 bytes, so the buffer is 39. Every byte is set to 27 here,
                // then BlockCopy replaces bytes 10..38 with the text.
                for (int i = 0; i < send_passwd_buff.Length; i++)
                {
                    send_passwd_buff[i] = 27;
                }
                System.Buffer.BlockCopy(shell_passwd, 0, send_passwd_buff, 10, shell_passwd.Length);
                boot_entry_port = new port_io(serial_port);
                // Clearing first means the reads below see only replies to this write.
                boot_entry_port.recv_buff_clear();
                boot_entry_port.write_bytes(send_passwd_buff, 0, send_passwd_buff.Length);

                while (true)
                {
                    recv_buff = boot_entry_port.read_line_time_out(1000);
                    if (recv_buff == null)
                    {
                        return false;
                    }
                    str_resp = System.Text.Encoding.ASCII.GetString(recv_buff);
                    Console.WriteLine(str_resp);
                    // Prints the prompt line again; this has no effect on the result.
                    if (str_resp.Contains(">. pass:\r\n"))
                    {
                        Console.WriteLine(str_resp);
                    }
                    if (str_resp.Contains("Command Error:"))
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
        /// Requests boot mode from the running application through crown_protocol on the same port
        /// and returns the outcome of EnterBootMode.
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
        /// One probe plus the action for the mode found. Only a successful shell login turns
        /// mode_boot_stage_1 into mode_boot_stage_shell, the mode upgrade_thread_enter_boot waits
        /// for.
        /// </summary>
        protected override  UpgradeThreadBase.device_mode_t boot_entry(Helpers.PnPEntityInfo pnp_entry, SerialPort ser_port)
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
                        // After a successful request the port is closed and the thread sleeps 2000
                        // ms. mode_app is still returned, so the caller's next pass reopens the
                        // port.
                        CloseSerialFix();
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "*********set device into upgrade mode，reboot ing.......");
                        Thread.Sleep(2000);
                    }
                    break;
                // For no reply or an unrecognised reply, a log-level setting is sent through
                // crown_protocol and the mode is returned unchanged, so the caller retries.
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
         /// Waits for the port, opens it and probes until the boot shell is reached. j counts
         /// passes, and the loop gives up when j reaches 20. A probe that returns any other mode
         /// resets j to 0, so only consecutive passes that end in a port wait or an exception use
         /// up the limit. Probing itself repeats until the shell is found or b_quit is set. Returns
         /// the last mode seen, or mode_unknown.
         /// </summary>
         protected override  device_mode_t upgrade_thread_enter_boot(ref SerialPort serial_port)
        {
            int j = 0;
            string port_name_new = "";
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
                    // wait_port_state_ok may report a new port name through port_name_new.
                    if (wait_port_state_ok(m_port_name, ref port_name_new) == false)
                    {
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, string.Format("Wait for devicec:port not connect", j));
                        if (serial_port.IsOpen == true)
                        {
                            // The open port is disposed together with m_SerialStream through
                            // SerialFixStream.DisposeFix, and the pass ends after 1000 ms.
                            Helpers.SerialFixStream.DisposeFix(serial_port, m_SerialStream);
                        }
                        Thread.Sleep(1000);
                        continue;
                    }

                    // Name and settings are applied only while the port is closed: port_name_new
                    // if set, else m_port_name, with 115200 baud, 8 data bits, no parity and one
                    // stop bit.
                    if (serial_port.IsOpen == false)
                    {
                        if (string.IsNullOrEmpty(port_name_new) == false)
                        {
                            serial_port.PortName = port_name_new;
                        }
                        else
                        {
                            serial_port.PortName = m_port_name;
                        }
                        serial_port.BaudRate = 115200;
                        serial_port.StopBits = StopBits.One;
                        serial_port.DataBits = 8;
                        serial_port.Parity = Parity.None;
                        // A 4194304-byte (4 MiB) write buffer is set before OpenSerialFix, while
                        // the port is still closed.
                        serial_port.WriteBufferSize = 4194304;

                        OpenSerialFix();
                        // The 3000 ms write timeout is set after the port is opened.
                        serial_port.WriteTimeout = 3000;
                    }



                    mode_found = boot_entry(null, serial_port);
                    switch (mode_found)
                    {
                        case device_mode_t.mode_boot_stage_shell:
                            break;
                        default:
                            // Resetting the counter means repeated probes alone never reach the
                            // pass limit.
                            j = 0;
                            continue;
                    }
                    break;//找到boot模式 退出循环
                }
                catch (Exception ex)
                {
                    // Thread aborts are rethrown to end the worker. Other errors are logged and
                    // the loop goes on, with the pass still counted.
                    if (ex.GetType() == typeof(ThreadAbortException))
                    {
                        throw ex;
                    }
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "Wait for device:failed" + ex.Message);
                }
            }
            return mode_found;


        }

        /// <summary>
        /// Reads the version data over boot_cmd and requires its project_code to equal fw_file's.
        /// Null data returns false, and a mismatch sends a reboot and returns false. boot_cmd must
        /// already exist, which state 0 ensures.
        /// </summary>
        protected override bool upgrade_test_project_code()
        {
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:");
            boot_version_data dev_version = boot_cmd.do_cmd_version();
            if (dev_version == null)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:failed");
                return false;
            }

            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:data->" + dev_version.project_code);
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:data->" + dev_version.device_id);

            if (dev_version.project_code.CompareTo(fw_file.FILE_BODY.PROJECT_code) == 0)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:verify pass");
            }
            else
            {

                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:pkg file can not use in this device(" + fw_file.FILE_BODY.PROJECT_code + ")");
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "*********pkg file can not use in this device，restart.......");
                boot_cmd.do_cmd_reboot();
                return false;
            }
            return true;
                
        }

        /// <summary>
        /// Works in three stages. First it loads the image with do_cmd_fwload and compares the
        /// device MD5 over SRC_BYTES.Length bytes with the local one. Then it writes the image with
        /// do_cmd_write_flash, and finally takes the device MD5 again and compares. Any failed step
        /// returns false at once, so flash is written only after the first check passes. After the
        /// second match a reboot is sent; its failure is only logged, and true is still returned.
        /// </summary>
        protected override bool upgrade_trans_file()
        {
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data");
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
            // Digest taken after the load; it is checked before anything is written to flash.
            dev_md5 = boot_cmd.do_cmd_md5_sum(fw_file.SRC_BYTES.Length);
            // md5_calc is the MD5 digest from the base class, the same kind of digest as the
            // device's MD5= reply.
            byte[] src_md5 = md5_calc(fw_file.SRC_BYTES);
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:device check sum:");
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, BitConverter.ToString(dev_md5));
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:source check sum:");
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, BitConverter.ToString(src_md5));

            if (md5_test(src_md5, dev_md5) == true)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:check sum pass......");
            }
            else
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data: check sum failed");
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "*********upgrade failed.......");

                return false;
            }
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data");
            if (boot_cmd.do_cmd_write_flash() == true)
            {
                Console.WriteLine("write flash success..\r\n");
            }
            else
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data:failed");
                return false;
            }
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data:finish");
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data:get check sum");
            // The second digest, taken after the flash write, decides the final result.
            dev_md5 = boot_cmd.do_cmd_md5_sum(fw_file.SRC_BYTES.Length);
            src_md5 = md5_calc(fw_file.SRC_BYTES);
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data:device check sum");
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, BitConverter.ToString(dev_md5));
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data:source check sum");
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, BitConverter.ToString(src_md5));

            if (md5_test(src_md5, dev_md5) == true)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data:check sum pass......");
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "*********upgrade success，restart device.......");
                // A reboot error does not change the verified result.
                try
                {
                    boot_cmd.do_cmd_reboot();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "send/recv cmd reboot failed:" + ex.Message);
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "please restart the deivce manually");
                }
                return true;
            }
            else
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data: check sum failed");
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "*********upgrade failed.......");
                return false;
            }

        }

        /// <summary>
        /// Command channel for the boot shell. It stays null until state 0, and action_thread_abort
        /// reads it from the caller's thread.
        /// </summary>
        private  v133_boot_command boot_cmd = null;
        /// <summary>
        /// One upgrade run. m_serial gets a new SerialPort and boot_cmd is cleared. After the boot
        /// shell is reached and 200 ms pass, do_sta steps through 0 (build v133_boot_command over
        /// port_io), 1 (project check) and 2 (transfer and flash). 65535 ends as failure, and 65534
        /// ends as success with upgrade_res set to result_ok.
        /// </summary>
        private void v133_upgrade_thread_main_inter()
        {

            UpgradeThreadBase.device_mode_t dev_current_mode = UpgradeThreadBase.device_mode_t.mode_unknown;
           
            upgrade_result_t upgrade_res =  upgrade_result_t.result_error;
      
            m_serial = new SerialPort();
            boot_cmd = null;
            
             
            // Blocks until the shell is found, the pass limit is hit or b_quit is set.
            dev_current_mode = upgrade_thread_enter_boot(ref m_serial);
            // The shell was not reached because of the limit or b_quit. The port is closed with
            // errors ignored, and result_cancel (b_quit) or result_error is reported.
            if (dev_current_mode != device_mode_t.mode_boot_stage_shell)
            {

                try
                {
                    CloseSerialFix();
                }
                catch
                {
                }

                this.thread_quit(b_quit ? upgrade_result_t.result_cancel : upgrade_res);
                return;

            }

            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "Wait for device,OK");
            Thread.Sleep(200);
            int do_sta = 0;
            try
            {
                // If b_quit is set between steps, the loop ends and result_cancel is reported.
                while (!b_quit)
                {
                    switch (do_sta)
                    {
                        case 0:
                            boot_cmd = new v133_boot_command(new port_io(m_serial));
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
                    // Both terminal values leave the loop at once; 65535 also logs the exit.
                    if (do_sta == 65535)
                    {
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "upgrade exit");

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
                // An exception from any step keeps result_error, which becomes cancel below only
                // if b_quit is set.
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
                // b_quit turns only a non-ok result into cancel; a run that already succeeded
                // stays ok.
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
                // Reached on every path through the try, so one result is reported once the shell
                // was found.
                thread_quit(upgrade_res);

            }
        }

       
        /// <summary>
        /// Thread entry. A ThreadAbortException returns, and other escaping exceptions are caught
        /// and end the thread with no thread_quit call.
        /// </summary>
        protected override void upgrade_thread_main()
        {
            try
            {
                v133_upgrade_thread_main_inter();
            }
            catch (Exception ex)
            {

                if (ex.GetType() == typeof(ThreadAbortException))
                {
                    return;
                }
            }
        }
        /// <summary>
        /// Runs on the caller's thread. It sets b_quit and, once boot_cmd exists, calls
        /// do_cmd_abort so a running command can stop early.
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
        /// Creates and starts the "upgrade" worker after clearing b_quit, so an earlier stop does
        /// not cancel this run. Returns true immediately.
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
        /// Cancels through action_thread_abort with null EventArgs and returns true without waiting
        /// for the worker.
        /// </summary>
        public override bool stop()
        {
            Action<object, EventArgs> abort_action = action_thread_abort;
            abort_action.Invoke(this,null);
            return true;
        }
    }
}
