/*
 * A 128-byte circular byte buffer whose read and write indexes wrap from 127 back to 0.
 */
namespace MotorAccess
{
    public class TransCache
    {
        public byte read = 0, write = 0;
        public byte[] buffer = new byte[128];      

        public TransCache()
        {
        }

        public void Reset()
        {
            read = 0;  write = 0;           
        }
        public byte Read()
        {
            if (buffer.Length < 1) return 0;
            byte data = buffer[read];
            if (read >= 127) read = 0;
            else read++;
            return data;
        }
        public void Write(byte c)
        {
            buffer[write] = c;
            if (write >= 127) write = 0;
            else write++;
            // A write that catches up with read drops the oldest byte, so at most 127 unread bytes
            // are kept.
            if(read == write)
            {
                if (read >= 127) read = 0;
                else read++;
            }
        }
    }

}
