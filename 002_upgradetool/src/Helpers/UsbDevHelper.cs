using System;
using System.Management;

namespace Helpers
{
    class UsbDevHelper
    {
        /// <summary>
        /// Finds the Plug and Play device (WMI Win32_PnPEntity) whose name ends with the port in
        /// parentheses, e.g. "USB Serial Port (COM3)" for "COM3"; a bare "COM1" would also match
        /// the end of "COM11". Returns null when there is none.
        /// </summary>
        public static PnPEntityInfo SerialPortPnpEntryInfo(string port_name)
        {
            string str_port_name = string.Format("({0})", port_name);
            PnPEntityInfo info = null;

            ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from  Win32_PnPEntity");
            ManagementObjectCollection queryCollection = searcher.Get();
            foreach (ManagementBaseObject m in queryCollection)
            {
                object deviceName = m.Properties["Name"].Value;
                if (deviceName == null || !deviceName.ToString().EndsWith(str_port_name))
                {
                    continue;
                }
                info = new PnPEntityInfo();
                info.Name = deviceName.ToString();
                info.PNPDeviceID = property_string(m, "PNPDeviceID");
                info.Description = property_string(m, "Description");
                info.Service = property_string(m, "Service");
                info.Status = property_string(m, "Status");
                Guid.TryParse(property_string(m, "ClassGuid"), out info.ClassGuid);
                break;
            }
            searcher.Dispose();
            return info;
        }

        private static string property_string(ManagementBaseObject m, string name)
        {
            object value = m.Properties[name].Value;
            return (value == null) ? null : value.ToString();
        }
    }
}
