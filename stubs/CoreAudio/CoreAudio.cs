// Stand-in for the CoreAudio endpoint library (Windows' audio endpoint API), which no package registry serves and which
// needs Windows. It keeps a table of this machine's audio endpoints with a default endpoint per direction; only a
// caller's own Endpoints.Add and SetDefaultAudioEndpoint fill it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace CoreAudio
{
    public enum DataFlow
    {
        Render,
        Capture,
        All
    }

    public enum Role
    {
        Console,
        Multimedia,
        Communications
    }

    [Flags]
    public enum DeviceState
    {
        Active = 1,
        Disabled = 2,
        NotPresent = 4,
        Unplugged = 8,
        MaskAll = 15
    }

    public class MMDevice
    {
        public MMDevice(string id, string deviceFriendlyName, DataFlow dataFlow)
        {
            ID = id;
            DeviceFriendlyName = deviceFriendlyName;
            DataFlow = dataFlow;
        }

        public string ID { get; }
        public string DeviceFriendlyName { get; }
        public DataFlow DataFlow { get; }
        public DeviceState State { get; set; } = DeviceState.Active;
    }

    public class MMDeviceEnumerator
    {
        private static readonly Dictionary<DataFlow, MMDevice> defaults = new Dictionary<DataFlow, MMDevice>();

        public static List<MMDevice> Endpoints { get; } = new List<MMDevice>();

        public MMDeviceEnumerator(Guid eventContext)
        {
        }

        public MMDevice GetDevice(string id)
        {
            lock (Endpoints)
            {
                return Endpoints.FirstOrDefault(endpoint => endpoint.ID == id) ?? throw new ArgumentException($"No audio endpoint {id}");
            }
        }

        /// <summary>
        /// One default a direction serves every role.
        /// </summary>
        public MMDevice GetDefaultAudioEndpoint(DataFlow dataFlow, Role role)
        {
            lock (Endpoints)
            {
                // The role argument plays no part here, while Windows can keep a separate default
                // communications endpoint apart from the console and multimedia one.
                if (defaults.TryGetValue(dataFlow, out var endpoint) && Endpoints.Contains(endpoint))
                {
                    return endpoint;
                }
                throw new InvalidOperationException($"No default {dataFlow} audio endpoint");
            }
        }

        public void SetDefaultAudioEndpoint(MMDevice device)
        {
            lock (Endpoints)
            {
                if (!Endpoints.Contains(device) || device.State != DeviceState.Active)
                {
                    throw new ArgumentException($"Audio endpoint {device.ID} is not active");
                }
                defaults[device.DataFlow] = device;
            }
        }

        public IEnumerable<MMDevice> EnumerateAudioEndPoints(DataFlow dataFlow, DeviceState stateMask)
        {
            lock (Endpoints)
            {
                return Endpoints.Where(endpoint => (dataFlow == DataFlow.All || endpoint.DataFlow == dataFlow) && (endpoint.State & stateMask) != 0).ToList();
            }
        }
    }
}
