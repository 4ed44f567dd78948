/*
 * Builds the on, off and level frames of the colon-prefixed protocol, with fixed content apart
 * from the level value; sending and the ACK check are left to the base class.
 */
namespace VisionLight
{
    using System.Text;

    public class Light_LVS_PT0105 : Light_LVS_PT
    {
        public Light_LVS_PT0105(string deviceId) : base(deviceId)
        {
            this.DeviceId = deviceId;
        }

        internal override byte[] CreateSetOnReqMsg(int channel)
        {
            // On is ":1O1\r\n" and off is ":1O0\r\n".
            string msg = $"{":"}{"1"}{"O"}{"1"}{"\r"}{"\n"}";

            return Encoding.UTF8.GetBytes(msg);
        }

        internal override byte[] CreateSetOffReqMsg(int channel)
        {
            string msg = $"{":"}{"1"}{"O"}{"0"}{"\r"}{"\n"}";

            return Encoding.UTF8.GetBytes(msg);
        }

        internal override byte[] CreateSetLevelReqMsg(int level, int channel)
        {
            // The level is padded to four digits, so level 50 gives ":110050\r\n".
            string cmd = $"{":"}{"1"}{1}{level:D4}{"\r"}{"\n"}";

            return Encoding.UTF8.GetBytes(cmd);
        }

        internal override byte[] CreateGetLevelReqMsg(int channel)
        {
            string msg = $"{":"}{"R"}{channel:D1}{"\r"}{"\n"}";

            return Encoding.UTF8.GetBytes(msg);
        }
    }
}
