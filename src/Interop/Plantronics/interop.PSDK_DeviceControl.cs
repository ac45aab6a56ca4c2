/*
 * Defines the kinds of device event the SDK reports, split by source (headset, base station and
 * ATD), each with a button-press kind and a state-change kind.
 */
namespace Interop.Plantronics
{
    using System;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    [Guid("870689EC-3BD8-33FE-924D-77841FF30ACA"), TypeLibType(8)]
    public enum COMDeviceEventType
    {
        DeviceEventType_Unknown = 0,
        DeviceEventType_HeadsetButtonPressed = 1,
        DeviceEventType_HeadsetStateChanged = 2,
        DeviceEventType_BaseButtonPressed = 3,
        DeviceEventType_BaseStateChanged = 4,
        DeviceEventType_ATDButtonPressed = 5,
        DeviceEventType_ATDStateChanged = 6
    }
}
