/*
 * Pins the exact bytes each serial light model writes and how replies decide the results. The peer
 * either records silently or, through AckingPeer, answers ACK so that models which wait for a
 * reply succeed. Swapping peer.Reply for NAK or null, or disposing the peer, drives the NG paths,
 * where the cached level and on state must stay as they were. TakeText's count is the total number
 * of characters in the frames listed.
 */
using System.Collections.Generic;
using VisionCommon;
using Xunit;

namespace VisionLight.Tests
{
    public class SerialLightTests
    {
        private const string STX = "\u0002";
        private const string ETX = "\u0003";
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;

        /// <summary>
        /// Each reply is built by Peer.LineReply with ACK, the answer that lets the serial calls
        /// below report OK.
        /// </summary>
        private static PtyPeer AckingPeer() => new PtyPeer(pending => Peer.LineReply(pending, ACK));

        [Fact]
        public void TSM_P12RV2_SwitchesEveryChannelOnAtActivationAndSendsItsLevelFrame()
        {
            using var peer = new PtyPeer();
            var host = new Host(false, Host.Serial("TSM_P12RV2", channels: 2));

            Assert.Equal(0, host.Devices.Activate("Light1"));
            // Activation switches both channels on with one 7-char frame each, 14 in all.
            Assert.Equal(STX + "01ON1" + ETX + STX + "02ON1" + ETX, peer.TakeText(14));

            Assert.Equal(eLightResult.OK, host.Light().SetLevel(50, 2));
            Assert.Equal(eLightResult.OK, host.Light().SetOff(2));
            // Level 50 is written as three digits, 050, and the two frames total 9 + 7 = 16 chars.
            Assert.Equal(STX + "02WR050" + ETX + STX + "02ON0" + ETX, peer.TakeText(16));
        }

        /// <summary>
        /// After activation each model gets SetLevel, SetOff and SetOn on one channel; the peer
        /// answers ACK to each line that ends in LF.
        /// </summary>
        [Theory]
        [InlineData("TSM_I16R", 50, 3, STX + "01WL03050" + ETX + STX + "01WL03000" + ETX + STX + "01WL03050" + ETX)]
        [InlineData("TSM_STM16C", 50, 3, STX + "WFT0310050" + ETX + STX + "WFT0310000" + ETX + STX + "WFT0310050" + ETX)]
        [InlineData("LVS_PN", 75, 1, "L1075\r\nE1\r\nL1075\r\n")]
        [InlineData("LVS_PT0105", 50, 1, ":110050\r\n:1O0\r\n:1O1\r\n")]
        [InlineData("LVS_PT0205", 20, 2, ":120020\r\n:1O10\r\n:1O11\r\n")]
        [InlineData("LVS_PT0405", 20, 3, ":130020\r\n:1U30\r\n:1U31\r\n")]
        [InlineData("LVS_EN04", 50, 4, "\u0001\u0000\u0001\u0020\u0004\u0004\u0001\u0000\u0001\u0028\u0032\u0004"
            + "\u0001\u0000\u0001\u0034\u0007\u0004\u0001\u0000\u0001\u0034\u000F\u0004")]
        [InlineData("LVS_ES08", 200, 3, "\u0001\u0000\u0001\u003C\u0001\u0004\u0001\u0000\u0001\u0020\u0003\u0004\u0001\u0000\u0002\u0028\u00C8\u0000\u0004"
            + "\u0001\u0000\u0001\u003C\u0001\u0004\u0001\u0000\u0001\u0020\u0003\u0004\u0001\u0000\u0002\u0028\u0000\u0000\u0004"
            + "\u0001\u0000\u0001\u003C\u0001\u0004\u0001\u0000\u0001\u0020\u0003\u0004\u0001\u0000\u0002\u0028\u00C8\u0000\u0004")]
        [InlineData("LEESOS_LPD", 200, 2, "C2C8\r\nH2OF\r\nH2ON\r\n")]
        [InlineData("ERI_E_MINI", 128, 1, "setbrightness 0 128\rseton 0 0\rseton 0 1\r")]
        public void EachModelSendsItsLevelOffAndOnFrames(string model, int level, int ch, string frames)
        {
            // ch serves both as the channel count and as the channel driven, so each call goes to
            // the highest configured channel. In the TSM, LVS_PN and LVS_ES08 rows the on frame
            // repeats the level frame.
            using var peer = AckingPeer();
            var host = new Host(false, Host.Serial(model, channels: ch));
            host.AssertLevelOffOnFrames(peer, level, ch, frames);
        }

        [Fact]
        public void LVS_PN_SetLightValueSendsAllFourChannelsInOneFrameAndNeedsOneValueAChannel()
        {
            using var peer = AckingPeer();
            var host = new Host(false, Host.Serial("LVS_PN"));
            host.Devices.Activate("Light1");
            peer.Skip();
            var light = (Light_LVS_PN)host.Light();

            // Each value becomes three digits, so four values give 'A', 15 chars and CRLF, 18 in
            // all.
            Assert.True(light.SetLightValue(new List<int> { 10, 20, 30, 40 }));
            Assert.Equal("A010,020,030,040\r\n", peer.TakeText(18));

            // Three values, or a value of 256, return false before anything is written.
            Assert.False(light.SetLightValue(new List<int> { 10, 20, 30 }));
            Assert.False(light.SetLightValue(new List<int> { 10, 20, 30, 256 }));
            Assert.Equal(0, peer.Untaken());

            // With the peer gone the write fails, and SetLightValue returns false rather than
            // throwing.
            peer.Dispose();
            Assert.False(light.SetLightValue(new List<int> { 10, 20, 30, 40 }));
        }

        /// <summary>
        /// The all-channels selector -1 sends one frame for both channels, and each channel's
        /// cached state and level follow it.
        /// </summary>
        [Fact]
        public void LVS_PT0205_AllChannelsCallsCarryBothChannelsAndUpdateEachChannel()
        {
            using var peer = AckingPeer();
            var host = new Host(false, Host.Serial("LVS_PT0205", channels: 2));
            host.Devices.Activate("Light1");
            peer.Skip();
            LightBase light = host.Light();

            Assert.Equal(eLightResult.OK, light.SetOff(1));
            // -1 targets both channels at once.
            Assert.Equal(eLightResult.OK, light.SetOn(-1));
            Assert.Equal(eLightResult.OK, light.SetOff(2));
            Assert.Equal(eLightResult.OK, light.SetOff(1));
            Assert.Equal(eLightResult.OK, light.SetLevel(20, -1));
            Assert.Equal(20, light.GetLevel(2));
            Assert.Equal(eLightResult.OK, light.SetLevel(0, 2));
            // The 51 chars are four on/off frames of 7, one two-channel level frame of 14 and one
            // single-channel level frame of 9.
            Assert.Equal(":1O01\r\n:1O11\r\n:1O10\r\n:1O00\r\n:110020,0020\r\n:120000\r\n", peer.TakeText(51));
        }

        /// <summary>
        /// LVS_PN answered NAK, LVS_PT0405 not at all.
        /// </summary>
        [Theory]
        [InlineData("LVS_PN", NAK)]
        [InlineData("LVS_PT0405", null)]
        public void AReplyOtherThanAckIsNgAndLeavesTheCache(string model, byte? reply)
        {
            using var peer = AckingPeer();
            var host = new Host(false, Host.Serial(model));
            host.Devices.Activate("Light1");
            LightBase light = host.Light();
            // These first calls run against the acking peer and fix a known cache: level 75 with
            // the channel off.
            Assert.Equal(eLightResult.OK, light.SetLevel(75, 1));
            Assert.Equal(eLightResult.OK, light.SetOff(1));

            // null leaves the light with no reply at all.
            peer.Reply = reply == null ? null : pending => Peer.LineReply(pending, reply.Value);

            Assert.Equal(eLightResult.NG, light.SetLevel(80, 1));
            // The refused level and on command leave the cache at 75 and off.
            Assert.Equal(75, light.GetLevel(1));
            Assert.Equal(eLightResult.NG, light.SetOn(1));
            Assert.False(light.GetOnOff(1));
        }

        /// <summary>
        /// The peer's end of the line is gone, so every write fails.
        /// </summary>
        [Theory]
        [InlineData("LVS_PN")]
        [InlineData("LVS_ES08")]
        public void AWriteErrorIsNgAndLeavesTheCache(string model)
        {
            // Not in a using, because the peer is disposed below once activation is done.
            var peer = AckingPeer();
            var host = new Host(false, Host.Serial(model));
            host.Devices.Activate("Light1");
            LightBase light = host.Light();
            peer.Dispose();

            Assert.Equal(eLightResult.NG, light.SetLevel(80, 1));
            Assert.Equal(eLightResult.NG, light.SetOff(1));
            // The cache still holds activation's state: level 0 and switched on.
            Assert.Equal(0, light.GetLevel(1));
            Assert.True(light.GetOnOff(1));
        }
    }
}
