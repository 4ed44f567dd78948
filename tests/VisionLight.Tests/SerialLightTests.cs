using System.Text;
using VisionCommon;
using Xunit;

namespace VisionLight.Tests
{
    public class SerialLightTests
    {
        private const string STX = "\u0002";
        private const string ETX = "\u0003";

        [Fact]
        public void TSM_P12RV2_SwitchesEveryChannelOnAtActivationAndSendsItsLevelFrame()
        {
            using var peer = new PtyPeer();
            var host = new Host(false, Host.Serial("TSM_P12RV2", channels: 2));

            Assert.Equal(0, host.Devices.Activate("Light1"));
            Assert.Equal(STX + "01ON1" + ETX + STX + "02ON1" + ETX, peer.TakeText(14));

            Assert.Equal(eLightResult.OK, host.Light().SetLevel(50, 2));
            Assert.Equal(STX + "02WR050" + ETX, peer.TakeText(9));
        }
    }
}
