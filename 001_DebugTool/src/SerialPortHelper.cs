/*
 * Lists serial ports by querying WMI for Plug and Play devices whose name contains "(COM" and
 * turns each name into a "COMn-full name" display string. ParserPortName recovers the bare port
 * name from such a string, so the list can be shown to users and the chosen entry mapped back to a
 * port. Both parsers return null for null input or input without the expected COM marker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using DebugTool;

namespace DebugTool
{
    class SerialPortHelper
    {
        /// <summary>
        /// Example: "USB Serial Port (COM3)" finds "(COM", steps past "(", keeps "COM3)", cuts at
        /// ")" to get "COM3", and returns "COM3-USB Serial Port (COM3)". Without a closing
        /// parenthesis the whole tail after "(" is kept.
        /// </summary>
        private static string FormatName(string str)
        {
            if (str == null)
            {
                return null;
            }
            int index = str.IndexOf("(COM");
            string strcom;
            if (index >= 0 && index + 1 < str.Length)
            {
                index++;
                strcom = str.Substring(index, str.Length - index);
            }
            else
            {
                return null;
            }
            index = strcom.IndexOf(")");
            if (index > 0)
            {
                strcom = strcom.Substring(0, index);
            }
            strcom += "-";
            strcom += str;
            return strcom;
        }

        /// <summary>
        /// Inverse of FormatName: "COM3-USB Serial Port (COM3)" is read from its first "COM" and
        /// cut before the first "-", giving "COM3". Input with no "-" after "COM" returns
        /// everything from "COM" onward.
        /// </summary>
        public static string ParserPortName(string str)
        {
            if (str == null)
            {
                return null;
            }
            int index = str.IndexOf("COM");
            string strcom;
            if (index >= 0 && index + 1 < str.Length)
            {
                strcom = str.Substring(index, str.Length - index);
            }
            else
            {
                return null;
            }
            index = strcom.IndexOf("-");
            if (index > 0)
            {
                strcom = strcom.Substring(0, index);
            }
            return strcom;
        }

        /// <summary>
        /// 获取串口列表
        /// </summary>
        public static string[] MulGetHardwareInfo()
        {
            List<string> strPort = new List<string>();
            string deviceName;
            string query = "select * from  Win32_PnPEntity";
            // Any exception, such as WMI being unavailable, returns null instead of a partial
            // list; no matching devices yields an empty array.
            try
            {
                ManagementObjectSearcher mulSearcher = new ManagementObjectSearcher(query);
                foreach (ManagementBaseObject item in mulSearcher.Get())
                {
                    // Skips devices without a name; only names containing "(COM" are formatted and
                    // kept.
                    if (item.Properties["name"].Value != null)
                    {
                        string name = item.Properties["name"].Value.ToString();
                        if (name != null && name.Contains("(COM"))
                        {
                            Console.WriteLine(name);
                            deviceName = FormatName(name);
                            if (deviceName != null)
                            {
                                strPort.Add(deviceName);
                            }
                        }
                    }
                }
                mulSearcher.Dispose();
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
                return null;
            }
            return strPort?.ToArray();
        }
    
    }
}
