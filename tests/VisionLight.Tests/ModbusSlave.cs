/*
 * Emulates a Modbus RTU slave for the pty peer. Reply parses one request frame, reads or writes
 * Registers, and builds the answer with a CRC-16 that BadCrc can corrupt. Registers and BadCrc are
 * public so tests can preset and inspect values and switch the faulty CRC on.
 */
using System;

namespace VisionLight.Tests
{
    /// <summary>
    /// A Modbus RTU slave that holds its registers in memory, as the reply function of a pty peer:
    /// function 3 reads, 6 writes one register, 16 writes several; an address past the registers
    /// answers exception 2.
    /// </summary>
    internal sealed class ModbusSlave
    {
        public ushort[] Registers { get; } = new ushort[0x400];

        public bool BadCrc { get; set; }

        public byte[] Reply(byte[] request)
        {
            // A frame shorter than 8 bytes, or a function 16 frame shorter than its 7 header bytes
            // plus its byte count and 2 CRC bytes, gets null and no reply.
            if (request.Length < 8 || (request[1] == 16 && request.Length < 9 + request[6]))
            {
                return null;
            }

            int address = request[2] << 8 | request[3];
            // Function 6 carries a value where the others carry a count, so it always touches
            // exactly one register.
            int count = request[1] == 6 ? 1 : request[4] << 8 | request[5];
            byte[] reply;
            if (address + count > Registers.Length)
            {
                // Exception frame: the function code with its high bit set, code 2, and two CRC
                // bytes filled in below.
                reply = new byte[] { request[0], (byte)(request[1] | 0x80), 2, 0, 0 };
            }
            else if (request[1] == 3)
            {
                // Address, function, byte count, 2 bytes per register with the high byte first,
                // then the CRC; reading two registers gives 9 bytes.
                reply = new byte[5 + 2 * count];
                reply[2] = (byte)(2 * count);
                for (int i = 0; i < count; i++)
                {
                    reply[3 + 2 * i] = (byte)(Registers[address + i] >> 8);
                    reply[4 + 2 * i] = (byte)Registers[address + i];
                }
            }
            else
            {
                // Write data starts at byte 4 for function 6, and at byte 7 for function 16, after
                // its count and byte count.
                int data = request[1] == 6 ? 4 : 7;
                for (int i = 0; i < count; i++)
                {
                    Registers[address + i] = (ushort)(request[data + 2 * i] << 8 | request[data + 1 + 2 * i]);
                }
                reply = new byte[8];
                // The write reply echoes the slave address, function, register address and the
                // count or value, then adds its own CRC.
                Array.Copy(request, reply, 6);
            }

            reply[0] = request[0];
            // Only the read reply still holds 0 here, so it takes the request's function code.
            reply[1] = reply[1] == 0 ? request[1] : reply[1];
            ushort crc = Crc(reply, reply.Length - 2);
            // The CRC goes low byte first, and BadCrc inverts only the low byte.
            reply[^2] = (byte)(BadCrc ? ~crc : crc);
            reply[^1] = (byte)(crc >> 8);
            return reply;
        }

        private static ushort Crc(byte[] data, int length)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= data[i];
                for (int bit = 0; bit < 8; bit++)
                {
                    // Reflected CRC-16 with polynomial 0xA001 and a start value of 0xFFFF, the
                    // checksum Modbus RTU uses.
                    crc = (crc >> 1) ^ ((crc & 1) * 0xA001);
                }
            }
            return (ushort)crc;
        }
    }
}
