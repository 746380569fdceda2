// Stand-in for the outside library Splash.EZUSB (USB plug/unplug notification), written from
// its caller (upgrade_tool_main_Load) on System.Management: on Windows it watches WMI, elsewhere
// the WMI stand-in in stubs/System.Management.
using System;
using System.Management;

namespace Splash
{
    public class EZUSB
    {
        private ManagementEventWatcher insertWatcher;
        private ManagementEventWatcher removeWatcher;

        /// <summary>
        /// Calls usbInsertHandler when a device appears and usbRemoveHandler when one goes, looking
        /// every withinInterval. Returns whether watching started.
        /// </summary>
        public bool AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan withinInterval)
        {
            try
            {
                insertWatcher = new ManagementEventWatcher(new WqlEventQuery("__InstanceCreationEvent", withinInterval, "TargetInstance isa 'Win32_PnPEntity'"));
                insertWatcher.EventArrived += usbInsertHandler;
                insertWatcher.Start();
                removeWatcher = new ManagementEventWatcher(new WqlEventQuery("__InstanceDeletionEvent", withinInterval, "TargetInstance isa 'Win32_PnPEntity'"));
                removeWatcher.EventArrived += usbRemoveHandler;
                removeWatcher.Start();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
