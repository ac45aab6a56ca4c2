/*
 * Exercises the main app's audio messages: installing and uninstalling the virtual cable driver,
 * and rerouting a capture device into the cable render device. Tests register endpoints on the
 * static Endpoints lists of the NAudio and CoreAudio enumerators, send a message through the
 * fixture, then read the cable's Played bytes and PlayedFormat. Because those lists are static and
 * the fixture is shared, Dispose clears both lists and unplugs the cable after each test. Samples
 * are 32-bit IEEE floats of four bytes each, which Bytes and Holds depend on.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using Xunit;
using CoreAudioEndpoint = CoreAudio.MMDevice;
using CoreAudioEnumerator = CoreAudio.MMDeviceEnumerator;

namespace Taldaro.Engage.JabraControl.Tests
{
    /// <summary>
    /// The main app's audio messages: the virtual cable driver and the microphone rerouting into it.
    /// </summary>
    [Collection("Program")]
    public sealed class AudioTests : IDisposable
    {
        private const string Microphone = "Headset Microphone (USB Audio)";
        private readonly ProgramFixture program;
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own cable: a render
        /// device at 48000 Hz with 16 float channels.
        /// </summary>
        private readonly MMDevice cable = new MMDevice("CABLE In 16 Ch (VB-Audio Virtual Cable)", DataFlow.Render, WaveFormat.CreateIeeeFloatWaveFormat(48000, 16));

        public AudioTests(ProgramFixture program)
        {
            this.program = program;
        }

        public void Dispose()
        {
            // Without clearing, the next test in the shared collection would find this test's
            // endpoints still registered.
            CoreAudioEnumerator.Endpoints.Clear();
            MMDeviceEnumerator.Endpoints.Clear();
            cable.State = DeviceState.Unplugged;
        }

        /// <summary>
        /// Registers a speaker and a microphone with CoreAudio and makes both the defaults; the
        /// refusal test leaves this out and expects the installer to answer false.
        /// </summary>
        private static void AddDefaultEndpoints()
        {
            var speakers = new CoreAudioEndpoint("speakers", "Speakers (Realtek Audio)", CoreAudio.DataFlow.Render);
            var microphone = new CoreAudioEndpoint("microphone", "Microphone (Realtek Audio)", CoreAudio.DataFlow.Capture);
            CoreAudioEnumerator.Endpoints.AddRange(new[] { speakers, microphone });
            var enumerator = new CoreAudioEnumerator(Guid.Empty);
            enumerator.SetDefaultAudioEndpoint(speakers);
            enumerator.SetDefaultAudioEndpoint(microphone);
        }

        /// <summary>
        /// Temp subfolders holding the cable installer; comparing them before and after shows
        /// whether an install run leaves any behind.
        /// </summary>
        private static string[] InstallerFolders() =>
            Directory.GetDirectories(Path.GetTempPath()).Where(folder => File.Exists(Path.Combine(folder, "VBCABLE_Setup_x64_install.exe"))).ToArray();

        private MMDevice Capture(string name, WaveFormat format)
        {
            var microphone = new MMDevice(name, DataFlow.Capture, format);
            MMDeviceEnumerator.Endpoints.Add(microphone);
            return microphone;
        }

        private async Task Reroute(string microphone)
        {
            var response = await program.Send("AudioReroutingRequest", microphone);
            Assert.Equal(true, response["AudioReroutingResult"]);
        }

        /// <summary>
        /// Copies raw float memory, four bytes per sample, so Bytes(0.25f, 0.25f) yields 8 bytes.
        /// </summary>
        private static byte[] Bytes(params float[] samples)
        {
            var bytes = new byte[samples.Length * 4];
            Buffer.BlockCopy(samples, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>
        /// Steps by 4 bytes so matches line up with float boundaries; an 8-byte part over 24 played
        /// bytes tries starts 0, 4, 8, 12 and 16, and a part longer than played is never found.
        /// </summary>
        private static bool Holds(byte[] played, byte[] part)
        {
            for (var start = 0; start + part.Length <= played.Length; start += 4)
            {
                if (played.Skip(start).Take(part.Length).SequenceEqual(part)) { return true; }
            }
            return false;
        }

        [Fact]
        public async Task DriverInstaller_InstallsAndUninstallsAndCleansUp()
        {
            AddDefaultEndpoints();
            var before = InstallerFolders();

            // Install (true), then uninstall (false); each must report true.
            Assert.Equal(true, (await program.Send("AudioDriverInstallerRequest", true))["AudioDriverInstallerResult"]);
            Assert.Equal(true, (await program.Send("AudioDriverInstallerRequest", false))["AudioDriverInstallerResult"]);

            // Array equality is element by element, so the same folders must come back in the same
            // order.
            Assert.Equal(before, InstallerFolders());
            // After install and uninstall the default render device must still be the Realtek
            // speakers.
            Assert.Equal("Speakers (Realtek Audio)", new CoreAudioEnumerator(Guid.Empty).GetDefaultAudioEndpoint(CoreAudio.DataFlow.Render, CoreAudio.Role.Multimedia).DeviceFriendlyName);
        }

        [Fact]
        public async Task DriverInstaller_RefusesAnOverlappingRequestAndLeavesTheRunningOneAlone()
        {
            AddDefaultEndpoints();
            // Neither send is awaited, so the second arrives while the first is still running.
            var running = program.Send("AudioDriverInstallerRequest", true);
            var overlapping = program.Send("AudioDriverInstallerRequest", false);

            // The overlapping request is refused with false, and the running one still completes
            // with true.
            Assert.Equal(false, (await overlapping)["AudioDriverInstallerResult"]);
            Assert.Equal(true, (await running)["AudioDriverInstallerResult"]);
        }

        [Fact]
        public async Task DriverInstaller_RefusesBadValuesAndMissingDefaults()
        {
            // A non-bool value is refused; true is refused too, because no default endpoints were
            // added in this test.
            Assert.Equal(false, (await program.Send("AudioDriverInstallerRequest", "yes"))["AudioDriverInstallerResult"]);
            Assert.Equal(false, (await program.Send("AudioDriverInstallerRequest", true))["AudioDriverInstallerResult"]);
        }

        [Fact]
        public async Task Rerouting_MicrophoneReachesTheCableUnchanged()
        {
            // The cable has to be registered before rerouting; the microphone shares its rate and
            // float type but has 2 channels.
            MMDeviceEnumerator.Endpoints.Add(cable);
            var microphone = Capture(Microphone, WaveFormat.CreateIeeeFloatWaveFormat(48000, 2));
            await Reroute(Microphone);

            // Six floats are 24 bytes, three stereo frames.
            var samples = Bytes(0.1f, -0.2f, 0.3f, -0.4f, 0.5f, -0.6f);
            microphone.Feed(samples);
            // Polls every 20 ms until the exact bytes appear in what the cable played.
            await ProgramFixture.Until(() => Holds(cable.Played, samples));
            // The played format equals the microphone's, so no conversion took place.
            Assert.Equal(microphone.WaveFormat, cable.PlayedFormat);
        }

        [Fact]
        public async Task Rerouting_ConvertsAnotherFormatToTheCables()
        {
            MMDeviceEnumerator.Endpoints.Add(cable);
            var microphone = Capture(Microphone, new WaveFormat(44100, 16, 1));
            await Reroute(Microphone);

            // 4410 mono 16-bit samples of bytes 0x00, 0x40 read little-endian as 16384, half of
            // 32768, and last 0.1 s at 44100 Hz.
            var halfScale = Enumerable.Repeat(new byte[] { 0x00, 0x40 }, 4410).SelectMany(sample => sample).ToArray();
            microphone.Feed(halfScale);
            await ProgramFixture.Until(() =>
            {
                var played = cable.Played;
                // Reads played bytes as 8-byte stereo float frames and looks for one with left
                // within 0.01 of 0.5 and right equal to left, so the mono input must be converted
                // to float and copied to both channels.
                return Enumerable.Range(0, played.Length / 8).Any(frame =>
                    Math.Abs(BitConverter.ToSingle(played, frame * 8) - 0.5f) < 0.01f && BitConverter.ToSingle(played, frame * 8 + 4) == BitConverter.ToSingle(played, frame * 8));
            });
            Assert.Equal(WaveFormat.CreateIeeeFloatWaveFormat(48000, 2), cable.PlayedFormat);
        }

        [Fact]
        public async Task Rerouting_SecondRequestReplacesTheFirstAndAMissingDeviceIsRefused()
        {
            MMDeviceEnumerator.Endpoints.Add(cable);
            // Both microphones share one format, so the cable output cannot tell them apart by
            // format.
            var format = WaveFormat.CreateIeeeFloatWaveFormat(48000, 1);
            var first = Capture(Microphone, format);
            var second = Capture("Microphone (Webcam)", format);
            await Reroute(Microphone);
            await Reroute("Microphone (Webcam)");

            first.Feed(Bytes(0.25f, 0.25f));
            second.Feed(Bytes(0.75f, 0.75f));
            // Only the second microphone's samples reach the cable; the first one's stay out after
            // the second request.
            await ProgramFixture.Until(() => Holds(cable.Played, Bytes(0.75f, 0.75f)));
            Assert.False(Holds(cable.Played, Bytes(0.25f, 0.25f)));

            // A name not among the registered endpoints is refused.
            Assert.Equal(false, (await program.Send("AudioReroutingRequest", "Microphone (Bluetooth)"))["AudioReroutingResult"]);
            // With the cable unplugged a known microphone is refused as well, and 300 ms of
            // feeding adds nothing to Played.
            cable.State = DeviceState.Unplugged;
            var before = cable.Played.Length;
            Assert.Equal(false, (await program.Send("AudioReroutingRequest", Microphone))["AudioReroutingResult"]);
            first.Feed(Bytes(0.25f, 0.25f));
            await Task.Delay(300);
            Assert.Equal(before, cable.Played.Length);
        }
    }
}
