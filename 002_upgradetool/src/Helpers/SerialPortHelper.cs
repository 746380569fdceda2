/*
 * Finds serial ports on Windows by querying WMI for Plug and Play devices and taking the COM port
 * name out of each device's display name. MulGetHardwareInfo runs the query and passes each name
 * containing "(COM" to FormatName, which keeps the text between the opening parenthesis and the
 * closing bracket. ParserPortName makes a similar cut on strings of the form COMn-suffix.
 * PnPEntityInfo is a plain holder for device fields.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Management;
using System.Collections.Generic;

namespace Helpers
{
    class SerialPortHelper
    {
        /// <summary>
        /// Example: "USB Serial Port (COM3)" matches "(COM", steps past "(" to keep "COM3)", then
        /// cuts at ")" to give "COM3"; when no ")" follows, the rest of the string is returned.
        /// </summary>
        private static string FormatName(string str)
        { 
        if(str==null)
            return null;
            int pos=str.IndexOf("(COM");
            if (pos < 0||pos+1>=str.Length)
                return null;
            pos++;
            string subStr=str.Substring(pos,str.Length-pos);
            pos = subStr.IndexOf(")");
            if (pos > 0)
                subStr = subStr.Substring(0, pos);
            return subStr;
        }

        public static string ParserPortName(string str)
        {
            if (str == null)
                return null;
            int pos = str.IndexOf("COM");
            string subStr;
            if (pos < 0 || pos + 1 >= str.Length)
                return null;
            subStr = str.Substring(pos, str.Length - pos);
            // Cuts at the first "-" after COM, so "COM5-Device" gives "COM5"; without a "-"
            // everything from COM to the end is kept.
            pos = subStr.IndexOf("-");
            if (pos > 0)
            {
                subStr = subStr.Substring(0, pos);
            }
            return subStr;
        }

        public static string[] MulGetHardwareInfo()
        {
            List<string> ports = new List<string>();
            
            string selectQuery = "select * from  Win32_PnPEntity";
            
            try
            {
                //创建ManagementObjectSearcher类的一个实例
                ManagementObjectSearcher searcher =
                    new ManagementObjectSearcher(selectQuery);
                //执行查询
                ManagementObjectCollection queryCollection = searcher.Get();

                //输出每个ManagementObject的指定属性
                foreach (ManagementBaseObject m in queryCollection)
                {
                    object deviceName = m.Properties["name"].Value;
                    if (deviceName != null)
                    {
                        string str=deviceName.ToString();
                        if (str != null && str.Contains("(COM"))
                        {
                            Console.WriteLine(str);
                            string port = FormatName(str);
                            if(port!=null)
                                ports.Add(port);
                        }
                    }
                }
                searcher.Dispose();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                // Any failure in the WMI query or its loop yields null rather than an empty array,
                // so callers have to handle both results.
                return null;
            }

            if(ports!=null)
                return ports.ToArray();
            return null;
        }

    }
    public class PnPEntityInfo
    {
        public string PNPDeviceID;
        public string Name;
        public string Description;
        public string Service;
        public string Status;
        public UInt16 VendorID;
        public UInt16 ProductID;
        public Guid ClassGuid;
        public string Location;
    }
}
