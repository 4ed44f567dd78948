/*
 * Holds the shared state and rules for every light controller. Subclasses supply only the three
 * Impl calls, while SetOn, SetOff and SetLevel first check activation, channel and level, then
 * skip any request the cache already matches. The caches change only after an OK result.
 * LastChOnOffs and LastChLevels are the only record of channel state, and the getters read them
 * without querying the device. In simulation mode the Impl call is skipped and OK is assumed.
 * LightConfig must be set before any public call, because every check reads it.
 */
using Aurora.Api;
using Aurora.Api.Devices;
using System.Collections.Generic;

namespace VisionLight
{
    public abstract class LightBase : Device
    {
        /// <summary>
        /// Each Impl is called only after all checks pass and only outside simulation. Its OK
        /// result is what lets the caller record the new state in the caches.
        /// </summary>
        protected abstract eLightResult SetOnImpl(int channel);
        protected abstract eLightResult SetOffImpl(int channel);
        protected abstract eLightResult SetLevelImpl(int level, int channel);

        protected Logger LOG { get; set; }

        protected LightConfig LightConfig { get; set; }
        public eLightConnType LightConnType { get; set; } = eLightConnType.None;
        /// <summary>
        /// Subclasses lock on this object around a write and its reply, so that frames from
        /// different threads do not interleave.
        /// </summary>
        protected readonly object LockThis = new object();
        /// <summary>
        /// Holds the last confirmed level for each channel. Key -1 is added once an all-channels
        /// call succeeds.
        /// </summary>
        protected Dictionary<int, int> LastChLevels { get; set; } = new Dictionary<int, int>();
        protected Dictionary<int, bool> LastChOnOffs { get; set; } = new Dictionary<int, bool>();

        /// <summary>
        /// Reads the simulation mode from the equipment settings and passes it on to the
        /// two-argument constructor.
        /// </summary>
        protected LightBase(string deviceId) : this(deviceId, VisionCommon.EquipmentInfoManager.EquipmentInfo.SimulationMode)
        {
        }

        protected LightBase(string deviceId, bool isSimul) : base()
        {
            IsSimul = isSimul;
            Type = DeviceType.Light;

            DeviceId = deviceId;
            LOG = new Logger(string.Format("{0}[{1}]", this.GetType().Name, DeviceId));
        }

        protected void SetLightConfig(LightConfig lightConfig)
        {
            this.LightConfig = lightConfig;
        }


        protected void InitLastChParams()
        {
            // Seeds channels 1 up to Channels.Max, starting at 1 rather than at Channels.Min.
            // Entries that already exist are kept, so calling it again resets nothing. Example:
            // with Max 4 and a cache of {2: true}, the result is {1: false, 2: true, 3: false, 4:
            // false}.
            for (int ch = 1; ch <= this.LightConfig.Channels.Max; ch++)
            {
                if (!this.LastChOnOffs.ContainsKey(ch))
                {
                    this.LastChOnOffs.Add(ch, false);
                }
            }

            for (int ch = 1; ch <= this.LightConfig.Channels.Max; ch++)
            {
                if (!this.LastChLevels.ContainsKey(ch))
                {
                    this.LastChLevels.Add(ch, 0);
                }
            }
        }

        /// <summary>
        /// After clearing, every channel reads as off with level 0, and GetLevel logs an error for
        /// each one. SetOff then skips until a channel is turned on again.
        /// </summary>
        protected void ClearLastChParams()
        {
            this.LastChOnOffs?.Clear();
            this.LastChLevels?.Clear();
        }

        /// <summary>
        /// Stores a confirmed value. The "all channels" selector -1 stores it for every cached
        /// channel as well, so the per-channel caches follow an all-channels call.
        /// </summary>
        private static void SetLastChValue<T>(Dictionary<int, T> lastChValues, int channel, T value)
        {
            lastChValues[channel] = value;
            if (channel == -1)
            {
                foreach (var ch in new List<int>(lastChValues.Keys))
                {
                    lastChValues[ch] = value;
                }
            }
        }

        /// <summary>
        /// A channel that is missing from the cache counts as off.
        /// </summary>
        protected bool IsLastChOn(int channel)
        {
            if (this.LastChOnOffs.ContainsKey(channel))
            {
                if (this.LastChOnOffs[channel].Equals(true))
                {
                    return true;
                }
            }
            return false;
        }

        public eLightResult SetOn(int channel, bool isDefault = false)
        {
            // When isDefault is true, the activation check is bypassed; SetOnAllInternal relies on
            // this.
            if (!CheckActivated(isDefault))
            {
                return eLightResult.NG;
            }
            if (!CheckChannel(channel))
            {
                return eLightResult.NG;
            }
            // SKIP rests only on the cache, not on the device's real state. No command is sent.
            if (IsLastChOn(channel))
            {
                return eLightResult.SKIP;
            }

            var ret = eLightResult.OK;
            if (!this.IsSimul)
            {
                ret = SetOnImpl(channel);
            }
            if (ret == eLightResult.OK)
            {
                SetLastChValue(LastChOnOffs, channel, true);
            }
            return ret;
        }

        public void SetOnAll()
        {
            var min = this.LightConfig.Channels.Min;
            var max = this.LightConfig.Channels.Max;
            for (int ch = min; ch <= max; ch++)
            {
                // Results are discarded, so one failing channel does not stop the loop, and the
                // caller cannot tell which channel failed.
                SetOn(ch, false);
            }
        }

        internal void SetOnAllInternal()
        {
            var min = this.LightConfig.Channels.Min;
            var max = this.LightConfig.Channels.Max;
            for (int ch = min; ch <= max; ch++)
            {
                SetOn(ch, true);
            }
        }

        public eLightResult SetOff(int channel)
        {
            if (!CheckActivated())
            {
                return eLightResult.NG;
            }

            if (!CheckChannel(channel))
            {
                return eLightResult.NG;
            }
            // A channel never turned on through this class returns SKIP, and no off command is
            // sent.
            if (!IsLastChOn(channel))
            {
                return eLightResult.SKIP;
            }

            var ret = eLightResult.OK;
            if (!this.IsSimul)
            {
                ret = SetOffImpl(channel);
            }
            if (ret == eLightResult.OK)
            {
                SetLastChValue(LastChOnOffs, channel, false);
            }
            return ret;
        }

        public void SetOffAll()
        {
            var min = this.LightConfig.Channels.Min;
            var max = this.LightConfig.Channels.Max;
            for (int ch = min; ch <= max; ch++)
            {
                SetOff(ch);
            }
        }

        public bool GetOnOff(int channel)
        {
            if (!CheckActivated())
            {
                return false;
            }
            if (!CheckChannel(channel))
            {
                return false;
            }

            if (LastChOnOffs.ContainsKey(channel))
            {
                return LastChOnOffs[channel];
            }

            return false;
        }

        /// <summary>
        /// Returns -1 for an inactive device or a rejected channel. An accepted channel with no
        /// cache entry returns 0, for example before InitLastChParams runs, or channel -1 before
        /// any all-channels SetLevel.
        /// </summary>
        public int GetLevel(int channel)
        {
            if (!CheckActivated())
            {
                return -1;
            }
            if (!CheckChannel(channel))
            {
                return -1;
            }
            if (LastChLevels.ContainsKey(channel))
            {
                return LastChLevels[channel];
            }
            else
            {
                LOG.FuncE($"Invalid channel : {channel}");
                return 0;
            }
        }

        public eLightResult SetLevel(int level, int channel)
        {
            if (!CheckActivated())
                return eLightResult.NG;
            if (!CheckChannel(channel))
                return eLightResult.NG;
            if (!CheckLevel(level))
                return eLightResult.NG;

            // Skips only when the cached level equals the request. The on/off cache is neither
            // checked nor changed by a level change.
            if (LastChLevels.ContainsKey(channel))
            {
                if (LastChLevels[channel].Equals(level))
                {
                    return eLightResult.SKIP;
                }
            }

            var ret = eLightResult.OK;
            if (!this.IsSimul)
            {
                ret = SetLevelImpl(level, channel);
            }
            if (ret == eLightResult.OK)
            {
                SetLastChValue(LastChLevels, channel, level);
            }
            return ret;
        }

        internal bool CheckChannel(int channel)
        {
            // -1 is accepted alongside the configured range as the all-channels selector. Each
            // Impl class decides how to send it.
            if (this.LightConfig.Channels.InRange(channel) || channel == -1)
            {
                return true;
            }
            LOG.E($"NotSupported Channel {channel}");
            return false;
        }

        internal bool CheckLevel(int level)
        {
            if (this.LightConfig.DimRange.InRange(level))
            {
                return true;
            }
            LOG.E($"NotSupported level({this.LightConfig.DimRange.Min} ~ {this.LightConfig.DimRange.Max}) : {level}");
            return false;
        }

        /// <summary>
        /// When isDiscard is true, the method returns true without reading IsActivated and without
        /// logging.
        /// </summary>
        internal bool CheckActivated(bool isDiscard = false)
        {
            if (isDiscard)
            {
                return true;
            }
            if (!this.IsActivated)
            {
                LOG.E($"{DeviceId} : Light Device is not activated");
            }
            return this.IsActivated;
        }
    }
}
