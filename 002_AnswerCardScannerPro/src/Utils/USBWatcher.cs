/*
 * Attaches handlers, through one shared instance, to WMI creation and deletion events of
 * Win32_USBControllerDevice, which occur as USB devices are attached and removed. Handlers are
 * raised on a thread other than the caller's, so code touching the UI must marshal back to it.
 */
using System;
using System.Management;
using Quanevel.Common.Utility.Logger;

namespace AnswerCardScannerPro.Utils
{
    /// <summary>
    /// USB插拔监听：WMI events for USB devices that arrive or leave.
    /// </summary>
    public class USBWatcher
    {
        private static readonly USBWatcher instance = new USBWatcher();
        private ManagementEventWatcher insertWatcher;
        private ManagementEventWatcher removeWatcher;

        private USBWatcher()
        {
        }

        public static USBWatcher GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// within is how often WMI polls for the change.
        /// </summary>
        public bool AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan within)
        {
            try
            {
                var scope = new ManagementScope("root\\CIMV2");
                // Enables the caller's privileges for the WMI connection, which some queries need.
                scope.Options.EnablePrivileges = true;
                // A null handler skips that watcher, so a caller can watch only insertions or only
                // removals.
                if (usbInsertHandler != null)
                {
                    // within becomes the WQL WITHIN polling interval: with 3 seconds, WMI checks
                    // for new instances every 3 seconds, so an event can arrive up to that much
                    // after the device changes.
                    insertWatcher = new ManagementEventWatcher(scope, new WqlEventQuery("__InstanceCreationEvent", within, "TargetInstance ISA 'Win32_USBControllerDevice'"));
                    insertWatcher.EventArrived += usbInsertHandler;
                    insertWatcher.Start();
                }
                if (usbRemoveHandler != null)
                {
                    removeWatcher = new ManagementEventWatcher(scope, new WqlEventQuery("__InstanceDeletionEvent", within, "TargetInstance ISA 'Win32_USBControllerDevice'"));
                    removeWatcher.EventArrived += usbRemoveHandler;
                    removeWatcher.Start();
                }
                return true;
            }
            catch (Exception ex)
            {
                // False is returned only after a WMI error from setting up either watcher has been
                // logged.
                Log.Error(ex, "", "1");
                return false;
            }
        }
    }
}
