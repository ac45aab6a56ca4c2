/*
 * Copies audio from a capture endpoint to a playback endpoint in real time using NAudio's WASAPI
 * classes. The capture's DataAvailable event pushes each recorded buffer into a
 * BufferedWaveProvider. The playback device pulls from that buffer, either directly or through a
 * resampler and channel multiplexer when the direct setup fails. A semaphore serializes
 * StartRerouting and StopRerouting. Each instance can be started only once, because stopping
 * disposes the devices but leaves the fields set.
 */
using System;
using System.Threading.Tasks;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Serilog;

namespace Taldaro.Engage.JabraControl.AudioRerouting
{
    /// <summary>
    /// Forward audio signal from capture device to playback device.
    /// </summary>
    internal class AudioRerouter
    {
        /// <summary>
        /// Random id for each instance, used only to tie together the log lines of one rerouter.
        /// </summary>
        private readonly int id = random.Next();

        private WasapiCapture capture;
        private WasapiOut playback;
        private BufferedWaveProvider bufferedWaveProvider;
        private System.Threading.SemaphoreSlim semaphore = new System.Threading.SemaphoreSlim(1, 1);

        public AudioRerouter() { }

        public async Task<bool> StartRerouting(MMDevice captureDevice, MMDevice playbackDevice)
        {
            // Refuses a second start on the same instance; this still applies after StopRerouting,
            // because the fields are never cleared.
            if (capture != null || playback != null)
            {
                Log.Error("Cannot Reuse Audio Rerouter!");
                return false;
            }

            // Use locks to ensure sequential ordering of the reroute and stop routing processes
            if (!await semaphore.WaitAsync(5000))
            {
                Log.Error("Start Audio Rerouting: Operation Semaphore Timed-out!");
                return false;
            }

            try
            {
                // A null device also fails this test, because ?. then yields null, which is not
                // equal to Active.
                if (captureDevice?.State != DeviceState.Active || playbackDevice?.State != DeviceState.Active)
                {
                    Log.Error("Invalid devices for Audio Rerouting!");
                    return false;
                }

                // Initialize the audio devices, including the signal format conversion if required
                Log.Information("Start Audio Rerouting: Initializing audio devices for routing.");
                // Throws only when both the direct setup and the conversion setup fail; the catch
                // below then returns false.
                InitAudioDevices(captureDevice, playbackDevice);

                // Route audio signal from capture device to playback device
                Log.Information("Start Audio Rerouting: Start routing audio signal.");
                capture.DataAvailable += (object s, WaveInEventArgs e) =>
                {
                    try
                    {
                        // Keeps AddSamples below the 500 ms BufferDuration, because with
                        // DiscardOnBufferOverflow false the provider throws once it is full. At
                        // 360 ms buffered, the incoming chunk is dropped whole; at 300 ms, a 20 ms
                        // chunk is added, giving 320 ms.
                        if (bufferedWaveProvider.BufferedDuration > TimeSpan.FromMilliseconds(350))
                        {
                            Log.Warning("Audio routing buffer is reaching the threshold.. Discarding samples..");
                            return;
                        }

                        bufferedWaveProvider.AddSamples(e.Buffer, 0, e.BytesRecorded);
                    }
                    catch (Exception ex)
                    {
                        Log.Warning("Exception in handling audio routing buffer: {0}", ex.Message);
                    }
                };

                // Recording starts first so that captured data begins filling the buffer that
                // playback reads from.
                capture.StartRecording();
                playback.Play();

                Log.Information("Started Audio Rerouting: Id={0}.", id);
                Log.Information(
                    "Audio Rerouting Information: Id={0}, from Capture Device: {1}, to Playback Device: {2}.",
                    id, captureDevice.FriendlyName, playbackDevice.FriendlyName);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error(
                    "Exception when Starting Audio Rerouting from Capture Device: {0}, to Playback Device: {1}: {2}.",
                    captureDevice.FriendlyName, playbackDevice.FriendlyName, ex.Message);
                return false;
            }
            finally
            {
                try
                {
                    // Released on every path out of the try, including the early return for
                    // inactive devices.
                    semaphore.Release();
                }
                catch (Exception) { }
            }
        }

        public async Task<bool> StopRerouting()
        {
            // Waits up to 10 s for a running start to finish; on timeout nothing is stopped and
            // false is returned.
            if (!await semaphore.WaitAsync(10000))
            {
                Log.Error("Stop Audio Rerouting: Operation Semaphore Timed-out! Id={0}", id);
                return false;
            }

            try
            {
                // Capture stops before playback, so no new samples are added while output shuts
                // down. Both calls are null-safe, so stopping an instance that never started still
                // returns true.
                capture?.StopRecording();
                playback?.Stop();

                capture?.Dispose();
                playback?.Dispose();

                Log.Information("Stopped Audio Rerouting: Id={0}.", id);
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Exception when Stopping Audio Rerouting: Id={0}, {1}.", id, ex.Message);
                return false;
            }
            finally
            {
                try
                {
                    semaphore.Release();
                }
                catch (Exception) { }
            }
        }

        #region Private Methods

        /// <summary>
        /// First attempt: playback is initialized with the capture format unchanged. Any exception
        /// from creation or Init sends setup to the conversion path instead.
        /// </summary>
        private void InitAudioDevices(MMDevice captureDevice, MMDevice playbackDevice)
        {
            try
            {
                capture = new WasapiCapture(captureDevice);
                bufferedWaveProvider = new BufferedWaveProvider(capture.WaveFormat)
                {
                    BufferDuration = TimeSpan.FromMilliseconds(500),
                    DiscardOnBufferOverflow = false
                };

                // Shared mode, no event sync and 100 ms latency; the fallback uses the same
                // settings.
                playback = new WasapiOut(playbackDevice, AudioClientShareMode.Shared, false, 100);
                playback.Init(bufferedWaveProvider);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to initialize audio devices for routing: {0}.\nTrace: {1}", ex.Message, ex.ToString());
                Log.Information("Fallback to initialize audio devices for routing with signal conversion.");
                InitAudioDevicesWithSignalConversion(captureDevice, playbackDevice);
            }
        }

        /// <summary>
        /// Builds a capture-to-playback chain that adapts sample rate and channel count to the
        /// playback device's output format.
        /// </summary>
        private void InitAudioDevicesWithSignalConversion(MMDevice captureDevice, MMDevice playbackDevice)
        {
            try
            {
                // Creates new capture and playback objects; any created by the failed first
                // attempt are disposed first.
                capture?.Dispose();
                playback?.Dispose();
                capture = new WasapiCapture(captureDevice);
                Log.Information("Initializing audio devices: Capture Device WaveFormat: {0}.", capture.WaveFormat.ToString());
                bufferedWaveProvider = new BufferedWaveProvider(capture.WaveFormat)
                {
                    BufferDuration = TimeSpan.FromMilliseconds(500),
                    DiscardOnBufferOverflow = false
                };

                playback = new WasapiOut(playbackDevice, AudioClientShareMode.Shared, false, 100);
                // Output is capped at two channels: a 16-channel playback endpoint gets 2, and a
                // mono one gets 1.
                var desirablePlaybackChannels = Math.Min(playback.OutputWaveFormat.Channels, 2);
                Log.Information(
                    "Initializing audio devices: Playback Device WaveFormat: {0}, DesirablePlaybackChannels: {1}.",
                    playback.OutputWaveFormat.ToString(), desirablePlaybackChannels.ToString());

                // The buffered bytes become float samples resampled to the playback rate, for
                // example from 44100 Hz capture to a 48000 Hz endpoint.
                var resampler = new WdlResamplingSampleProvider(bufferedWaveProvider.ToSampleProvider(), playback.OutputWaveFormat.SampleRate);
                // With one input and no explicit mapping, output channel n takes input channel n
                // modulo the input channel count, so a mono capture is copied to both stereo
                // outputs.
                var multiplexer = new MultiplexingSampleProvider(new ISampleProvider[] { resampler }, desirablePlaybackChannels);
                playback.Init(multiplexer);
            }
            catch (Exception ex)
            {
                Log.Error("Failed to initialize audio devices for routing with signal conversion: {0}.\nTrace: {1}", ex.Message, ex.ToString());
                // The original exception is only logged; callers get a generic failure.
                throw new Exception("Failed to initialize audio devices");
            }
        }

        private void AudioEventHandler(object s, WaveInEventArgs e)
        {
            try
            {
                // Protect audio routing from max buffer limit
                if (bufferedWaveProvider.BufferedDuration > TimeSpan.FromMilliseconds(350))
                {
                    Log.Warning("Audio routing buffer is reaching the threshold.. Discarding samples..");
                    return;
                }

                bufferedWaveProvider.AddSamples(e.Buffer, 0, e.BytesRecorded);
            }
            catch (Exception ex)
            {
                Log.Warning("Exception in handling audio routing buffer: {0}", ex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Shared by all instances, only for generating ids.
        /// </summary>
        private static Random random = new Random();
    }
}
