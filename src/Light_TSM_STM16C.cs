/*
 * Drives a serial controller with a single frame type that writes a level. On resends the cached
 * level for the channel, off writes 0, and set writes the requested level. Writes run under
 * LockThis and no reply is read, so OK means only that the write reported success.
 */
using Aurora.Api;
using System;
using System.Text;

namespace VisionLight
{
    internal class Light_TSM_STM16C : LightBase_Serial
    {
        public static readonly string STX = Encoding.ASCII.GetString(new[] { (byte)2 });
        public static readonly string ETX = Encoding.ASCII.GetString(new[] { (byte)3 });
        public readonly static int PAGE = 1;

        public Light_TSM_STM16C(string deviceId) : base(deviceId)
        {
        }

        #region public overridden method
        protected override eLightResult SetOnImpl(int channel)
        {
            // The channel must already be a key in LastChLevels. InitLastChParams seeds keys 1 to
            // Channels.Max.
            return SetLevelImpl(this.LastChLevels[channel], channel);
        }

        /// <summary>
        /// Turning off writes level 0 and leaves the remembered level untouched, so a later on
        /// restores it. Both answer the result of the write.
        /// </summary>
        protected override eLightResult SetOffImpl(int channel)
        {
            return SetLevelImpl(0, channel);
        }

        protected override eLightResult SetLevelImpl(int level, int channel)
        {
            try
            {
                lock (LockThis)
                {
                    ClearBuffer();
                    // A failed write and any exception both end as NG.
                    if (!SendData_StrToByte(level, channel))
                        return eLightResult.NG;

                    return eLightResult.OK;
                }
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
            }

            return eLightResult.NG;
        }

        private bool SendData_StrToByte(int level, int channel)
        {
            try
            {
                // The frame is STX, WFT, a two-digit channel, the one-digit PAGE, a four-digit
                // level, then ETX. For example, channel 5 at level 255 gives STX WFT0510255 ETX.
                string strSend = string.Format("{0}WFT{1:d2}{2:d1}{3:d4}{4}", STX, channel, PAGE, level, ETX);
                byte[] bSend = Encoding.UTF8.GetBytes(strSend);
                return SerialConn.Write(bSend, bSend.Length);
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
            }
            return false;
        }

        private void ClearBuffer()
        {
            try
            {
            }
            catch (Exception ex)
            {
                LOG.FuncE(ex.Message);
            }
        }
        #endregion
    }
}
