// Stand-in for the outside library welretor_usb.wdk_usb (device lookup by class, VID/PID and
// serial port name), written from its callers (UpgradeThreadBase, upgrade_tool_main) on
// System.Management's Win32_PnPEntity: on Windows through WMI, elsewhere through the WMI
// stand-in in stubs/System.Management.
using System;
using System.Collections.Generic;
using System.Management;
using System.Text.RegularExpressions;

namespace welretor_usb.wdk_usb
{
    public struct HIDD_VIDPID
    {
        public string Name;
        public Guid ClassGuid;
        public string PNPDeviceID;
        public UInt16 VendorID;
        public UInt16 ProductID;
        /// <summary>Identifies the physical device behind a port name: here its PNPDeviceID.</summary>
        public string LocationPaths;

        public static readonly HIDD_VIDPID Empty = new HIDD_VIDPID();
    }

    public static class USB
    {
        /// <summary>
        /// Every PnP device whose ClassGuid equals each argument that is not Guid.Empty (Guid.Empty
        /// matches any class). VendorID/ProductID come from VID_xxxx / PID_xxxx in PNPDeviceID when
        /// it holds them, else stay 0.
        /// </summary>
        public static HIDD_VIDPID[] WhoVidPid(Guid ClassGuid, Guid ClassGuid2)
        {
            List<HIDD_VIDPID> devices = new List<HIDD_VIDPID>();
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("select * from Win32_PnPEntity"))
            {
                foreach (ManagementBaseObject mo in searcher.Get())
                {
                    HIDD_VIDPID hv = HIDD_VIDPID.Empty;
                    hv.Name = mo["Name"] as string ?? "";
                    hv.PNPDeviceID = mo["PNPDeviceID"] as string ?? "";
                    Guid.TryParse(mo["ClassGuid"] as string, out hv.ClassGuid);
                    if ((ClassGuid != Guid.Empty && hv.ClassGuid != ClassGuid) || (ClassGuid2 != Guid.Empty && hv.ClassGuid != ClassGuid2))
                        continue;
                    Match m = Regex.Match(hv.PNPDeviceID, @"VID_([0-9A-F]{4}).*PID_([0-9A-F]{4})", RegexOptions.IgnoreCase);
                    if (m.Success)
                    {
                        hv.VendorID = Convert.ToUInt16(m.Groups[1].Value, 16);
                        hv.ProductID = Convert.ToUInt16(m.Groups[2].Value, 16);
                    }
                    hv.LocationPaths = hv.PNPDeviceID;
                    devices.Add(hv);
                }
            }
            return devices.ToArray();
        }

        /// <summary>The devices of WhoVidPid that are serial ports: their Name ends with "(COMn)".</summary>
        public static HIDD_VIDPID[] who_serial_ports(Guid ClassGuid, Guid ClassGuid2)
        {
            return Array.FindAll(WhoVidPid(ClassGuid, ClassGuid2), hv => Regex.IsMatch(hv.Name, @"\(COM[0-9]+\)$"));
        }

        /// <summary>
        /// The serial port named port_name (e.g. "COM7") among devices, or among who_serial_ports
        /// when devices is null. Gives HIDD_VIDPID.Empty when nothing matches.
        /// </summary>
        public static HIDD_VIDPID who_seiralport_by_portname(string port_name, HIDD_VIDPID[] devices)
        {
            foreach (HIDD_VIDPID hv in devices ?? who_serial_ports(Guid.Empty, Guid.Empty))
            {
                if (hv.Name.EndsWith("(" + port_name + ")", StringComparison.OrdinalIgnoreCase))
                    return hv;
            }
            return HIDD_VIDPID.Empty;
        }
    }
}
