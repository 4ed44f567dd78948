/*
 * Adds a Modbus serial link to the light base. Activation stores the config and resets per-channel
 * state. Outside simulation it then opens a ModbusConn, and calls SetOnAllInternal once the
 * connect reports OK. The public on, off and level calls pass through IsConnected before reaching
 * the base class. The register read and write helpers check IsActivated, then IsSimul, before
 * touching _ModbusConn. Activation must come before any register access, because only DoActivate
 * creates the ModbusConn that the helpers call into. In simulation, writes report OK and reads
 * report OK with value 1, with no bus traffic.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using VisionCommon;

namespace VisionLight
{
    public abstract class LightBase_ModbusSerial : LightBase
    {
        /// <summary>
        /// Created on the first non-simulated activation and reused by later activations; it stays
        /// null for a simulated instance.
        /// </summary>
        protected ModbusConn _ModbusConn = null;

        public LightBase_ModbusSerial(string deviceId) : base(deviceId)
        {
            LightConnType = eLightConnType.ModbusSereial;
        }

        protected LightBase_ModbusSerial(string deviceId, bool isSimul) : base(deviceId, isSimul)
        {
            LightConnType = eLightConnType.ModbusSereial;
            this.IsSimul = isSimul;
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            SetLightConfig(config as LightConfig);
            InitLastChParams();
            // A config of another LightConfig subtype makes this cast throw, so activation fails
            // here rather than at connect time.
            var lightConfig = (LightConnfig_ModbusSerial)this.LightConfig;

            // The simulated path returns before any connection object exists, so _ModbusConn may
            // remain null afterwards.
            if (this.IsSimul)
                return (int)eLightResult.OK;

            if (_ModbusConn == null)
            {
                _ModbusConn = new ModbusConn();
            }

            var ret = _ModbusConn.Connect(lightConfig);
            if (ret == (int)eLightResult.OK)
            {
                // Only a successful connect leads to SetOnAllInternal; any other code from Connect
                // is passed back unchanged.
                SetOnAllInternal();
            }

            return ret;
        }

        protected override int DoDeactivate()
        {
            ClearLastChParams();

            // Like activation, this checks the instance flag, so a connection opened by a
            // non-simulated light is disconnected.
            if (this.IsSimul)
            {
                return (int)eLightResult.OK;
            }

            if (_ModbusConn != null)
            {
                return _ModbusConn.Disconnect();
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

        /// <summary>
        /// Unlike the other channel accessors, this one skips the connection check and always
        /// reaches the base.
        /// </summary>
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
        /// Global simulation mode counts as connected whatever this instance's IsSimul says.
        /// Otherwise the link counts as connected once a ModbusConn exists and the base reports
        /// activation, without asking the bus itself.
        /// </summary>
        private bool IsConnected()
        {
            if (EquipAdapter.Instance.EquipMode.IsSimulMode())
                return true;

            if (_ModbusConn != null && base.IsActivated)
                return true;

            return false;
        }

        /// <summary>
        /// All six register helpers use the same guard order: not activated gives -17000, then a
        /// simulated instance gives OK, then the address is narrowed to ushort for the bus call. An
        /// address outside 0..65535 wraps, so 65536 becomes 0.
        /// </summary>
        internal int WriteWord(int address, short value)
        {
            if (IsActivated == false)
            {
                return -17000;
            }

            if (this.IsSimul)
                return (int)eLightResult.OK;

            return _ModbusConn.WriteWord((ushort)address, value);
        }

        public int WriteDoubleWord(int address, int value)
        {
            if (IsActivated == false)
            {
                return -17000;
            }

            if (this.IsSimul)
                return (int)eLightResult.OK;

            return _ModbusConn.WriteDoubleWord((ushort)address, value);
        }

        public int WriteReal(int address, float value)
        {
            if (IsActivated == false)
            {
                return -17000;
            }

            if (this.IsSimul)
                return (int)eLightResult.OK;

            return _ModbusConn.WriteReal((ushort)address, value);
        }

        /// <summary>
        /// Reads return a (code, value) pair: (-17000, -1) when not activated, (OK, 1) in
        /// simulation, otherwise whatever the bus read returns.
        /// </summary>
        public (int Result, short Value) ReadWord(int address)
        {
            if (IsActivated == false)
            {
                return (-17000, -1);
            }

            if (this.IsSimul)
                return ((int)eLightResult.OK, 1);

            return _ModbusConn.ReadWord((ushort)address);
        }

        public (int Result, int Value) ReadDoubleWord(int address)
        {
            if (IsActivated == false)
            {
                return (-17000, -1);
            }

            if (this.IsSimul)
                return ((int)eLightResult.OK, 1);

            return _ModbusConn.ReadDoubleWord((ushort)address);
        }

        public (int Result, float Value) ReadReal(int address)
        {
            if (IsActivated == false)
            {
                return (-17000, -1);
            }

            if (this.IsSimul)
                return ((int)eLightResult.OK, 1);

            return _ModbusConn.ReadReal((ushort)address);
        }
    }
}
