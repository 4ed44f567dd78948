/*
 * Builds frames for a two-channel controller whose on/off command states both channels at once.
 * The driver therefore keeps its own on/off flag for each channel and sends both flags on every
 * change. Level frames address one channel, or both channels with two comma-separated values when
 * the channel is -1. Deactivation clears the flags before the base class deactivates.
 */
namespace VisionLight
{
    using System.Text;

    public class Light_LVS_PT0205 : Light_LVS_PT
    {
        /// <summary>
        /// Index 0 is channel 1 and index 1 is channel 2; both start off.
        /// </summary>
        private bool[] ChannelOnOffs = new bool[2];

        public Light_LVS_PT0205(string deviceId) : base(deviceId)
        {
            this.DeviceId = deviceId;
        }

        internal override byte[] CreateSetOnReqMsg(int channel)
        {
            string msg = "";

            // A channel of -1 or 0 means all channels and updates both entries. Channel 1 or 2
            // updates its own entry, and a value above 2 would fall outside the array.
            if (channel != -1 && channel > 0)
            {
                ChannelOnOffs[channel - 1] = true;
                // The frame carries both flags in channel order. Turning channel 2 on while
                // channel 1 is off gives ":1O01\r\n".
                msg = $"{":"}{"1"}{"O"}{(ChannelOnOffs[0] ? 1 : 0):D1}{(ChannelOnOffs[1] ? 1 : 0):D1}{"\r"}{"\n"}";
            }
            else
            {
                System.Array.Fill(ChannelOnOffs, true);
                msg = $"{":"}{"1"}{"O"}{1}{1}{"\r"}{"\n"}";
            }

            return Encoding.UTF8.GetBytes(msg);
        }

        internal override byte[] CreateSetOffReqMsg(int channel)
        {
            string msg = "";

            if (channel != -1 && channel > 0)
            {
                ChannelOnOffs[channel - 1] = false;
                // Turning channel 1 off while channel 2 is on gives ":1O01\r\n", the same frame
                // built from the other side.
                msg = $"{":"}{"1"}{"O"}{(ChannelOnOffs[0] ? 1 : 0):D1}{(ChannelOnOffs[1] ? 1 : 0):D1}{"\r"}{"\n"}";
            }
            else
            {
                System.Array.Fill(ChannelOnOffs, false);
                msg = $"{":"}{"1"}{"O"}{0}{0}{"\r"}{"\n"}";
            }

            return Encoding.UTF8.GetBytes(msg);
        }

        internal override byte[] CreateSetLevelReqMsg(int level, int channel)
        {
            string cmd = "";
            if (channel == -1)
            {
                // Sends one frame covering both channels, each value four digits wide.
                cmd = $"{":"}{"1"}{1}{level:D4}{","}{level:D4}{"\r"}{"\n"}";
            }
            else
            {
                // Channel 2 at level 300 gives ":120300\r\n".
                cmd = $"{":"}{"1"}{channel:D1}{level:D4}{"\r"}{"\n"}";
            }

            return Encoding.UTF8.GetBytes(cmd);
        }

        /// <summary>
        /// Clearing the flags means the first single-channel On after deactivation sends the other
        /// channel as off.
        /// </summary>
        protected override int DoDeactivate()
        {
            for (int i = 0; i < this.ChannelOnOffs.Length; i++)
            {
                this.ChannelOnOffs[i] = false;
            }

            return base.DoDeactivate();
        }
    }
}
