/*
 * Serves as a process-wide access point for light devices. It caches each light device's
 * LightConfig by device id, and refreshes that cache at construction and whenever the platform
 * raises AURORA_SYS_DEVICE_ACTIVATED. It answers queries that filter channel settings by camera,
 * or by light and channel. Commands to switch or dim a channel look the device up in DeviceManager
 * on each call and forward to LightBase. Cache reads and the rebuild share _LightConfigLock. Query
 * results carry cloned ChConfig objects, while SaveLightConfigInfo writes levels into the cached
 * configs before saving and rebuilding.
 */
using Aurora.Api;
using Aurora.Api.DataType;
using Aurora.Api.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using VisionCommon;

namespace VisionLight
{
    public class LightHub : IDisposable
    {
        private IEventObservable _EventObservable;
        private static LightHub _instance;

        /// <summary>
        /// Creation runs under _Lock, so concurrent first calls build only one hub. If the
        /// constructor throws, the error is logged, null is returned, and the next call tries
        /// again.
        /// </summary>
        public static LightHub Instance
        {
            get
            {
                lock (_Lock)
                {
                    try
                    {
                        if (_instance == null)
                            _instance = new LightHub();
                        return _instance;
                    }
                    catch (Exception ex)
                    {
                        _Logger.FuncE(ex.Message);
                    }

                    return null;
                }
            }
        }

        private static Logger _Logger = new Logger("LightHub");
        private static readonly object _Lock = new object();
        private static readonly object _LightConfigLock = new object();
        private Logger _VisionLog = new Logger(typeof(LightHub).Name, VisionKeys.LogKey);

        /// <summary>
        /// Keyed by device id. The camera queries parse each key as an eLightId name, so every
        /// cached id must be a valid eLightId name for those queries to succeed.
        /// </summary>
        Dictionary<string, LightConfig> _lightConfigs = new Dictionary<string, LightConfig>();

        private LightHub()
        {
            _EventObservable = VisionEnv.AuroraEnv.EventObservable;
            SetLightConfig();
            SetObservable();
        }

        private void SetObservable()
        {
            // Each activation event rebuilds the whole cache from DeviceManager, not just the
            // entry for the device that was activated.
            Observable.Merge(VisionEnv.AuroraEnv.EventObservable.AsObservable("AURORA_SYS_DEVICE_ACTIVATED")).Subscribe(
                 (_) =>
                 {
                     SetLightConfig();
                 }
            );
        }

        private void SetLightConfig()
        {
            lock (_LightConfigLock)
            {
                // The map is cleared before it is refilled, so readers take the same lock to avoid
                // seeing a partial cache.
                _lightConfigs.Clear();
                IEnumerable<Device> devices = VisionEnv.AuroraEnv.DeviceManager.GetDevices();

                foreach (var device in devices)
                {
                    if (device.Type == DeviceType.Light)
                    {
                        // A device whose config is not a LightConfig is stored with a null value;
                        // the camera query and GetLightParams skip such entries.
                        if (_lightConfigs.ContainsKey(device.DeviceId) == false)
                            _lightConfigs.Add(device.DeviceId, VisionEnv.AuroraEnv.DeviceManager.GetDeviceConfig(device.DeviceId) as LightConfig);
                    }
                }
            }
        }

        /// <summary>
        /// Example: if light A channel 2 and light B channel 1 are both tagged for camId, the
        /// result holds two entries, each with its own light's dimming bounds and a cloned
        /// ChConfig. A camera with no tagged channel yields an empty list.
        /// </summary>
        public List<LightConfigInfo> GetLightConfigInfo(eCamId camId)
        {
            List<LightConfigInfo> lightConfigInfos = new List<LightConfigInfo>();

            lock (_LightConfigLock)
            {
                foreach (var lightConfig in _lightConfigs)
                {
                    if (lightConfig.Value == null)
                    {
                        continue;
                    }

                    foreach (var chConfig in lightConfig.Value.ChannelConfigs)
                    {
                        if (chConfig.CamId == camId)
                        {
                            LightConfigInfo lightConfigInfo = new LightConfigInfo();
                            lightConfigInfo.LightId = (eLightId)Enum.Parse(typeof(eLightId), lightConfig.Key);
                            lightConfigInfo.DimRange = (Range<int>)(lightConfig.Value.DimRange.Min, lightConfig.Value.DimRange.Max);
                            lightConfigInfo.ChConfig = chConfig.Clone();

                            lightConfigInfos.Add(lightConfigInfo);
                        }
                    }
                }
            }

            return lightConfigInfos;
        }

        /// <summary>
        /// The light id must be a cached key, or the dictionary lookup throws KeyNotFoundException.
        /// Only the first channel entry matching Ch is returned, and a light without that channel
        /// returns null.
        /// </summary>
        public LightConfigInfo GetLightConfigInfo(eLightId LightId, int Ch)
        {
            lock (_LightConfigLock)
            {
                foreach (var chConfig in _lightConfigs[LightId.ToString()].ChannelConfigs)
                {
                    if (chConfig.Ch == Ch)
                    {
                        LightConfigInfo lightConfigInfo = new LightConfigInfo();
                        lightConfigInfo.LightId = LightId;
                        lightConfigInfo.DimRange = (Range<int>)(_lightConfigs[LightId.ToString()].DimRange.Min, _lightConfigs[LightId.ToString()].DimRange.Max);
                        lightConfigInfo.ChConfig = chConfig.Clone();

                        return lightConfigInfo;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a snapshot of the keys taken under the lock, so callers can iterate it while the
        /// cache is being rebuilt.
        /// </summary>
        public List<string> GetLightIds()
        {
            List<string> lightIds = new List<string>();

            lock (_LightConfigLock)
            {
                foreach (var lightConfig in _lightConfigs)
                {
                    lightIds.Add(lightConfig.Key);
                }
            }
            return lightIds;
        }

        /// <summary>
        /// Exceptions are logged and answer NG, so a missing device reads as a failure.
        /// </summary>
        public eLightResult SetOn(string lightId, int channel)
        {
            eLightResult ret = eLightResult.OK;

            try
            {
                LightBase light = VisionEnv.AuroraEnv.DeviceManager[lightId] as LightBase;
                _VisionLog.FuncI($"OnOff : {true}, Channel : {channel}");
                ret = light.SetOn(channel, false);
            }
            catch (Exception ex)
            {
                _VisionLog.FuncE(ex.Message);
                ret = eLightResult.NG;
            }
            return ret;
        }

        public eLightResult SetOff(string lightId, int channel)
        {
            eLightResult ret = eLightResult.OK;

            try
            {
                LightBase light = VisionEnv.AuroraEnv.DeviceManager[lightId] as LightBase;
                _VisionLog.FuncI($"OnOff : {false}, Channel : {channel}");
                ret = light.SetOff(channel);
            }
            catch (Exception ex)
            {
                _VisionLog.FuncE(ex.Message);
                ret = eLightResult.NG;
            }
            return ret;
        }

        /// <summary>
        /// Any exception, including one from a missing or non-LightBase device, is logged and
        /// reported as off.
        /// </summary>
        public bool GetOnOff(string lightId, int channel)
        {
            try
            {
                LightBase light = VisionEnv.AuroraEnv.DeviceManager[lightId] as LightBase;
                return light.GetOnOff(channel);
            }
            catch (Exception ex)
            {
                _VisionLog.FuncE(ex.Message);
            }
            return false;
        }

        /// <summary>
        /// Every channel is set in turn; NG is returned when a channel answers NG or a call throws.
        /// </summary>
        public eLightResult SetLevels(List<LightParam> lightParams)
        {
            try
            {
                eLightResult ret = eLightResult.OK;
                // A channel answering NG does not stop the loop, but an exception skips all
                // remaining entries.
                foreach (var lightParam in lightParams)
                {
                    if (SetLevel(lightParam.LightId.ToString(), lightParam.Level, lightParam.Ch) == eLightResult.NG)
                        ret = eLightResult.NG;
                }
                return ret;
            }
            catch
            {
                return eLightResult.NG;
            }
        }

        /// <summary>
        /// Unlike SetOn and SetOff, this has no try/catch, so an unknown id or a non-LightBase
        /// device surfaces as an exception, which SetLevels turns into NG.
        /// </summary>
        public eLightResult SetLevel(string lightId, int chLevel, int chNum)
        {
            LightBase light = VisionEnv.AuroraEnv.DeviceManager[lightId] as LightBase;
            _VisionLog.FuncI($"Level : {chLevel}, Channel : {chNum}");
            return light.SetLevel(chLevel, chNum);
        }

        /// <summary>
        /// Builds a command list for a camera from the cached settings, including each channel's
        /// stored on/off flag; the result fits SetLevels directly.
        /// </summary>
        public List<LightParam> GetLightParams(eCamId camId)
        {
            List<LightParam> lightParams = new List<LightParam>();

            lock (_LightConfigLock)
            {
                foreach (var lightConfig in _lightConfigs)
                {
                    if (lightConfig.Value == null)
                    {
                        continue;
                    }

                    foreach (var chConfig in lightConfig.Value.ChannelConfigs)
                    {
                        if (chConfig.CamId == camId)
                        {
                            LightParam lightParam = new LightParam();
                            lightParam.LightId = (eLightId)Enum.Parse(typeof(eLightId), lightConfig.Key);
                            lightParam.Ch = chConfig.Ch;
                            lightParam.Level = chConfig.Level;
                            lightParam.OnOff = chConfig.OnOff;

                            lightParams.Add(lightParam);
                        }
                    }
                }
            }

            return lightParams;
        }

        /// <summary>
        /// Only Level is copied back from the input; its other ChConfig fields are ignored. Every
        /// cached light is saved, changed or not, and the cache is rebuilt from DeviceManager after
        /// the lock is released.
        /// </summary>
        public void SaveLightConfigInfo(List<LightConfigInfo> lightconfigInfos)
        {
            lock (_LightConfigLock)
            {
                foreach (var lightConfig in _lightConfigs.Keys)
                {
                    foreach (var changedLight in lightconfigInfos)
                    {
                        // Example: an input entry for light L1, channel 3, level 120 sets Level to
                        // 120 on L1's channel-3 entries and leaves other lights untouched.
                        if (lightConfig == changedLight.LightId.ToString())
                        {
                            foreach (var chConfig in _lightConfigs[lightConfig].ChannelConfigs)
                            {
                                if (chConfig.Ch == changedLight.ChConfig.Ch)
                                {
                                    chConfig.Level = changedLight.ChConfig.Level;
                                }
                            }
                        }
                    }
                    VisionEnv.AuroraEnv.DeviceManager.SaveDeviceConfig(lightConfig);
                }
            }
            SetLightConfig();
        }

        public void Dispose()
        {

        }
    }
}
