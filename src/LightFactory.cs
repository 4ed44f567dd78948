using Aurora;
using Aurora.Api;
using System;
using System.IO;
using System.Reflection;
using VisionCommon;

namespace VisionLight
{
    public static class LightFactory
    {
        #region Logger
        private static Logger _Logger = new Logger(nameof(LightFactory));
        #endregion

        private const string CONFIG_EXTENSION = ".json";
        private const string PARAM_LIGHT_MODEL = "LightModel";

        /// <summary>
        /// 설비에 사용할 조명 모듈 컨트롤러를 생성 및 Light Device Registry에 등록
        /// </summary>
        /// <param name="registry">Registry 정보가 담겨 있는 DeviceManager의 DeviceRegistry</param>
        /// <remarks>
        /// Device Manager의 Device Registry에는 설비에 사용할 모듈만 등록
        /// </remarks>
        public static void Register(IDeviceRegistry registry)
        {
            try
            {
                // 1. 버전 출력
                VisionCommon.VersionChecker.Print(Assembly.GetExecutingAssembly().GetName());

                // 2. Calling Assembly
                Assembly callingAssembly = Assembly.GetCallingAssembly();
                _Logger.I(string.Format("CallingAssembly : {0}", callingAssembly), nameof(Register));

                // 3. Device Id 취득하고서
                // 3-1. DeviceRegistry에 Register할 Light Device만큼 Device Id를 만든다.
                var maxLightCount = VisionSettingManager.VisionSetting.LightCount; // 설비에서 사용하고 있는 최대 Light Controller 갯수

                for (int lightDevIdx = 0; lightDevIdx < maxLightCount; lightDevIdx++)
                {
                    // Device ids are the eLightId names for indexes 0 to LightCount-1. This ties
                    // the enum order to the controller count.
                    string deviceId = ((eLightId)lightDevIdx).ToString();

                    // Ids that are already registered are left alone, so calling Register again
                    // creates no duplicates.
                    if (!((IDeviceEntry)VisionEnv.AuroraEnv.DeviceManager).IsRegisteredDevice(deviceId))
                    {
                        // A light that cannot be created or registered is logged and skipped, so
                        // the lights after it are still registered.
                        try
                        {
                            // 3-2. 각 Device Id에 매치되는 Light Model 이름으로 Light Device를 가져온다.
                            LightBase lightDev = Create(deviceId, callingAssembly);

                            // 3-3. Device Id와 Create된 Light Device 인스턴스의 Serial, Socket 여부를 판단하여 connection Config를 가져와서 Register
                            registry.Register(deviceId, () => lightDev, LightConfig.GetDefaultConfig(lightDev.LightConnType), null, false);
                        }
                        catch (Exception ex)
                        {
                            _Logger.FuncE(deviceId + " : " + ex.Message);
                        }
                    }
                }

                LightHub.Instance.GetLightIds();
            }
            catch (Exception ex)
            {
                _Logger.FuncE(ex.Message);
            }
        }

        /// <summary>
        /// Lookup order is the built-in model table first, then public types in the calling
        /// assembly, then Light_TSM_I16R as the fallback.
        /// </summary>
        private static LightBase Create(string deviceId, Assembly callingAssembly)
        {
            // deviceId must parse as an eLightId name, otherwise Enum.Parse throws.
            eLightModel lightModel = GetLightModel((eLightId)Enum.Parse(typeof(eLightId), deviceId));

            // Light Controller에 해당하는 class가 VisionLight프로젝트에 있는지 확인.
            LightBase light = GetLightFromVisionLight(lightModel, deviceId);
            if (light != null)
            {
                _Logger.FuncI(string.Format("{0} is created from {1}.", deviceId, lightModel));
                return light;
            }

            // Light Controller에 해당하는 class가 machine 프로젝트에 있는지 확인
            light = GetLightFromMachine(lightModel, deviceId, callingAssembly);
            if (light != null)
            {
                _Logger.FuncI(string.Format("{0} is created from {1}.", deviceId, lightModel));
                return light;
            }

            _Logger.FuncW(deviceId + " is created from DEFAULT(Light_TSM_I16R).");

            //기본 설정 전혀 안되어 있을시 TSM_I16R로 생성되도록 조치
            return new Light_TSM_I16R(deviceId);
        }

        /// <summary>
        /// The model is read from the "LightModel" key of
        /// DataPath/_config_device/&lt;lightId&gt;.json.
        /// </summary>
        private static eLightModel GetLightModel(eLightId lightId)
        {
            string path = Path.Combine(ApplicationExt.DataPath, "_config_device", lightId.ToString() + CONFIG_EXTENSION);
            return JsonManager.GetValue<eLightModel>(path, PARAM_LIGHT_MODEL);
        }

        private static LightBase GetLightFromVisionLight(eLightModel lightModel, string deviceId)
        {
            if (LightModelDef.LightModels.ContainsKey(lightModel))
            {
                Type visionLightModelClassType = LightModelDef.LightModels[lightModel];
                if (visionLightModelClassType != null)
                {
                    // The registered type needs a public constructor taking a single string,
                    // otherwise GetConstructor returns null and the Invoke call throws.
                    ConstructorInfo cons = visionLightModelClassType.GetConstructor(new Type[] { typeof(string) });
                    return (LightBase)cons.Invoke(new object[] { deviceId });
                }
            }
            return null; // VisionLight프로젝트에 Controller model이 없는 경우
        }

        private static LightBase GetLightFromMachine(eLightModel lightModel, string deviceId, Assembly callingAssembly)
        {
            Type parentType = typeof(LightBase);
            string lightModelName = lightModel.ToString();

            // Only public types whose simple name exactly matches the eLightModel name and that
            // derive from LightBase are used. The first match wins.
            foreach (var type in callingAssembly.GetExportedTypes())
            {
                if ((lightModelName == type.Name) && parentType.IsAssignableFrom(type) == true)
                {
                    ConstructorInfo cons = type.GetConstructor(new Type[] { typeof(string) });
                    return (LightBase)cons.Invoke(new object[] { deviceId });
                }
            }
            return null; // machine프로젝트에 Controller model이 없는 경우
        }
    }
}
