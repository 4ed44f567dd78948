/*
 * Drives a serial controller with ASCII frames placed between STX and ETX, one builder per
 * operation. Each builder has a per-channel form and an all-channels form, the latter chosen when
 * the channel is -1. LightBase lets -1 through CheckChannel, so these all-channel frames are what
 * an all-channels SetOn, SetOff or SetLevel sends. Each operation writes under LockThis and reads
 * no reply. Its SendData method returns 0 after a successful write and RESULT_EXCEPTION otherwise,
 * and the Impl maps these to OK or NG.
 */
using System;
using System.Text;

namespace VisionLight
{
    internal class Light_TSM_P12RV2 : LightBase_Serial
    {
        /// <summary>
        /// Matches LightBase's all-channels selector. Frames sent for it leave out the channel
        /// digits.
        /// </summary>
        private const int CH_ALL = -1;
        /// <summary>
        /// The Impl methods treat any value other than 0 as failure. This code marks a failed write
        /// or a caught exception.
        /// </summary>
        private const int RESULT_EXCEPTION = -1000000;

        public readonly string STX = Encoding.ASCII.GetString(new[] { (byte)2 });
        public readonly string ETX = Encoding.ASCII.GetString(new[] { (byte)3 });

        public readonly string CMD_ON = "ON";
        public readonly string CMD_OFF = "ON";
        public readonly string CMD_ALL_ON = "ALON";
        public readonly string CMD_ALL_OFF = "ALON";
        public readonly string CMD_LEVEL = "WR";
        public readonly string CMD_ALL_LEVEL = "ALWR";
        public readonly string CMD_READ_LEVEL = "RD";

        public Light_TSM_P12RV2(string deviceId) : base(deviceId)
        {
        }

        #region public overridden method
        /// <summary>
        /// Unlike the level-restoring controllers in TSM_I16R and TSM_STM16C, on here sends its own
        /// on command and never reads LastChLevels.
        /// </summary>
        protected override eLightResult SetOnImpl(int channel)
        {
            lock (LockThis)
            {
                if (SendData_SetOn(channel) == 0)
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
        /// Returns 0 once the bytes are written, or RESULT_EXCEPTION if the write fails or anything
        /// throws. No reply is read, so OK only means the frame went out.
        /// </summary>
        private int SendData_SetOn(int channel)
        {
            int iReturn = 0;

            try
            {
                byte[] arrSendBytes = CreateSetOnReqMsg(channel);
                if (!SerialConn.Write(arrSendBytes, arrSendBytes.Length))
                    return RESULT_EXCEPTION;
                iReturn = 0;
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                iReturn = RESULT_EXCEPTION;
            }

            return iReturn;
        }

        private byte[] CreateSetOnReqMsg(int channel)
        {
            string msg = "";
            if (channel != CH_ALL)
            {
                // Channel 4 gives STX 04ON1 ETX, and the all-channels form gives STX ALON1 ETX.
                msg = string.Format("{0}{1:00}{2}{3:D1}{4}", STX, channel, CMD_ON, 1, ETX);
            }
            else
            {
                msg = string.Format("{0}{1}{2:D1}{3}", STX, CMD_ALL_ON, 1, ETX);
            }
            return Encoding.UTF8.GetBytes(msg);
        }

        protected override eLightResult SetOffImpl(int channel)
        {
            lock (LockThis)
            {
                if (SendData_SetOff(channel) == 0)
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
            int iReturn = 0;

            try
            {
                byte[] arrSendBytes = CreateSetOffReqMsg(channel);
                if (!SerialConn.Write(arrSendBytes, arrSendBytes.Length))
                    return RESULT_EXCEPTION;
                iReturn = 0;
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                iReturn = RESULT_EXCEPTION;
            }

            return iReturn;
        }

        private byte[] CreateSetOffReqMsg(int channel)
        {
            string msg = "";
            if (channel != CH_ALL)
            {
                // Off frames end in the digit 0 where on frames end in 1. Channel 4 gives STX, 04,
                // CMD_OFF, 0, ETX.
                msg = string.Format("{0}{1:00}{2}{3:D1}{4}", STX, channel, CMD_OFF, 0, ETX);
            }
            else
            {
                msg = string.Format("{0}{1}{2:D1}{3}", STX, CMD_ALL_OFF, 0, ETX);
            }
            return Encoding.UTF8.GetBytes(msg);
        }

        private int SendData_GetLevel(int channel)
        {
            int iReturn = 0;

            try
            {
                string tempMsg = string.Format("{0}{1:00}{2}{3}", STX, channel, CMD_READ_LEVEL, ETX);
                byte[] arrSendBytes = Encoding.UTF8.GetBytes(tempMsg);
                SerialConn.Write(arrSendBytes, arrSendBytes.Length);

                byte[] arrReadBytes = new byte[100];
                SerialConn.Read(arrReadBytes);

                iReturn = 0;
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                iReturn = RESULT_EXCEPTION;
            }

            return iReturn;
        }

        protected override eLightResult SetLevelImpl(int level, int channel)
        {
            lock (LockThis)
            {
                // Any nonzero code, whether from a failed write or a caught exception, maps to NG.
                if (SendData_SetLevel(level, channel) == 0)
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
            int iReturn = 0;

            try
            {
                byte[] arrSendBytes = CreateSetLevelReqMsg(level, channel);
                if (!SerialConn.Write(arrSendBytes, arrSendBytes.Length))
                    return RESULT_EXCEPTION;

                iReturn = 0;
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
                iReturn = RESULT_EXCEPTION;
            }

            return iReturn;
        }

        private byte[] CreateSetLevelReqMsg(int level, int channel)
        {
            string msg = "";
            if (channel != CH_ALL)
            {
                // The channel is padded to two digits and the level to three. Channel 4 at level
                // 50 gives STX 04WR050 ETX, and all channels at 50 give STX ALWR050 ETX.
                msg = string.Format("{0}{1:00}{2}{3:D3}{4}", STX, channel, CMD_LEVEL, level, ETX);
            }
            else
            {
                msg = string.Format("{0}{1}{2:D3}{3}", STX, CMD_ALL_LEVEL, level, ETX);
            }
            return Encoding.UTF8.GetBytes(msg);
        }
        #endregion
    }
}
