/*
 * Holds a fixed 256-byte transfer buffer that is written and read in order, with 16- and 32-bit
 * values stored big-endian, plus a small record of scheme step settings. A single position serves
 * both writing and reading. Each write advances it and sets the length to it, StartRead rewinds it
 * to zero, and a read advances it only while enough written bytes remain.
 */
using System;
using System.Text;

namespace MotorAccess
{
	public class TransBuffer
	{
		public const int TRANSBUFFERLEN = 256;
		public const int CACHE_DEEP = 128;

		private byte[] buffer = new byte[TRANSBUFFERLEN];

		//-- ring buffer pointer
		private ushort pos = 0;                     //write pointer
		private ushort len = 0;                     //read length

		//-- property function --//
		public byte[] Buffer { get { return buffer; } }
		public ushort Length { get { return len; } }

		//-- basic function --//
		public void StartRead()                     //reset read pointer
		{
			pos = 0;
		}

		public void Reset()                         //reset write && read pointer
		{
			pos = 0;
			len = 0;
		}

		//-- ring buffer function --//
		public ushort Remain()
		{
			if (len < TRANSBUFFERLEN) return (ushort)(TRANSBUFFERLEN - len);
			else return 0;
		}

		public ushort DataLen()
		{
			if (len > pos) return (ushort)(len - pos);
			else return 0;
		}

		public bool WriteChar(byte ch)
		{
			// A write fails and returns false once its bytes would pass TRANSBUFFERLEN.
			if (pos < TRANSBUFFERLEN)
			{
				buffer[pos] = ch;
				pos++;
				// Length follows the write position, so writing after StartRead or a partial read
				// cuts the stored data back to the new position.
				len = pos;
				return true;
			}
			else return false;
		}

		public bool WriteShort(ushort sh)
		{
			// Needs two free bytes; 0x1234 is stored as 0x12 followed by 0x34.
			if (pos + 1 < TRANSBUFFERLEN)
			{
				buffer[pos] = unchecked((byte)((sh >> 8) & 0xff));
				buffer[pos + 1] = unchecked((byte)(sh & 0xff));
				pos += 2;
				len = pos;
				return true;
			}
			else return false;
		}

		public bool WriteLong(uint ln)
		{
			if (pos + 3 < TRANSBUFFERLEN)
			{
				buffer[pos] = unchecked((byte)((ln >> 24) & 0xff));
				buffer[pos + 1] = unchecked((byte)((ln >> 16) & 0xff));
				buffer[pos + 2] = unchecked((byte)((ln >> 8) & 0xff));
				buffer[pos + 3] = unchecked((byte)(ln & 0xff));
				pos += 4;
				len = pos;
				return true;
			}
			else return false;
		}

		public byte ReadChar()
		{
			byte ch = buffer[pos];
			// When no unread byte remains, 0 is returned and the position stays where it is, so a
			// real zero byte and an exhausted buffer look the same.
			if (pos < len)
			{
				pos++;
				return ch;
			}
			else return 0;
		}

		public ushort ReadShort()
		{
			ushort sh = unchecked((ushort)(buffer[pos] << 8 | buffer[pos + 1]));
			if (pos + 1 < len)
			{
				pos += 2;
				return sh;
			}
			else return 0;
		}

		public uint ReadLong()
		{
			uint ln = unchecked((uint)(buffer[pos] << 24 | buffer[pos + 1] << 16 | buffer[pos + 2] << 8 | buffer[pos + 3]));
			if (pos + 3 < len)
			{
				pos += 4;
				return ln;
			}
			else return 0;
		}

		/// <summary>
		/// Each byte becomes two uppercase hex digits and a space; for example, bytes 0x0A and 0xFF
		/// give "0A FF ".
		/// </summary>
		public string HexString()
		{
			StringBuilder pBuf = new StringBuilder(len * 3);
			//-- debug string --//
			for (int i = 0; i < len; i++)
			{
				//--- writing payload ---//
				pBuf.Append(Convert.ToString(buffer[i], 16).PadLeft(2, '0').PadRight(3, ' '));
			}

			return pBuf.ToString().ToUpper();
		}
	}

	public class SchemeStep
	{
		public byte stp = 0;					//indexed scheme step
		public ushort set = 0;					//speed setting value
		public ushort lim = 0;					//current limit value
		public ushort chg = 0;					//charge capacitor control
	}
}
