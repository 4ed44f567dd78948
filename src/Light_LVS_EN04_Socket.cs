/*
 * Drives the same four-channel controller over a socket, using the same six-byte frames as the
 * serial driver but waiting for a reply after each one. Every sender exchanges its frame with
 * SendAndRecieve, then checks the reply with IsReceiveDataACK. It returns 0 when the reply is
 * accepted and -1000000 otherwise, and the overrides map that to OK or NG. Brightness is a
 * channel-select exchange followed by a step-value exchange under one lock. On and off send a
 * single mask of all channels, built from the stored states.
 */
namespace VisionLight
{
    using System;
    using System.Collections.Generic;

    internal class Light_LVS_EN04_Socket : LightBase_Socket
    {
        public const byte CMD_START_CODE = 0x01;

        public const byte CMD_END_CODE = 0x04;

        public const byte CMD_OP_CODE_WRITE = 0x00;

        public const byte LENGTH_DATA_MSG = 0x01;

        public const byte ADDR_SET_LIGHT_ONOFF = 52;

        public const byte ADDR_CHANNEL_SELECT = 32;

        public const byte ADDR_STEP_VALUE = 40;

        public const byte LENGTH_LIGHT_ONOFF_REQUEST_MSG = 6;

        public const byte LENGTH_SET_CHANNEL_REQUEST_MSG = 6;

        public const byte LENGTH_SET_LEVEL_REQUEST_MSG = 6;

        public Light_LVS_EN04_Socket(string deviceId) : base(deviceId)
        {
        }

        protected override eLightResult SetLevelImpl(int level, int channel)
        {
            lock (this.LockThis)
            {
                // The level frame names no channel, so the select must be acknowledged first. If
                // it is not, no level frame is sent.
                if (this.ChannelSelect(channel) == 0)
                {
                    if (this.SendData_SetLevel(level) == 0)
                    {
                        return eLightResult.OK;
                    }
                    else
                    {
                        return eLightResult.NG;
                    }
                }
                else
                {
                    return eLightResult.NG;
                }
            }
        }

        private int ChannelSelect(int channel)
        {
            try
            {
                var msg = CreateChannelSelectReqMsg(channel);
                // The reply is read into response and judged below. A send that throws skips
                // straight to the catch.
                this.SocketConn.SendAndRecieve(msg, out byte[] response);

                if (this.IsReceiveDataACK(response))
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                // After logging, control falls through to the shared failure return below, the
                // same as for a rejected reply.
                LOG.FuncE(ex.Message, "ChannelSelect");
            }
            return -1000000;
        }

        private byte[] CreateChannelSelectReqMsg(int channel)
        {
            var msg = new byte[LENGTH_SET_CHANNEL_REQUEST_MSG];
            {
                msg[0] = CMD_START_CODE;
                msg[1] = CMD_OP_CODE_WRITE;
                msg[2] = LENGTH_DATA_MSG;
                msg[3] = ADDR_CHANNEL_SELECT;
                // The cast keeps only the low eight bits of the channel.
                msg[4] = (byte)channel;
                msg[5] = CMD_END_CODE;
            }
            return msg;
        }

        private int SendData_SetLevel(int level)
        {
            try
            {
                var msg = CreateSetLevelReqMsg(level);
                this.SocketConn.SendAndRecieve(msg, out byte[] response);

                if (this.IsReceiveDataACK(response))
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message, "SendData_SetLevel");
            }
            return -1000000;
        }

        private byte[] CreateSetLevelReqMsg(int level)
        {
            var msg = new byte[LENGTH_SET_LEVEL_REQUEST_MSG];
            {
                msg[0] = CMD_START_CODE;
                msg[1] = CMD_OP_CODE_WRITE;
                msg[2] = LENGTH_DATA_MSG;
                msg[3] = ADDR_STEP_VALUE;
                // Levels above 255 wrap, because only the low eight bits are kept; 300 is sent as
                // 44.
                msg[4] = (byte)level;
                msg[5] = CMD_END_CODE;
            }
            return msg;
        }

        /// <summary>
        /// On and off send the same mask frame, with the requested state for the channel.
        /// </summary>
        protected override eLightResult SetOffImpl(int channel)
        {
            lock (this.LockThis)
            {
                // The lock is held across the send and the wait for its reply, so a second command
                // cannot start before this one is answered.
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

        private int SendData_SetOnOff(int channel, bool isOn)
        {
            try
            {
                // The mask starts from the states held before this call. Only the requested
                // channel changes, or every channel when the channel is -1.
                var data = ConvertChOnOffs(channel, isOn, this.LastChOnOffs);
                var msg = CreateSetOnOffReqMsg(data);
                this.SocketConn.SendAndRecieve(msg, out byte[] response);

                if (this.IsReceiveDataACK(response))
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message, "SendData_SetOnOff");
            }
            return -1000000;
        }

        /// <summary>
        /// Packs channels 4 down to 1 into a bitmask with channel 4 as the high bit, the requested
        /// channel (every channel for -1) taking isOn and the others their stored state. Example:
        /// channels 1 and 3 on gives "0101", which is 5. A channel missing from the dictionary adds
        /// no bit, so the remaining bits shift down. The stored state is left to the caller, which
        /// updates it only after an acknowledged send.
        /// </summary>
        private static byte ConvertChOnOffs(int channel, bool isOn, Dictionary<int, bool> lastChOnOffs)
        {
            string bitStr = "";
            for (int i = 4; i >= 1; i--)
            {
                if (lastChOnOffs.ContainsKey(i))
                {
                    if ((i == channel || channel == -1) ? isOn : lastChOnOffs[i].Equals(true))
                        bitStr += "1";
                    else
                        bitStr += "0";
                }
            }

            // If none of channels 1 to 4 is in the dictionary, the bit string is empty and the
            // conversion throws. The caller's catch then reports failure.
            return Convert.ToByte(Convert.ToInt32(bitStr, 2));
        }

        private static byte[] CreateSetOnOffReqMsg(byte data)
        {
            var msg = new byte[LENGTH_LIGHT_ONOFF_REQUEST_MSG];
            {
                msg[0] = CMD_START_CODE;
                msg[1] = CMD_OP_CODE_WRITE;
                msg[2] = LENGTH_DATA_MSG;
                msg[3] = ADDR_SET_LIGHT_ONOFF;
                // The one data byte is the full mask, so every send restates all channels.
                msg[4] = data;
                msg[5] = CMD_END_CODE;
            }
            return msg;
        }

        /// <summary>
        /// Rejects a missing reply, an empty reply and one whose first byte is NAK (0x15), logging
        /// which case it was. Any other reply counts as an acknowledgement, whatever its remaining
        /// bytes hold.
        /// </summary>
        private bool IsReceiveDataACK(byte[] receiveData)
        {
            if (receiveData == null)
            {
                LOG.FuncE("ReceiveData is null.", "IsReceiveDataACK");
                return false;
            }

            if (receiveData.Length == 0)
            {
                LOG.FuncE("ReceiveData Length Zero.", "IsReceiveDataACK");
                return false;
            }

            if (receiveData[0] == 0x15)
            {
                LOG.FuncE("ReceiveData NAK Error.", "IsReceiveDataACK");
                return false;
            }
            return true;
        }
    }
}
