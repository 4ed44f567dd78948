// Stand-in for the device framework's interfaces (Aurora.Api): device config, registry, device entry
// and event source, as the library calls them.
using System;
using Aurora.Api.Devices;

namespace Aurora.Api
{
    public interface IDeviceConfig
    {
        IConnConfig ConnConfig { get; set; }
    }

    public interface IDeviceRegistry
    {
        /// <summary>
        /// The last two arguments are the framework's own; the library passes null and false.
        /// </summary>
        void Register(string deviceId, Func<Device> create, IDeviceConfig defaultConfig, object parameter, bool option);
    }

    public interface IDeviceEntry
    {
        bool IsRegisteredDevice(string deviceId);
    }

    public interface IEventObservable
    {
        /// <summary>
        /// Each event carries the id of the device it is about.
        /// </summary>
        IObservable<string> AsObservable(string eventName);
    }
}
