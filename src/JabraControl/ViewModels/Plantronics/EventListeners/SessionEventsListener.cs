/*
 * Subscribes to the call-requested and call-state events of a Plantronics session and only logs
 * them. The session is cast to its event interface in the constructor, so the subscription starts
 * immediately, and Unhook removes both handlers from that same object.
 */
using Interop.Plantronics;
using Serilog;

namespace Taldaro.Engage.JabraControl.ViewModels.Plantronics.EventListeners
{
    internal class SessionEventsListener
    {
        private ICOMCallEvents_Event callEvents = null;

        public SessionEventsListener(COMSession session)
        {
            callEvents = (ICOMCallEvents_Event)session;
            callEvents.onCallRequested += OnCallRequested;
            callEvents.onCallStateChanged += OnCallStateChanged;
        }

        public void Unhook()
        {
            callEvents.onCallRequested -= OnCallRequested;
            callEvents.onCallStateChanged -= OnCallStateChanged;
        }

        private void OnCallRequested(COMCallRequestEventArgs callRequestedEventArgs)
        {
            Log.Debug("Received Plantronics call request from: {0}, id: {1}", callRequestedEventArgs.contact.Name, callRequestedEventArgs.contact.Id);
        }

        private void OnCallStateChanged(COMCallEventArgs callEventArgs)
        {
            Log.Debug("Plantronics call state changed: {0}", callEventArgs.CallState.ToString());
        }
    }
}
