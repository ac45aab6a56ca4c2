// Stand-in for the Jabra SDK, which no package registry serves. A device service holds the Jabra devices attached to
// this machine and raises its events when a device is attached, detached or a button is pressed on it; a device's
// ringer, mute and hook state follow the calls it gets. Attach, Detach and PressButton play the user at a headset.
using System;
using System.Collections.Generic;
using System.Linq;

namespace JabraSDK
{
    public enum ErrorStatus
    {
        None,
        DeviceError
    }

    public enum ButtonId
    {
        Hook,
        Mute,
        RejectCall,
        Flash
    }

    public interface IDevice
    {
        string Name { get; }
        int DeviceId { get; }
        ErrorStatus ErrorStatus { get; }
        bool IsInFirmwareUpdateMode { get; }
        string GetErrorMessage();
        void SetRinger(bool ringing);
        void SetMicrophoneMuted(bool muted);
        void SetHookState(bool offHook);
    }

    public class Device : IDevice
    {
        private static int lastDeviceId;

        public Device(string name, bool isJabra = true)
        {
            Name = name;
            IsJabra = isJabra;
            DeviceId = System.Threading.Interlocked.Increment(ref lastDeviceId);
        }

        public string Name { get; }
        public int DeviceId { get; }
        public bool IsJabra { get; }
        public ErrorStatus ErrorStatus { get; set; }
        public bool IsInFirmwareUpdateMode { get; set; }
        public bool IsRinging { get; private set; }
        public bool IsMicrophoneMuted { get; private set; }
        public bool IsOffHook { get; private set; }

        public string GetErrorMessage() => ErrorStatus == ErrorStatus.None ? string.Empty : $"{Name}: {ErrorStatus}";
        public void SetRinger(bool ringing) => IsRinging = ringing;
        public void SetMicrophoneMuted(bool muted) => IsMicrophoneMuted = muted;
        public void SetHookState(bool offHook) => IsOffHook = offHook;
    }

    public class DeviceAddedEventArgs : EventArgs
    {
        public DeviceAddedEventArgs(IDevice device) { Device = device; }
        public IDevice Device { get; }
    }

    public class DeviceRemovedEventArgs : EventArgs
    {
        public DeviceRemovedEventArgs(IDevice device) { Device = device; }
        public IDevice Device { get; }
    }

    public class TranslatedButtonInputEventArgs : EventArgs
    {
        public TranslatedButtonInputEventArgs(int deviceId, ButtonId buttonId, bool? value)
        {
            DeviceId = deviceId;
            ButtonId = buttonId;
            Value = value;
        }

        public int DeviceId { get; }
        public ButtonId ButtonId { get; }
        public bool? Value { get; }
    }

    public interface IDeviceService : IDisposable
    {
        event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        event EventHandler<TranslatedButtonInputEventArgs> TranslatedButtonInput;
        IEnumerable<IDevice> AvailableDevices { get; }
    }

    public interface IServiceFactory
    {
        bool DetectNonJabraDevice { get; set; }
        void SetClientId(string clientId);
        IDeviceService CreateDeviceService();
    }

    public class ServiceFactory : IServiceFactory
    {
        public bool DetectNonJabraDevice { get; set; } = true;

        public void SetClientId(string clientId)
        {
        }

        public IDeviceService CreateDeviceService() => new DeviceService(DetectNonJabraDevice);
    }

    public class DeviceService : IDeviceService
    {
        // The devices attached to this machine, and the services open on it.
        private static readonly List<Device> attached = new List<Device>();
        private static readonly List<DeviceService> open = new List<DeviceService>();

        private readonly bool detectNonJabraDevice;

        internal DeviceService(bool detectNonJabraDevice)
        {
            this.detectNonJabraDevice = detectNonJabraDevice;
            lock (open) { open.Add(this); }
        }

        public event EventHandler<DeviceAddedEventArgs> DeviceAdded;
        public event EventHandler<DeviceRemovedEventArgs> DeviceRemoved;
        public event EventHandler<TranslatedButtonInputEventArgs> TranslatedButtonInput;

        public IEnumerable<IDevice> AvailableDevices
        {
            get { lock (open) { return attached.Where(Detects).ToList(); } }
        }

        public void Dispose()
        {
            lock (open) { open.Remove(this); }
        }

        public static void Attach(Device device)
        {
            lock (open) { attached.Add(device); }
            Raise(device, service => service.DeviceAdded?.Invoke(service, new DeviceAddedEventArgs(device)));
        }

        public static void Detach(Device device)
        {
            lock (open) { attached.Remove(device); }
            Raise(device, service => service.DeviceRemoved?.Invoke(service, new DeviceRemovedEventArgs(device)));
        }

        public static void PressButton(Device device, ButtonId buttonId, bool? value)
        {
            Raise(device, service => service.TranslatedButtonInput?.Invoke(service, new TranslatedButtonInputEventArgs(device.DeviceId, buttonId, value)));
        }

        private bool Detects(Device device) => device.IsJabra || detectNonJabraDevice;

        private static void Raise(Device device, Action<DeviceService> raise)
        {
            List<DeviceService> services;
            lock (open) { services = open.Where(service => service.Detects(device)).ToList(); }
            services.ForEach(raise);
        }
    }
}
