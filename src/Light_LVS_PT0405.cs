/*
 * Builds frames for a controller with a per-channel on/off command. A channel of -1 instead uses a
 * single command that sets all four outputs.
 */
namespace VisionLight
{
    using System.Text;

    public class Light_LVS_PT0405 : Light_LVS_PT
    {
        public Light_LVS_PT0405(string deviceId) : base(deviceId)
        {
            this.DeviceId = deviceId;
        }

        internal override byte[] CreateSetOnReqMsg(int channel)
        {
            string msg = "";

            if (channel != -1)
            {
                // Channel 3 on gives ":1U31\r\n".
                msg = $"{":"}{"1"}{"U"}{channel:D1}{"1"}{"\r"}{"\n"}";
            }
            else
            {
                msg = $"{":"}{"1"}{"O"}{"1"}{1}{1}{1}{"\r"}{"\n"}";
            }

            return Encoding.UTF8.GetBytes(msg);
        }

        internal override byte[] CreateSetOffReqMsg(int channel)
        {
            string msg = "";

            if (channel != -1)
            {
                msg = $"{":"}{"1"}{"U"}{channel:D1}{"0"}{"\r"}{"\n"}";
            }
            else
            {
                // All channels on is ":1O1111\r\n" and all off is ":1O0000\r\n".
                msg = $"{":"}{"1"}{"O"}{"0"}{0}{0}{0}{"\r"}{"\n"}";
            }

            return Encoding.UTF8.GetBytes(msg);
        }

        internal override byte[] CreateSetLevelReqMsg(int level, int channel)
        {
            string cmd = "";
            if (channel != -1)
            {
                // Levels are padded to four digits, so channel 2 at level 80 gives ":120080\r\n".
                cmd = $"{":"}{"1"}{channel:D1}{level:D4}{"\r"}{"\n"}";
            }
            else
            {
                // For -1 the same level goes to four channels; level 100 gives
                // ":110100,0100,0100,0100\r\n".
                cmd = $"{":"}{"1"}{"1"}{level:D4}{","}{level:D4}{","}{level:D4}{","}{level:D4}{"\r"}{"\n"}";
            }

            return Encoding.UTF8.GetBytes(cmd);
        }
    }
}
