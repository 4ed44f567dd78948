using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Aurora;
using VisionCommon;
using VisionLight;
using Xunit;

// LightHub and the host environment are process-wide, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VisionLight.Tests
{
    /// <summary>
    /// Does the host's part: a data folder with the settings and one config file per light, a new
    /// host environment, and LightFactory.Register called from this assembly.
    /// </summary>
    internal sealed class Host
    {
        public string DataPath { get; } = Directory.CreateTempSubdirectory("visionlight").FullName;

        public Host(bool simulation, params string[] lightConfigs)
        {
            Directory.CreateDirectory(Path.Combine(DataPath, "_config_device"));
            File.WriteAllText(Path.Combine(DataPath, "VisionSetting.json"), $"{{\"LightCount\":{lightConfigs.Length}}}");
            File.WriteAllText(Path.Combine(DataPath, "EquipmentInfo.json"), $"{{\"SimulationMode\":{(simulation ? "true" : "false")}}}");
            for (int i = 0; i < lightConfigs.Length; i++)
            {
                File.WriteAllText(ConfigPath((eLightId)i), lightConfigs[i]);
            }
            ApplicationExt.DataPath = DataPath;
            VisionEnv.AuroraEnv = new AuroraEnv();
            LightFactory.Register(Devices);
        }

        public DeviceManager Devices => VisionEnv.AuroraEnv.DeviceManager;

        public LightBase Light(eLightId id = eLightId.Light1) => (LightBase)Devices[id.ToString()];

        public string ConfigPath(eLightId id) => Path.Combine(DataPath, "_config_device", id + ".json");

        /// <summary>
        /// Activates Light1, then sends SetLevel, SetOff and SetOn on one channel: each is OK, and
        /// the peer receives exactly the frames given.
        /// </summary>
        public void AssertLevelOffOnFrames(Peer peer, int level, int ch, string frames)
        {
            Assert.Equal(0, Devices.Activate("Light1"));
            peer.Skip();
            Assert.Equal(eLightResult.OK, Light().SetLevel(level, ch));
            Assert.Equal(eLightResult.OK, Light().SetOff(ch));
            Assert.Equal(eLightResult.OK, Light().SetOn(ch));
            Assert.Equal(frames, peer.TakeText(frames.Length));
            Assert.Equal(0, peer.Untaken());
        }

        public static string Serial(string model, int channels = 4, string more = "")
        {
            return $"{{\"LightModel\":\"{model}\",\"Channels\":{{\"Min\":1,\"Max\":{channels}}},"
                + $"\"SerialConnConfig\":{{\"PortNum\":1}}{more}}}";
        }

        public static string Socket(string model, int port, int channels = 4)
        {
            return $"{{\"LightModel\":\"{model}\",\"Channels\":{{\"Min\":1,\"Max\":{channels}}},\"SocketConnConfig\":"
                + $"{{\"Address\":{{\"IpAddress\":\"127.0.0.1\",\"PortNumber\":{port}}},\"ResponseTimeMS\":300}}}}";
        }
    }

    /// <summary>
    /// The controller's end of a line: records what arrives and, where a reply function is set,
    /// answers each complete request (the function returns null while the request is incomplete).
    /// </summary>
    internal class Peer : IDisposable
    {
        private readonly List<byte> _received = new List<byte>();
        private readonly ManualResetEventSlim _closed = new ManualResetEventSlim();
        private int _taken;
        private Stream _stream;

        public Func<byte[], byte[]> Reply { get; set; }

        protected Peer(Func<Stream> open)
        {
            new Thread(() => Run(open)) { IsBackground = true }.Start();
        }

        private void Run(Func<Stream> open)
        {
            var pending = new List<byte>();
            var buffer = new byte[256];
            try
            {
                _stream = open();
                int count;
                while ((count = _stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    lock (_received)
                    {
                        _received.AddRange(new ArraySegment<byte>(buffer, 0, count));
                        Monitor.PulseAll(_received);
                    }
                    pending.AddRange(new ArraySegment<byte>(buffer, 0, count));
                    byte[] reply = Reply?.Invoke(pending.ToArray());
                    if (reply != null)
                    {
                        pending.Clear();
                        _stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (Exception)
            {
                // The line was closed.
            }
            _closed.Set();
        }

        /// <summary>
        /// Whether the other end closed the line, waiting up to two seconds for it.
        /// </summary>
        public bool Closed() => _closed.Wait(2000);

        /// <summary>
        /// The next count bytes that arrived, waiting up to two seconds for them.
        /// </summary>
        public byte[] Take(int count)
        {
            lock (_received)
            {
                var deadline = DateTime.Now.AddSeconds(2);
                while (_received.Count - _taken < count && DateTime.Now < deadline)
                {
                    Monitor.Wait(_received, 50);
                }
                Assert.True(_received.Count - _taken >= count, $"only {_received.Count - _taken} of {count} bytes arrived");
                byte[] taken = _received.GetRange(_taken, count).ToArray();
                _taken += count;
                return taken;
            }
        }

        public string TakeText(int count) => System.Text.Encoding.Latin1.GetString(Take(count));

        /// <summary>
        /// Marks all that arrived, after a short wait for any still on the way, as taken.
        /// </summary>
        public void Skip()
        {
            Take(Untaken());
        }

        /// <summary>
        /// Bytes not taken yet, after a short wait for any still on the way.
        /// </summary>
        public int Untaken()
        {
            Thread.Sleep(300);
            lock (_received)
            {
                return _received.Count - _taken;
            }
        }

        public static byte[] LineReply(byte[] pending, byte reply)
        {
            return pending[pending.Length - 1] == '\n' ? new[] { reply } : null;
        }

        public virtual void Dispose()
        {
            _stream?.Dispose();
        }
    }

    /// <summary>
    /// A socat pty pair in the working folder: the light opens COM1, the peer COM1.peer.
    /// </summary>
    internal sealed class PtyPeer : Peer
    {
        private readonly Process _socat;

        public PtyPeer(Func<byte[], byte[]> reply = null) : this(StartSocat(), reply)
        {
        }

        private PtyPeer(Process socat, Func<byte[], byte[]> reply) : base(() => OpenPeer())
        {
            _socat = socat;
            Reply = reply;
        }

        private static Process StartSocat()
        {
            File.Delete("COM1");
            File.Delete("COM1.peer");
            var socat = Process.Start(new ProcessStartInfo("socat", "pty,link=COM1,raw,echo=0 pty,link=COM1.peer,raw,echo=0")
            {
                RedirectStandardError = true,
            });
            for (int i = 0; i < 100 && !(File.Exists("COM1") && File.Exists("COM1.peer")); i++)
            {
                Thread.Sleep(50);
            }
            return socat;
        }

        private static Stream OpenPeer()
        {
            var port = new SerialPort("COM1.peer");
            port.Open();
            return port.BaseStream;
        }

        public override void Dispose()
        {
            base.Dispose();
            _socat.Kill();
            _socat.WaitForExit();
            File.Delete("COM1");
            File.Delete("COM1.peer");
        }
    }

    /// <summary>
    /// A TcpListener on 127.0.0.1 that takes one connection.
    /// </summary>
    internal sealed class TcpPeer : Peer
    {
        private readonly TcpListener _listener;

        public TcpPeer(Func<byte[], byte[]> reply = null) : this(Listen(), reply)
        {
        }

        private static TcpListener Listen()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            return listener;
        }

        private TcpPeer(TcpListener listener, Func<byte[], byte[]> reply) : base(() => Accept(listener))
        {
            _listener = listener;
            Reply = reply;
        }

        private static Stream Accept(TcpListener listener)
        {
            return listener.AcceptTcpClient().GetStream();
        }

        public int Port => ((IPEndPoint)_listener.LocalEndpoint).Port;

        public override void Dispose()
        {
            base.Dispose();
            _listener.Stop();
        }
    }
}
