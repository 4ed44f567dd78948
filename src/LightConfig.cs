/*
 * Defines the device configuration for a light: model, light type, dimming range, channel range
 * and per-channel settings. It has one subclass per connection kind, each carrying its own link
 * parameters with defaults. GetDefaultConfig maps a connection type to a fresh subclass instance,
 * and logs an error and returns null for any other type. The Modbus variant keeps the shared
 * ConnConfig property pointing at its ModbusSerialConnConfig.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using PropertyTools.DataAnnotations;
using System;
using System.Collections.ObjectModel;
using VisionCommon;

namespace VisionLight
{
    public class LightConfig : IDeviceConfig
    {
        /// <summary>
        /// Hidden from the property grid; of the subclasses here, only the Modbus variant assigns
        /// it.
        /// </summary>
        [Browsable(false)]
        public IConnConfig ConnConfig { get; set; }

        [SelectorStyle(SelectorStyle.ComboBox)]
        public eLightModel LightModel { get; set; } = eLightModel.TSM_I16R;

        public eLightType LightType { get; set; } = eLightType.Continuous;

        /// <summary>
        /// Default dimming bounds are 0 and 255; LightHub copies these bounds into every
        /// LightConfigInfo it builds.
        /// </summary>
        public Range<int> DimRange { get; set; } = (Range<int>)(0, 255);

        /// <summary>
        /// Default channel bounds are 1 and 8; Light_CCS also uses Max of this range as its
        /// fallback on-level.
        /// </summary>
        public Range<int> Channels { get; set; } = (Range<int>)(1, 8);

        /// <summary>
        /// Each entry's CamId ties a channel to a camera; LightHub filters these entries by camera
        /// and writes Level back into them when saving.
        /// </summary>
        public ObservableCollection<ChConfig> ChannelConfigs { get; set; } = new ObservableCollection<ChConfig>();

        public static IDeviceConfig GetDefaultConfig(eLightConnType lightConnType)
        {
            if(lightConnType == eLightConnType.Serial)
            {
                return new LightConfig_Serial();
            }
            else if(lightConnType == eLightConnType.Socket)
            {
                return new LightConfig_Socket();
            }
            else if(lightConnType == eLightConnType.ModbusSereial)
            {
                return new LightConnfig_ModbusSerial();
            }
            else
            {
                Logger.E("Not supported Light connection type!!!");
                // Callers receive null for an unsupported connection type and must check for it.
                return null;
            }
        }
    }

    public class LightConfig_Serial : LightConfig
    {
        public SerialConnConfig SerialConnConfig { get; set; } = new SerialConnConfig()
        {
            PortNum = 1,
            BaudRate = 115200,
            Parity = System.IO.Ports.Parity.None,
            StopBits = System.IO.Ports.StopBits.One,
            DataBits = 8,
        };
    }

    public class LightConfig_Socket : LightConfig
    {
        public SocketConnConfig SocketConnConfig { get; set; } = new SocketConnConfig
        {
            Address = new Aurora.Api.DataType.SocketAddress()
            {
                IpAddress = "100.100.100.100",
                PortNumber = 6000,
            },

            Protocol = SocketProtocol.TCP,
            ResponseTimeMS = 3000
        };
    }

    public class LightConnfig_ModbusSerial : LightConfig
    {
        public LightConnfig_ModbusSerial()
        {
            ModbusSerialConnConfig = new ModbusSerialConnConfig()
            {
                PortNum = 1,
                BaudRate = 115200,
                Parity = System.IO.Ports.Parity.None,
                StopBits = System.IO.Ports.StopBits.One,
                DataBits = 8,
                Slave = 0,
            };

            ConnConfig = ModbusSerialConnConfig;
        }

        private ModbusSerialConnConfig _ModbusSerialConnConfig;

        public ModbusSerialConnConfig ModbusSerialConnConfig
        {
            get => _ModbusSerialConnConfig;
            // Replacing the Modbus settings also repoints ConnConfig to the new object, so both
            // properties refer to the same settings.
            set
            {
                _ModbusSerialConnConfig = value;
                ConnConfig = ModbusSerialConnConfig;
            }
        }
    }
}
