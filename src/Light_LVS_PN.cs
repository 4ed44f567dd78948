/*
 * Drives a serial light controller with fixed-length ASCII frames that end in CR LF. The
 * controller answers each frame with one byte, and only ACK counts as success. Off sends an off
 * frame. SetLevel sends a brightness frame, and on sends the same frame carrying the cached level.
 * SetLightValue sets four channels in one frame. Each write and its read happen under LockThis, so
 * a reply pairs with its request. A failed write, an empty read or a non-ACK byte yields NG or
 * false.
 */
using Aurora.Api.Devices;
using System;
using System.Collections.Generic;

namespace VisionLight
{
    internal class Light_LVS_PN : LightBase_Serial
    {
        /// <summary>
        /// These bytes are the ASCII letters E, L and A, which start the off, single-brightness and
        /// all-channel frames.
        /// </summary>
        public const byte CMD_SINGLE_CHANNEL_OFF = 0x45;
        public const byte CMD_SINGLE_CHANNEL_BRIGHTNESS = 0x4C;
        public const byte CMD_ALL_CHANNEL_BRIGHTNESS = 0x41;

        public const byte CMD_VALUE_SEPARATOR = 0x2C;

        public const byte BYTE_ACK = 0x06;
        public const byte BYTE_NAK = 0x15;
        public const byte BYTE_CR = (byte)'\r';
        public const byte BYTE_LF = (byte)'\n';
        /// <summary>
        /// Adding this ASCII '0' to a small number gives its digit character; for example, channel
        /// 2 becomes 0x32, which is '2'.
        /// </summary>
        public const byte BYTE_0 = 0x30; // 채널 번호와 브라이트니스 값을 인코딩 방법에 사용된다.

        /// <summary>
        /// Lengths include the trailing CR LF. Off is 4 bytes. Single brightness is 7: letter,
        /// channel, three digits, CR, LF. All-channel is 18: letter, 15 characters of values and
        /// commas, CR, LF.
        /// </summary>
        public const byte LENGTH_SINGLE_CHANNEL_OFF_REQUEST_MSG = 4;
        public const byte LENGTH_SINGLE_CHANNEL_BRIGHTNESS_REQUEST_MSG = 7;
        public const byte LENGTH_ALL_CHANNEL_BRIGHTNESS_REQUEST_MSG = 18;
        public const byte LENGTH_RESPONSE_MSG = 1;

        public Light_LVS_PN(string deviceId) : base(deviceId)
        {
        }

        #region public overridden method
        /// <summary>
        /// On restores the remembered level through a brightness command and answers its result.
        /// The channel must already be a key in LastChLevels.
        /// </summary>
        protected override eLightResult SetOnImpl(int channel)
        {
            return SetLevelImpl(this.LastChLevels[channel], channel);
        }

        protected override eLightResult SetOffImpl(int channel)
        {
            // Unlike CheckChannel, this check makes no exception for -1, so the all-channels
            // selector is rejected here unless Channels includes it.
            if (!IsValidChannel(channel))
            {
                LOG.E(string.Format("Argument Error! Ch : {0}", channel.ToString()));
                return eLightResult.NG;
            }

            lock (LockThis)
            {
                byte[] arrSendMsg = CreateSingleChannelOffReqMsg(channel);
                // If the write reports failure, no reply is read and the result is NG.
                if (SerialConn.Write(arrSendMsg))
                {
                    byte[] arrReceiveMsg = new byte[LENGTH_RESPONSE_MSG];
                    // Only the single reply byte is read, and a count of 0 or below is treated as
                    // a read failure.
                    if (SerialConn.Read(arrReceiveMsg) <= 0)
                    {
                        LOG.E("ReadError");
                        return eLightResult.NG;
                    }

                    bool bValidate = ValidateResponse(arrReceiveMsg);
                    if (!bValidate)
                    {
                        LOG.E("NAK");
                        return eLightResult.NG;
                    }
                }
                else
                {
                    return eLightResult.NG;
                }
            }
            return eLightResult.OK;
        }

        private static byte[] CreateSingleChannelOffReqMsg(int iChannel)
        {
            byte[] arrRequestMsg = new byte[LENGTH_SINGLE_CHANNEL_OFF_REQUEST_MSG];//&[04]<CMD>[01,28]<CH>[0D][0A]

            arrRequestMsg[0] = CMD_SINGLE_CHANNEL_OFF;
            arrRequestMsg[1] = ConvertChannelIntToByte(iChannel);
            // The trailing bytes go at fixed positions counted from the end. For channel 3 the
            // frame is E, 0x33, CR, LF.
            arrRequestMsg[arrRequestMsg.Length - 2] = BYTE_CR;
            arrRequestMsg[arrRequestMsg.Length - 1] = BYTE_LF;

            return arrRequestMsg;
        }

        protected override eLightResult SetLevelImpl(int level, int channel)
        {
            try
            {
                // Exceptions thrown while building or sending the frame are caught below and
                // reported as NG.
                if (!IsValidChannel(channel) || !IsValidBrightness(level))
                {
                    LOG.E(string.Format("Argument Error! Ch : {0}, Value : {1}", channel, level));
                    return eLightResult.NG;
                }

                lock (LockThis)
                {
                    byte[] arrSendMsg = CreateSingleChannelBrightnessReqMsg(channel, level);
                    if (SerialConn.Write(arrSendMsg))
                    {
                        byte[] arrReceiveMsg = new byte[LENGTH_RESPONSE_MSG];
                        if (SerialConn.Read(arrReceiveMsg) <= 0)
                        {
                            LOG.E("ReadError");
                            return eLightResult.NG;
                        }

                        bool bValidate = ValidateResponse(arrReceiveMsg);
                        if (!bValidate)
                        {
                            LOG.E("NAK");
                            return eLightResult.NG;
                        }
                    }
                    else
                    {
                        return eLightResult.NG;
                    }
                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                return eLightResult.NG;
            }

            return eLightResult.OK;
        }

        private bool IsValidChannel(int channel)
        {
            return IsValidValue(channel, this.LightConfig.Channels.Min, this.LightConfig.Channels.Max);
        }

        private bool IsValidBrightness(int value)
        {
            return IsValidValue(value, this.LightConfig.DimRange.Min, this.LightConfig.DimRange.Max);
        }

        private static bool IsValidValue(int value, int min, int max)
        {
            return (value >= min) && (value <= max);
        }

        private static byte[] CreateSingleChannelBrightnessReqMsg(int iChannel, int iValue)
        {
            byte[] arrRequestMsg = new byte[LENGTH_SINGLE_CHANNEL_BRIGHTNESS_REQUEST_MSG];//&[07]<CMD>[01,28]<CH>[30~39]<VALUE_100>[30~39]<VALUE_10>[30~39]<VALUE_1>[0D][0A]
            byte[] arrBrightness = ConvertBrightnessIntToBytes(iValue);

            arrRequestMsg[0] = CMD_SINGLE_CHANNEL_BRIGHTNESS;
            arrRequestMsg[1] = ConvertChannelIntToByte(iChannel);
            // The three digits go at offsets 2 to 4. For example, channel 2 at level 75 gives L,
            // '2', '0', '7', '5', CR, LF.
            Array.Copy(arrBrightness, 0, arrRequestMsg, 2, arrBrightness.Length);
            arrRequestMsg[arrRequestMsg.Length - 2] = BYTE_CR;
            arrRequestMsg[arrRequestMsg.Length - 1] = BYTE_LF;

            return arrRequestMsg;
        }

        private static byte ConvertChannelIntToByte(int iChannel)
        {
            return (byte)(iChannel + BYTE_0);
        }

        private static byte[] ConvertBrightnessIntToBytes(int iValue)
        {
            return System.Text.Encoding.Default.GetBytes(ConvertBrightnessIntToString(iValue));
        }

        private static string ConvertBrightnessIntToString(int iValue)
        {
            // Pads to at least three digits: 5 becomes "005" and 75 becomes "075". The frames have
            // room for exactly three digits per value.
            return string.Format("{0:000}", iValue);
        }

        private static bool ValidateResponse(byte[] msg)
        {
            // Any byte other than ACK, NAK included, fails validation.
            return msg[0] == BYTE_ACK;
        }
        #endregion

        #region public method
        /// <summary>
        /// Sends values[0] to values[3] in channel order in one frame. values.Count must equal
        /// Channels.Max and every value must pass the DimRange check; otherwise it returns false
        /// and sends nothing. It bypasses LightBase's activation, simulation and cache handling, so
        /// LastChLevels keeps the older levels afterwards.
        /// </summary>
        public bool SetLightValue(List<int> values)
        {
            if (values.Count != this.LightConfig.Channels.Max)
            {
                return false;
            }

            for (int i = 0; i < values.Count; i++)
            {
                if (!IsValidBrightness(values[i]))
                {
                    LOG.E(string.Format("Argument Error! Ch : {0}, Value : {1}", i + 1, values[i]));
                    return false;
                }
            }

            lock (LockThis)
            {
                byte[] arrSendMsg = CreateAllChannelBrightnessReqMsg(values);
                if (SerialConn.Write(arrSendMsg))
                {
                    byte[] arrReceiveMsg = new byte[LENGTH_RESPONSE_MSG];
                    if (SerialConn.Read(arrReceiveMsg) <= 0)
                    {
                        LOG.E("ReadError");
                        return false;
                    }

                    bool bValidate = ValidateResponse(arrReceiveMsg);
                    if (!bValidate)
                    {
                        LOG.E("NAK");
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
            return true;
        }

        private static byte[] CreateAllChannelBrightnessReqMsg(List<int> values)
        {
            byte[] arrRequestMsg = new byte[LENGTH_ALL_CHANNEL_BRIGHTNESS_REQUEST_MSG];//&[18]<CMD><VALUE_CH1>[2C]<VALUE_CH2>[2C]<VALUE_CH3>[2C]<VALUE_CH4>[0D][0A]
            byte[] arrBrightness = ConvertBrightnessIntToBytes(values);

            arrRequestMsg[0] = CMD_ALL_CHANNEL_BRIGHTNESS;
            Array.Copy(arrBrightness, 0, arrRequestMsg, 1, arrBrightness.Length);
            arrRequestMsg[arrRequestMsg.Length - 2] = BYTE_CR;
            arrRequestMsg[arrRequestMsg.Length - 1] = BYTE_LF;

            return arrRequestMsg;
        }

        private static byte[] ConvertBrightnessIntToBytes(List<int> values)
        {
            // Example: [10, 20, 300, 0] gives "010,020,300,000". Those 15 characters fill offsets
            // 1 to 15, just before CR LF.
            string str = string.Format("{0},{1},{2},{3}", ConvertBrightnessIntToString(values[0]), ConvertBrightnessIntToString(values[1]), ConvertBrightnessIntToString(values[2]), ConvertBrightnessIntToString(values[3]));

            return System.Text.Encoding.Default.GetBytes(str);
        }
        #endregion
    }
}
