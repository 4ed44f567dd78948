/*
 * Wraps the library's SocketConn by redeclaring its members with new as public methods that
 * forward straight to the base. The constructor always passes null as the fourth base constructor
 * argument.
 */
using Aurora.Api.Devices;

namespace VisionLight
{
    /// <summary>
    /// Socket 통신 상속받아 접근성을 내리는 간단한 클래스
    /// </summary>
    public class SocketConn : Aurora.Api.Devices.SocketConn
    {
        public SocketConn(string deviceId, bool isSimul, SocketProtocol protocolType) : base(deviceId, isSimul, protocolType, null)
        {
        }

        /// <summary>
        /// These methods hide the base members rather than override them, so the variable's static
        /// type decides which one is called. Each returns the base result unchanged.
        /// </summary>
        public new int Connect(SocketConnConfig connConfig)
        {
            return base.Connect(connConfig);
        }

        public new bool IsConnected()
        {
            return base.IsConnected();
        }

        /// <summary>
        /// The timeout stays null unless the caller supplies one, and it is passed to the base as
        /// is.
        /// </summary>
        public new int SendAndRecieve(string sendData, out byte[] receiveData, int? timeOut = null)
        {
            return base.SendAndRecieve(sendData, out receiveData, timeOut);
        }

        public new int SendAndRecieve(byte[] sendData, out byte[] receiveData, int? timeOut = null)
        {
            return base.SendAndRecieve(sendData, out receiveData, timeOut);
        }

        public new int Send(string sendData)
        {
            return base.Send(sendData);
        }

        public new int Send(byte[] sendData)
        {
            return base.Send(sendData);
        }

        public new int Recieve(out byte[] receiveData, int? timeOut = null)
        {
            return base.Recieve(out receiveData, timeOut);
        }

        public new int Close()
        {
            return base.Close();
        }
    }
}
