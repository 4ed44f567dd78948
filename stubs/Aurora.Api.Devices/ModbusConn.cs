// Stand-in for the device framework's Modbus connection (Aurora.Api.Devices.ModbusConn): Modbus RTU
// over the serial port of a ModbusSerialConnConfig. Function 3 reads holding registers, 6 writes one
// and 16 writes two (high word first); every reply's CRC-16 is checked.
using System;

namespace Aurora.Api.Devices
{
    public class ModbusConn
    {
        private const int RESULT_NO_REPLY = -1;
        private const int RESULT_BAD_CRC = -2;
        private const int RESULT_EXCEPTION = -3;

        private SerialConn _serial;
        private byte _slave;

        public int Connect(IDeviceConfig config)
        {
            ModbusSerialConnConfig connConfig = (ModbusSerialConnConfig)config.ConnConfig;
            _slave = connConfig.Slave;
            _serial = new SerialConn(nameof(ModbusConn), false);
            return _serial.Open(connConfig);
        }

        public int Disconnect()
        {
            return _serial.Close();
        }

        public int WriteWord(ushort address, short value)
        {
            return Request(new byte[] { _slave, 6, (byte)(address >> 8), (byte)address, (byte)(value >> 8), (byte)value }, 8).Result;
        }

        public int WriteDoubleWord(ushort address, int value)
        {
            byte[] frame = { _slave, 16, (byte)(address >> 8), (byte)address, 0, 2, 4,
                (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
            return Request(frame, 8).Result;
        }

        public int WriteReal(ushort address, float value)
        {
            return WriteDoubleWord(address, BitConverter.SingleToInt32Bits(value));
        }

        public (int Result, short Value) ReadWord(ushort address)
        {
            var (result, reply) = Request(new byte[] { _slave, 3, (byte)(address >> 8), (byte)address, 0, 1 }, 7);
            return (result, result == 0 ? (short)(reply[3] << 8 | reply[4]) : (short)0);
        }

        public (int Result, int Value) ReadDoubleWord(ushort address)
        {
            var (result, reply) = Request(new byte[] { _slave, 3, (byte)(address >> 8), (byte)address, 0, 2 }, 9);
            return (result, result == 0 ? reply[3] << 24 | reply[4] << 16 | reply[5] << 8 | reply[6] : 0);
        }

        public (int Result, float Value) ReadReal(ushort address)
        {
            var (result, value) = ReadDoubleWord(address);
            return (result, BitConverter.Int32BitsToSingle(value));
        }

        /// <summary>
        /// Sends the frame with its CRC and reads a reply of replyLength bytes, or the five bytes of an
        /// exception reply.
        /// </summary>
        private (int Result, byte[] Reply) Request(byte[] frame, int replyLength)
        {
            byte[] send = new byte[frame.Length + 2];
            frame.CopyTo(send, 0);
            ushort crc = Crc16(frame, frame.Length);
            send[frame.Length] = (byte)crc;
            send[frame.Length + 1] = (byte)(crc >> 8);
            if (!_serial.Write(send))
            {
                return (RESULT_NO_REPLY, null);
            }

            byte[] reply = new byte[replyLength];
            if (!ReadExactly(reply, 0, 2))
            {
                return (RESULT_NO_REPLY, null);
            }
            bool isException = (reply[1] & 0x80) != 0;
            int length = isException ? 5 : replyLength;
            if (!ReadExactly(reply, 2, length - 2))
            {
                return (RESULT_NO_REPLY, null);
            }

            crc = Crc16(reply, length - 2);
            if (reply[length - 2] != (byte)crc || reply[length - 1] != (byte)(crc >> 8))
            {
                return (RESULT_BAD_CRC, null);
            }
            return isException ? (RESULT_EXCEPTION, null) : (0, reply);
        }

        private bool ReadExactly(byte[] buffer, int offset, int count)
        {
            while (count > 0)
            {
                byte[] chunk = new byte[count];
                int read = _serial.Read(chunk);
                if (read <= 0)
                {
                    return false;
                }
                Array.Copy(chunk, 0, buffer, offset, read);
                offset += read;
                count -= read;
            }
            return true;
        }

        private static ushort Crc16(byte[] data, int length)
        {
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    crc = (crc & 1) != 0 ? (ushort)((crc >> 1) ^ 0xA001) : (ushort)(crc >> 1);
                }
            }
            return crc;
        }
    }
}
