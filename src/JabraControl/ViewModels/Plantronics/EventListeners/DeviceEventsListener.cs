/*
 * Turns button and mute events from the active Plantronics device into CallUpdateRequest values
 * passed to a handler supplied at construction. Hook drops any previous subscriptions, fetches the
 * session's active device and subscribes to its device and device listener events; the finalizer
 * calls Unhook. IsRinging is set from outside and decides whether a talk button press means
 * answering or hanging up. The constructor taking only a session hooks at once but sets no
 * handler, so that instance raises no requests.
 */
using Taldaro.Engage.ViewModels.AppService;
using Interop.Plantronics;
using Serilog;
using System;

namespace Taldaro.Engage.JabraControl.ViewModels.Plantronics.EventListeners
{
    internal partial class DeviceEventsListener
    {
        /// <summary>
        /// The active device fetched by the latest Hook; null when none was available.
        /// </summary>
        private COMDevice device = null;
        private ICOMDeviceEvents_Event deviceEvents;
        private ICOMDeviceListenerEvents_Event deviceListenerEvents;
        /// <summary>
        /// Set by PlantronicsDeviceManager.Ring and read only when a talk button is pressed.
        /// </summary>
        public bool IsRinging = false;
        /// <summary>
        /// Holds the handler passed to the constructor; it stays null for the other two
        /// constructors, and every raise uses ?. so it is skipped when null.
        /// </summary>
        private event EventHandler<CallUpdateRequest> callUpdateHandler;

        public DeviceEventsListener()
        {

        }

        public DeviceEventsListener(EventHandler<CallUpdateRequest> callUpdateHandler)
        {
            this.callUpdateHandler = callUpdateHandler;
        }

        public DeviceEventsListener(COMSession session)
        {
            Hook(session);
        }

        ~DeviceEventsListener()
        {
            Unhook();
        }

        /// <summary>
        /// Unhook runs first, so calling Hook again after a device change does not leave handlers
        /// on the previous device. Exceptions, including from GetActiveDevice, are logged and leave
        /// the listener without new subscriptions.
        /// </summary>
        public void Hook(COMSession session)
        {
            try
            {
                Unhook();
                device = session.GetActiveDevice();
                if (device != null)
                {
                    HookToDeviceEvents();
                    HookToDeviceListenerEvents();
                }
                else
                {
                    Log.Debug("Unable to retrieve active Plantronics device for device events listener");
                }
            }
            catch (Exception e)
            {
                Log.Error("Unable to retrieve/hook to active Plantronics device for device events listener: {0}", e.Message);
            }
        }

        private void OnButtonPressed(COMDeviceEventArgs args)
        {
            Log.Debug("Plantronics device event, button pressed: {0}", args.ButtonPressed.ToString());

            switch (args.ButtonPressed)
            {
                case DeviceHeadsetButton.HeadsetButton_OffHook:
                    callUpdateHandler?.Invoke(this, CallUpdateRequest.OffHook);
                    break;
                case DeviceHeadsetButton.HeadsetButton_OnHook:
                    callUpdateHandler?.Invoke(this, CallUpdateRequest.OnHook);
                    break;
                case DeviceHeadsetButton.HeadsetButton_Talk:
                    // While ringing, talk answers the call as OffHook; otherwise it reports
                    // OnHook, so talk during an active call ends it.
                    if (IsRinging)
                    {
                        // Treat as Off Hook when the device is in ringing state
                        callUpdateHandler?.Invoke(this, CallUpdateRequest.OffHook);
                    }
                    else
                    {
                        callUpdateHandler?.Invoke(this, CallUpdateRequest.OnHook);
                    }
                    break;
                case DeviceHeadsetButton.HeadsetButton_Reject:
                    callUpdateHandler?.Invoke(this, CallUpdateRequest.RejectCall);
                    break;
                case DeviceHeadsetButton.HeadsetButton_Flash:
                    // Handle flash the same way as OnHold
                    callUpdateHandler?.Invoke(this, CallUpdateRequest.OnHold);
                    break;
                // The smart button and any button not listed raise nothing; only the log line
                // above runs.
                case DeviceHeadsetButton.HeadsetButton_Smart:
                    break;
            }
        }

        private void OnMuteStateChanged(COMDeviceEventArgs args)
        {
            Log.Debug("Plantronics device event, mute state changed: {0}", args.mute);
            // The event's mute flag maps directly: true gives MuteOn, false gives MuteOff.
            callUpdateHandler?.Invoke(this, args.mute ? CallUpdateRequest.MuteOn : CallUpdateRequest.MuteOff);
        }

        private void BaseEvents_OnBaseEventReceived(COMBaseEventArgs args)
        {
            Log.Debug("Plantronics base event: {0}", args.EventType.ToString());
        }

        /// <summary>
        /// Handles events from the base station; only base button presses are acted on, and other
        /// event types are just logged.
        /// </summary>
        private void DeviceListenerEventHandler(COMDeviceListenerEventArgs args)
        {
            if (args.DeviceEventType == COMDeviceEventType.DeviceEventType_BaseButtonPressed)
            {
                // The three talk buttons on the base follow the same ringing rule as the headset
                // talk button.
                if (args.BaseButton == DeviceBaseButton.BaseButton_VoipTalk ||
                    args.BaseButton == DeviceBaseButton.BaseButton_PstnTalk ||
                    args.BaseButton == DeviceBaseButton.BaseButton_MobileTalk)
                {
                    if (IsRinging)
                    {
                        // Treat as Off Hook when the device is in ringing state
                        callUpdateHandler?.Invoke(this, CallUpdateRequest.OffHook);
                    }
                    else
                    {
                        callUpdateHandler?.Invoke(this, CallUpdateRequest.OnHook);
                    }
                }
                else if (args.BaseButton == DeviceBaseButton.BaseButton_DialPad)
                {
                    // Dialpad digits
                    // BaseButton:  DialPad
                    // DialedKey: E.g. "0" - "9" in ASCII (numbers from dialpad), * = 10, # = 11
                    Log.Debug("Plantronics device listener, base button pressed: {0}, dialed key: {1}", args.BaseButton, args.DialedKey);
                }
                else
                {
                    Log.Debug("Plantronics device listener, base button pressed: {0}", args.BaseButton);
                }
            }
            else
            {
                Log.Debug("Plantronics device listener event");
            }
        }
    }
}
