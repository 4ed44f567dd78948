/*
 * Drives a serial controller with a single frame type that writes a level. On resends the cached
 * level, off writes 0, and set writes the requested level. Frames are written under LockThis and
 * no reply is read, so OK means only that the write reported success.
 */
using System;
using System.Text;

namespace VisionLight
{
    internal class Light_TSM_I16R : LightBase_Serial
    {
        public readonly string STX = Encoding.ASCII.GetString(new[] { (byte)2 });
        public readonly string ETX = Encoding.ASCII.GetString(new[] { (byte)3 });
        /// <summary>
        /// GROUP fills the two-digit group field of every frame, which comes out as 01.
        /// </summary>
        public readonly int GROUP = 1;

        public Light_TSM_I16R(string deviceId) : base(deviceId)
        {
        }

        #region public overridden method
        /// <summary>
        /// On resends the last remembered level, and that level must already be cached for the
        /// channel. Off writes 0, so the remembered level is kept. Both answer the result of the
        /// write.
        /// </summary>
        protected override eLightResult SetOnImpl(int channel)
        {
            return SetLevelImpl(this.LastChLevels[channel], channel);
        }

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
                    // A false result from the write gives NG. Any exception is logged and also
                    // ends as NG.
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
                // The frame is STX, group 01, WL, a two-digit channel, a three-digit level, then
                // ETX. For example, channel 3 at level 120 gives STX 01WL03120 ETX.
                string strSend = string.Format("{0}{1:d2}WL{2:d2}{3:d3}{4}", STX, GROUP, channel, level, ETX);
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
