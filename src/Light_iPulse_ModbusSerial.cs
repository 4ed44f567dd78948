/*
 * Drives a Modbus serial light through word-register writes. A mode register selects off,
 * continuous or strobe, separate registers hold continuous and pulse brightness, and duration is
 * written as a float. Register accesses are followed by a 100 ms pause, so a level change that
 * reads the mode and then writes brightness takes at least 200 ms. On selects strobe mode and off
 * writes mode 0. The channel argument is ignored throughout, so the device acts as a single light.
 */
using Aurora.Api;
using System.Threading;

namespace VisionLight
{
    public class Light_iPulse_ModbusSerial : LightBase_ModbusSerial
    {
        //Modbus
        private const int _SetLightMode = 0x300;
        private const int _SetDuration = 0x310;
        private const int _SetPeriod = 0x312;
        private const int _SetContinuousBrightness = 0x330;
        private const int _SetPulseBrightness = 0x340;

        public Light_iPulse_ModbusSerial(string deviceId) : base(deviceId)
        {
            this.DeviceId = deviceId;
        }

        /// <summary>
        /// The mode is read first. Mode 1 sends the level to the continuous-brightness register;
        /// any other value, off or strobe, sends it to the pulse-brightness register. The level is
        /// narrowed to short, so 70000 wraps to 4464.
        /// </summary>
        protected override eLightResult SetLevelImpl(int level, int channel)
        {
            LOG.FuncI();

            (int mr, int mode) = ReadWord(_SetLightMode);
            if (mr != (int)eLightResult.OK)
                return eLightResult.NG;
            Thread.Sleep(100);

            if (mode == 1)
            {
                mr = WriteWord(_SetContinuousBrightness, (short)level);
                if (mr != (int)eLightResult.OK)
                    return eLightResult.NG;
            }
            else
            {
                mr = WriteWord(_SetPulseBrightness, (short)level);
                if (mr != (int)eLightResult.OK)
                    return eLightResult.NG;
            }
            Thread.Sleep(100);

            return eLightResult.OK;

        }

        protected override eLightResult SetOffImpl(int channel)
        {
            LOG.FuncI();

            // A failed write answers NG.
            if (WriteWord(_SetLightMode, 0) != (int)eLightResult.OK)
                return eLightResult.NG;
            Thread.Sleep(100);

            return eLightResult.OK;
        }

        protected override eLightResult SetOnImpl(int channel)
        {
            LOG.FuncI();

            // Switching on selects strobe mode, not continuous mode. A failed write answers NG.
            if (WriteWord(_SetLightMode, 2) != (int)eLightResult.OK)
                return eLightResult.NG;
            Thread.Sleep(100);

            return eLightResult.OK;
        }

        /// <summary>
        /// Continuous and off are written only when the read value differs, while strobe is always
        /// written. A failed read returns -1 when not activated, which matches neither 0 nor 1, so
        /// the write is attempted and its own result decides. Any other mode value falls through to
        /// OK.
        /// </summary>
        public eLightResult ModeChange(eLIGHT_MODE mode)
        {
            (int ret, int read) = ReadWord(_SetLightMode);
            Thread.Sleep(100);

            if (mode == eLIGHT_MODE.Continous)
            {
                if (read != 1)
                {
                    ret = WriteWord(_SetLightMode, 1);
                    Thread.Sleep(100);
                    if (ret != (int)eLightResult.OK)
                        return eLightResult.NG;
                }
            }
            else if (mode == eLIGHT_MODE.Off)
            {
                if (read != 0)
                {
                    ret = WriteWord(_SetLightMode, 0);
                    Thread.Sleep(100);
                    if (ret != (int)eLightResult.OK)
                        return eLightResult.NG;
                }
            }
            else if (mode == eLIGHT_MODE.Strobe)
            {
                ret = WriteWord(_SetLightMode, 2);
                Thread.Sleep(100);
                if (ret != (int)eLightResult.OK)
                    return eLightResult.NG;
            }

            return eLightResult.OK;
        }

        /// <summary>
        /// Reads the mode register and waits 100 ms before the float write; the read's outcome does
        /// not affect the result.
        /// </summary>
        public eLightResult SetDuration(double duration)
        {
            ReadWord(_SetLightMode);
            Thread.Sleep(100);

            int ret = WriteReal(_SetDuration, (float)duration);
            if (ret != (int)eLightResult.OK)
                return eLightResult.NG;
            Thread.Sleep(100);

            return eLightResult.OK;
        }

        /// <summary>
        /// Member order gives Off 0, Continous 1 and Strobe 2, the same numbers ModeChange writes
        /// to the mode register.
        /// </summary>
        public enum eLIGHT_MODE
        {
            Off,
            Continous,
            Strobe
        }
    }
}
