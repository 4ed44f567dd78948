/*
 * Holds the enums shared by the light classes. When LightModelDef has no class for a model,
 * LightFactory searches the calling assembly for an exported LightBase class named exactly like
 * the eLightModel member, so renaming a member changes which class is found.
 */
namespace VisionLight
{
    public enum eLightModel
    {
        TSM_P12RV2 = 0,
        TSM_I16R = 1,
        TSM_STM16C = 2,
        LVS_PN = 3,
        LVS_PT0105 = 4,
        LVS_PT0205 = 5,
        LVS_PT0405 = 6,
        LVS_EN04 = 7,
        LVS_EN04_SOCKET = 8,
        LVS_ES08 = 9,
        LVS_ES08_SOCKET = 10,
        LEESOS_LPD = 11,
        CCS = 12,
        IPLUS_LED_MODBUS_SERIAL = 13,
        ERI_E_MINI = 14,

        //Machine에서 각 조명 Controller model별로 이름 바꿔주기 번거로우니 따로 Controller model명을 만듦
        MachineLight_A = 50,
        MachineLight_B = 51,
        MachineLight_C = 52,
    }

    public enum eLightType
    {
        Continuous = 0,
        Strobe = 1,
    }

    public enum eLightResult
    {
        /// <summary>
        /// SKIP is returned when LightBase's cache already matches a request and nothing is sent.
        /// </summary>
        OK = 0,
        NG = 1,
        SKIP = 2,
    }

    public enum LightDeviceType
    {
        Bar = 0,
        Ring,
        Half_Ring,
        Side,
        Spot,
        Coaxial,
        Half_Coaxial,
        BackLight,
        ETC
    }

    public enum LightColorType
    {
        R = 0,
        G,
        B,
        W,
        None
    }

    public enum eLightConnType
    {
        /// <summary>
        /// LightFactory passes a device's value to LightConfig.GetDefaultConfig to choose its
        /// connection settings.
        /// </summary>
        Serial = 0,
        Socket,
        ModbusSereial,
        None
    }
}
