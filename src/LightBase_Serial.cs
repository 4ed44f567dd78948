/*
 * Gives a light a plain serial port. Activation stores the config and resets per-channel state.
 * Outside simulation it then opens a SerialConn with the config's SerialConnConfig, and calls
 * SetOnAllInternal when the open reports OK. An already open port makes activation return OK at
 * once, so repeat activations neither reopen it nor call SetOnAllInternal again. The public on,
 * off and level calls are gated by IsConnected, which asks the port itself rather than the
 * activation flag.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using VisionCommon;

namespace VisionLight
{
    public abstract class LightBase_Serial : LightBase
    {
        /// <summary>
        /// Created on the first non-simulated activation and kept across deactivation, which only
        /// closes the port.
        /// </summary>
        protected SerialConn SerialConn = null;

        protected LightBase_Serial(string deviceId) : base(deviceId)
        {
            LightConnType = eLightConnType.Serial;
        }

        protected LightBase_Serial(string deviceId, bool isSimul) : base(deviceId, isSimul)
        {
            LightConnType = eLightConnType.Serial;
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            SetLightConfig(config as LightConfig);
            InitLastChParams();
            var lightConfig = (LightConfig_Serial)this.LightConfig;

            if (this.IsSimul == true)
                return (int)eLightResult.OK;

            if (SerialConn == null)
            {
                // False is passed as the second argument, which matches this instance, since the
                // simulated path has already returned above.
                SerialConn = new SerialConn(DeviceId, false);
            }
            else if (SerialConn.IsPortOpen() == true)
            {
                return (int)eLightResult.OK;
            }

            var ret = SerialConn.Open(lightConfig.SerialConnConfig);

            if (ret == (int)eLightResult.OK)
            {
                SetOnAllInternal();
            }

            return ret;
        }

        protected override int DoDeactivate()
        {
            ClearLastChParams();

            // Like activation, this checks the instance flag, so a port opened by a non-simulated
            // light is closed.
            if (this.IsSimul)
            {
                return (int)eLightResult.OK;
            }

            if (this.SerialConn != null)
            {
                return this.SerialConn.Close();
            }

            return (int)eLightResult.OK;
        }

        public eLightResult SetOn(int channel = -1)
        {
            if (IsConnected() == false)
                return eLightResult.NG;

            return base.SetOn(channel, false);
        }

        public eLightResult SetOff(int channel = -1)
        {
            if (IsConnected() == false)
                return eLightResult.NG;

            return base.SetOff(channel);
        }

        public bool GetOnOff(int channel)
        {
            return base.GetOnOff(channel);
        }

        public int GetLevel(int channel)
        {
            if (IsConnected() == false)
                return -1;

            return base.GetLevel(channel);
        }

        public eLightResult SetLevel(int level, int channel = -1)
        {
            if (IsConnected() == false)
                return eLightResult.NG;

            return base.SetLevel(level, channel);
        }

        /// <summary>
        /// Global simulation mode answers true even if the port is closed. Otherwise
        /// SerialConn.IsConnected decides, so a port that dropped after activation makes on, off
        /// and level calls answer NG, or -1 for GetLevel.
        /// </summary>
        private bool IsConnected()
        {
            if (EquipAdapter.Instance.EquipMode.IsSimulMode())
                return true;

            if (this.SerialConn != null && this.SerialConn.IsConnected())
                return true;

            return false;
        }
    }
}
