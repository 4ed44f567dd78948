/*
 * Gives a light a socket link. Activation stores the config and resets per-channel state. Outside
 * simulation it then connects a SocketConn to the configured address, and calls SetOnAllInternal
 * when that reports OK. The socket object is built once, with the protocol from the config seen at
 * that time, and is reused for later connects. On, off and level requests pass through
 * IsConnected, which accepts global simulation mode or a live socket, before the base class
 * handles them.
 */
using Aurora.Api;
using VisionCommon;

namespace VisionLight
{
    public abstract class LightBase_Socket : LightBase
    {
        protected SocketConn SocketConn = null;

        protected LightBase_Socket(string deviceId) : base(deviceId)
        {
            LightConnType = eLightConnType.Socket;
        }

        protected LightBase_Socket(string deviceId, bool isSimul) : base(deviceId, isSimul)
        {
            LightConnType = eLightConnType.Socket;
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            SetLightConfig(config as LightConfig);
            InitLastChParams();
            var lightConfig = (LightConfig_Socket)this.LightConfig;

            if (this.IsSimul == true)
                return (int)eLightResult.OK;

            // The protocol is read from the config only when this object is first built; later
            // activations reuse it as built even if the configured protocol changed.
            if (this.SocketConn == null)
            {
                //DeviceId, IsSimul, protocol
                this.SocketConn = new SocketConn(DeviceId, IsSimul, lightConfig.SocketConnConfig.Protocol);
            }

            // Connect runs on every activation, whereas the serial variant returns early when its
            // port is already open.
            var ret = this.SocketConn.Connect(lightConfig.SocketConnConfig);

            if (ret == (int)eLightResult.OK)
            {
                SetOnAllInternal();
            }

            return ret;
        }

        protected override int DoDeactivate()
        {
            ClearLastChParams();

            // Like activation, this checks the instance flag, so a socket opened by a non-simulated
            // light is closed.
            if (this.IsSimul)
            {
                return (int)eLightResult.OK;
            }

            if (this.SocketConn != null)
            {
                return this.SocketConn.Close();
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
        /// Global simulation mode overrides the socket state; otherwise SocketConn.IsConnected must
        /// report true for channel commands to proceed.
        /// </summary>
        private bool IsConnected()
        {
            if (EquipAdapter.Instance.EquipMode.IsSimulMode())
                return true;

            if (this.SocketConn != null && this.SocketConn.IsConnected())
                return true;

            return false;
        }
    }
}
