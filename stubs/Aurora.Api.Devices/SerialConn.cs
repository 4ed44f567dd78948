// Stand-in for the device framework's serial connection (Aurora.Api.Devices.SerialConn), on
// System.IO.Ports. Simulation is handled by the lights before they reach it.
using System;
using System.IO.Ports;

namespace Aurora.Api.Devices
{
    public class SerialConn
    {
        private const int TIMEOUT_MS = 500;

        private readonly Logger _log;
        private SerialPort _port;

        public SerialConn(string deviceId, bool isSimul)
        {
            _log = new Logger(nameof(SerialConn) + "[" + deviceId + "]");
        }

        public int Open(SerialConnConfig config)
        {
            try
            {
                _port = new SerialPort("COM" + config.PortNum, config.BaudRate, config.Parity, config.DataBits, config.StopBits)
                {
                    ReadTimeout = TIMEOUT_MS,
                    WriteTimeout = TIMEOUT_MS,
                };
                _port.Open();
                return 0;
            }
            catch (Exception ex)
            {
                _log.E(ex.Message, nameof(Open));
                return -1;
            }
        }

        public bool IsPortOpen()
        {
            return _port != null && _port.IsOpen;
        }

        public bool IsConnected()
        {
            return IsPortOpen();
        }

        public int Close()
        {
            _port?.Close();
            return 0;
        }

        /// <summary>
        /// A length of 0 writes the whole array.
        /// </summary>
        public bool Write(byte[] data, int length = 0)
        {
            try
            {
                _port.Write(data, 0, length == 0 ? data.Length : length);
                return true;
            }
            catch (Exception ex)
            {
                _log.E(ex.Message, nameof(Write));
                return false;
            }
        }

        /// <summary>
        /// Returns the count of bytes read, 0 on time-out and -1 on another error.
        /// </summary>
        public int Read(byte[] buffer)
        {
            try
            {
                return _port.Read(buffer, 0, buffer.Length);
            }
            catch (TimeoutException)
            {
                return 0;
            }
            catch (Exception ex)
            {
                _log.E(ex.Message, nameof(Read));
                return -1;
            }
        }

        public int WriteAndRead(byte[] send, byte[] receive, int length)
        {
            return Write(send, length) ? Read(receive) : -1;
        }
    }
}
