// Stand-in for the machine's common library (VisionCommon): ids, the host environment, settings
// read from DataPath, and small shared types.
using System.IO;
using System.Reflection;
using Aurora;
using Aurora.Api;
using Newtonsoft.Json;

namespace VisionCommon
{
    public enum eLightId
    {
        Unknown = -1,
        Light1 = 0,
        Light2,
        Light3,
        Light4,
        Light5,
        Light6,
        Light7,
        Light8,
    }

    public enum eCamId
    {
        Unknown = -1,
        Cam1 = 0,
        Cam2,
        Cam3,
        Cam4,
    }

    public interface ICloneCopy<T>
    {
        T Clone();
        void CopyTo(T target);
    }

    public class LightParam
    {
        public eLightId LightId { get; set; }
        public int Ch { get; set; }
        public int Level { get; set; }
        public bool OnOff { get; set; }
    }

    public static class VisionEnv
    {
        public static AuroraEnv AuroraEnv { get; set; }
    }

    public static class VisionKeys
    {
        public const string LogKey = "Vision";
    }

    public static class VersionChecker
    {
        public static void Print(AssemblyName assemblyName)
        {
            new Logger(nameof(VersionChecker)).I($"{assemblyName.Name} {assemblyName.Version}", nameof(Print));
        }
    }

    public class VisionSetting
    {
        public int LightCount { get; set; }
    }

    public static class VisionSettingManager
    {
        /// <summary>
        /// Read from DataPath/VisionSetting.json at each access.
        /// </summary>
        public static VisionSetting VisionSetting => SettingFile.Load<VisionSetting>("VisionSetting.json");
    }

    public class EquipmentInfo
    {
        public bool SimulationMode { get; set; }
    }

    public static class EquipmentInfoManager
    {
        /// <summary>
        /// Read from DataPath/EquipmentInfo.json at each access.
        /// </summary>
        public static EquipmentInfo EquipmentInfo => SettingFile.Load<EquipmentInfo>("EquipmentInfo.json");
    }

    public class EquipAdapter
    {
        public static EquipAdapter Instance { get; } = new EquipAdapter();

        public EquipMode EquipMode { get; } = new EquipMode();
    }

    public class EquipMode
    {
        public bool IsSimulMode()
        {
            return EquipmentInfoManager.EquipmentInfo.SimulationMode;
        }
    }

    internal static class SettingFile
    {
        public static T Load<T>(string fileName) where T : new()
        {
            string path = Path.Combine(ApplicationExt.DataPath, fileName);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : new T();
        }
    }
}
