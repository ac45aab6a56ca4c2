/*
 * Plays a user at a Plantronics headset: each test plugs a COMDevice into COMSessionManager,
 * drives it from either side and checks the headset's state or the CallUpdateRequest values the
 * program sent the main app. The constructor plugs the headset and then drains the fixture's
 * queues, so nothing sent or logged on plugging or by earlier tests is counted; Dispose unplugs
 * it. Send passes a request as its int value under "request", and HeardByMainApp reads the
 * program's messages back in the order they were queued.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Interop.Plantronics;
using Taldaro.Engage.ViewModels.AppService;
using Xunit;

namespace Taldaro.Engage.JabraControl.Tests
{
    /// <summary>
    /// A user at a Plantronics headset, with the main app on the other end of the app service.
    /// </summary>
    [Collection("Program")]
    public sealed class PlantronicsTests : IDisposable
    {
        private readonly ProgramFixture program;
        private readonly COMDevice headset = new COMDevice("Blackwire 5220");

        public PlantronicsTests(ProgramFixture program)
        {
            this.program = program;
            // Plugging comes before draining, so the program's reaction to the plug is discarded.
            COMSessionManager.Plug(headset);
            program.TakeFromProgram();
            program.TakeLogged();
        }

        public void Dispose()
        {
            COMSessionManager.Unplug(headset);
        }

        /// <summary>
        /// Each message's "request" value is unboxed as int and then cast to the enum.
        /// </summary>
        private CallUpdateRequest[] HeardByMainApp() =>
            program.TakeFromProgram().Select(message => (CallUpdateRequest)(int)message["request"]).ToArray();

        /// <summary>
        /// The response is ignored; awaiting it is what makes the headset's state checkable right
        /// after.
        /// </summary>
        private Task Send(CallUpdateRequest request) => program.Send("request", (int)request);

        [Fact]
        public async Task CallUpdates_DriveThePluggedHeadset()
        {
            // RingOn sets the ring, OffHook puts the listener in a call and MuteOn sets its mute;
            // the Off requests below undo each one.
            await Send(CallUpdateRequest.RingOn);
            await Send(CallUpdateRequest.OffHook);
            await Send(CallUpdateRequest.MuteOn);
            Assert.True(headset.HostCommand.SetRing);
            Assert.True(headset.DeviceListener.IsInCall);
            Assert.True(headset.DeviceListener.mute);

            await Send(CallUpdateRequest.RingOff);
            await Send(CallUpdateRequest.OnHook);
            await Send(CallUpdateRequest.MuteOff);
            Assert.False(headset.HostCommand.SetRing);
            Assert.False(headset.DeviceListener.IsInCall);
            Assert.False(headset.DeviceListener.mute);
        }

        [Fact]
        public async Task ResetDevice_WithNoLiveDevice_BindsTheHeadsetPluggedNow()
        {
            // Plugged with announce false, so the program is not told of it; with the first
            // headset unplugged no device is bound.
            var unannounced = new COMDevice("Savi 7210");
            COMSessionManager.Unplug(headset);
            COMSessionManager.Plug(unannounced, announce: false);
            try
            {
                await Send(CallUpdateRequest.RingOn);
                // RingOn has no effect until ResetDevice makes the program bind the headset
                // plugged now.
                Assert.False(unannounced.HostCommand.SetRing);

                await Send(CallUpdateRequest.ResetDevice);
                await Send(CallUpdateRequest.RingOn);
                Assert.True(unannounced.HostCommand.SetRing);
            }
            finally
            {
                // Unplugged in finally so a failed assertion does not leave it plugged for later
                // tests.
                COMSessionManager.Unplug(unannounced);
            }
        }

        [Fact]
        public void OffHookButton_ReachesMainAppAndPutsHeadsetInCall()
        {
            // The queue is read with no wait, so this expects the program's message to be queued
            // once PressButton returns.
            headset.PressButton(DeviceHeadsetButton.HeadsetButton_OffHook);

            Assert.Equal(new[] { CallUpdateRequest.OffHook }, HeardByMainApp());
            Assert.True(headset.DeviceListener.IsInCall);

            headset.PressButton(DeviceHeadsetButton.HeadsetButton_OnHook);
            Assert.Equal(new[] { CallUpdateRequest.OnHook }, HeardByMainApp());
            Assert.False(headset.DeviceListener.IsInCall);
        }

        [Fact]
        public async Task TalkButtons_AnswerWhileRingingAndHangUpOtherwise()
        {
            // While ringing, the headset Talk button and the base VoipTalk button each send
            // OffHook.
            await Send(CallUpdateRequest.RingOn);
            headset.PressButton(DeviceHeadsetButton.HeadsetButton_Talk);
            headset.PressBaseButton(DeviceBaseButton.BaseButton_VoipTalk);
            Assert.Equal(new[] { CallUpdateRequest.OffHook, CallUpdateRequest.OffHook }, HeardByMainApp());

            // After RingOff, the same two buttons send OnHook instead.
            await Send(CallUpdateRequest.RingOff);
            headset.PressButton(DeviceHeadsetButton.HeadsetButton_Talk);
            headset.PressBaseButton(DeviceBaseButton.BaseButton_VoipTalk);
            Assert.Equal(new[] { CallUpdateRequest.OnHook, CallUpdateRequest.OnHook }, HeardByMainApp());
        }

        [Fact]
        public void OtherButtons_MapOrStaySilent()
        {
            // Reject maps to RejectCall and Flash to OnHold, while Smart and the dial pad send
            // nothing and are only logged.
            headset.PressButton(DeviceHeadsetButton.HeadsetButton_Reject);
            headset.PressButton(DeviceHeadsetButton.HeadsetButton_Flash);
            headset.PressButton(DeviceHeadsetButton.HeadsetButton_Smart);
            headset.PressBaseButton(DeviceBaseButton.BaseButton_DialPad, '5');

            Assert.Equal(new[] { CallUpdateRequest.RejectCall, CallUpdateRequest.OnHold }, HeardByMainApp());
            var logged = program.TakeLogged();
            // The dialed '5' is logged as 53, its character code.
            Assert.Contains(logged, message => message.Contains("dialed key: 53"));
            Assert.Contains(logged, message => message.Contains("Plantronics base event"));
        }

        [Fact]
        public void MuteOnTheHeadset_ReachesMainApp()
        {
            // Mute changes on the headset reach the main app in order, and the listener's mute
            // ends up false.
            headset.ChangeMute(true);
            headset.ChangeMute(false);

            Assert.Equal(new[] { CallUpdateRequest.MuteOn, CallUpdateRequest.MuteOff }, HeardByMainApp());
            Assert.False(headset.DeviceListener.mute);
        }

        [Fact]
        public void PluggingAnotherHeadset_RebindsToIt()
        {
            var second = new COMDevice("Voyager Focus 2");
            // Plugging a second headset rebinds to it, so the first one's button presses are no
            // longer heard.
            COMSessionManager.Plug(second);

            headset.PressButton(DeviceHeadsetButton.HeadsetButton_OffHook);
            Assert.Empty(HeardByMainApp());
            second.PressButton(DeviceHeadsetButton.HeadsetButton_OffHook);
            Assert.Equal(new[] { CallUpdateRequest.OffHook }, HeardByMainApp());

            // Unplugging the second headset rebinds to the first, whose presses are heard again.
            COMSessionManager.Unplug(second);
            headset.PressButton(DeviceHeadsetButton.HeadsetButton_OnHook);
            Assert.Equal(new[] { CallUpdateRequest.OnHook }, HeardByMainApp());
        }
    }
}
