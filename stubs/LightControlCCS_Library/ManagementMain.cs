// Stand-in for the CCS controller's vendor library (LightControlCCS_Library.ManagementMain), a
// device SDK: a TCP client that sends one text line per SetValue, e.g. "1,128" CR LF.
using System;
using System.Net.Sockets;
using System.Text;

namespace LightControlCCS_Library
{
    public class ManagementMain
    {
        private TcpClient _client;

        public bool Connect(string ip, int port)
        {
            try
            {
                _client = new TcpClient();
                _client.Connect(ip, port);
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }

        public bool DisConnect()
        {
            if (_client == null)
            {
                return false;
            }
            _client.Close();
            _client = null;
            return true;
        }

        public bool SetValue(int channel, int value)
        {
            try
            {
                byte[] line = Encoding.ASCII.GetBytes($"{channel},{value}\r\n");
                _client.GetStream().Write(line, 0, line.Length);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
