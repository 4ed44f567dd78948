/*
 * Drives a serial light controller with six-byte ASCII frames: a command letter, a channel
 * character, two payload characters, then CR and LF. On/off and brightness requests first check
 * the channel and the level against the configured inclusive ranges. When either is out of range,
 * they return NG without sending anything. Valid requests build the frame and write it under the
 * shared lock. No reply is read, so OK means only that the write reported success.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;

namespace VisionLight
{
    internal class Light_LEESOS_LPD : LightBase_Serial
    {
        public const byte CMD_SINGLE_CHANNEL_ON_OFF = 0x48; // 'H'
        public const byte CMD_SINGLE_CHANNEL_BRIGHTNESS = 0x43; // 'C'

        public const byte BYTE_F = 0x46; // 'F'
        public const byte BYTE_G = 0x47; // 'G'
        public const byte BYTE_N = 0x4E; // 'N'
        public const byte BYTE_O = 0x4F; // 'O'
        public const byte BYTE_R = 0x52; // 'R'

        public const byte BYTE_CR = 0x0D; // '\r'
        public const byte BYTE_LF = 0x0A; // '\n'
        public const byte BYTE_0 = 0x30; // '0'

        /// <summary>
        /// Both frame kinds have the same layout: command, channel, two payload bytes, CR, LF.
        /// </summary>
        public const byte LENGTH_SINGLE_CHANNEL_ON_OFF_REQUEST_MSG = 6;
        public const byte LENGTH_SINGLE_CHANNEL_BRIGHTNESS_REQUEST_MSG = 6;

        public Light_LEESOS_LPD(string deviceId) : base(deviceId)
        {

        }
        protected override eLightResult SetOnImpl(int channel)
        {
            return LightOnOff(channel, true);
        }

        protected override eLightResult SetOffImpl(int channel)
        {
            return LightOnOff(channel, false);
        }

        private eLightResult LightOnOff(int channel, bool isOn)
        {
            // Validation runs before the lock is taken, so a rejected call never touches the
            // connection.
            if (!IsValidChannel(channel))
            {
                LOG.E($"Argument Error! Ch : {channel.ToString()}", MethodBase.GetCurrentMethod().Name);
                return eLightResult.NG;
            }

            lock (LockThis)
            {
                byte[] msg = CreateSingleChannelOnOffReqMsg(channel, isOn);

                if (!SerialConn.Write(msg, 0))
                {
                    return eLightResult.NG;
                }
            }
            return eLightResult.OK;
        }

        private static byte[] CreateSingleChannelOnOffReqMsg(int iChannel, bool isOn)
        {
            byte[] msg = new byte[LENGTH_SINGLE_CHANNEL_ON_OFF_REQUEST_MSG];
            msg[0] = CMD_SINGLE_CHANNEL_ON_OFF;     // Byte 0 : 명령(H : Channel On/Off)
            msg[1] = ConvertChannelIntToByte(iChannel);              // Byte 1 : 채널
            msg[2] = BYTE_O;                        // Byte 2 : O
            // Channel 3 on gives "H3ON\r\n", and channel 3 off gives "H3OF\r\n".
            msg[3] = isOn ? BYTE_N : BYTE_F;        // Byte 3 : On/Off(N:ON, F:OFF)
            msg[msg.Length - 2] = BYTE_CR;
            msg[msg.Length - 1] = BYTE_LF;

            return msg;
        }

        protected override eLightResult SetLevelImpl(int level, int channel)
        {
            eLightResult ret;
            try
            {
                if (!IsValidChannel(channel) || !IsValidBrightness(level))
                {
                    LOG.E($"Argument Error! Ch : {channel}, Value : {level}", MethodBase.GetCurrentMethod().Name);
                    return eLightResult.NG;
                }

                lock (LockThis)
                {
                    byte[] msg = CreateSingleChannelBrightnessReqMsg(channel, level);

                    if (!SerialConn.Write(msg, 0))
                    {
                        return eLightResult.NG;
                    }
                }

                ret = eLightResult.OK;
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message, MethodBase.GetCurrentMethod().Name);
                return eLightResult.NG;
            }

            return ret;
        }

        private bool IsValidChannel(int channel)
        {
            return IsValidValue(channel, LightConfig.Channels.Min, LightConfig.Channels.Max);
        }

        private bool IsValidBrightness(int value)
        {
            return IsValidValue(value, LightConfig.DimRange.Min, LightConfig.DimRange.Max);
        }

        /// <summary>
        /// Both bounds are inclusive, so a value equal to Min or Max passes.
        /// </summary>
        private static bool IsValidValue(int value, int min, int max)
        {
            return min <= value && value <= max;
        }

        private static byte[] CreateSingleChannelBrightnessReqMsg(int iChannel, int iValue)
        {
            byte[] msg = new byte[LENGTH_SINGLE_CHANNEL_BRIGHTNESS_REQUEST_MSG];
            byte[] value = ConvertBrightnessIntToBytes(iValue);

            msg[0] = CMD_SINGLE_CHANNEL_BRIGHTNESS;         // Byte 0 : C
            msg[1] = ConvertChannelIntToByte(iChannel);     // Byte 1 : 채널
            // The two hex characters fill bytes 2 and 3. Channel 1 at level 200 gives "C1C8\r\n".
            Array.Copy(value, 0, msg, 2, value.Length);     //Byte 2 ~3
            msg[msg.Length - 2] = BYTE_CR;
            msg[msg.Length - 1] = BYTE_LF;

            return msg;
        }

        private static byte ConvertChannelIntToByte(int iChannel)
        {
            // Channel 16 is written as 'G' because one hex digit only reaches 'F' (15). Channels
            // 10 to 15 become 'A' to 'F', and lower channels their own digit.
            if (iChannel == 0x10)
                return BYTE_G;

            byte[] convertedByte = System.Text.Encoding.Default.GetBytes(iChannel.ToString("X1"));
            return convertedByte[0];
        }

        private static byte[] ConvertBrightnessIntToBytes(int iValue)
        {
            // Values are written as at least two uppercase hex digits, so 10 becomes "0A" and 255
            // becomes "FF".
            return System.Text.Encoding.Default.GetBytes(iValue.ToString("X2"));
        }
    }
}
