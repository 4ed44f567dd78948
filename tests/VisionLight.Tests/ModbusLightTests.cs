/*
 * Drives Light_iPulse_ModbusSerial over a pty peer whose reply function is an in-memory
 * ModbusSlave, then reads the slave's registers to see what each light call wrote. Coverage
 * includes the on, off, level, mode and duration registers, and the raw word, double word and real
 * helpers before and after activation. It also checks the error results for an exception reply, a
 * bad CRC and a silent peer, and a saved config read back through a fresh device manager.
 */
using System;
using Aurora;
using VisionCommon;
using Xunit;

namespace VisionLight.Tests
{
    public class ModbusLightTests
    {
        /// <summary>
        /// One channel on slave address 7, which is the Slave value the last test reads back.
        /// </summary>
        private const string CONFIG = "{\"LightModel\":\"IPLUS_LED_MODBUS_SERIAL\",\"Channels\":{\"Min\":1,\"Max\":1},"
            + "\"ModbusSerialConnConfig\":{\"PortNum\":1,\"Slave\":7}}";

        /// <summary>
        /// xUnit builds a new instance of the class for each test, so every test starts with a
        /// zeroed slave.
        /// </summary>
        private readonly ModbusSlave _slave = new ModbusSlave();

        [Fact]
        public void TheLightsCallsReachTheirRegisters()
        {
            using var peer = new PtyPeer(_slave.Reply);
            // Preset to 5 so that both the 2 after SetOn and the 0 after SetOff are values the
            // light wrote.
            _slave.Registers[0x300] = 5;
            var host = new Host(false, CONFIG);
            Assert.Equal(0, host.Devices.Activate("Light1"));
            Assert.Equal(0, peer.Untaken());
            var light = (Light_iPulse_ModbusSerial)host.Light();

            Assert.Equal(eLightResult.OK, light.SetOn(1));
            Assert.Equal(2, _slave.Registers[0x300]);
            Assert.Equal(eLightResult.OK, light.SetOff(1));
            Assert.Equal(0, _slave.Registers[0x300]);
            Assert.Equal(eLightResult.OK, light.SetLevel(100, 1));
            Assert.Equal(100, _slave.Registers[0x340]);

            // After switching to continuous mode, register 0x300 holds 1 and levels go to 0x330
            // instead of 0x340.
            Assert.Equal(eLightResult.OK, light.ModeChange(Light_iPulse_ModbusSerial.eLIGHT_MODE.Continous));
            Assert.Equal(1, _slave.Registers[0x300]);
            Assert.Equal(eLightResult.OK, light.SetLevel(120, 1));
            Assert.Equal(120, _slave.Registers[0x330]);
            Assert.Equal(eLightResult.OK, light.SetDuration(1.5));
            Assert.Equal((0, 1.5f), light.ReadReal(0x310));
        }

        [Fact]
        public void RegisterCallsAnswerMinus17000BeforeActivationThenReachTheSlave()
        {
            using var peer = new PtyPeer(_slave.Reply);
            var host = new Host(false, CONFIG);
            var light = (Light_iPulse_ModbusSerial)host.Light();
            // Before activation the register helpers return -17000, and ReadWord pairs it with -1.
            Assert.Equal(-17000, light.WriteDoubleWord(0x312, 1));
            Assert.Equal((-17000, (short)-1), light.ReadWord(0x312));

            host.Devices.Activate("Light1");
            Assert.Equal(0, light.WriteDoubleWord(0x312, 123456));
            // 123456 is 0x0001E240: the high word 0x0001 lands in 0x312 and the low word 0xE240 in
            // 0x313, so ReadWord(0x312) afterwards gives 1.
            Assert.Equal(new ushort[] { 0x0001, 0xE240 }, _slave.Registers[0x312..0x314]);
            Assert.Equal((0, 123456), light.ReadDoubleWord(0x312));
            Assert.Equal((0, (short)1), light.ReadWord(0x312));
            Assert.Equal(0, light.WriteReal(0x314, -2.25f));
            Assert.Equal((0, -2.25f), light.ReadReal(0x314));
        }

        [Fact]
        public void ABadCrcAnExceptionOrNoReplyGivesANonZeroResult()
        {
            using var peer = new PtyPeer(_slave.Reply);
            var host = new Host(false, CONFIG);
            host.Devices.Activate("Light1");
            var light = (Light_iPulse_ModbusSerial)host.Light();

            // 0x400 is one past the slave's registers, so the slave answers exception 2. A
            // corrupted CRC and then no reply at all each give a non-zero result too.
            Assert.NotEqual(0, light.ReadWord(0x400).Result);
            _slave.BadCrc = true;
            Assert.NotEqual(0, light.ReadWord(0x300).Result);
            peer.Reply = null;
            Assert.NotEqual(0, light.WriteReal(0x310, 1));
        }

        [Fact]
        public void ASavedConfigReadsBackWithConnConfigTheSameObjectAsTheModbusSettings()
        {
            var host = new Host(false, CONFIG);
            host.Devices.SaveDeviceConfig("Light1");

            var devices = new AuroraEnv().DeviceManager;
            // A new device manager, registered with the default Modbus config, reads back the
            // saved Light1 config. That config must share one object between ConnConfig and
            // ModbusSerialConnConfig and keep slave 7.
            devices.Register("Light1", () => host.Light(), LightConfig.GetDefaultConfig(eLightConnType.ModbusSereial), null, false);
            var config = (LightConnfig_ModbusSerial)devices.GetDeviceConfig("Light1");

            Assert.Same(config.ModbusSerialConnConfig, config.ConnConfig);
            Assert.Equal(7, config.ModbusSerialConnConfig.Slave);
        }
    }
}
