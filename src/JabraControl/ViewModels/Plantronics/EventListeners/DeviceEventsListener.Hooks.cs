/*
 * Subscribes this listener to a Plantronics device's headset, base and device-listener events and
 * unsubscribes it again. Both hook methods read the device field, which must be set before they
 * run; Unhook detaches from each source that was hooked and then clears every source and the
 * device.
 */
using Interop.Plantronics;
using Serilog;
using System;

namespace Taldaro.Engage.JabraControl.ViewModels.Plantronics.EventListeners
{
    internal partial class DeviceEventsListener
    {
        /// <summary>
        /// The device seen through its base-event interface, kept so that Unhook detaches from the
        /// same reference it hooked.
        /// </summary>
        private ICOMBaseEvents_Event baseEvents;

        /// <summary>
        /// Detaches every handler; it never throws, because the finalizer calls it too.
        /// </summary>
        public void Unhook()
        {
            try
            {
                if (deviceEvents != null)
                {
                    deviceEvents.onButtonPressed -= OnButtonPressed;
                    deviceEvents.onMuteStateChanged -= OnMuteStateChanged;
                }
                if (baseEvents != null)
                {
                    baseEvents.onBaseEventReceived -= BaseEvents_OnBaseEventReceived;
                }
                if (deviceListenerEvents != null)
                {
                    deviceListenerEvents.onBaseButtonPressed -= DeviceListenerEventHandler;
                }
            }
            catch (Exception e)
            {
                // If one removal throws, the removals after it in the try are skipped, and the
                // error is only logged.
                Log.Error("Unable to unhook from Plantronics device events: {0}", e.Message);
            }
            finally
            {
                deviceEvents = null;
                baseEvents = null;
                deviceListenerEvents = null;
                device = null;
            }
        }

        private void HookToDeviceEvents()
        {
            deviceEvents = (ICOMDeviceEvents_Event)device;
            deviceEvents.onButtonPressed += OnButtonPressed;
            deviceEvents.onMuteStateChanged += OnMuteStateChanged;

            // If this cast fails, the headset handlers added above stay attached, and deviceEvents
            // is already set so that Unhook can still remove them.
            baseEvents = (ICOMBaseEvents_Event)device;
            baseEvents.onBaseEventReceived += BaseEvents_OnBaseEventReceived;
        }

        private void HookToDeviceListenerEvents()
        {
            deviceListenerEvents = (ICOMDeviceListenerEvents_Event)device.DeviceListener;
            deviceListenerEvents.onBaseButtonPressed += DeviceListenerEventHandler;
        }
    }
}
