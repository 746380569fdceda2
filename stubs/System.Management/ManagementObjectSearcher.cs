// Stand-in for the framework's System.Management (WMI) where it is missing: Mono's own
// throws NotImplementedException. Built and referenced only when not on Windows.
// Win32_PnPEntity: Mono's SerialPort opens "COM7" as the file ./COM7, so each entry named
// COM<digits> in the current folder whose target exists is one serial device entity.
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace System.Management
{
    public class ManagementPath
    {
        internal ManagementPath(string className)
        {
            ClassName = className;
        }

        public string ClassName { get; private set; }
    }

    public class PropertyData
    {
        internal PropertyData(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public class PropertyDataCollection
    {
        private readonly Dictionary<string, object> props;

        internal PropertyDataCollection(Dictionary<string, object> props)
        {
            this.props = props;
        }

        /// <summary>Property names are case-insensitive, as WMI's are; an unknown name throws.</summary>
        public PropertyData this[string propertyName]
        {
            get
            {
                object value;
                if (!props.TryGetValue(propertyName, out value))
                    throw new ArgumentException("Not found: " + propertyName);
                return new PropertyData(propertyName, value);
            }
        }
    }

    public class ManagementBaseObject
    {
        private readonly Dictionary<string, object> props;

        internal ManagementBaseObject(string className, Dictionary<string, object> props)
        {
            ClassPath = new ManagementPath(className);
            this.props = new Dictionary<string, object>(props, StringComparer.OrdinalIgnoreCase);
        }

        public ManagementPath ClassPath { get; private set; }

        public PropertyDataCollection Properties
        {
            get { return new PropertyDataCollection(props); }
        }

        public object this[string propertyName]
        {
            get { return Properties[propertyName].Value; }
        }
    }

    public class ManagementObject : ManagementBaseObject
    {
        internal ManagementObject(string className, Dictionary<string, object> props)
            : base(className, props)
        {
        }
    }

    public class ManagementObjectCollection : IEnumerable, IDisposable
    {
        private readonly List<ManagementObject> items;

        internal ManagementObjectCollection(List<ManagementObject> items)
        {
            this.items = items;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return items.GetEnumerator();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>
    /// Answers "select * from Win32_PnPEntity", the one query the callers make. Any other query
    /// throws from Get().
    /// </summary>
    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string queryString;

        public ManagementObjectSearcher(string queryString)
        {
            this.queryString = queryString;
        }

        public ManagementObjectCollection Get()
        {
            if (!Regex.IsMatch(queryString, @"^\s*select\s+\*\s+from\s+Win32_PnPEntity\s*$", RegexOptions.IgnoreCase))
                throw new NotSupportedException("WMI stand-in cannot answer: " + queryString);
            return new ManagementObjectCollection(PnPEntity.List());
        }

        public void Dispose()
        {
        }
    }

    /// <summary>The serial device entries of the current folder as Win32_PnPEntity objects.</summary>
    internal static class PnPEntity
    {
        // The standard setup class of serial and parallel ports.
        private const string PortsClassGuid = "{4d36e978-e325-11ce-bfc1-08002be10318}";

        [DllImport("libc")]
        private static extern IntPtr realpath(string path, IntPtr resolved);

        [DllImport("libc")]
        private static extern void free(IntPtr ptr);

        /// <summary>The path with every link followed, or null when it leads nowhere.</summary>
        private static string RealPath(string path)
        {
            IntPtr p = realpath(path, IntPtr.Zero);
            if (p == IntPtr.Zero)
                return null;
            string s = Marshal.PtrToStringAnsi(p);
            free(p);
            return s;
        }

        internal static List<ManagementObject> List()
        {
            List<ManagementObject> list = new List<ManagementObject>();
            foreach (string entry in Directory.GetFileSystemEntries(Directory.GetCurrentDirectory()))
            {
                string port = Path.GetFileName(entry);
                string target = RealPath(entry);
                // A link whose target is gone is a device that is not present.
                if (!Regex.IsMatch(port, "^COM[0-9]+$") || target == null)
                    continue;
                string pnpDeviceId = "TTY\\" + target;
                string description = "Serial Port";
                string service = target.StartsWith("/dev/pts/") ? "pty" : "tty";
                // A tty on a bus (e.g. a USB adapter) has a device folder in sysfs with its
                // driver; its USB device above it holds the vendor and product ids.
                string device = RealPath("/sys/class/tty/" + Path.GetFileName(target) + "/device");
                if (device != null)
                {
                    string driver = RealPath(device + "/driver");
                    if (driver != null)
                        service = Path.GetFileName(driver);
                    for (string dir = device; !string.IsNullOrEmpty(dir) && dir != "/"; dir = Path.GetDirectoryName(dir))
                    {
                        if (File.Exists(dir + "/idVendor"))
                        {
                            pnpDeviceId = string.Format("USB\\VID_{0}&PID_{1}\\{2}",
                                File.ReadAllText(dir + "/idVendor").Trim().ToUpper(),
                                File.ReadAllText(dir + "/idProduct").Trim().ToUpper(),
                                Path.GetFileName(dir));
                            description = "USB Serial Port";
                            break;
                        }
                    }
                }
                Dictionary<string, object> props = new Dictionary<string, object>();
                props["Name"] = description + " (" + port + ")";
                props["PNPDeviceID"] = pnpDeviceId;
                props["Description"] = description;
                props["Service"] = service;
                props["Status"] = "OK";
                props["ClassGuid"] = PortsClassGuid;
                list.Add(new ManagementObject("Win32_PnPEntity", props));
            }
            return list;
        }
    }
}
