/*
 * Defines base-station button codes used by the device SDK; the values are fixed by the COM type
 * library, so none may be renumbered.
 */
namespace Interop.Plantronics
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    
    [Guid("F25F1EFA-07E4-359F-9372-CD7CD40496B4"), TypeLibType(8)]
    public enum DeviceBaseButton
    {
        BaseButton_Unknown = 0,
        BaseButton_PstnTalk = 1,
        BaseButton_VoipTalk = 2,
        BaseButton_Subscribe = 3,
        BaseButton_PstnTalkHeld = 4,
        BaseButton_VoipTalkHeld = 5,
        BaseButton_SubscribeHeld = 6,
        /// <summary>
        /// Combined states get their own sequential codes, not bit flags, so compare them for
        /// equality rather than masking.
        /// </summary>
        BaseButton_PstnTalkAndSubscribeHeld = 7,
        BaseButton_PstnTalkAndVoipTalkHeld = 8,
        BaseButton_MakeCall = 9,
        BaseButton_MobileTalk = 10,
        BaseButton_MobileTalkHeld = 11,
        BaseButton_PstnTalkAndMobileTalkHeld = 12,
        BaseButton_VoipTalkAndMobileTalkHeld = 13,
        BaseButton_DialPad = 14,
        BaseButton_MakeCallFromCallLog = 15
    }
}
