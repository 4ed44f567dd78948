/*
 * Shared base for serial controllers that use a colon-prefixed ASCII protocol and answer each
 * command with a single byte. Subclasses only build the on, off and level frames. This class takes
 * the lock and writes the frame with WriteAndRead into a one-byte buffer. A command counts as
 * accepted only when that byte is ACK (0x06). The private senders return 0 or -1000000, and the
 * overrides map that to OK or NG.
 */
namespace VisionLight
{
    using System;
    using System.Linq;
    using System.Text;

    public abstract class Light_LVS_PT : LightBase_Serial
    {
        private const byte ACK = 0x06;

        public Light_LVS_PT(string deviceId) : base(deviceId)
        {
            this.DeviceId = deviceId;
            // LOG is replaced with a logger created for this device id, and the error messages
            // below go through it.
            this.LOG = new Aurora.Api.Logger(deviceId);
        }

        protected override eLightResult SetOnImpl(int channel)
        {
            lock (this.LockThis)
            {
                if (this.SendData_SetOn(channel) == 0)
                {
                    return eLightResult.OK;
                }
                else
                {
                    return eLightResult.NG;
                }
            }
        }

        private int SendData_SetOn(int channel)
        {
            try
            {
                var msg = CreateSetOnReqMsg(channel);
                // A single byte holds the whole reply. A byte left at its initial 0 fails the ACK
                // check.
                var recv = new byte[1];
                this.SerialConn.WriteAndRead(msg, recv, msg.Length);
                if (!CheckResponse(recv))
                {
                    return -1000000;
                }
                return 0;
            }
            catch (Exception ex)
            {
                // Exceptions are logged and give the same failure value as a non-ACK reply.
                LOG.FuncE(ex.Message, "SendData_SetOn");
                return -1000000;
            }
        }

        protected override eLightResult SetOffImpl(int channel)
        {
            lock (this.LockThis)
            {
                if (this.SendData_SetOff(channel) == 0)
                {
                    return eLightResult.OK;
                }
                else
                {
                    return eLightResult.NG;
                }
            }
        }

        private int SendData_SetOff(int channel)
        {
            try
            {
                var msg = CreateSetOffReqMsg(channel);
                var recv = new byte[1];
                this.SerialConn.WriteAndRead(msg, recv, msg.Length);
                if (!CheckResponse(recv))
                {
                    return -1000000;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message, "SendData_SetOff");
                return -1000000;
            }
        }

        protected override eLightResult SetLevelImpl(int level, int channel)
        {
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

        private int SendData_SetLevel(int level, int channel)
        {
            try
            {
                var msg = CreateSetLevelReqMsg(level, channel);
                var recv = new byte[1];
                this.SerialConn.WriteAndRead(msg, recv, msg.Length);
                if (!CheckResponse(recv))
                {
                    return -1000000;
                }
                return 0;
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message, "SendData_SetLevel");
                return -1000000;
            }
        }

        /// <summary>
        /// Subclasses return the complete encoded frame, terminator included, and the senders write
        /// it with its full length.
        /// </summary>
        internal abstract byte[] CreateSetOnReqMsg(int channel);

        internal abstract byte[] CreateSetOffReqMsg(int channel);

        internal abstract byte[] CreateSetLevelReqMsg(int level, int channel);

        internal virtual byte[] CreateGetLevelReqMsg(int channel)
        {
            // The frame is ":R", the channel in decimal, then CRLF; channel 2 gives ":R2\r\n".
            string msg = $"{":"}{"R"}{channel:D1}{"\r"}{"\n"}";
            return Encoding.UTF8.GetBytes(msg);
        }

        internal bool CheckResponse(byte[] response)
        {
            // With the one-byte buffers the senders pass, the length check passes and the result
            // rests on the first byte alone.
            if (response.Length != 0 && response.FirstOrDefault() == ACK)
            {
                return true;
            }
            LOG.E($"Receive Error : {response}", "CheckResponse");
            return false;
        }
    }
}
