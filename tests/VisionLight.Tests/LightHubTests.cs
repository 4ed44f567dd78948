/*
 * Covers how LightFactory picks a light class for each configured id and how the LightHub
 * singleton routes ids to those lights. The hub answers channel-to-camera queries from the light
 * configs and writes level changes back to the config files. Most tests build lights in simulation
 * through TwoLights, so results come from caches and files without a port. LightHub.Instance is
 * shared across tests and reloads its configs when a device is activated, which is why lights are
 * activated before any query. The last tests check LightConfig's default for each connection type
 * and LightConfigInfo's deep copies.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using VisionCommon;
using Xunit;

namespace VisionLight.Tests
{
    /// <summary>
    /// A machine's own light class, found by LightFactory in the calling assembly.
    /// </summary>
    public class MachineLight_A : Light_LVS_PT0105
    {
        /// <summary>
        /// Passes the id straight to Light_LVS_PT0105 and adds nothing, so the registration test
        /// only checks that the factory chose this type for its model name.
        /// </summary>
        public MachineLight_A(string deviceId) : base(deviceId)
        {
        }
    }

    public class LightHubTests
    {
        /// <summary>
        /// Two channels tied to different cameras with distinct levels, so camera queries show
        /// which channel they read: Cam1 gets channel 1 at 80, and Cam2 gets channel 2 at 90.
        /// </summary>
        private const string CHANNELS = ",\"ChannelConfigs\":[{\"Ch\":1,\"Level\":80,\"CamId\":\"Cam1\"},{\"Ch\":2,\"Level\":90,\"CamId\":\"Cam2\"}]";

        private static Host TwoLights()
        {
            // Light2 configures only channel 1, for Cam1 at level 70 and switched off, which gives
            // GetLightParams a false OnOff to report next to Light1's.
            var host = new Host(true, Host.Serial("TSM_P12RV2", 2, CHANNELS),
                Host.Serial("LEESOS_LPD", 2, ",\"ChannelConfigs\":[{\"Ch\":1,\"Level\":70,\"CamId\":\"Cam1\",\"OnOff\":false}]"));
            host.Devices.ActivateAll();
            return host;
        }

        [Fact]
        public void RegisterTakesTheBuiltInModelThenTheCallersClassThenTSM_I16R_AndSkipsRegisteredIds()
        {
            // Six configs in id order, Light1 to Light6. MachineLight_B has no class here and the
            // fourth config is an empty object, which exercises both fallbacks asserted below.
            var host = new Host(true, Host.Serial("LVS_PN"), Host.Serial("MachineLight_A"), Host.Serial("MachineLight_B"),
                "{}", Host.Socket("CCS", 1), Host.Serial("IPLUS_LED_MODBUS_SERIAL"));

            Assert.Equal("Light_LVS_PN", host.Light(eLightId.Light1).GetType().Name);
            Assert.IsType<MachineLight_A>(host.Light(eLightId.Light2));
            // An unknown model name falls back to Light_TSM_I16R, while a config naming no model
            // yields Light_TSM_P12RV2.
            Assert.Equal("Light_TSM_I16R", host.Light(eLightId.Light3).GetType().Name);
            Assert.Equal("Light_TSM_P12RV2", host.Light(eLightId.Light4).GetType().Name);
            Assert.IsType<LightConfig_Serial>(host.Devices.GetDeviceConfig("Light1"));
            Assert.IsType<LightConfig_Socket>(host.Devices.GetDeviceConfig("Light5"));
            Assert.IsType<LightConnfig_ModbusSerial>(host.Devices.GetDeviceConfig("Light6"));

            LightBase first = host.Light();
            // Registering again keeps the instance already registered for Light1, so repeated
            // Register calls do not replace live lights.
            LightFactory.Register(host.Devices);
            Assert.Same(first, host.Light());
        }

        [Fact]
        public void CallsByIdReachTheDevice()
        {
            var host = TwoLights();
            LightHub hub = LightHub.Instance;

            // Each string-id call is forwarded to the matching light, and SetLevels applies each
            // entry to its own light and channel, as the GetLevel reads below confirm.
            Assert.Equal(eLightResult.OK, hub.SetLevel("Light1", 40, 2));
            Assert.Equal(eLightResult.OK, hub.SetOn("Light1", 2));
            Assert.True(hub.GetOnOff("Light1", 2));
            Assert.Equal(eLightResult.OK, hub.SetOff("Light1", 2));
            Assert.False(hub.GetOnOff("Light1", 2));
            Assert.Equal(eLightResult.OK, hub.SetLevels(new List<LightParam>
            {
                new LightParam { LightId = eLightId.Light1, Ch = 1, Level = 11 },
                new LightParam { LightId = eLightId.Light2, Ch = 2, Level = 22 },
            }));

            Assert.Equal(40, host.Light(eLightId.Light1).GetLevel(2));
            Assert.Equal(11, host.Light(eLightId.Light1).GetLevel(1));
            Assert.Equal(22, host.Light(eLightId.Light2).GetLevel(2));
        }

        [Fact]
        public void AnUnknownIdOrARefusedLevelAnswersNg()
        {
            TwoLights();
            LightHub hub = LightHub.Instance;

            // With the unknown Light8, SetOn and SetOff answer NG and GetOnOff answers false. A
            // level of 300 in SetLevels is refused as NG.
            Assert.Equal(eLightResult.NG, hub.SetOn("Light8", 1));
            Assert.Equal(eLightResult.NG, hub.SetOff("Light8", 1));
            Assert.False(hub.GetOnOff("Light8", 1));
            Assert.Equal(eLightResult.NG, hub.SetLevels(new List<LightParam> { new LightParam { LightId = eLightId.Light1, Ch = 1, Level = 300 } }));
            // Unlike SetOn and SetOff, SetLevel with an unknown id throws NullReferenceException,
            // and the enum-id config lookup throws KeyNotFoundException.
            Assert.Throws<System.NullReferenceException>(() => hub.SetLevel("Light8", 1, 1));
            Assert.Equal(eLightResult.NG, hub.SetLevels(new List<LightParam> { new LightParam { LightId = eLightId.Light8, Ch = 1 } }));
            Assert.Throws<KeyNotFoundException>(() => hub.GetLightConfigInfo(eLightId.Light8, 1));
        }

        [Fact]
        public void QueriesAnswerFromTheConfigFiles()
        {
            TwoLights();
            LightHub hub = LightHub.Instance;

            Assert.Equal(new[] { "Light1", "Light2" }, hub.GetLightIds());

            List<LightConfigInfo> cam1 = hub.GetLightConfigInfo(eCamId.Cam1);
            // Cam1 entries come in light order: Light1 channel 1 at 80, then Light2 channel 1 at
            // 70. Light1 channel 2 belongs to Cam2 and is left out.
            Assert.Equal(new[] { (eLightId.Light1, 1, 80), (eLightId.Light2, 1, 70) }, cam1.Select(i => (i.LightId, i.ChConfig.Ch, i.ChConfig.Level)));
            Assert.Equal(255, cam1[0].DimRange.Max);

            Assert.Equal(eCamId.Cam2, hub.GetLightConfigInfo(eLightId.Light1, 2).ChConfig.CamId);
            // Light1 exists but has no channel 3 config, so the answer is null rather than an
            // exception.
            Assert.Null(hub.GetLightConfigInfo(eLightId.Light1, 3));

            // OnOff is true for Light1, whose channel configs give no OnOff, and false for Light2,
            // which sets it false.
            Assert.Equal(new[] { (eLightId.Light1, 1, 80, true), (eLightId.Light2, 1, 70, false) },
                hub.GetLightParams(eCamId.Cam1).Select(p => (p.LightId, p.Ch, p.Level, p.OnOff)));
        }

        [Fact]
        public void SaveWritesTheNewLevelIntoTheConfigFileAndReloads()
        {
            var host = TwoLights();
            LightHub hub = LightHub.Instance;
            LightConfigInfo changed = hub.GetLightConfigInfo(eLightId.Light1, 2);
            changed.ChConfig.Level = 55;

            // Only Light1 channel 2 changed. The file keeps channel 1 at 80 and now holds 55 for
            // channel 2, and the hub's next lookup returns 55.
            hub.SaveLightConfigInfo(new List<LightConfigInfo> { changed });

            JObject file = JObject.Parse(File.ReadAllText(host.ConfigPath(eLightId.Light1)));
            Assert.Equal(new[] { 80, 55 }, file["ChannelConfigs"].Select(c => (int)c["Level"]));
            Assert.Equal(55, hub.GetLightConfigInfo(eLightId.Light1, 2).ChConfig.Level);
        }

        [Fact]
        public void TheHubReloadsItsConfigsWhenADeviceIsActivated()
        {
            // A first host activates its one light, which loads Light1 into the shared hub.
            new Host(true, Host.Serial("TSM_P12RV2")).Devices.Activate("Light1");
            Assert.Equal(new[] { "Light1" }, LightHub.Instance.GetLightIds());

            var host = new Host(true, Host.Serial("TSM_P12RV2"), Host.Serial("TSM_P12RV2"));
            // Building a host with two lights leaves the hub unchanged; only activating Light2
            // makes it reload and list both ids.
            Assert.Equal(new[] { "Light1" }, LightHub.Instance.GetLightIds());

            host.Devices.Activate("Light2");
            Assert.Equal(new[] { "Light1", "Light2" }, LightHub.Instance.GetLightIds());
        }

        [Fact]
        public void GetDefaultConfigAnswersEachConnectionType()
        {
            Assert.IsType<LightConfig_Serial>(LightConfig.GetDefaultConfig(eLightConnType.Serial));
            Assert.IsType<LightConfig_Socket>(LightConfig.GetDefaultConfig(eLightConnType.Socket));
            Assert.IsType<LightConnfig_ModbusSerial>(LightConfig.GetDefaultConfig(eLightConnType.ModbusSereial));
            // eLightConnType.None has no default config, so null comes back.
            Assert.Null(LightConfig.GetDefaultConfig(eLightConnType.None));
        }

        [Fact]
        public void ConfigInfoCopiesHoldEveryValueAndShareNothing()
        {
            // Every field differs from its default, so a copy that dropped any of them would
            // serialize differently.
            var source = new LightConfigInfo
            {
                LightId = eLightId.Light3,
                DimRange = (Aurora.Api.Devices.Range<int>)(10, 200),
                ChConfig = new ChConfig { Ch = 3, OnOff = false, Level = 5, DeviceType = LightDeviceType.Bar, ColorType = LightColorType.R, CamId = eCamId.Cam2 },
            };
            LightConfigInfo clone = source.Clone();
            var target = new LightConfigInfo();
            source.CopyTo(target);

            // Both Clone and CopyTo must give equal JSON with new DimRange and ChConfig instances,
            // so editing a copy's channel settings leaves the source unchanged.
            foreach (LightConfigInfo copy in new[] { clone, target })
            {
                Assert.Equal(JsonConvert.SerializeObject(source), JsonConvert.SerializeObject(copy));
                Assert.NotSame(source.DimRange, copy.DimRange);
                Assert.NotSame(source.ChConfig, copy.ChConfig);
            }
        }
    }
}
