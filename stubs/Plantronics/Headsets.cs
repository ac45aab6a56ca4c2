// Stand-in for the Plantronics headset runtime, a vendor's COM server that is not to be had here. It simulates the
// headsets plugged into this machine: Plug and Unplug play the user plugging one in or out (the last one plugged is
// the active device), PressButton, PressBaseButton and ChangeMute play the user at the headset. Ring, mute and in-call
// state follow the commands the headset receives. An unplugged device throws when read, as a released COM object does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

namespace Interop.Plantronics
{
    public enum DeviceChangeState
    {
        DeviceState_Unknown,
        DeviceState_Added,
        DeviceState_Removed
    }

    public interface ICOMBaseEvents_Event
    {
        event ICOMBaseEvents_onBaseEventReceivedEventHandler onBaseEventReceived;
    }

    public class COMSessionManager : ICOMSessionManagerEvents_Event
    {
        private static readonly List<COMDevice> plugged = new List<COMDevice>();
        private static readonly List<COMSession> sessions = new List<COMSession>();

        public event ICOMSessionManagerEvents_onDeviceStateChangedEventHandler onDeviceStateChanged;
        public event ICOMSessionManagerEvents_onCallStateChangedEventHandler onCallStateChanged;

        /// <summary>
        /// The plug-in name is ignored here, while the Plantronics runtime registers the session
        /// under that name.
        /// </summary>
        public COMSession Register(string pluginName)
        {
            var session = new COMSession(this);
            lock (sessions) { sessions.Add(session); }
            return session;
        }

        public void UnRegister(COMSession session)
        {
            lock (sessions) { sessions.Remove(session); }
        }

        /// <summary>
        /// Plugs a headset in; unless announce is false, every session manager hears of it.
        /// </summary>
        public static void Plug(COMDevice device, bool announce = true)
        {
            lock (sessions) { plugged.Remove(device); plugged.Add(device); }
            device.Unplugged = false;
            if (announce)
            {
                Notify(manager => manager.onDeviceStateChanged?.Invoke(new COMStateDeviceEventArgs(DeviceChangeState.DeviceState_Added)));
            }
        }

        public static void Unplug(COMDevice device)
        {
            lock (sessions) { plugged.Remove(device); }
            device.Unplugged = true;
            Notify(manager => manager.onDeviceStateChanged?.Invoke(new COMStateDeviceEventArgs(DeviceChangeState.DeviceState_Removed)));
        }

        internal static COMDevice ActiveDevice
        {
            get { lock (sessions) { return plugged.LastOrDefault(); } }
        }

        internal static void CallStateChanged(CallState callState)
        {
            var args = new COMCallEventArgs(callState);
            List<COMSession> registered;
            lock (sessions) { registered = sessions.ToList(); }
            registered.ForEach(session => session.RaiseCallStateChanged(args));
            Notify(manager => manager.onCallStateChanged?.Invoke(args));
        }

        private static void Notify(Action<COMSessionManager> raise)
        {
            List<COMSessionManager> managers;
            lock (sessions) { managers = sessions.Select(session => session.Manager).Distinct().ToList(); }
            managers.ForEach(raise);
        }
    }

    public class COMSession : ICOMCallEvents_Event
    {
        internal COMSession(COMSessionManager manager)
        {
            Manager = manager;
        }

        internal COMSessionManager Manager { get; }

        public event ICOMCallEvents_onCallRequestedEventHandler onCallRequested;
        public event ICOMCallEvents_onCallStateChangedEventHandler onCallStateChanged;

        public COMDevice GetActiveDevice() => COMSessionManager.ActiveDevice;

        internal void RaiseCallStateChanged(COMCallEventArgs args) => onCallStateChanged?.Invoke(args);
    }

    public class COMDevice : ICOMDeviceEvents_Event, ICOMBaseEvents_Event
    {
        private readonly string productName;
        private readonly COMHostCommand hostCommand = new COMHostCommand();
        private readonly COMDeviceListener deviceListener = new COMDeviceListener();

        public COMDevice(string productName)
        {
            this.productName = productName;
        }

        internal bool Unplugged { get; set; }

        public string ProductName => Live(productName);
        public COMHostCommand HostCommand => Live(hostCommand);
        public COMDeviceListener DeviceListener => Live(deviceListener);

        public event ICOMDeviceEvents_onButtonPressedEventHandler onButtonPressed;
        public event ICOMDeviceEvents_onMuteStateChangedEventHandler onMuteStateChanged;
        public event ICOMBaseEvents_onBaseEventReceivedEventHandler onBaseEventReceived;

        public void PressButton(DeviceHeadsetButton button)
        {
            onButtonPressed?.Invoke(new COMDeviceEventArgs(button, deviceListener.mute));
        }

        public void ChangeMute(bool mute)
        {
            deviceListener.mute = mute;
            onMuteStateChanged?.Invoke(new COMDeviceEventArgs(DeviceHeadsetButton.HeadsetButton_Mute, mute));
        }

        public void PressBaseButton(DeviceBaseButton button, int dialedKey = 0)
        {
            deviceListener.RaiseBaseButtonPressed(new COMDeviceListenerEventArgs(COMDeviceEventType.DeviceEventType_BaseButtonPressed, button, dialedKey));
            onBaseEventReceived?.Invoke(new COMBaseEventArgs(COMDeviceEventType.DeviceEventType_BaseButtonPressed));
        }

        private T Live<T>(T value)
        {
            if (Unplugged)
            {
                throw new InvalidComObjectException("COM object that has been separated from its underlying RCW cannot be used.");
            }
            return value;
        }
    }

    public class COMHostCommand
    {
        public bool SetRing { get; set; }
    }

    public class COMDeviceListener : ICOMDeviceListenerEvents_Event
    {
        public bool mute { get; set; }

        public bool IsInCall { get; private set; }

        public event ICOMDeviceListenerEvents_onBaseButtonPressedEventHandler onBaseButtonPressed;

        public void InCall(bool inCall)
        {
            IsInCall = inCall;
            COMSessionManager.CallStateChanged(inCall ? CallState.CallState_CallInProgress : CallState.CallState_CallEnded);
        }

        internal void RaiseBaseButtonPressed(COMDeviceListenerEventArgs args) => onBaseButtonPressed?.Invoke(args);
    }

    public class COMStateDeviceEventArgs
    {
        public COMStateDeviceEventArgs(DeviceChangeState deviceState) { DeviceState = deviceState; }
        public DeviceChangeState DeviceState { get; }
    }

    public class COMCallEventArgs
    {
        public COMCallEventArgs(CallState callState) { CallState = callState; }
        public CallState CallState { get; }
    }

    public class COMContact
    {
        public string Name { get; set; }
        public int Id { get; set; }
    }

    public class COMCallRequestEventArgs
    {
        public COMCallRequestEventArgs(COMContact contact) { this.contact = contact; }
        public COMContact contact { get; }
    }

    public class COMDeviceEventArgs
    {
        public COMDeviceEventArgs(DeviceHeadsetButton buttonPressed, bool mute)
        {
            ButtonPressed = buttonPressed;
            this.mute = mute;
        }

        public DeviceHeadsetButton ButtonPressed { get; }
        public bool mute { get; }
    }

    public class COMDeviceListenerEventArgs
    {
        public COMDeviceListenerEventArgs(COMDeviceEventType deviceEventType, DeviceBaseButton baseButton, int dialedKey)
        {
            DeviceEventType = deviceEventType;
            BaseButton = baseButton;
            DialedKey = dialedKey;
        }

        public COMDeviceEventType DeviceEventType { get; }
        public DeviceBaseButton BaseButton { get; }
        public int DialedKey { get; }
    }

    public class COMBaseEventArgs
    {
        public COMBaseEventArgs(COMDeviceEventType eventType) { EventType = eventType; }
        public COMDeviceEventType EventType { get; }
    }
}
