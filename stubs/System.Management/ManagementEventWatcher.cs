// Stand-in for the framework's System.Management (WMI) event watching where it is missing.
// A watcher on __InstanceCreationEvent / __InstanceDeletionEvent of Win32_PnPEntity looks at
// the entity list (ManagementObjectSearcher.cs) every WITHIN interval on a background thread
// and raises EventArrived for each entity that appeared / went.
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;

namespace System.Management
{
    public class WqlEventQuery
    {
        public WqlEventQuery(string eventClassName, TimeSpan withinInterval, string condition)
        {
            EventClassName = eventClassName;
            WithinInterval = withinInterval;
            Condition = condition;
        }

        public string EventClassName { get; private set; }
        public TimeSpan WithinInterval { get; private set; }
        public string Condition { get; private set; }
    }

    public class EventArrivedEventArgs : EventArgs
    {
        internal EventArrivedEventArgs(ManagementBaseObject newEvent)
        {
            NewEvent = newEvent;
        }

        public ManagementBaseObject NewEvent { get; private set; }
    }

    public delegate void EventArrivedEventHandler(object sender, EventArrivedEventArgs e);

    /// <summary>
    /// Watches "TargetInstance isa 'Win32_PnPEntity'" for __InstanceCreationEvent or
    /// __InstanceDeletionEvent; any other query throws from Start().
    /// </summary>
    public class ManagementEventWatcher
    {
        private readonly WqlEventQuery query;

        public ManagementEventWatcher(WqlEventQuery query)
        {
            this.query = query;
        }

        public event EventArrivedEventHandler EventArrived;

        public void Start()
        {
            bool creation = query.EventClassName == "__InstanceCreationEvent";
            if (!creation && query.EventClassName != "__InstanceDeletionEvent"
                || !Regex.IsMatch(query.Condition ?? "", @"^\s*TargetInstance\s+isa\s+'Win32_PnPEntity'\s*$", RegexOptions.IgnoreCase))
                throw new NotSupportedException("WMI stand-in cannot watch: " + query.EventClassName + " where " + query.Condition);
            HashSet<string> known = Keys();
            Thread poller = new Thread(() =>
            {
                while (true)
                {
                    HashSet<string> now = Keys();
                    foreach (string key in creation ? now : known)
                    {
                        if ((creation ? known : now).Contains(key))
                            continue;
                        EventArrivedEventHandler handler = EventArrived;
                        if (handler != null)
                            handler(this, new EventArrivedEventArgs(new ManagementBaseObject(query.EventClassName, new Dictionary<string, object>())));
                    }
                    known = now;
                    Thread.Sleep(query.WithinInterval);
                }
            });
            poller.IsBackground = true;
            poller.Start();
        }

        /// <summary>One key per entity: its name and device id.</summary>
        private static HashSet<string> Keys()
        {
            HashSet<string> keys = new HashSet<string>();
            foreach (ManagementObject mo in PnPEntity.List())
                keys.Add(mo["Name"] + "|" + mo["PNPDeviceID"]);
            return keys;
        }
    }
}
