using System;

namespace MotorAccess
{
    //-- Modbus RTU CRC-16 (多項式 0xA001, 初值 0xFFFF), 低位元組先送 --//
    public class CRC16CHECK
    {
        private static readonly UInt16[] crc_table = BuildTable();

        private static UInt16[] BuildTable()
        {
            UInt16[] table = new UInt16[256];
            for (int i = 0; i < 256; i++)
            {
                UInt16 crc = (UInt16)i;
                for (int b = 0; b < 8; b++)
                    crc = (crc & 1) != 0 ? (UInt16)((crc >> 1) ^ 0xA001) : (UInt16)(crc >> 1);
                table[i] = crc;
            }
            return table;
        }

        public static UInt16 table_crc16(byte[] buf, UInt16 len)
        {
            UInt16 crc = 0xFFFF;
            for (int i = 0; i < len; i++)
                crc = (UInt16)((crc >> 8) ^ crc_table[(crc ^ buf[i]) & 0xFF]);
            return crc;
        }
    }
}
