/*
 * Routes a recording device, chosen by name, into a virtual-cable render endpoint that is matched
 * by name keywords, through one shared manager. Each Reroute call stops and replaces the current
 * AudioRerouter, then makes sure an enumerator exists. It then finds or reuses the active cable
 * render endpoint, looks up the capture endpoint, and starts the new rerouter on the pair. A
 * failed lookup returns false and leaves the new, unstarted rerouter in place.
 */
using System;
using Serilog;
using NAudio.CoreAudioApi;
using System.Threading.Tasks;

namespace Taldaro.Engage.JabraControl.AudioRerouting
{
    /// <summary>
    /// Singleton class for handling audio signal re-routing:
    /// - From active RERouting Audio Capture Device
    /// - To active Virtual Audio Cable (VB-Audio) Render Device
    /// </summary>
    internal class AudioReroutingManager
    {
        /// <summary>
        /// A render endpoint matches when its lower-cased name contains keywords 1 and 2 and either
        /// 3 or 4. For example, "CABLE In 16 Ch (VB-Audio Virtual Cable)" matches, but "CABLE Input
        /// (VB-Audio Virtual Cable)" does not.
        /// </summary>
        private const string VBAudioRenderDeviceNameKeyword1 = "CABLE In";
        private const string VBAudioRenderDeviceNameKeyword2 = "(VB-Audio Virtual Cable)";
        private const string VBAudioRenderDeviceNameKeyword3 = "16 Ch";
        private const string VBAudioRenderDeviceNameKeyword4 = "16ch";

        private static readonly Lazy<AudioReroutingManager> instance = new Lazy<AudioReroutingManager>(() => new AudioReroutingManager());

        /// <summary>
        /// Created on the first Reroute and kept for later calls.
        /// </summary>
        private MMDeviceEnumerator deviceEnumerator = null;
        /// <summary>
        /// Cached cable render endpoint, reused as long as it stays active.
        /// </summary>
        private MMDevice vbRenderDevice = null;
        private MMDevice reroutingCaptureDevice = null;
        private AudioRerouter audioRerouter = null;

        private AudioReroutingManager() { }

        public static AudioReroutingManager Instance
        {
            get
            {
                return instance.Value;
            }
        }

        private bool IsVBAudioRenderDevice(string deviceName)
        {
            var name = deviceName.ToLower();
            return name.Contains(VBAudioRenderDeviceNameKeyword1.ToLower())
                && name.Contains(VBAudioRenderDeviceNameKeyword2.ToLower())
                && (name.Contains(VBAudioRenderDeviceNameKeyword3.ToLower())
                    || name.Contains(VBAudioRenderDeviceNameKeyword4.ToLower()));
        }

        private bool InitDeviceEnumerator()
        {
            try
            {
                if (deviceEnumerator == null)
                {
                    deviceEnumerator = new MMDeviceEnumerator();
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("AudioReroutingManager: Failed to Initialize MMDeviceEnumerator: {0}", ex.Message);
                deviceEnumerator = null;
                return false;
            }
        }

        private bool RefreshVBAudioRenderDevice()
        {
            try
            {
                // Device is already available
                if (vbRenderDevice?.State == DeviceState.Active)
                {
                    return true;
                }

                // Otherwise refresh the device
                vbRenderDevice = null;
                // The first active render endpoint that matches is used; if none matches, the
                // field stays null.
                foreach (MMDevice device in deviceEnumerator.EnumerateAudioEndPoints(DataFlow.Render, DeviceState.Active))
                {
                    if (IsVBAudioRenderDevice(device.FriendlyName))
                    {
                        vbRenderDevice = device;
                        return true;
                    }
                }
                Log.Warning("AudioReroutingManager: VBAudioRenderDevice Not Found.");
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("AudioReroutingManager: Failed to Refresh VBAudioRenderDevice: {0}", ex.Message);
                return false;
            }
        }

        private bool SetReroutingCaptureDevice(string reroutingCaptureDeviceName)
        {
            try
            {
                reroutingCaptureDevice = null;

                // Check if there's any matching active capture device
                foreach (MMDevice device in deviceEnumerator.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active))
                {
                    // Matches when the supplied name contains the device's friendly name, ignoring
                    // case, so the argument may carry extra text: "Mic (X) [2]" matches a device
                    // named "Mic (X)". The first such device in enumeration order is used, and a
                    // null argument ends in the catch with false.
                    if (reroutingCaptureDeviceName.ToLower().Contains(device.FriendlyName.ToLower()))
                    {
                        reroutingCaptureDevice = device;
                        return true;
                    }
                }

                Log.Warning("AudioReroutingManager: ReroutingCaptureDevice Not Found.");
                return false;
            }
            catch (Exception ex)
            {
                Log.Error("AudioReroutingManager: Failed to Set ReroutingCaptureDevice: {0}", ex.Message);
                return false;
            }
        }

        public async Task<bool> Reroute(string reroutingCaptureDeviceName)
        {
            // Any existing rerouter is stopped and replaced before the checks below, so a failed
            // Reroute still ends the previous routing.
            audioRerouter?.StopRerouting();
            audioRerouter = new AudioRerouter();

            if (!InitDeviceEnumerator())
            {
                return false;
            }

            if (!RefreshVBAudioRenderDevice())
            {
                return false;
            }

            if (!SetReroutingCaptureDevice(reroutingCaptureDeviceName))
            {
                return false;
            }

            // StartRerouting checks again that both devices are active, then builds and starts the
            // audio chain.
            return await audioRerouter.StartRerouting(reroutingCaptureDevice, vbRenderDevice);
        }
    }
}
