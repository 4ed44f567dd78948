// Stand-in for the device framework's socket connection (Aurora.Api.Devices.SocketConn): a TCP
// client. Simulation is handled by the lights before they reach it.
using System;
using System.Net.Sockets;
using System.Text;

namespace Aurora.Api.Devices
{
    public class SocketConn
    {
        private readonly Logger _log;
        private TcpClient _client;
        private int _responseTimeMS;

        public SocketConn(string deviceId, bool isSimul, SocketProtocol protocol, object parameter)
        {
            _log = new Logger(nameof(SocketConn) + "[" + deviceId + "]");
        }

        protected int Connect(SocketConnConfig config)
        {
            try
            {
                _client = new TcpClient();
                _client.Connect(config.Address.IpAddress, config.Address.PortNumber);
                _responseTimeMS = config.ResponseTimeMS;
                return 0;
            }
            catch (Exception ex)
            {
                _log.E(ex.Message, nameof(Connect));
                return -1;
            }
        }

        protected bool IsConnected()
        {
            return _client != null && _client.Connected;
        }

        protected int SendAndRecieve(string sendData, out byte[] receiveData, int? timeOut = null)
        {
            return SendAndRecieve(Encoding.ASCII.GetBytes(sendData), out receiveData, timeOut);
        }

        protected int SendAndRecieve(byte[] sendData, out byte[] receiveData, int? timeOut = null)
        {
            receiveData = null;
            int ret = Send(sendData);
            return ret != 0 ? ret : Recieve(out receiveData, timeOut);
        }

        protected int Send(string sendData)
        {
            return Send(Encoding.ASCII.GetBytes(sendData));
        }

        protected int Send(byte[] sendData)
        {
            try
            {
                _client.GetStream().Write(sendData, 0, sendData.Length);
                return 0;
            }
            catch (Exception ex)
            {
                _log.E(ex.Message, nameof(Send));
                return -1;
            }
        }

        /// <summary>
        /// Waits up to timeOut, else the config's ResponseTimeMS, for what the peer sends next.
        /// </summary>
        protected int Recieve(out byte[] receiveData, int? timeOut = null)
        {
            receiveData = null;
            try
            {
                NetworkStream stream = _client.GetStream();
                stream.ReadTimeout = timeOut ?? _responseTimeMS;
                byte[] buffer = new byte[1024];
                int count = stream.Read(buffer, 0, buffer.Length);
                receiveData = new byte[count];
                Array.Copy(buffer, receiveData, count);
                return count > 0 ? 0 : -1;
            }
            catch (Exception ex)
            {
                _log.E(ex.Message, nameof(Recieve));
                return -1;
            }
        }

        protected int Close()
        {
            _client?.Close();
            _client = null;
            return 0;
        }
    }
}
