/*
 * Requestable call updates: ring, hook, mute, reject, hold, device add and reset.
 */
namespace Taldaro.Engage.ViewModels.AppService
{
    public enum CallUpdateRequest
    {
        RingOn,
        RingOff,
        OffHook,
        OnHook,
        MuteOn,
        MuteOff,
        RejectCall,
        OnHold,
        DeviceAdded,
        ResetDevice
    }
}
