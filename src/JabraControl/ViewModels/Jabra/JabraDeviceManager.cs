/*
 * Bridges Jabra headsets to the app. A single shared instance opens the Jabra device service and
 * tracks one selected device. Hook, mute, reject and flash button input from that device becomes
 * CallUpdateRequest values raised through AppServiceRequest, and ring, mute and hook state is
 * pushed back to it. Initialize must run before any device events arrive. The attach, detach and
 * button handlers marshal onto the WPF dispatcher, so selection changes and AppServiceRequest
 * subscribers run on the UI thread. Ring, Mute and OffHook act only on the selected device.
 */
using Taldaro.Engage.ViewModels.AppService;
using JabraSDK;
using Serilog;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Security.Cryptography;

namespace Taldaro.Engage.JabraControl.ViewModels.Jabra
{
    public class JabraDeviceManager
    {
        /// <summary>
        /// The device every outgoing command targets and the only device whose button input is
        /// acted on; null while no device is selected.
        /// </summary>
        private IDevice selectedDevice = null;

        private IServiceFactory serviceFactory;
        private IDeviceService deviceService;

        public event EventHandler<CallUpdateRequest> AppServiceRequest;

        /// <summary>
        /// Lazy creation through the private constructor keeps one manager per process, built on
        /// first access of Instance.
        /// </summary>
        private static readonly Lazy<JabraDeviceManager> instance = new Lazy<JabraDeviceManager>(() => new JabraDeviceManager());
        public static JabraDeviceManager Instance => instance.Value;

        private JabraDeviceManager()
        {
        }

        /// <summary>
        /// Creates the Jabra service and subscribes the attach, detach and button handlers. If any
        /// step throws, the failure is only logged, so deviceService may stay null and no device
        /// events will be raised.
        /// </summary>
        public void Initialize()
        {
            try
            {
                serviceFactory = new ServiceFactory();
                serviceFactory.SetClientId("YOUR_JABRA_CLIENT_ID");
                // Only Jabra devices are reported, so other headsets never raise attach events
                // here.
                serviceFactory.DetectNonJabraDevice = false;
                deviceService = serviceFactory.CreateDeviceService();
                deviceService.DeviceRemoved += DeviceDetached;
                deviceService.DeviceAdded += DeviceAttached;
                deviceService.TranslatedButtonInput += ButtonInDataTranslated;
            }
            catch (Exception e)
            {
                Log.Warning("Failed to initialize Jabra device service: {0}", e.Message);
            }
        }

        /// <summary>
        /// Disposes the device service only when Initialize managed to create it; the selected
        /// device reference is left as it is.
        /// </summary>
        public void Uninitialize()
        {
            if (deviceService != null)
            {
                deviceService.Dispose();
            }
        }

        private void SelectDevice(IDevice device)
        {
            if (device != null)
            {
                selectedDevice = device;
                Log.Information("Select active Jabra device: {0}", selectedDevice.Name);
            }
            else
            {
                selectedDevice = null;
                Log.Debug("No active Jabra device");
            }
        }

        private object updateLock = new object();

        private void DeviceAttached(object sender, DeviceAddedEventArgs deviceAddedEventArgs)
        {
            IDevice device = deviceAddedEventArgs.Device;

            // The lock serializes concurrent attach notifications; because Dispatcher.Invoke below
            // waits for the UI thread, the lock is held until that work completes.
            lock (updateLock)
            {
                if (device == null)
                {
                    Log.Warning("Invalid attached Jabra device");
                    return;
                }

                // An error status is only logged and the device is still processed; devices in
                // firmware update mode skip the warning.
                if (device.ErrorStatus != ErrorStatus.None && !device.IsInFirmwareUpdateMode)
                {
                    Log.Warning("Error connecting Jabra device {0}: {1}", device.Name, device.GetErrorMessage());
                }

                // Invoke is synchronous, so this handler blocks until the UI thread has run the
                // lambda at Background priority.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // The first attached device wins: a later device does not replace an existing
                    // selection, so plugging in A then B keeps A selected.
                    if (selectedDevice == null)
                    {
                        SelectDevice(device);
                    }

                    // DeviceAdded is raised for every attached device, whether or not it became
                    // the selected one.
                    AppServiceRequest?.Invoke(this, CallUpdateRequest.DeviceAdded);
                }, System.Windows.Threading.DispatcherPriority.Background);

                Log.Information("Attached Jabra device: {0}", device.Name);
                GC.Collect();
            }
        }

        private void DeviceDetached(object sender, DeviceRemovedEventArgs deviceRemovedEventArgs)
        {
            IDevice device = deviceRemovedEventArgs.Device;
            if (device == null)
            {
                Log.Warning("Invalid detached Jabra device");
                return;
            }

            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                try
                {
                    // Only the loss of the selected device changes the selection; removing any
                    // other device leaves it as it is.
                    if (selectedDevice != null && selectedDevice.DeviceId == device.DeviceId)
                    {
                        // Falls back to the last device the service still lists, or to null via
                        // LastOrDefault when none remain, which SelectDevice logs as no active
                        // device.
                        SelectDevice(deviceService.AvailableDevices.LastOrDefault());
                    }
                }
                catch (Exception e)
                {
                    Log.Warning("Error when detaching active Jabra device {0}: {1}", device.Name, e.Message);
                }
            });

            GC.Collect();
            Log.Information("Detached Jabra device: {0}", device.Name);
        }

        private void ButtonInDataTranslated(object sender, TranslatedButtonInputEventArgs translatedButtonInputEventArgs)
        {
            // Input from any device other than the selected one is dropped, as is all input while
            // no device is selected.
            if (selectedDevice == null || translatedButtonInputEventArgs.DeviceId != selectedDevice.DeviceId)
            {
                return;
            }

            try
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    Log.Debug("Jabra device button event: {0}", translatedButtonInputEventArgs.ButtonId);
                    // Button ids other than the four below raise nothing.
                    switch (translatedButtonInputEventArgs.ButtonId)
                    {
                        case ButtonId.Hook:
                            // A null Value counts as false, so a missing value reports OnHook;
                            // true reports OffHook.
                            var isHookToggled = ((translatedButtonInputEventArgs.Value != null) && (bool)translatedButtonInputEventArgs.Value);
                            AppServiceRequest?.Invoke(this, isHookToggled ? CallUpdateRequest.OffHook : CallUpdateRequest.OnHook);
                            break;
                        case ButtonId.Mute:
                            // Same rule as hook: null or false gives MuteOff, true gives MuteOn.
                            var isMuteToggled = ((translatedButtonInputEventArgs.Value != null) && (bool)translatedButtonInputEventArgs.Value);
                            AppServiceRequest?.Invoke(this, isMuteToggled ? CallUpdateRequest.MuteOn : CallUpdateRequest.MuteOff);
                            break;
                        case ButtonId.RejectCall:
                            AppServiceRequest?.Invoke(this, CallUpdateRequest.RejectCall);
                            break;
                        case ButtonId.Flash:
                            AppServiceRequest?.Invoke(this, CallUpdateRequest.OnHold);
                            break;
                    }
                }));
            }
            catch (Exception e)
            {
                // Exceptions thrown inside the dispatched lambda, including by AppServiceRequest
                // subscribers, surface from Invoke and are logged here.
                Log.Error("Failed to handle Jabra button event: {0}", e.Message);
            }
        }

        /// <summary>
        /// Ring, Mute and OffHook forward state to the selected device and do nothing when no
        /// device is selected.
        /// </summary>
        public void Ring(bool isRinging)
        {
            if (selectedDevice != null)
            {
                Log.Debug("{0} ringing Jabra device: {1}", isRinging ? "Start" : "Stop", selectedDevice.Name);
                selectedDevice.SetRinger(isRinging);
            }
        }

        public void Mute(bool isMuted)
        {
            if (selectedDevice != null)
            {
                Log.Debug("{0} Jabra device: {1}", isMuted ? "Mute" : "Unmute", selectedDevice.Name);
                selectedDevice.SetMicrophoneMuted(isMuted);
            }
        }

        public void OffHook(bool isOffHook)
        {
            if (selectedDevice != null)
            {
                Log.Debug("{0} Jabra device: {1}", isOffHook ? "Off Hook" : "On Hook", selectedDevice.Name);
                selectedDevice.SetHookState(isOffHook);
            }
        }
    }
}
