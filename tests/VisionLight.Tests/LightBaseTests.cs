/*
 * Checks the guards LightBase keeps around a TSM_P12RV2 light on two channels, with a pty peer
 * whose TakeText and Untaken show what reached the port. Calls made before activation, or with a
 * channel or level out of range, answer NG. Unchanged states answer SKIP, and simulation updates
 * the cache without writing. A missing port fails activation, and deactivation lets the next
 * activation switch channels on again.
 */
using VisionCommon;
using Xunit;

namespace VisionLight.Tests
{
    /// <summary>
    /// LightBase's rules, on a TSM_P12RV2 light with channels 1 and 2.
    /// </summary>
    public class LightBaseTests
    {
        private const string STX = "\u0002";
        private const string ETX = "\u0003";

        [Fact]
        public void CallsBeforeActivationOrOutOfRangeAnswerNgAndSendNothing()
        {
            using var peer = new PtyPeer();
            var host = new Host(false, Host.Serial("TSM_P12RV2", channels: 2));
            LightBase light = host.Light();

            // Before Activate no call reaches the port: setters answer NG and GetLevel answers -1.
            Assert.Equal(eLightResult.NG, light.SetOn(1));
            Assert.Equal(eLightResult.NG, light.SetLevel(10, 1));
            Assert.Equal(-1, light.GetLevel(1));

            host.Devices.Activate("Light1");
            // Skip drops activation's switch-on frames, so Untaken counts only bytes from the
            // calls below. Channel 3 exceeds the two configured, 256 is past the level range, and
            // channel 0 is refused as well.
            peer.Skip();
            Assert.Equal(eLightResult.NG, light.SetOff(3));
            Assert.Equal(eLightResult.NG, light.SetLevel(256, 1));
            Assert.Equal(-1, light.GetLevel(0));
            Assert.Equal(0, peer.Untaken());
        }

        [Fact]
        public void CachedStateAnswersSkipAndSendsNothing()
        {
            using var peer = new PtyPeer();
            var host = new Host(false, Host.Serial("TSM_P12RV2", channels: 2));
            host.Devices.Activate("Light1");
            peer.Skip();
            LightBase light = host.Light();

            // Activation already switched channel 1 on, so SetOn answers SKIP, and the second
            // SetLevel(50) matches the cached level and writes nothing either.
            Assert.Equal(eLightResult.SKIP, light.SetOn(1));
            Assert.Equal(eLightResult.OK, light.SetLevel(50, 1));
            Assert.Equal(eLightResult.SKIP, light.SetLevel(50, 1));
            light.SetOffAll();
            Assert.Equal(eLightResult.SKIP, light.SetOff(2));
            Assert.False(light.GetOnOff(2));

            // The level frame for 50 is 9 chars with STX and ETX, and SetOffAll adds two off
            // frames of 7 each, 23 in all. The SKIP calls added nothing.
            Assert.Equal(STX + "01WR050" + ETX + STX + "01ON0" + ETX + STX + "02ON0" + ETX, peer.TakeText(23));
            Assert.Equal(0, peer.Untaken());
        }

        [Fact]
        public void SimulationSkipsTheHardwareButKeepsTheCache()
        {
            using var peer = new PtyPeer();
            // The first Host argument true runs in simulation: Activate answers 0 and nothing is
            // written, yet GetLevel returns the level just set.
            var host = new Host(true, Host.Serial("TSM_P12RV2", channels: 2));

            Assert.Equal(0, host.Devices.Activate("Light1"));
            Assert.Equal(eLightResult.OK, host.Light().SetLevel(50, 1));
            Assert.Equal(50, host.Light().GetLevel(1));
            Assert.Equal(0, peer.Untaken());
        }

        [Fact]
        public void AMissingPortFailsActivationAndCallsAnswerNg()
        {
            // No PtyPeer is opened here, so activation fails and the light stays inactive.
            var host = new Host(false, Host.Serial("TSM_P12RV2", channels: 2));

            Assert.NotEqual(0, host.Devices.Activate("Light1"));
            Assert.False(host.Light().IsActivated);
            Assert.Equal(eLightResult.NG, host.Light().SetLevel(50, 1));
        }

        [Fact]
        public void DeactivationClosesThePortSoTheNextActivationSwitchesOnAgain()
        {
            using var peer = new PtyPeer();
            var host = new Host(false, Host.Serial("TSM_P12RV2", channels: 1));
            host.Devices.Activate("Light1");
            peer.Skip();

            Assert.Equal(0, host.Devices.Deactivate("Light1"));
            Assert.Equal(eLightResult.NG, host.Light().SetLevel(50, 1));

            // After Deactivate and a new Activate, the single channel's 7-char on frame is written
            // again, so the earlier on state did not cause a skip.
            Assert.Equal(0, host.Devices.Activate("Light1"));
            Assert.Equal(STX + "01ON1" + ETX, peer.TakeText(7));
        }
    }
}
