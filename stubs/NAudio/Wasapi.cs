// Stand-in for NAudio's WASAPI classes (package NAudio.Wasapi), which talk to Windows audio through COM and can't work
// here. Endpoints is the table of this machine's audio endpoints, filled by a caller. A capture endpoint raises
// DataAvailable with the samples fed to it, in its own WaveFormat; a render endpoint accepts a provider of its own
// sample rate and encoding with at most its channel count, as a shared-mode device does, and keeps what it played.
// Buffering and format conversion are NAudio.Core's, used for real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using NAudio.Wave;

namespace NAudio.CoreAudioApi
{
    public enum DataFlow
    {
        Render,
        Capture,
        All
    }

    [Flags]
    public enum DeviceState
    {
        Active = 1,
        Disabled = 2,
        NotPresent = 4,
        Unplugged = 8,
        All = 15
    }

    public enum AudioClientShareMode
    {
        Shared,
        Exclusive
    }

    public class MMDevice
    {
        private readonly List<WasapiCapture> recordings = new List<WasapiCapture>();
        private readonly MemoryStream played = new MemoryStream();

        public MMDevice(string friendlyName, DataFlow dataFlow, WaveFormat waveFormat)
        {
            FriendlyName = friendlyName;
            DataFlow = dataFlow;
            WaveFormat = waveFormat;
        }

        public string FriendlyName { get; }
        public DataFlow DataFlow { get; }
        public DeviceState State { get; set; } = DeviceState.Active;
        public WaveFormat WaveFormat { get; }

        /// <summary>
        /// The format of what a render endpoint played last, and what it played.
        /// </summary>
        public WaveFormat PlayedFormat { get; internal set; }

        public byte[] Played
        {
            get { lock (played) { return played.ToArray(); } }
        }

        /// <summary>
        /// Samples that reach a capture endpoint, in its WaveFormat.
        /// </summary>
        public void Feed(byte[] samples)
        {
            List<WasapiCapture> listening;
            lock (recordings) { listening = recordings.ToList(); }
            listening.ForEach(capture => capture.Deliver(samples));
        }

        internal void Record(WasapiCapture capture, bool recording)
        {
            lock (recordings)
            {
                recordings.Remove(capture);
                if (recording) { recordings.Add(capture); }
            }
        }

        internal void Play(byte[] buffer, int count)
        {
            lock (played) { played.Write(buffer, 0, count); }
        }
    }

    public class MMDeviceEnumerator
    {
        public static List<MMDevice> Endpoints { get; } = new List<MMDevice>();

        public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState stateMask)
        {
            lock (Endpoints)
            {
                return Endpoints.Where(endpoint => (dataFlow == DataFlow.All || endpoint.DataFlow == dataFlow) && (endpoint.State & stateMask) != 0).ToList();
            }
        }
    }
}

namespace NAudio.Wave
{
    using NAudio.CoreAudioApi;

    public class WasapiCapture : IDisposable
    {
        private readonly MMDevice device;

        public WasapiCapture(MMDevice captureDevice)
        {
            device = captureDevice;
            WaveFormat = captureDevice.WaveFormat;
        }

        public WaveFormat WaveFormat { get; }

        public event EventHandler<WaveInEventArgs> DataAvailable;

        public void StartRecording() => device.Record(this, true);

        public void StopRecording() => device.Record(this, false);

        public void Dispose() => StopRecording();

        internal void Deliver(byte[] samples) => DataAvailable?.Invoke(this, new WaveInEventArgs(samples, samples.Length));
    }

    public class WasapiOut : IWavePlayer
    {
        private readonly MMDevice device;
        private readonly int latency;
        private IWaveProvider source;
        private Thread playThread;

        public WasapiOut(MMDevice device, AudioClientShareMode shareMode, bool useEventSync, int latency)
        {
            this.device = device;
            this.latency = latency;
        }

        public WaveFormat OutputWaveFormat => device.WaveFormat;

        public PlaybackState PlaybackState { get; private set; } = PlaybackState.Stopped;

        public float Volume { get; set; } = 1;

        public event EventHandler<StoppedEventArgs> PlaybackStopped;

        public void Init(IWaveProvider waveProvider)
        {
            var format = waveProvider.WaveFormat;
            var own = device.WaveFormat;
            if (format.Encoding != own.Encoding || format.BitsPerSample != own.BitsPerSample || format.SampleRate != own.SampleRate || format.Channels > own.Channels)
            {
                throw new ArgumentException($"{device.FriendlyName} does not support the format {format}");
            }
            source = waveProvider;
        }

        /// <summary>
        /// Pulls one latency's worth of audio from the provider every latency period, as the audio engine does.
        /// </summary>
        public void Play()
        {
            if (source == null) { throw new InvalidOperationException("Must call Init first"); }
            if (PlaybackState == PlaybackState.Playing) { return; }
            PlaybackState = PlaybackState.Playing;
            device.PlayedFormat = source.WaveFormat;
            var format = source.WaveFormat;
            var buffer = new byte[Math.Max(format.BlockAlign, format.AverageBytesPerSecond * latency / 1000 / format.BlockAlign * format.BlockAlign)];
            playThread = new Thread(() =>
            {
                while (PlaybackState == PlaybackState.Playing)
                {
                    device.Play(buffer, source.Read(buffer, 0, buffer.Length));
                    Thread.Sleep(latency);
                }
            }) { IsBackground = true };
            playThread.Start();
        }

        public void Stop()
        {
            if (playThread == null) { return; }
            PlaybackState = PlaybackState.Stopped;
            playThread.Join();
            playThread = null;
            PlaybackStopped?.Invoke(this, new StoppedEventArgs());
        }

        public void Pause() => Stop();

        public void Dispose() => Stop();
    }
}
