/*
 * Drives the same paged controller as the serial ES08 driver, but over a socket. Brightness uses
 * the same three-frame sequence: select page 1, select the channel, then write the two-byte step
 * value. Each frame goes out with Send, and its return must be 0 for the next frame to be sent. A
 * nonzero result or an exception stops the sequence and gives NG. On and off reuse the level path
 * with the stored level or 0.
 */
using System;

namespace VisionLight
{
    public class Light_LVS_ES08_Socket : LightBase_Socket
    {
        #region Protocol

        internal const byte CMD_START_CODE = 0x01;

        internal const byte CMD_END_CODE = 0x04;

        internal const byte CMD_OP_CODE_WRITE = 0x00;

        internal const byte LENGTH_DATA_MSG = 0x01;

        internal const byte LENGTH_LEVEL_DATA_MSG = 0x02;

        internal const byte ADDR_PAGE_SELECT = 60;

        internal const byte ADDR_CHANNEL_SELECT = 32;

        internal const byte ADDR_STEP_VALUE = 40;

        internal const byte LENGTH_SET_PAGE_REQUEST_MSG = 6;

        internal const byte LENGTH_SET_CHANNEL_REQUEST_MSG = 6;

        internal const byte LENGTH_SET_LEVEL_REQUEST_MSG = 7;


        #endregion

        public Light_LVS_ES08_Socket(string deviceId) : base(deviceId)
        {
            // The id is stored on this instance as well as passed to the base constructor.
            this.DeviceId = deviceId;
        }

        /// <summary>
        /// On resends the stored level and answers the result of that send.
        /// </summary>
        protected override eLightResult SetOnImpl(int channel)
        {
            return this.SetLevelImpl(LastChLevels[channel], channel);
        }

        /// <summary>
        /// Off sends level 0 and answers the result of that send.
        /// </summary>
        protected override eLightResult SetOffImpl(int channel)
        {
            return this.SetLevelImpl(0, channel);
        }

        protected override eLightResult SetLevelImpl(int level, int channel)
        {
            try
            {
                // One lock covers all three sends, so another command cannot slip a frame between
                // the page, channel and level selections.
                lock (this.LockThis)
                {
                    if (this.PageSelect(1) == 0)
                    {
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
                    else
                    {
                        return eLightResult.NG;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in the sequence is logged and reported as NG instead of reaching
                // the caller.
                LOG.FuncE(ex.Message, "SetLevelImpl");
                return eLightResult.NG;
            }
        }


        private int PageSelect(int page)
        {
            try
            {
                var msg = CreatePageSelectReqMsg(page);
                // Send does not wait for a reply, so 0 here only means the frame went out.
                if (this.SocketConn.Send(msg) != 0)
                    return -1000000;
                return 0;
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message, "PageSelect");
                return -1000000;
            }
        }

        private byte[] CreatePageSelectReqMsg(int page)
        {
            var msg = new byte[LENGTH_SET_PAGE_REQUEST_MSG];
            {
                msg[0] = CMD_START_CODE;
                msg[1] = CMD_OP_CODE_WRITE;
                msg[2] = LENGTH_DATA_MSG;
                msg[3] = ADDR_PAGE_SELECT;
                msg[4] = (byte)page;
                msg[5] = CMD_END_CODE;
            }
            return msg;
        }

        private int ChannelSelect(int channel)
        {
            try
            {
                var msg = CreateChannelSelectReqMsg(channel);
                // A nonzero result from Send means failure and stops the sequence before the level
                // frame.
                if (this.SocketConn.Send(msg) != 0)
                    return -1000000;
                return 0;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and give the same failure value as a nonzero send result.
                LOG.FuncE(ex.Message, "ChannelSelect");
                return -1000000;
            }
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
                if (this.SocketConn.Send(msg) != 0)
                    return -1000000;
                return 0;
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message, "SendData_SetLevel");
                return -1000000;
            }
        }

        private byte[] CreateSetLevelReqMsg(int level)
        {
            var msg = new byte[LENGTH_SET_LEVEL_REQUEST_MSG];
            {
                msg[0] = CMD_START_CODE;
                msg[1] = CMD_OP_CODE_WRITE;
                // A data length of 2 marks the two level bytes, which makes this frame seven bytes
                // against six for the select frames.
                msg[2] = LENGTH_LEVEL_DATA_MSG;
                msg[3] = ADDR_STEP_VALUE;
                // Low byte first, then high byte, so a level of 300 is sent as 44 then 1.
                msg[4] = (byte)(level % 256);
                msg[5] = (byte)(level / 256);
                msg[6] = CMD_END_CODE;
            }
            return msg;
        }
    }
}
