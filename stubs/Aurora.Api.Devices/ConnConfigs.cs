// Stand-in for the device framework's connection settings (Aurora.Api.Devices, Aurora.Api.DataType).
using System.IO.Ports;

namespace Aurora.Api.Devices
{
    public interface IConnConfig
    {
    }

    public class SerialConnConfig : IConnConfig
    {
        /// <summary>
        /// The port is "COM" + PortNum; on Linux a path relative to the working folder.
        /// </summary>
        public int PortNum { get; set; }
        public int BaudRate { get; set; }
        public Parity Parity { get; set; }
        public StopBits StopBits { get; set; }
        public int DataBits { get; set; }
    }

    public class ModbusSerialConnConfig : SerialConnConfig
    {
        public byte Slave { get; set; }
    }

    public enum SocketProtocol
    {
        TCP,
    }

    public class SocketConnConfig : IConnConfig
    {
        public DataType.SocketAddress Address { get; set; }
        public SocketProtocol Protocol { get; set; }
        public int ResponseTimeMS { get; set; }
    }
}

namespace Aurora.Api.DataType
{
    public class SocketAddress
    {
        public string IpAddress { get; set; }
        public int PortNumber { get; set; }
    }
}
