/*
 * Runs one X1500 firmware upgrade on a background thread over a serial port.
 * upgrade_thread_enter_boot repeatedly opens the port and calls boot_entry, which probes the
 * device's mode. In the first boot stage it sends the shell password; from the app it asks the
 * device to reboot into its bootloader. Once the shell answers, a state machine builds an
 * x1500_boot_command on the port, checks the project code, loads the image, compares MD5s, writes
 * flash, compares again and reboots. stop sets b_quit and aborts the running boot command, and the
 * result is sent out through thread_quit.
 */
using System;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Threading;

namespace upgrade_tool
{
    class UpgradeThreadX1500 : UpgradeThreadBase
    {
        /// <summary>
        /// Worker thread, created anew by each start.
        /// </summary>
        Thread tThread = null;
        /// <summary>
        /// Built in step 0 of the state machine; stop reads it from the caller's thread to abort a
        /// running command.
        /// </summary>
        private upgrade_tool.boot_protocol.x1500_boot_command boot_cmd = null;
        /// <summary>
        /// Set by stop and polled by both the connect loop and the state machine loop.
        /// </summary>
        bool b_quit = false;
        /// <summary>
        /// Probes the mode. It sends five 0x18 and five 0x3 bytes, waits 500 ms, clears the receive
        /// buffer, then sends ten 0x1b bytes. It needs one byte within 100 ms, which is discarded,
        /// and then a 4-byte read within 1000 ms. In that second read the first byte that is 0x15
        /// or 0x1b decides the result, so {0x1b, 0x15, ...} gives stage 1. No reply gives
        /// mode_no_connect; neither byte gives mode_unknown.
        /// </summary>
        private device_mode_t boot_entry_test_esc(System.IO.Ports.SerialPort port)
        {
            port_io pi;
            byte[] esc_vector = new byte[10];
            byte[] recd_buff;
            for (int i = 0; i < esc_vector.Length; i++)
                esc_vector[i] = 0x1b;
            byte[] jump_bytes = new byte[10];
            for (int i = 0; i < jump_bytes.Length; i++)
            {
                if (i < 5)
                    jump_bytes[i] = 0x18;
                else
                    jump_bytes[i] = 0x3;
            }
            pi = new port_io(port);
            pi.write_bytes(jump_bytes, 0, jump_bytes.Length);
            System.Threading.Thread.Sleep(500);
            // Clearing here keeps replies to the first sequence from being read as the answer to
            // the 0x1b probe.
            pi.recv_buff_clear();
            pi.write_bytes(esc_vector, 0, esc_vector.Length);
            recd_buff = pi.read_time_out(1, 100);
            if (recd_buff == null)
                return device_mode_t.mode_no_connect;
            recd_buff = pi.read_time_out(4, 1000);
            if (recd_buff == null)
                return device_mode_t.mode_no_connect;
            for (int i = 0; i < recd_buff.Length; i++)
            {
                if (recd_buff[i] == 0x15)
                {
                    Console.WriteLine("in app mode");
                    return device_mode_t.mode_app;
                }
                else if (recd_buff[i] == 0x1b)
                {

                    Console.WriteLine("in boot mode");
                    return device_mode_t.mode_boot_stage_1;
                }
            }
            return device_mode_t.mode_unknown;
        }
        private bool boot_stage_1_entry_shell(System.IO.Ports.SerialPort serial_port)
        {
            port_io pi;
            byte[] rev_bytes;
            // Ten 0x1b bytes come first, followed at offset 10 by the ASCII command line and
            // password line.
            byte[] cmd_bytes = System.Text.Encoding.ASCII.GetBytes("AA5555AANNRR\r\n<BOOT_SHELL_PASSWORD>\r\n");
            byte[] send_passwd_buff = new byte[10 + cmd_bytes.Length];
            for (int i = 0; i < send_passwd_buff.Length; i++)
                send_passwd_buff[i] = 0x1b;
            System.Buffer.BlockCopy(cmd_bytes, 0, send_passwd_buff, 10, cmd_bytes.Length);
            pi = new port_io(serial_port);
            pi.recv_buff_clear();
            pi.write_bytes(send_passwd_buff, 0, send_passwd_buff.Length);
            // Reads line by line with a 1 s timeout per line; a timeout ends with false, and lines
            // matching nothing are printed and skipped.
            while (true)
            {
                rev_bytes = pi.read_line_time_out(1000);
                if (rev_bytes == null)
                    return false;
                String rev_string = System.Text.Encoding.ASCII.GetString(rev_bytes);
                Console.WriteLine(rev_string);
                // The password prompt is only echoed; the loop keeps reading.
                if (rev_string.Contains(">. pass:\r\n"))
                {
                    Console.WriteLine(rev_string);
                }
                // A "Command Error:" line is also taken as having reached the shell, the same as
                // "Welcome".
                if (rev_string.Contains("Command Error:"))
                {
                    return true;
                }
                if (rev_string.Contains("Welcome"))
                {
                    return true;
                }
            }
        }
        private bool switch_app_to_boot(System.IO.Ports.SerialPort serial_port)
        {
            // Asks the device's app-side protocol to enter boot mode and passes its result
            // through.
            crown_protocol.protocol crown_proto = new crown_protocol.protocol(serial_port);
            if (crown_proto.EnterBootMode())
                return true;
            else
                return false;
        }
        /// <summary>
        /// pnp_entry is not read here; the caller passes null. Stage 1 becomes
        /// mode_boot_stage_shell only if the password exchange succeeds, otherwise it stays stage
        /// 1. mode_app is returned unchanged after the reboot request, so the caller loops and
        /// probes again.
        /// </summary>
        protected override device_mode_t boot_entry(Helpers.PnPEntityInfo pnp_entry, System.IO.Ports.SerialPort ser_port)
        {
            device_mode_t current_device_mode;
            current_device_mode = boot_entry_test_esc(ser_port);
            switch (current_device_mode)
            {
                case device_mode_t.mode_boot_stage_1:
                    if (boot_stage_1_entry_shell(ser_port))
                        current_device_mode = device_mode_t.mode_boot_stage_shell;
                    else
                        break;
                    break;
                case device_mode_t.mode_boot_stage_shell:
                    break;
                case device_mode_t.mode_app:
                    if (switch_app_to_boot(ser_port))
                    {
                        // Closing the port makes the next pass of upgrade_thread_enter_boot reopen
                        // it, under the name resolved from the USB location if one is found, after
                        // the 2 s wait for the reboot.
                        CloseSerialFix();
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "*********set device to loading mode，reboot ing.......");
                        System.Threading.Thread.Sleep(2000);
                    }
                    break;
                case device_mode_t.mode_no_connect:
                case device_mode_t.mode_unknown:
                    crown_protocol.protocol crown_proto = new crown_protocol.protocol(ser_port);
                    // Sets a log level of 0x7f on a new protocol object over the same port; the
                    // mode returned is still no_connect or unknown.
                    crown_proto.SetLogLevel(0x7f);
                    break;
            }
            return current_device_mode;
        }

        /// <summary>
        /// The serial_port argument is not used; all work goes through m_serial. It ends when the
        /// shell is reached, when b_quit is set, or when fail_count reaches 20. Any pass that gets
        /// through boot_entry without reaching the shell resets fail_count to 0, so the loop gives
        /// up only after 19 consecutive passes that fail the port wait or throw. It returns
        /// mode_unknown if boot_entry was never reached.
        /// </summary>
        protected override device_mode_t upgrade_thread_enter_boot(ref SerialPort serial_port)
        {
            int fail_count = 0;
            String port_name_by_location= "";
            device_mode_t current_device_mode = device_mode_t.mode_unknown;
            while (!b_quit)
            {
                try
                {
                    fail_count++;
                    if (fail_count >= 20)
                    {
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, string.Format("Wait for devicec:{0:D}", fail_count));
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO,"*********upgrade failed......");
                        break;
                    }
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, string.Format("Wait for devicec:{0:D}", fail_count));
                    // If the device is gone, an open port is closed so it is reopened with fresh
                    // settings once the device comes back; each such pass sleeps 1 s.
                    if (!wait_port_state_ok(m_port_name, ref port_name_by_location))
                    {
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, string.Format("Wait for devicec:port not connect", fail_count));
                        if (m_serial.IsOpen)
                        {
                            Helpers.SerialFixStream.DisposeFix(m_serial, m_SerialStream);
                        }
                        System.Threading.Thread.Sleep(1000);
                        continue;
                    }

                    if (!m_serial.IsOpen)
                    {
                        // A name found through the USB location path wins over the configured
                        // name, so the device is followed by its location rather than its first
                        // COM name.
                        if (!string.IsNullOrEmpty(port_name_by_location))
                        {
                            m_serial.PortName = port_name_by_location;
                        }
                        else
                        {
                            m_serial.PortName = m_port_name;
                        }
                        
                        // 115200 baud, 8 data bits, no parity, one stop bit, and a 4 MiB write
                        // buffer (0x400000 = 4,194,304 bytes), all set before opening; the 3 s
                        // write timeout is set after opening.
                        m_serial.BaudRate = 115200;
                        m_serial.StopBits = System.IO.Ports.StopBits.One;
                        m_serial.DataBits = 8;
                        m_serial.Parity = System.IO.Ports.Parity.None;
                        m_serial.WriteBufferSize = 0x400000;
                        OpenSerialFix();
                        m_serial.WriteTimeout = 3000;
                    }
                    current_device_mode = boot_entry(null, m_serial);
                    if (device_mode_t.mode_boot_stage_shell == current_device_mode)
                        break;
                    else
                        fail_count = 0;
                }
                catch (Exception ex)
                {
                    // ThreadAbortException is rethrown so an abort ends the thread; any other
                    // exception is logged, and the loop tries again without sleeping.
                    if (ex.GetType() == typeof(ThreadAbortException))
                        throw ex;
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "Wait for devicec:failed" + ex.Message);
                }
            }
            return current_device_mode;
        }
        /// <summary>
        /// Reads the version from the bootloader; null means failure. The check passes when the
        /// package's PROJECT_code contains the device's project code as a substring, so a package
        /// code "P1,P2" accepts a device reporting "P2". On a mismatch the device is rebooted
        /// before returning false.
        /// </summary>
        protected override bool upgrade_test_project_code()
        {
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info");

            upgrade_tool.boot_protocol.boot_version_data dev_version = boot_cmd.do_cmd_version();
            if (dev_version == null)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:failed");
                return false;
            }

            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:" + dev_version.project_code);
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:" + dev_version.device_id);
            if (fw_file.FILE_BODY.PROJECT_code.Contains(dev_version.project_code))
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "read product info:verify success");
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
        protected override bool upgrade_trans_file()
        {
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:start");
            byte[] dest_md5 = boot_cmd.do_cmd_md5_sum(fw_file.SRC_BYTES.Length);

            // Sends the whole image; if it fails, the method returns false without rebooting the
            // device.
            if (boot_cmd.do_cmd_fwload(fw_file.SRC_BYTES))
            {
                System.Console.WriteLine("fw file load success..\r\n");
            }
            else
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:failed");
                return false;
            }
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:finish");

            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data：get check sum");
            // The device hashes SRC_BYTES.Length bytes of what it received; md5_test needs both
            // digests to be 16 bytes and identical.
            dest_md5 = boot_cmd.do_cmd_md5_sum(fw_file.SRC_BYTES.Length);
            byte[] src_md5 = md5_calc(fw_file.SRC_BYTES);
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:device check  sum:");
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, BitConverter.ToString(dest_md5));
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:source check sum:");
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, BitConverter.ToString(src_md5));
            if (md5_test(src_md5, dest_md5))
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data:check sum ok.......");
            }
            else
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data: check sum error");
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "*********upgrade failed.......");
                return false;
            }
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data:save start");
            // Flash is written only after the loaded image's hash matched.
            if (boot_cmd.do_cmd_write_flash())
            {
                System.Console.WriteLine("write flash success..\r\n");
            }
            else
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data:failed");
                return false;
            }
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data:finish");
                

            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data:get check sum");
            // A second hash after writing checks the stored data against the same local MD5.
            dest_md5 = boot_cmd.do_cmd_md5_sum(fw_file.SRC_BYTES.Length);
            src_md5 = md5_calc(fw_file.SRC_BYTES);
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data:device check sum");
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, BitConverter.ToString(dest_md5));
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data:source check sum");
            LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, BitConverter.ToString(src_md5));
            if (md5_test(src_md5, dest_md5))
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "save data: check sum ok");
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "*********upgrade success，restart device.......");

                // A failed reboot command is only logged; the upgrade still returns true because
                // the written data already matched.
                try
                {
                    boot_cmd.do_cmd_reboot();
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "send/recv reboot cmd error:"+ex.Message);
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "please restart the deivce manually");
                }

                return true;
            }
            else
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "transfer data: check sum failed:");
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "*********upgrade failed.........");
                return false;
            }
        }
        /// <summary>
        /// Uses a new SerialPort on each run and resets boot_cmd to null, so a stop before step 0
        /// doesn't abort an earlier run's command. If the shell isn't reached, it closes the port
        /// and reports cancel when b_quit is set, otherwise error. After that, each loop pass runs
        /// one step, so a stop between steps ends the run: 0 builds the command, 1 checks the
        /// project code, 2 transfers, 0xffff marks failure and 0xfffe success.
        /// </summary>
        private void x1500_upgrade_thread_main_inter()
        {
            device_mode_t device_mode = device_mode_t.mode_unknown;
            upgrade_result_t upgrade_res = upgrade_result_t.result_error;
            m_serial = new System.IO.Ports.SerialPort();
            boot_cmd = null;
            device_mode = upgrade_thread_enter_boot(ref m_serial);
            if (device_mode != device_mode_t.mode_boot_stage_shell)
            {
                try
                {
                    CloseSerialFix();
                }
                catch
                { 
                }
                thread_quit(b_quit ? upgrade_result_t.result_cancel : upgrade_res);
                return;
            }
            else
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "Wait for devicec ok");
            }

            System.Threading.Thread.Sleep(200);
            int thread_step = 0;
            try
            {
                while (!b_quit)
                {
                    switch (thread_step)
                    {
                        case 0:
                            boot_cmd = new upgrade_tool.boot_protocol.x1500_boot_command(new upgrade_tool.port_io(m_serial));
                            thread_step++;
                            break;
                        case 1:
                            if (!upgrade_test_project_code())
                            {
                                thread_step = 0xffff;
                            }
                            else
                                thread_step++;
                            break;

                        case 2:
                            if (upgrade_trans_file())
                            {
                                upgrade_res = upgrade_result_t.result_ok;
                                thread_step = 0xfffe;
                            }
                            else
                            {
                                thread_step = 0xffff;
                            }
                            break;
                        default:
                            break;
                    }
                    if (0xffff == thread_step)
                    {
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "exit upgrade");
                        break;
                    }
                    if (0xfffe == thread_step)
                    {
                        break;
                    }
                }

            }
            catch (Exception Ex)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "upgrade failed:" + Ex.Message);
            }
            finally
            {
                try
                {
                    CloseSerialFix();
                }
                catch
                {
                    System.Console.WriteLine("dispose excep.");
                }
                // A quit turns an error into cancel, but a finished success stays result_ok.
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
                // Raised from finally, so the caller is notified even after an exception.
                // upgrade_res stays result_error unless the transfer succeeded or was stopped.
                thread_quit(upgrade_res);
            }
        }
        /// <summary>
        /// Swallows any exception that escapes the inner method; ThreadAbortException returns at
        /// once, and the others end the thread without further logging.
        /// </summary>
        protected override void upgrade_thread_main()
        {
            try
            {
                x1500_upgrade_thread_main_inter();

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
        /// Called on the caller's thread through stop; it sets the quit flag first, then asks any
        /// existing boot command to abort.
        /// </summary>
        protected override void action_thread_abort(object sender, EventArgs e)
        {
            b_quit = true;
            if (boot_cmd != null)
            {
                boot_cmd.do_cmd_abort();
            }
        }

        public override bool start()
        {
            // Resets b_quit before Start so that an earlier stop doesn't cancel the new run at
            // once; it returns true once the thread is started.
            tThread = new Thread(upgrade_thread_main);
            if (tThread == null)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "Start Test error.");
            }
            tThread.Name = "upgrade";
            b_quit = false;
            tThread.Start();
            return true;
        }

        public override bool stop()
        {
            // Runs action_thread_abort synchronously with null EventArgs and returns without
            // waiting for the thread; the final result arrives later through thread_quit_event.
            Action<object, EventArgs> abort_action= new Action<object,EventArgs>(action_thread_abort);
            abort_action.Invoke(this, null);
            return true;
        }


    }
}
