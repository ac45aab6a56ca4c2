/*
 * Controls a Plantronics headset through the COM session API as a single shared instance, offering
 * the same Ring, Mute and OffHook calls and AppServiceRequest event as JabraDeviceManager.
 * Outgoing state goes through CommandFactory commands executed against the session, while incoming
 * button presses come back through the listener objects. A device-state change from the session
 * manager detaches the current device and attaches whatever device the session now reports as
 * active. Reset rebuilds the whole connection when the cached device is gone or no longer answers.
 */
using Taldaro.Engage.JabraControl.ViewModels.Plantronics.Commands;
using Taldaro.Engage.JabraControl.ViewModels.Plantronics.EventListeners;
using Taldaro.Engage.ViewModels.AppService;
using Interop.Plantronics;
using Serilog;
using System;

namespace Taldaro.Engage.JabraControl.ViewModels.Plantronics
{
    internal partial class PlantronicsDeviceManager
    {
        private static readonly Lazy<PlantronicsDeviceManager> instance = new Lazy<PlantronicsDeviceManager>(() => new PlantronicsDeviceManager());
        public static PlantronicsDeviceManager Instance => instance.Value;

        public event EventHandler<CallUpdateRequest> AppServiceRequest;

        /// <summary>
        /// These COM objects are static fields shared across the class; Instance is the only
        /// instance the private constructor allows.
        /// </summary>
        private static COMSessionManager sessionManager = null;
        private static COMSession session = null;
        private static ICOMSessionManagerEvents_Event sessionManagerEvents = null;
        private static COMDevice device = null;

        private PlantronicsDeviceManager()
        {
        }

        /// <summary>
        /// The connection counts as healthy if the cached device exists and reading its ProductName
        /// does not throw; a null device or a failing COM call triggers Uninitialize followed by
        /// Initialize.
        /// </summary>
        public void Reset()
        {
            // Check and see if the control needs resetting
            var needsReset = false;
            var deviceName = "";

            try
            {
                if (device != null)
                {
                    deviceName = device.ProductName;
                }
                else
                {
                    needsReset = true;
                }
            }
            catch
            {
                needsReset = true;
            }

            if (needsReset)
            {
                Log.Debug("Reset Plantronics control instance {0}", deviceName);
                Uninitialize();
                Initialize();
            }
        }

        private SessionManagerEventsListener sessionManagerEventsListener = null;
        private SessionEventsListener sessionEventsListener = null;
        private DeviceEventsListener deviceEventsListener = null;

        /// <summary>
        /// A device-state change drops the current device entirely and asks the session for the
        /// active one again, so the listener follows any change of active device.
        /// </summary>
        private void SessionManagerEvents_OnDeviceStateChanged(COMStateDeviceEventArgs deviceEventArgs)
        {
            DetachDevice();
            AttachDevice();
        }

        private void AttachDevice()
        {
            try
            {
                device = session.GetActiveDevice();
                if (device != null)
                {
                    // Hook fetches the active device again itself and resubscribes the listener's
                    // device events.
                    deviceEventsListener.Hook(session);

                    Log.Debug("Plantronics device attached: {0}", device.ProductName);
                }
                else
                {
                    Log.Debug("Unable to retrieve active Plantronics device");
                }
            }
            catch (Exception e)
            {
                Log.Error("Unable to retrieve or hook to active Plantronics device: {0}", e.Message);
            }
        }

        private void DetachDevice()
        {
            // Logging sits in its own try because device may already be null or released; that
            // failure must not stop the cleanup below.
            try
            {
                Log.Debug("Plantronics device detached: {0}", device.ProductName);
            }
            catch
            {

            }

            try
            {
                if (device != null)
                {
                    deviceEventsListener.Unhook();
                    // Releases the runtime callable wrapper for the COM device; the listener is
                    // unhooked before the release.
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(device);
                    device = null;
                }
            }
            catch (Exception e)
            {
                Log.Error("Failed to detach Plantronics device: {0}", e.Message);
            }
            finally
            {
                // Clears the field even when Unhook or ReleaseComObject threw, so the next
                // AttachDevice starts from null.
                if (device != null)
                {
                    device = null;
                }
            }
        }

        public void Ring(bool isRinging)
        {
            if (device != null)
            {
                ICommand command = CommandFactory.GetCommand(CommandType.DeviceCommand);
                command?.Execute(isRinging ? DeviceCommand.RingOn : DeviceCommand.RingOff, session);
                // Recorded so DeviceEventsListener reads a talk button press during ringing as
                // OffHook. It is set even if the command failed, because Execute logs errors
                // instead of throwing.
                deviceEventsListener.IsRinging = isRinging;
            }
        }

        public void OffHook(bool isOffHook)
        {
            if (device != null)
            {
                ICommand command = CommandFactory.GetCommand(CommandType.DeviceListenerCommand);
                command?.Execute(isOffHook ? DeviceListenerCommand.OffHook : DeviceListenerCommand.OnHook, session);
            }
        }

        public void Mute(bool isMuted)
        {
            if (device != null)
            {
                ICommand command = CommandFactory.GetCommand(CommandType.DeviceListenerCommand);
                command?.Execute(isMuted ? DeviceListenerCommand.MuteOn : DeviceListenerCommand.MuteOff, session);
            }
        }
    }
}
