/*
 * Logs call-state and device-state changes raised by the Plantronics session manager. The
 * constructor stores the event source and subscribes at once, and Unhook removes both handlers
 * from that stored source. Neither handler changes any state or raises call requests.
 */
using Interop.Plantronics;
using Serilog;

namespace Taldaro.Engage.JabraControl.ViewModels.Plantronics.EventListeners
{
    internal class SessionManagerEventsListener
    {
        private ICOMSessionManagerEvents_Event sessionManagerEvents;

        public SessionManagerEventsListener(ICOMSessionManagerEvents_Event sessionManagerEvents)
        {
            this.sessionManagerEvents = sessionManagerEvents;
            sessionManagerEvents.onCallStateChanged += OnCallStateChanged;
            sessionManagerEvents.onDeviceStateChanged += OnDeviceStateChanged;
        }

        public void Unhook()
        {
            sessionManagerEvents.onCallStateChanged -= OnCallStateChanged;
            sessionManagerEvents.onDeviceStateChanged -= OnDeviceStateChanged;
        }

        private void OnCallStateChanged(COMCallEventArgs callEventArgs)
        {
            Log.Debug("Plantronics session manager event, call state changed: {0}", callEventArgs.CallState.ToString());
        }

        private void OnDeviceStateChanged(COMStateDeviceEventArgs deviceEventArgs)
        {
            Log.Debug("Plantronics session manager event, device state changed: {0}", deviceEventArgs.DeviceState.ToString());
        }
    }
}
