/*
 * Maps each supported light model to the class that drives it, so an implementation type can be
 * chosen from the LightModel value of a LightConfig. A model absent from this table has no mapped
 * type, and an indexer lookup for it throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;

namespace VisionLight
{
    internal static class LightModelDef
    {
        /// <summary>
        /// LVS_EN04 and LVS_ES08 each have a separate _SOCKET key mapped to a distinct class. The
        /// setter is public, so the whole table can be replaced at run time.
        /// </summary>
        public static Dictionary<eLightModel, Type> LightModels { get; set; } =
            new Dictionary<eLightModel, Type>()
            {
                {eLightModel.TSM_P12RV2, typeof(Light_TSM_P12RV2)},
                {eLightModel.TSM_I16R, typeof(Light_TSM_I16R)},
                {eLightModel.TSM_STM16C, typeof(Light_TSM_STM16C)},
                {eLightModel.LVS_PN, typeof(Light_LVS_PN)},
                {eLightModel.LVS_PT0105, typeof(Light_LVS_PT0105)},
                {eLightModel.LVS_PT0205, typeof(Light_LVS_PT0205)},
                {eLightModel.LVS_PT0405, typeof(Light_LVS_PT0405)},
                {eLightModel.LVS_EN04, typeof(Light_LVS_EN04)},
                {eLightModel.LVS_EN04_SOCKET, typeof(Light_LVS_EN04_Socket)},
                {eLightModel.LVS_ES08, typeof(Light_LVS_ES08)},
                {eLightModel.LVS_ES08_SOCKET, typeof(Light_LVS_ES08_Socket)},
                {eLightModel.LEESOS_LPD, typeof(Light_LEESOS_LPD)},
                {eLightModel.CCS, typeof(Light_CCS)},
                {eLightModel.IPLUS_LED_MODBUS_SERIAL, typeof(Light_iPulse_ModbusSerial)},
                {eLightModel.ERI_E_MINI, typeof(Light_ERI_E_MINI)},
            };
    }
}
