/*
 * Stand-in for the motor controller at the other end of the serial line, which these machines do
 * not have. It holds one 16-bit word for each address 0x6000 to 0x63FF, zero at power-up, and
 * answers Modbus RTU frames to unit 1 whose CRC checks: 0x03 and 0x67 read words, 0x06 and 0x6A
 * write one word. An address outside its range gets the exception reply with code 1.
 */
using System.Collections.Generic;

namespace MotorAccess
{
    static class MotorDevice
    {
        public const int BASE = 0x6000;
        public static readonly ushort[] Words = new ushort[0x400];

        public static byte[] Answer(byte[] frame)
        {
            if (frame.Length != 8 || frame[0] != 1 || Crc(frame, 6) != (frame[6] | frame[7] << 8)) return null;
            byte cmd = frame[1];
            bool read = cmd == 0x03 || cmd == 0x67;
            if (!read && cmd != 0x06 && cmd != 0x6A) return null;

            int addr = frame[2] << 8 | frame[3];
            int val = frame[4] << 8 | frame[5];
            int cnt = read ? val : 1;
            List<byte> resp = new List<byte> { 1, cmd };
            lock (Words)
            {
                if (addr < BASE || addr + cnt > BASE + Words.Length)
                {
                    resp[1] = (byte)(read ? 0x83 : 0x86);
                    resp.Add(1);
                }
                else if (read)
                {
                    resp.Add((byte)(cnt * 2));
                    for (int i = 0; i < cnt; i++)
                    {
                        resp.Add((byte)(Words[addr - BASE + i] >> 8));
                        resp.Add((byte)Words[addr - BASE + i]);
                    }
                }
                else
                {
                    Words[addr - BASE] = (ushort)val;
                    for (int i = 2; i < 6; i++) resp.Add(frame[i]);
                }
            }
            int crc = Crc(resp.ToArray(), resp.Count);
            resp.Add((byte)crc);
            resp.Add((byte)(crc >> 8));
            return resp.ToArray();
        }

        private static int Crc(byte[] buf, int len)
        {
            int crc = 0xFFFF;
            for (int i = 0; i < len; i++)
            {
                crc ^= buf[i];
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return crc;
        }
    }
}
