/*
 * Stand-in for System.IO.Ports.SerialPort off Windows: Mono's port never raises DataReceived and
 * can't open a pseudo-terminal. It opens under any name, and what is written goes to MotorDevice,
 * the controller's stand-in; its answer is queued and DataReceived is raised from another thread.
 * The event carries no arguments object, as the real one's can't be made outside System.dll.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MotorAccess;

namespace System.IO.Ports
{
    public class SerialPort
    {
        private readonly Queue<byte> _input = new Queue<byte>();

        public Parity Parity { get; set; }
        public int DataBits { get; set; }
        public int ReadBufferSize { get; set; }
        public int WriteBufferSize { get; set; }
        public StopBits StopBits { get; set; }
        public Handshake Handshake { get; set; }
        public string PortName { get; set; }
        public int BaudRate { get; set; }
        public bool IsOpen { get; private set; }

        public event SerialDataReceivedEventHandler DataReceived;

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            IsOpen = false;
            lock (_input) _input.Clear();
        }

        public int BytesToRead
        {
            get { lock (_input) return _input.Count; }
        }

        public int Read(byte[] buffer, int offset, int count)
        {
            int n = 0;
            lock (_input)
                while (n < count && _input.Count > 0) buffer[offset + n++] = _input.Dequeue();
            return n;
        }

        public void Write(byte[] buffer, int offset, int count)
        {
            if (!IsOpen) throw new InvalidOperationException("The port is closed.");
            byte[] frame = new byte[count];
            Array.Copy(buffer, offset, frame, 0, count);
            byte[] answer = MotorDevice.Answer(frame);
            if (answer == null) return;
            lock (_input)
                foreach (byte b in answer) _input.Enqueue(b);
            Task.Run(() => DataReceived?.Invoke(this, null));
        }
    }
}
