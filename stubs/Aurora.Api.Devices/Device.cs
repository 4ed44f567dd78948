// Stand-in for the device framework's device base (Aurora.Api.Devices.Device): the host activates
// and deactivates a device through it.
using Aurora.Api;

namespace Aurora.Api.Devices
{
    public enum DeviceType
    {
        Light,
    }

    public abstract class Device
    {
        public string DeviceId { get; set; }
        public bool IsSimul { get; set; }
        public DeviceType Type { get; set; }
        public bool IsActivated { get; private set; }

        protected abstract int DoActivate(IDeviceConfig config);
        protected abstract int DoDeactivate();

        /// <summary>
        /// 0 means success; only then does the device count as activated.
        /// </summary>
        public int Activate(IDeviceConfig config)
        {
            int ret = DoActivate(config);
            IsActivated = ret == 0;
            return ret;
        }

        public int Deactivate()
        {
            IsActivated = false;
            return DoDeactivate();
        }
    }
}
