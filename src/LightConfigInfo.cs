/*
 * Holds per-channel light settings as detached copies. LightConfigInfo pairs a light id and
 * dimming range with one ChConfig. Both types clone by creating a fresh instance and filling it
 * through CopyTo. The typed Clone goes through the explicit ICloneable.Clone, so all copying logic
 * lives in CopyTo.
 */
using Aurora.Api.Devices;
using System;
using VisionCommon;

namespace VisionLight
{
    public class LightConfigInfo : ICloneCopy<LightConfigInfo>, ICloneable
    {
        public eLightId LightId { get; set; } = eLightId.Unknown;
        public Range<int> DimRange { get; set; } = (Range<int>)(0, 255);
        public ChConfig ChConfig { get; set; } = new ChConfig();

        public LightConfigInfo Clone()
        {
            return (this as ICloneable).Clone() as LightConfigInfo;
        }

        public void CopyTo(LightConfigInfo target)
        {
            target.LightId = LightId;
            // The range is rebuilt from its bounds and the channel settings are cloned, so later
            // edits to the target's ChConfig do not reach this instance.
            target.DimRange = (Range<int>)(DimRange.Min, DimRange.Max);
            target.ChConfig = this.ChConfig.Clone();
        }
        object ICloneable.Clone()
        {
            var clone = new LightConfigInfo();
            CopyTo(clone);
            return clone;
        }
    }

    public class ChConfig : ICloneCopy<ChConfig>, ICloneable
    {
        public int Ch { get; set; } = 1;
        public bool OnOff { get; set; } = true;
        public int Level { get; set; } = 80;
        public LightDeviceType DeviceType { get; set; } = LightDeviceType.Ring;
        public LightColorType ColorType { get; set; } = LightColorType.W;
        public eCamId CamId { get; set; } = eCamId.Unknown;

        public ChConfig Clone()
        {
            return (this as ICloneable).Clone() as ChConfig;
        }

        /// <summary>
        /// Copies all six properties; any property added to ChConfig must also be copied here, or
        /// clones will lose it.
        /// </summary>
        public void CopyTo(ChConfig target)
        {
            target.CamId = CamId;
            target.Ch = Ch;
            target.ColorType = ColorType;
            target.DeviceType = DeviceType;
            target.Level = Level;
            target.OnOff = OnOff;
        }
        object ICloneable.Clone()
        {
            var clone = new ChConfig();
            CopyTo(clone);
            return clone;
        }
    }
}
