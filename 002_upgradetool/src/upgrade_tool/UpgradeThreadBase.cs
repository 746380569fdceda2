/*
 * Shared machinery for a worker that upgrades device firmware over a serial port: subclasses
 * supply the boot entry, project-code check, file transfer and thread lifecycle, while this base
 * holds the serial port, the firmware file and a USB location path. Setting PORT_name finds the
 * USB device whose name ends in "(port)" and stores its location path. wait_port_state_ok later
 * maps that path back to whatever COM name the device has at that moment, falling back to a PnP
 * lookup of the original name. The MD5 helpers compare a local hash with one the device reports,
 * and thread_quit reports the outcome through thread_quit_event.
 */
using welretor_usb;
using System;
using System.IO.Ports;
using System.Windows.Forms;

namespace upgrade_tool
{
    internal abstract partial class UpgradeThreadBase
    {
        /// <summary>
        /// boot_entry implementations classify the device as one of these; in the X1500 worker only
        /// mode_boot_stage_shell lets the upgrade continue.
        /// </summary>
        public enum device_mode_t
        {
            mode_boot_stage_1,
            mode_boot_stage_shell,
            mode_app,
            mode_no_connect,
            mode_unknown,
        }
        /// <summary>
        /// Firmware package; the X1500 worker reads FILE_BODY.PROJECT_code and SRC_BYTES from it.
        /// </summary>
        protected firmware_file fw_file;
        public firmware_file FW_file{
            get
            {return fw_file;}
            set
            {fw_file = value;}
        }
        protected String m_port_name;
        public String PORT_name {
            get
            { 
                return m_port_name;
            }
            set
            {
                // The lookup runs on every set and before the name is stored; if it fails,
                // m_location_path is left empty.
                update_dev_location_by_portname(value);
                m_port_name = value;
            }
        }
        /// <summary>
        /// LocationPaths string of the matched USB device, compared for exact equality in
        /// get_portname_by_location; empty disables that lookup.
        /// </summary>
        private string m_location_path;
        /// <summary>
        /// thread_quit invokes this without a null check, so it must be assigned before a run ends.
        /// </summary>
        public UpgradeQuitEventHandler thread_quit_event;
        protected System.IO.Ports.SerialPort m_serial;
        /// <summary>
        /// Passed by ref to OpenFix, so opening the port can assign this stream; DisposeFix
        /// receives it together with m_serial.
        /// </summary>
        protected System.IO.Stream m_SerialStream;
        protected void OpenSerialFix()
        {
            Helpers.SerialFixStream.OpenFix(m_serial, ref m_SerialStream);
        }
        protected void CloseSerialFix()
        {
            Helpers.SerialFixStream.DisposeFix(m_serial, m_SerialStream);
        }

        protected abstract device_mode_t boot_entry(Helpers.PnPEntityInfo pnp_entry, System.IO.Ports.SerialPort ser_port);
        /// <summary>
        /// Creates a new MD5 instance on each call and hashes the whole array, giving a 16-byte
        /// digest.
        /// </summary>
        protected byte[] md5_calc(byte[] by_data)
        {
                System.Security.Cryptography.HashAlgorithm hashAlgorithm =  System.Security.Cryptography.MD5.Create();
                return hashAlgorithm.ComputeHash(by_data, 0, by_data.Length);
        }
        /// <summary>
        /// True only when both arrays are exactly 16 bytes long and match byte for byte; any other
        /// length gives false.
        /// </summary>
        protected bool md5_test(byte[] src, byte[] dest)
        {
            if (src.Length != dest.Length)
                return false;
            if (src.Length != 16)
                return false;
            for (int i = 0; i < 16; i++)
                if (src[i] != dest[i])
                    return false;
            return true;
        }

        protected abstract bool upgrade_test_project_code();
        protected abstract bool upgrade_trans_file();
        protected void thread_quit(upgrade_result_t e_result)
        {
            // Wraps the result in ThreadQuitEventArgs with this worker as the sender.
            thread_quit_event(this, new ThreadQuitEventArgs(e_result)); 
        }
        private bool switch_app_to_boot(System.IO.Ports.SerialPort serial_port)
        {
            crown_protocol.protocol crown_proto = new crown_protocol.protocol(serial_port);
            if (crown_proto.EnterBootMode())
                return true;
            else
                return false;
        }
        /// <summary>
        /// Returns true when the device is present. new_port_name is set only if the location
        /// lookup gives a name longer than 3 characters (for example "COM7"). A true result with an
        /// empty new_port_name means the device was found under the original port_name through PnP.
        /// Exceptions are logged and give false.
        /// </summary>
        protected bool wait_port_state_ok(String port_name,ref string new_port_name)
        {
            try
            {
                new_port_name = "";
                new_port_name = get_portname_by_location();
                if (!string.IsNullOrEmpty(new_port_name)&&(new_port_name.Length>3))
                {
                    return true;
                }
                // Cleared again because get_portname_by_location can return "" or null, and
                // callers test this value with IsNullOrEmpty.
                new_port_name = "";
                Helpers.PnPEntityInfo pnp_entry = Helpers.UsbDevHelper.SerialPortPnpEntryInfo(port_name);
                if (pnp_entry != null)
                {
                    Console.WriteLine("wait ok.");
                    return true;
                }
                else
                {
                    Console.WriteLine("no device");
                }
                
            }
            catch(Exception ex)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "[Wait Port connect]->Error:" + ex.Message);
            }

            return false;
        }
        /// <summary>
        /// Builds "(COM7)" from "COM7" and takes the first device whose Name ends with it. The
        /// parentheses keep "(COM1)" from matching a name ending in "(COM11)".
        /// </summary>
        protected void update_dev_location_by_portname(String port_name)
        {
            try
            {
                // Cleared first so that a failed or thrown lookup never leaves an older device's
                // path behind.
                m_location_path = "";
                if (string.IsNullOrEmpty(port_name))
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "[GET USB POS]->FAILED:PortName Empty");
                    return;
                }
                String str_port_name = string.Format("({0:G})",port_name);
                welretor_usb.wdk_usb.HIDD_VIDPID[] return_device_info = null;
                return_device_info = welretor_usb.wdk_usb.USB.WhoVidPid(Guid.Empty, Guid.Empty);
                if (return_device_info == null)
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "[GET USB POS]->FAILED:Devlist Empty");
                    return;
                }
                foreach (welretor_usb.wdk_usb.HIDD_VIDPID hv in return_device_info)
                {
                    if (hv.Name.EndsWith(str_port_name))
                    {


                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "[GET USB POS]:" + port_name);
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "[GET USB POS]:->Name::" + hv.Name);
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "[GET USB POS]:->ClassGuid::" + hv.ClassGuid);
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, string.Format("[GET USB POS]:->PNPDeviceID::{0:G}", hv.PNPDeviceID));
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, string.Format("[GET USB POS]:->ProductID::{0:X4}", hv.ProductID));
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, string.Format("[GET USB POS]:->VendorID::{0:X4}", hv.VendorID));
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "[GET USB POS]:->LocationPaths::" + hv.LocationPaths);
                        // Only LocationPaths is kept; the other fields are logged for diagnosis.
                        m_location_path = hv.LocationPaths;
                        return;
                    }
                }
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, "[GET USB POS]:not find");

            }
            catch (Exception ex)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_INFO, string.Format("[GET USB POS]:ERROR-->{0:G}", ex.Message));
            }
        }
        /// <summary>
        /// Returns null when no location is stored, no device has that exact path, or its name
        /// holds no "(COMn)"; returns "" when the serial-port list can't be read.
        /// </summary>
        protected String get_portname_by_location()
        {
            welretor_usb.wdk_usb.HIDD_VIDPID[] return_device_info = null;
            welretor_usb.wdk_usb.HIDD_VIDPID temp_device = welretor_usb.wdk_usb.HIDD_VIDPID.Empty;
            System.Text.RegularExpressions.Match m;
            bool found_device = false;
            try
            {
                if (string.IsNullOrEmpty(m_location_path)) 
                {
                    return null;
                }
                // Lists serial-port devices here, while update_dev_location_by_portname uses
                // WhoVidPid; the two lists are joined only through LocationPaths.
                return_device_info = welretor_usb.wdk_usb.USB.who_serial_ports(Guid.Empty, Guid.Empty);
                if (return_device_info == null)
                {
                    LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "[USB_POS_2_PORT]GetPort Failed");
                    return "";
                }
                temp_device.PNPDeviceID = "";
                foreach (welretor_usb.wdk_usb.HIDD_VIDPID hv in return_device_info)
                {
                    if (hv.LocationPaths == m_location_path)
                    {
                        temp_device = hv;
                        found_device = true;
                        break;
                    }
                }
                if (found_device)
                {
                    // For a name such as "USB Serial Device (COM7)" this matches "(COM7)".
                    m = System.Text.RegularExpressions.Regex.Match(temp_device.Name, @"\(COM[0-9]+\)");
                    if (m.Success)
                    {
                        LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "[USB_POS_2_PORT]GetPortName:"+m.ToString());
                        // Drops the surrounding parentheses: "(COM7)" has length 6, so
                        // Substring(1, 4) gives "COM7".
                        return m.ToString().Substring(1, m.ToString().Length - 2);
                    }
                }
                 
            }
            catch (Exception ex)
            {
                LogHelper.WriteLogWithLvl(LogHelper.LOG_LEVEL.LOG_LEVEL_ERROR, "[USB_POS_2_PORT]ERROR:" + ex.ToString());
            }
            return null;
        }
        protected abstract void upgrade_thread_main();
        protected abstract device_mode_t upgrade_thread_enter_boot(ref System.IO.Ports.SerialPort serial_port);
        protected abstract void action_thread_abort(object sender, System.EventArgs e);
        public abstract bool start();
        public abstract bool stop();
    }
}
