/*
 * Drives a serial light controller with plain-text commands. Brightness and on/off each build one
 * carriage-return-terminated ASCII line, encode it as UTF-8 and write it to the serial connection
 * without reading a reply. The overrides take the shared lock, call a private sender and map its 0
 * or -1000000 result to OK or NG.
 */
namespace VisionLight
{
    using System;
    using System.Text;

    internal class Light_ERI_E_MINI : LightBase_Serial
    {
        public Light_ERI_E_MINI(string deviceId) : base(deviceId)
        {
        }

        protected override eLightResult SetLevelImpl(int level, int channel)
        {
            // The lock keeps this command from interleaving with another command on the same
            // serial connection.
            lock (this.LockThis)
            {
                if (this.SendData_SetLevel(level, channel) == 0)
                {
                    return eLightResult.OK;
                }
                else
                {
                    return eLightResult.NG;
                }
            }
        }

        /// <summary>
        /// Returns 0 on success and -1000000 if the write fails or throws.
        /// </summary>
        private int SendData_SetLevel(int level, int channel)
        {
            try
            {
                // Callers number channels from 1, but the wire numbers them from 0. Channel 2 at
                // level 50 gives "setbrightness 1 50\r".
                var sendData = $"setbrightness {channel - 1:D} {level:D}\r";
                var sendByte = Encoding.UTF8.GetBytes(sendData);
                if (!this.SerialConn.Write(sendByte, sendByte.Length))
                    return -1000000;

                return 0;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and reported with the same failure value as a refused
                // write.
                LOG.FuncE(ex.Message, "SendData_SetLevel");
                return -1000000;
            }
        }

        protected override eLightResult SetOffImpl(int channel)
        {
            lock (this.LockThis)
            {
                if (this.SendData_SetOnOff(channel, false) == 0)
                {
                    return eLightResult.OK;
                }
                else
                {
                    return eLightResult.NG;
                }
            }
        }

        protected override eLightResult SetOnImpl(int channel)
        {
            lock (this.LockThis)
            {
                if (this.SendData_SetOnOff(channel, true) == 0)
                {
                    return eLightResult.OK;
                }
                else
                {
                    return eLightResult.NG;
                }
            }
        }

        private int SendData_SetOnOff(int channel, bool on)
        {
            try
            {
                // The state is sent as 1 or 0. Turning channel 1 on gives "seton 0 1\r".
                var sendData = $"seton {channel - 1:D} {(on ? 1 : 0):G}\r";
                var sendByte = Encoding.UTF8.GetBytes(sendData);
                if (!this.SerialConn.Write(sendByte, sendByte.Length))
                    return -1000000;

                return 0;
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message, "SendData_SetOnOff");
                return -1000000;
            }
        }
    }
}
