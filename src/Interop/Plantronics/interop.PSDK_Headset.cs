/*
 * Defines two code sets used by the device SDK: CallState, the call and device states carried in
 * call events, and DeviceHeadsetButton, the buttons a headset can report. The values are fixed by
 * the COM type library and must match it exactly.
 */
namespace Interop.Plantronics
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Values run contiguously from 0 to 0x21 (33); the mix of hex and decimal literals is only
    /// notation, e.g. 0x10 is 16, and Pause is 20, between 0x13 (19) and 0x15 (21).
    /// </summary>
    [TypeLibType(8), Guid("EA5CF474-7B60-3C13-B8DE-4D171CD24DE7")]
    public enum CallState
    {
        CallState_Unknown = 0,
        CallState_AcceptCall = 1,
        CallState_TerminateCall = 2,
        CallState_HoldCall = 3,
        CallState_Resumecall = 4,
        CallState_Flash = 5,
        CallState_CallInProgress = 6,
        CallState_CallRinging = 7,
        CallState_CallEnded = 8,
        CallState_TransferToHeadSet = 9,
        CallState_TransferToSpeaker = 10,
        CallState_MuteON = 11,
        CallState_MuteOFF = 12,
        CallState_MobileCallRinging = 13,
        CallState_MobileCallInProgress = 14,
        CallState_MobileCallEnded = 15,
        CallState_Don = 0x10,
        CallState_Doff = 0x11,
        CallState_CallIdle = 0x12,
        CallState_Play = 0x13,
        CallState_Pause = 20,
        CallState_Stop = 0x15,
        CallState_DTMFKey = 0x16,
        CallState_RejectCall = 0x17,
        CallState_Hook = 0x18,
        CallState_HookIdle = 0x19,
        CallState_HookDocked = 0x1a,
        CallState_HookUndocked = 0x1b,
        CallState_BaseEvent = 0x1c,
        CallState_AnsweredAndEnded = 0x1d,
        CallState_UnansweredAndEnded = 30,
        CallState_DeviceChange = 0x1f,
        CallState_DeviceArrived = 0x20,
        CallState_MakeCall = 0x21
    }

    /// <summary>
    /// Headset button codes are contiguous from 0 to 0x21 (33), like CallState, but the two sets
    /// are unrelated: 0x10 is Don in one and Flash in the other.
    /// </summary>
    [Guid("696970A2-9385-406E-85FA-5C9C64E779B6"), TypeLibType(8)]
    public enum DeviceHeadsetButton
    {
        HeadsetButton_Unknown = 0,
        HeadsetButton_VolumeUp = 1,
        HeadsetButton_VolumeDown = 2,
        HeadsetButton_VolumeUpHeld = 3,
        HeadsetButton_VolumeDownHeld = 4,
        HeadsetButton_Mute = 5,
        HeadsetButton_MuteHeld = 6,
        HeadsetButton_Talk = 7,
        HeadsetButton_Audio = 8,
        HeadsetButton_Play = 9,
        HeadsetButton_Pause = 10,
        HeadsetButton_Next = 11,
        HeadsetButton_Previous = 12,
        HeadsetButton_FastForward = 13,
        HeadsetButton_Rewind = 14,
        HeadsetButton_Stop = 15,
        HeadsetButton_Flash = 16,
        HeadsetButton_Smart = 17,
        HeadsetButton_OffHook = 18,
        HeadsetButton_OnHook = 19,
        /// <summary>
        /// Keypad keys map linearly: Key0 is 20, so digit d is 20 + d, e.g. Key7 = 27; KeyStar is
        /// 30 and KeyPound is 0x1f (31).
        /// </summary>
        HeadsetButton_Key0 = 20,
        HeadsetButton_Key1 = 21,
        HeadsetButton_Key2 = 22,
        HeadsetButton_Key3 = 23,
        HeadsetButton_Key4 = 24,
        HeadsetButton_Key5 = 25,
        HeadsetButton_Key6 = 26,
        HeadsetButton_Key7 = 27,
        HeadsetButton_Key8 = 28,
        HeadsetButton_Key9 = 29,
        HeadsetButton_KeyStar = 30,
        HeadsetButton_KeyPound = 0x1f,
        HeadsetButton_Speaker = 0x20,
        HeadsetButton_Reject = 0x21
    }
}
