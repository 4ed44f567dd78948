// Stand-in for the host program of the device framework (Aurora): its environment, its device
// manager and its event source. It does the host's part that the library relies on and no more.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Reactive.Subjects;
using Aurora.Api;
using Aurora.Api.Devices;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Aurora
{
    public class AuroraEnv
    {
        /// <summary>
        /// The framework has one event source per process, whichever environment is current.
        /// </summary>
        private static readonly EventObservable _EventObservable = new EventObservable();

        public EventObservable EventObservable => _EventObservable;

        public DeviceManager DeviceManager { get; } = new DeviceManager(_EventObservable);
    }

    public class EventObservable : IEventObservable
    {
        private readonly ConcurrentDictionary<string, Subject<string>> _subjects = new ConcurrentDictionary<string, Subject<string>>();

        public IObservable<string> AsObservable(string eventName)
        {
            return _subjects.GetOrAdd(eventName, _ => new Subject<string>());
        }

        public void Publish(string eventName, string deviceId)
        {
            _subjects.GetOrAdd(eventName, _ => new Subject<string>()).OnNext(deviceId);
        }
    }

    /// <summary>
    /// A device's config is DataPath/_config_device/&lt;deviceId&gt;.json read into the type of the
    /// default config it was registered with, or that default config when there is no file.
    /// </summary>
    public class DeviceManager : IDeviceRegistry, IDeviceEntry
    {
        private const string EVENT_DEVICE_ACTIVATED = "AURORA_SYS_DEVICE_ACTIVATED";

        private readonly EventObservable _EventObservable;
        private readonly Dictionary<string, Device> _devices = new Dictionary<string, Device>();
        private readonly Dictionary<string, IDeviceConfig> _configs = new Dictionary<string, IDeviceConfig>();

        public DeviceManager(EventObservable eventObservable)
        {
            _EventObservable = eventObservable;
        }

        /// <summary>
        /// null for an unknown id.
        /// </summary>
        public Device this[string deviceId] => _devices.TryGetValue(deviceId, out Device device) ? device : null;

        public void Register(string deviceId, Func<Device> create, IDeviceConfig defaultConfig, object parameter, bool option)
        {
            string path = ConfigPath(deviceId);
            _configs[deviceId] = File.Exists(path)
                ? (IDeviceConfig)JsonConvert.DeserializeObject(File.ReadAllText(path), defaultConfig.GetType())
                : defaultConfig;
            _devices[deviceId] = create();
        }

        public bool IsRegisteredDevice(string deviceId)
        {
            return _devices.ContainsKey(deviceId);
        }

        public IEnumerable<Device> GetDevices()
        {
            return _devices.Values;
        }

        public IDeviceConfig GetDeviceConfig(string deviceId)
        {
            return _configs[deviceId];
        }

        public void SaveDeviceConfig(string deviceId)
        {
            File.WriteAllText(ConfigPath(deviceId), JsonConvert.SerializeObject(_configs[deviceId], Formatting.Indented, new StringEnumConverter()));
        }

        public void ActivateAll()
        {
            foreach (string deviceId in _devices.Keys)
            {
                Activate(deviceId);
            }
        }

        /// <summary>
        /// A successful activation publishes AURORA_SYS_DEVICE_ACTIVATED with the device id.
        /// </summary>
        public int Activate(string deviceId)
        {
            int ret = _devices[deviceId].Activate(_configs[deviceId]);
            if (ret == 0)
            {
                _EventObservable.Publish(EVENT_DEVICE_ACTIVATED, deviceId);
            }
            return ret;
        }

        public int Deactivate(string deviceId)
        {
            return _devices[deviceId].Deactivate();
        }

        private static string ConfigPath(string deviceId)
        {
            return Path.Combine(ApplicationExt.DataPath, "_config_device", deviceId + ".json");
        }
    }
}
