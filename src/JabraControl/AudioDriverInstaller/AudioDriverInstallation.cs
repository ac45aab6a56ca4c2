/*
 * Installs and uninstalls a virtual audio driver through one shared instance, and only one of
 * these operations can run at a time. Each operation takes a non-blocking semaphore and extracts
 * an embedded installer archive into a fresh temp folder. It then hands that folder to the
 * installer runner, and deletes the folder and releases the semaphore when it ends. Install also
 * records the default playback and recording endpoints before the installer runs and sets them
 * back afterwards. If that fails, it falls back to the first active endpoint whose name lacks the
 * virtual-cable keyword. The public endpoint helpers share the enumerator that Install creates and
 * turn failures into logged null results.
 */
using System;
using CoreAudio;
using Serilog;

namespace Taldaro.Engage.JabraControl.AudioDriverInstaller
{
    /// <summary>
    /// Singleton class for installing Virtual Audio Driver.
    /// </summary>
    internal class AudioDriverInstallation
    {
        /// <summary>
        /// Private so that the only instance is the one built lazily by the instance field.
        /// </summary>
        private AudioDriverInstallation() { }

        public static AudioDriverInstallation Instance
        {
            get
            {
                // Lazy<T> in its default mode runs the factory once, even if the first calls
                // arrive concurrently.
                return instance.Value;
            }
        }

        public async System.Threading.Tasks.Task<bool> Install()
        {
            // Wait(0) does not block: an Install or Uninstall started while another is running
            // gets false here and fails at once instead of queuing. entered records whether this
            // call owns the semaphore, and the finally block depends on it.
            bool entered = operationSemaphore.Wait(0);
            try
            {
                if (!entered)
                {
                    throw new Exception("Another operation is running");
                }

                Log.Information("Preparing files for Audio Driver Installation");

                // Create a new temporary folder
                currentWorkingPath = new TempFolder();
                // TempFolder reports a creation failure through an empty TempPath rather than an
                // exception, so the result has to be checked here.
                if (string.IsNullOrEmpty(currentWorkingPath.TempPath))
                {
                    throw new Exception("Failed to create temp folder");
                }

                // Extract the embedded custom installer
                if (!EmbeddedZipExtractor.ExtractZipResource(customInstallerResourceName, currentWorkingPath.TempPath))
                {
                    throw new Exception("Failed to extract zip resource");
                }

                // Get default audio devices before installation
                if (!InitMMDeviceEnumerator())
                {
                    throw new Exception("Failed to initialize MMDeviceEnumerator");
                }

                // The defaults are read before the installer runs so they can be set back
                // afterwards; both lookups use the multimedia role.
                var defaultAudioRenderEndpoint = GetDefaultAudioRenderEndpoint();
                var defaultAudioCaptureEndpoint = GetDefaultAudioCaptureEndpoint();

                // Either endpoint missing, for example on a machine with no recording device,
                // stops the installation before the installer is started.
                if (defaultAudioRenderEndpoint == null ||
                    defaultAudioCaptureEndpoint == null)
                {
                    throw new Exception("Failed to obtain default audio endpoints");
                }

                // Run the installer with UAC escalation
                if (!await installerRunner.RunInstaller(currentWorkingPath.TempPath))
                {
                    throw new Exception("Unsuccessful");
                }

                // Restore the default audio devices after installation
                try
                {
                    // Try restoring the original default audio render device
                    if (defaultAudioRenderEndpoint.State == DeviceState.Active)
                    {
                        Log.Information("Set default audio render endpoint back to: {0}.", defaultAudioRenderEndpoint.DeviceFriendlyName);
                        deviceEnum.SetDefaultAudioEndpoint(defaultAudioRenderEndpoint);
                    }
                    else
                    {
                        Log.Information("Previous default audio render endpoint no longer available.");
                        // The endpoint recorded before installation is no longer active, so the
                        // first active render endpoint whose name lacks the virtual-cable keyword
                        // becomes the default instead.
                        SetFirstNonVBAudioRenderEndpointDefault();
                    }
                } catch (Exception ex)
                {
                    Log.Error("Failed to set default audio render endpoint back: {0}", ex.Message);
                    Log.Information("Retry to set default audio render endpoint..");
                    // Any exception from the state check or the restore leads to the same fallback
                    // choice as an inactive endpoint.
                    SetFirstNonVBAudioRenderEndpointDefault();
                }

                // Capture is restored in its own try block, so a failed render restore does not
                // skip it.
                try
                {
                    // Try restoring the original default audio capture device
                    if (defaultAudioCaptureEndpoint.State == DeviceState.Active)
                    {
                        Log.Information("Set default audio capture endpoint back to: {0}.", defaultAudioCaptureEndpoint.DeviceFriendlyName);
                        deviceEnum.SetDefaultAudioEndpoint(defaultAudioCaptureEndpoint);
                    }
                    else
                    {
                        Log.Information("Previous default audio capture endpoint no longer available.");
                        SetFirstNonVBAudioCaptureEndpointDefault();
                    }
                } catch (Exception ex)
                {
                    Log.Error("Failed to set default audio capture endpoint back: {0}", ex.Message);
                    Log.Information("Retry to set default audio capture endpoint..");
                    SetFirstNonVBAudioCaptureEndpointDefault();
                }

                // Restore problems are only logged; once the installer has succeeded, the result
                // is true.
                return true;
            }
            catch (Exception e)
            {
                Log.Information("Audio Driver Installation: Error: {0}", e.Message);
                // Every failure, including rejection by the semaphore, ends here as false with
                // only the message logged.
                return false;
            }
            finally
            {
                // Clean up path, only the one this call made: a rejected concurrent call must not
                // delete the running operation's folder.
                if (entered)
                {
                    currentWorkingPath?.Dispose();
                    // Cleared so that the next operation starts without a reference to the deleted
                    // folder.
                    currentWorkingPath = null;
                }

                try
                {
                    if (entered)
                    {
                        // Only the call that acquired the semaphore releases it; releasing a
                        // SemaphoreSlim(1, 1) that is already at its maximum count throws.
                        operationSemaphore.Release();
                    }
                }
                catch (Exception) { }
            }
        }

        public async System.Threading.Tasks.Task<bool> Uninstall()
        {
            // Uses the same single-operation guard as Install; Uninstall does not read or change
            // the default endpoints.
            bool entered = operationSemaphore.Wait(0);
            try
            {
                if (!entered)
                {
                    throw new Exception("Another operation is running");
                }

                Log.Information("Preparing files for Audio Driver Uninstallation");

                // Create a new temporary folder
                currentWorkingPath = new TempFolder();
                if (string.IsNullOrEmpty(currentWorkingPath.TempPath))
                {
                    throw new Exception("Failed to create temp folder");
                }

                // Extract the embedded custom installer
                if (!EmbeddedZipExtractor.ExtractZipResource(customInstallerResourceName, currentWorkingPath.TempPath))
                {
                    throw new Exception("Failed to extract zip resource");
                }

                // Run the installer with UAC escalation
                if (!await installerRunner.RunUninstaller(currentWorkingPath.TempPath))
                {
                    throw new Exception("Unsuccessful");
                }

                return true;
            }
            catch (Exception e)
            {
                Log.Information("Audio Driver Uninstallation: Error: {0}", e.Message);
                return false;
            }
            finally
            {
                // Clean up path, only the one this call made: a rejected concurrent call must not
                // delete the running operation's folder.
                if (entered)
                {
                    currentWorkingPath?.Dispose();
                    currentWorkingPath = null;
                }

                try
                {
                    if (entered)
                    {
                        operationSemaphore.Release();
                    }
                }
                catch (Exception) { }
            }
        }

        public MMDevice GetAudioEndpointById(string audioEndpointId)
        {
            try
            {
                // Any failure, including a call made before Install has created deviceEnum, is
                // logged and returned as null.
                return deviceEnum.GetDevice(audioEndpointId);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to GetAudioEndpointById: {0}", ex.Message);
                return null;
            }
        }

        public MMDevice GetDefaultAudioRenderEndpoint()
        {
            try
            {
                // Playback default for the multimedia role; on failure it returns null, like the
                // other lookups here.
                return deviceEnum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to GetDefaultAudioRenderEndpoint: {0}", ex.Message);
                return null;
            }
        }

        public MMDevice GetDefaultAudioCaptureEndpoint()
        {
            try
            {
                return deviceEnum.GetDefaultAudioEndpoint(DataFlow.Capture, Role.Multimedia);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to GetDefaultAudioCaptureEndpoint: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Failures are logged and not rethrown; Install restores through the enumerator itself so
        /// that a failed restore reaches its fallback.
        /// </summary>
        public void SetDefaultAudioEndpoint(MMDevice audioEndpoint)
        {
            try
            {
                deviceEnum.SetDefaultAudioEndpoint(audioEndpoint);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to SetDefaultAudioEndpoint: {0}", ex.Message);
            }
        }

        #region Private Methods

        private bool InitMMDeviceEnumerator()
        {
            try
            {
                // The enumerator is created once and kept for later calls; on failure the field is
                // reset to null, so the next call tries again.
                if (deviceEnum == null)
                {
                    deviceEnum = new MMDeviceEnumerator(Guid.NewGuid());
                }
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to Initialize MMDeviceEnumerator: {0}", ex.Message);
                deviceEnum = null;
                return false;
            }
        }

        private MMDevice FindFirstNonVBAudioEndpoint(DataFlow audioDataFlow)
        {
            try
            {
                // Only active endpoints of the given direction are scanned, in enumeration order.
                // A device with a null friendly name makes the check yield null rather than false,
                // so that device is skipped too.
                foreach (var device in deviceEnum.EnumerateAudioEndPoints(audioDataFlow, DeviceState.Active))
                {
                    // Browse through non Virtual-audio-cable default audio devices
                    // The Audio Driver Installation will set the Virtual-audio-cable default
                    // devices as default.
                    // The Audio Driver Uninstallation may or may not remove the Virtual-audio-cable device,
                    // so we need to make sure we set non Virtual-audio-cable device as default
                    if (device.DeviceFriendlyName?.Contains("VB-Audio") == false)
                    {
                        return device;
                    }
                }
                // Returns null when no active endpoint exists or every one is filtered out;
                // callers then only log a warning.
                return null;
            }
            catch (Exception ex)
            {
                Log.Error("Failed to find first NonVBAudio Audio Endpoint: {0}", ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Used by Install's restore when the recorded render default is gone or could not be set.
        /// It goes through SetDefaultAudioEndpoint, so a failure here is logged and not rethrown.
        /// </summary>
        private void SetFirstNonVBAudioRenderEndpointDefault()
        {
            var device = FindFirstNonVBAudioEndpoint(DataFlow.Render);
            if (device == null)
            {
                Log.Warning("No other audio render endpoints available!");
            }
            else
            {
                Log.Information("Set default audio render endpoint to: {0}.", device.DeviceFriendlyName);
                SetDefaultAudioEndpoint(device);
            }
        }

        /// <summary>
        /// Capture counterpart of SetFirstNonVBAudioRenderEndpointDefault, with the same fallback
        /// and logging.
        /// </summary>
        private void SetFirstNonVBAudioCaptureEndpointDefault()
        {
            var device = FindFirstNonVBAudioEndpoint(DataFlow.Capture);
            if (device == null)
            {
                Log.Warning("No other audio capture endpoints available!");
            }
            else
            {
                Log.Information("Set default audio capture endpoint to: {0}.", device.DeviceFriendlyName);
                SetDefaultAudioEndpoint(device);
            }
        }

        #endregion

        #region Members

        private static readonly Lazy<AudioDriverInstallation> instance = new Lazy<AudioDriverInstallation>(() => new AudioDriverInstallation());

        /// <summary>
        /// Relative resource name; EmbeddedZipExtractor prefixes it with the assembly name before
        /// the lookup.
        /// </summary>
        private const string customInstallerResourceName = "AudioDriverInstaller.VBCABLE_Driver_Pack45_Win10_64_EngageSeamless.zip";
        /// <summary>
        /// Folder of the operation that currently holds operationSemaphore; only that operation
        /// sets and clears it.
        /// </summary>
        private TempFolder currentWorkingPath = null;
        /// <summary>
        /// Created by InitMMDeviceEnumerator during Install and reused by every endpoint helper in
        /// this class.
        /// </summary>
        private MMDeviceEnumerator deviceEnum;

        /// <summary>
        /// Initial and maximum count of 1: at most one Install or Uninstall at a time.
        /// </summary>
        private System.Threading.SemaphoreSlim operationSemaphore = new System.Threading.SemaphoreSlim(1, 1);
        private AudioDriverInstallerRunner installerRunner = new AudioDriverInstallerRunner();

        #endregion
    }
}
