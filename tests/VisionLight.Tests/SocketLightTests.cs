/*
 * Runs the socket light models against a local TcpPeer that answers ACK to each frame ending in
 * 0x04. It checks their frames, the switch-on at activation and the close on deactivation. It also
 * checks the NG paths for a NAK, silence, a dropped connection and a port with no listener, where
 * failed calls must leave the cached level and on state unchanged.
 */
using System;
using System.Net;
using System.Net.Sockets;
using VisionCommon;
using Xunit;

namespace VisionLight.Tests
{
    public class SocketLightTests
    {
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;

        /// <summary>
        /// Answers each frame that ends in 0x04 with reply.
        /// </summary>
        private static Func<byte[], byte[]> FrameReply(byte reply) => pending => pending[^1] == 0x04 ? new[] { reply } : null;

        /// <summary>
        /// Each test gets its own listener, and its Port goes into the socket config.
        /// </summary>
        private static TcpPeer FramePeer() => new TcpPeer(FrameReply(ACK));

        /// <summary>
        /// After activation each model gets SetLevel, SetOff and SetOn on one channel, then is
        /// deactivated.
        /// </summary>
        [Theory]
        [InlineData("LVS_EN04_SOCKET", 4, 50, 4, "\u0001\u0000\u0001\u0020\u0004\u0004\u0001\u0000\u0001\u0028\u0032\u0004"
            + "\u0001\u0000\u0001\u0034\u0007\u0004\u0001\u0000\u0001\u0034\u000F\u0004")]
        [InlineData("LVS_ES08_SOCKET", 1, 200, 1, "\u0001\u0000\u0001\u003C\u0001\u0004\u0001\u0000\u0001\u0020\u0001\u0004\u0001\u0000\u0002\u0028\u00C8\u0000\u0004"
            + "\u0001\u0000\u0001\u003C\u0001\u0004\u0001\u0000\u0001\u0020\u0001\u0004\u0001\u0000\u0002\u0028\u0000\u0000\u0004"
            + "\u0001\u0000\u0001\u003C\u0001\u0004\u0001\u0000\u0001\u0020\u0001\u0004\u0001\u0000\u0002\u0028\u00C8\u0000\u0004")]
        [InlineData("CCS", 2, 128, 2, "2,128\r\n2,0\r\n2,128\r\n")]
        public void EachModelSendsItsFramesToTheListenerAndClosesOnDeactivation(string model, int channels, int level, int ch, string frames)
        {
            using var peer = FramePeer();
            // channels and ch are passed separately, so the LVS_EN04_SOCKET row configures four
            // channels and drives channel 4.
            var host = new Host(false, Host.Socket(model, peer.Port, channels));
            host.AssertLevelOffOnFrames(peer, level, ch, frames);
            // Deactivation answers 0, and the peer sees its connection closed.
            Assert.Equal(0, host.Devices.Deactivate("Light1"));
            Assert.True(peer.Closed());
        }

        [Fact]
        public void LVS_EN04_SOCKET_SwitchesEveryChannelOnAtActivation()
        {
            using var peer = FramePeer();
            var host = new Host(false, Host.Socket("LVS_EN04_SOCKET", peer.Port, 2));

            Assert.Equal(0, host.Devices.Activate("Light1"));
            // Activation writes one 6-byte frame for each of the two channels, 12 bytes, and
            // leaves channel 2 on.
            Assert.Equal("\u0001\u0000\u0001\u0034\u0001\u0004\u0001\u0000\u0001\u0034\u0003\u0004", peer.TakeText(12));
            Assert.True(host.Light().GetOnOff(2));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LVS_EN04_SOCKET_ANakOrNoReplyIsNgAndLeavesTheLevelAndTheState(bool nak)
        {
            using var peer = FramePeer();
            var host = new Host(false, Host.Socket("LVS_EN04_SOCKET", peer.Port, 2));
            host.Devices.Activate("Light1");
            LightBase light = host.Light();
            Assert.Equal(eLightResult.OK, light.SetLevel(50, 1));

            // NAK, or null for no reply at all, after a successful level of 50.
            peer.Reply = nak ? FrameReply(NAK) : null;

            Assert.Equal(eLightResult.NG, light.SetLevel(60, 1));
            // The cache keeps level 50 and the on state from activation.
            Assert.Equal(50, light.GetLevel(1));
            Assert.Equal(eLightResult.NG, light.SetOff(1));
            Assert.True(light.GetOnOff(1));
        }

        [Fact]
        public void LVS_ES08_SOCKET_ASendErrorIsNgAndLeavesTheState()
        {
            // Not in a using, because it is disposed below before the failing send.
            var peer = FramePeer();
            var host = new Host(false, Host.Socket("LVS_ES08_SOCKET", peer.Port, 1));
            host.Devices.Activate("Light1");
            LightBase light = host.Light();
            peer.Take(19); // activation's three frames: the peer holds its line, so Dispose closes it
            peer.Dispose();

            Assert.Equal(eLightResult.NG, light.SetOff(1));
            Assert.True(light.GetOnOff(1));
        }

        [Fact]
        public void NothingListeningFailsActivationAndCallsAnswerNg()
        {
            // Binding port 0 gets a free port from the system, and stopping the listener leaves
            // nothing listening there.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var host = new Host(false, Host.Socket("LVS_EN04_SOCKET", port), Host.Socket("CCS", port));

            Assert.NotEqual(0, host.Devices.Activate("Light1"));
            // CCS reports the failure as -3000000, while LVS_EN04_SOCKET is only checked for a
            // non-zero result.
            Assert.Equal(-3000000, host.Devices.Activate("Light2"));
            // Lights that failed to activate answer NG.
            Assert.Equal(eLightResult.NG, host.Light(eLightId.Light1).SetLevel(10, 1));
            Assert.Equal(eLightResult.NG, host.Light(eLightId.Light2).SetLevel(10, 1));
        }
    }
}
