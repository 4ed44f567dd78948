/*
 * Drives a serial light controller that sets brightness with three binary frames in a row: select
 * page 1, select the channel, then write a two-byte step value. All three are written under one
 * lock. A failure at any step stops the rest and yields NG. On and off have no frames of their
 * own; they go through the same level path with either the stored level or 0. No reply is read, so
 * OK means only that every write reported success.
 */
namespace VisionLight
{
    using System;

    internal class Light_LVS_ES08 : LightBase_Serial
    {
        public const byte CMD_START_CODE = 0x01;

        public const byte CMD_END_CODE = 0x04;

        public const byte CMD_OP_CODE_WRITE = 0x00;

        public const byte LENGTH_DATA_MSG = 0x01;

        public const byte LENGTH_LEVEL_DATA_MSG = 0x02;

        public const byte ADDR_PAGE_SELECT = 60;

        public const byte ADDR_CHANNEL_SELECT = 32;

        public const byte ADDR_STEP_VALUE = 40;

        public const byte LENGTH_SET_PAGE_REQUEST_MSG = 6;

        public const byte LENGTH_SET_CHANNEL_REQUEST_MSG = 6;

        /// <summary>
        /// The level frame is one byte longer than the select frames because the step value takes
        /// two data bytes.
        /// </summary>
        public const byte LENGTH_SET_LEVEL_REQUEST_MSG = 7;

        public Light_LVS_ES08(string deviceId) : base(deviceId)
        {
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
                lock (this.LockThis)
                {
                    // Page 1 is selected on every call, then the channel, then the level. Each
                    // frame carries only one value, so this order is what ties the level to the
                    // page and channel.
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
                // Exceptions anywhere in the sequence are logged and end in the NG return below.
                LOG.FuncE(ex.Message, "SetLevelImpl");
            }
            return eLightResult.NG;
        }

        private int PageSelect(int page)
        {
            try
            {
                var msg = CreatePageSelectReqMsg(page);
                if (!this.SerialConn.Write(msg, msg.Length))
                    return -1000000;

                return 0;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and folded into the same failure value as a refused write.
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
                // The cast keeps only the low eight bits of the page number.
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
                if (!this.SerialConn.Write(msg, msg.Length))
                    return -1000000;

                return 0;
            }
            catch (Exception ex)
            {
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
                if (!this.SerialConn.Write(msg, msg.Length))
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
                // A data length of 2 tells the device that two level bytes follow.
                msg[2] = LENGTH_LEVEL_DATA_MSG;
                msg[3] = ADDR_STEP_VALUE;
                // The level is split low byte first, so 1000 is sent as 232 then 3.
                msg[4] = (byte)(level % 256);
                msg[5] = (byte)(level / 256);
                msg[6] = CMD_END_CODE;
            }
            return msg;
        }
    }
}
