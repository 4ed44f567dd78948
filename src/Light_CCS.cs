/*
 * Drives a light through ManagementMain from LightControlCCS_Library instead of the SocketConn of
 * its base. Activation connects ManagementMain to the configured address and port. On, off and
 * level each map onto a per-channel ManagementMain.SetValue call. Off is level 0, and on restores
 * the channel's cached level. Simulation is re-read from the global equipment mode at each
 * activation and replaces the constructor's flag; while simulated, commands report success without
 * touching the library.
 */
using Aurora.Api;
using LightControlCCS_Library;
using System;

namespace VisionLight
{

    public class Light_CCS : LightBase_Socket
    {
        /// <summary>
        /// Stays null if the library constructor throws, since the warning is logged and
        /// construction carries on.
        /// </summary>
        ManagementMain managementMain;

        public Light_CCS(string deviceId, bool isSimul):base(deviceId, isSimul)
        {
            base.DeviceId = deviceId;
            base.IsSimul = isSimul;

            try
            {
                managementMain = new ManagementMain();
            }
            catch (Exception ex)
            {
                LOG.W("Warning : " + ex.Message);
            }
        }

        public Light_CCS(string deviceId) : base(deviceId)
        {
            base.DeviceId = deviceId;
            base.IsSimul = false;

            try
            {
                managementMain = new ManagementMain();
            }
            catch (Exception ex)
            {
                LOG.W("Warning : " + ex.Message);
            }
        }

        private bool CCS_SetValue(int channel, int value)
        {
            if (base.IsSimul)
                return true;

            return managementMain.SetValue(channel, value);
        }


        protected override eLightResult SetLevelImpl(int level, int channel)
        {
            LOG.FuncI();

            return CCS_SetValue(channel, level) ? eLightResult.OK : eLightResult.NG;
        }

        protected override eLightResult SetOffImpl(int channel)
        {
            LOG.FuncI();

            // Off is a write of level 0 through the same path as dimming, so it leaves the cached
            // level available for the next on.
            return SetLevelImpl(0, channel);            
        }

        protected override eLightResult SetOnImpl(int channel)
        {
            LOG.FuncI();

            // The fallback is the upper channel bound, not a dimming value: with the default
            // config, a channel without a cached level is set to 8.
            int level = LightConfig.Channels.Max;

            // The channel's cached level is used; a channel without one takes the fallback.
            if( LastChLevels.ContainsKey(channel))
            {
                level = LastChLevels[channel];
            }

            return CCS_SetValue(channel, level) ? eLightResult.OK : eLightResult.NG;
        }

        protected override int DoActivate(IDeviceConfig config)
        {
            SetLightConfig(config as LightConfig);
            InitLastChParams();
            LightConfig_Socket lightConfig = (LightConfig_Socket)this.LightConfig;

            // This overwrites the IsSimul passed to the constructor, so a light built as simulated
            // goes live when the equipment is not in simulation mode; DoDeactivate follows this
            // value.
            IsSimul = VisionCommon.EquipAdapter.Instance.EquipMode.IsSimulMode();
            bool ret = true;

            if (IsSimul)
            {
                ret = true;
            }
            else
            {
                try
                {
                    ret = managementMain.Connect(lightConfig.SocketConnConfig.Address.IpAddress, lightConfig.SocketConnConfig.Address.PortNumber);
                }
                catch(Exception ex)
                {
                    LOG.W("Warning : " + ex.Message);
                    ret = false;
                }
            }

            if (ret == true)
            {
                SetOnAllInternal();
                return (int)eLightResult.OK;
            }
            else
            {
                // A false connect or a caught exception yields -3000000; SetOnAllInternal runs
                // only after success.
                return -3000000;
            }
        }

        protected override int DoDeactivate()
        {
            ClearLastChParams();

            if (IsSimul)
            {
                return (int)eLightResult.OK;
            }

            try
            {
                // A false from DisConnect and an exception both map to -3000000.
                return managementMain.DisConnect() ? (int)eLightResult.OK : -3000000;
            }
            catch( Exception ex )
            {
                LOG.W("Warning : " + ex.Message);
                return -3000000;
            }
        }
    }

}
