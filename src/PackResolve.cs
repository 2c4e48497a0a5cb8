/*
 * Builds request frames into a send buffer, writes them to a lazily created serial port, and
 * decodes the reply that the DataReceived handler collects into a receive buffer. A frame is an
 * address byte, a function code, a payload and a two-byte CRC with the low byte first. SendCon and
 * RecvCon hold the fields of the last frame built and the last frame decoded, and a Session object
 * times each exchange. Callers must run BuildModusPack, then TryGetUartSendDataAsync, then
 * ResolveRecvModusPack, because each step reads static state the step before left behind;
 * overlapping exchanges would overwrite each other's buffers.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading.Tasks;

namespace MotorAccess
{
    /// <summary>
    /// Holds the decoded fields of one frame. Data has room for 16 register values, so longer reads
    /// stop at 16.
    /// </summary>
    class _PACKCON
    {
        public byte edpt;
        public byte cmd;
        public PackResolve._PACKTYPE pktp;
        public PackResolve._PKERRTYPE ertp;
        public Register._REGISTER_TYPE rtp;
        public byte rpos, dpos;
        public UInt16 rAddr;
        public UInt16 Count;
        public byte ByteCnt;
        public UInt16[] Data = new UInt16[16];
    }

    class PackResolve
    {
        /// <summary>
        /// The 1xx members are the test-mode variants, sent with function codes 0x67 and 0x6A in
        /// place of 0x03 and 0x06.
        /// </summary>
        public enum _PACKTYPE
        {
            PACK_03REQU = 0,
            PACK_03RESP,
            PACK_103REQU,
            PACK_103RESP,
            PACK_06PACK,
            PACK_106PACK,
            PACK_10REQU,
            PACK_10RESP,
            PACK_03ERROR,
            PACK_06ERROR,
            PACK_10ERROR,
        }
        /// <summary>
        /// These values double as indexes into ERROR_MSG, so both must keep the same order and
        /// length.
        /// </summary>
        public enum _PKERRTYPE
        {
            PKERR_NONE = 0,
            PKERR_REGADDR,
            PKERR_DATA,
            PKERR_RDONLY,
            PKERR_RUNTIME,
        }

        public static FormConsol frmMain = null;

        private static _PACKCON _sendcon = new _PACKCON();
        private static _PACKCON _recvcon = new _PACKCON();
        private static bool _recvdata = false;
        private static bool _recvCRCok = false;
        private static  SerialPort _serial = null;

        public static UInt16 hall_hi = 0xffff;
        public static UInt16 hall_lo = 0xffff;

        /// <summary>
        /// Index 0 matches PKERR_NONE and is empty.
        /// </summary>
        public static string[] ERROR_MSG = new string[] { "", "地址错误", "数据错误", "只读数据", "数据运行时不可修改" }; 
        

        /// <summary>
        /// Created on first access with 8 data bits, no parity, one stop bit and no handshake. The
        /// port name and baud rate are set only by SerialPortOpen.
        /// </summary>
        public static SerialPort serialPort
        {
            get
            {
                if (_serial == null)
                {
                    _serial = new SerialPort();              
                    _serial.Parity = Parity.None;  // 无奇偶检验位
                    _serial.DataBits = 8;
                    _serial.ReadBufferSize = 1024;
                    _serial.WriteBufferSize = 1024;
                    _serial.StopBits = StopBits.One;
                    _serial.Handshake = Handshake.None;
                    _serial.DataReceived += new SerialDataReceivedEventHandler(SerialPortReceive);
                }
                return _serial;
            }
        }

        public static _PACKCON SendCon { get { return _sendcon; } }
        public static _PACKCON RecvCon { get { return _recvcon; } }

        public static bool SerialOpened { get { return serialPort.IsOpen; } }
        public static bool RecvBusy { get { return _session.RecvBusy; } }
        public static bool waitRespone { get { return _session.waitRespone; } }
        public static bool Received { get { return _session.rmtResponed; } }
        public static bool ReceiveData { get { return _recvdata; } }

        /// <summary>
        /// Runs on the serial port's event thread, not the UI thread, and reads every available
        /// byte. Once a CRC-valid frame is held, further bytes are dropped until SendUartDataAsync
        /// clears _recvdata for the next exchange.
        /// </summary>
        private static void SerialPortReceive(object sender, SerialDataReceivedEventArgs e)
        {
            byte[] bytes = new byte[serialPort.BytesToRead];
            serialPort.Read(bytes, 0, bytes.Length);
            if (bytes.Length == 0) return;
            if(_recvdata) return;
            for (int i = 0; i < bytes.Length; i++)
            {
                // Each byte also tells the session a reply is arriving; the session moves to the
                // response state if the byte came within WaitTime.
                rbuffer.WriteChar(bytes[i]);
                _recvdata = false;
                _session.RecvRespone();
            }
            // The CRC covers all but the last two bytes. A frame that arrives in several chunks
            // fails this check until its last byte is in, so only then is it marked received.
            if (rbuffer.Length > 2)
            {
                UInt16 crc = CRC16CHECK.table_crc16(rbuffer.Buffer, (UInt16)(rbuffer.Length - 2));
                if ((byte)crc != rbuffer.Buffer[rbuffer.Length - 2]) _recvCRCok = false;
                else if ((byte)(crc >> 8) != rbuffer.Buffer[rbuffer.Length - 1]) _recvCRCok = false;
                else
                {
                    _recvdata = true;
                    _recvCRCok = true;
                    // Logs the received frame as hex on the main form.
                    frmMain.Community_Append(RecvStr, false);
                }
            }
        }

        /// <summary>
        /// Closes an open port first so it can be reopened with new settings; a failure in Open
        /// throws to the caller.
        /// </summary>
        public static bool SerialPortOpen(string port, int baud)
        {
            if(serialPort.IsOpen) serialPort.Close();
            serialPort.PortName = port;
            serialPort.BaudRate = baud;
            serialPort.Open();
            return serialPort.IsOpen;            
        }

        public static bool SerialPortClose()
        {
            if (!serialPort.IsOpen) return true;
            serialPort.Close();
            return !serialPort.IsOpen;
        }

        public static string SendStr { get { return sbuffer.HexString(); } }
        public static string RecvStr { get { return rbuffer.HexString(); } }
        

        private static TransBuffer rbuffer = new TransBuffer();
        private static TransBuffer sbuffer = new TransBuffer();

        private static Session _session = new Session();

        /// <summary>
        /// Returns 0 if no byte came within WaitTime, 1 if sending threw, 2 if bytes came but no
        /// CRC-valid frame was complete in time, and 3 for a complete frame.
        /// </summary>
        private static async Task<int> SendUartDataAsync()
        {
            int step = 0;
            // Clears the receive buffer, the frame flag and the local session, so bytes or state
            // left from the last exchange cannot satisfy this one.
            rbuffer.Reset();
            _recvdata = false;
            _session.CloseLocal();
            try
            {
                _session.SendRequest();
                frmMain.Community_Append(SendStr, true);
                serialPort.Write(sbuffer.Buffer, 0, sbuffer.Length);
                
                // Both waits are measured from the same start, so the whole exchange is bounded by
                // a single WaitTime (100 ms by default). The loop polls without sleeping on a pool
                // thread.
                await Task.Run(()=>
                {
                    DateTime dt = DateTime.Now;
                    TimeSpan ts = DateTime.Now - dt;
                    while (ts.TotalMilliseconds < _session.WaitTime) 
                    {
                        if (Received)
                        {
                            step = 2;
                            break;
                        }
                        ts = DateTime.Now - dt;
                    }
                    if (step == 2)
                    {
                        while (ts.TotalMilliseconds < _session.WaitTime)
                        {
                            if (ReceiveData)
                            {
                                step = 3;
                                break;
                            }
                            ts = DateTime.Now - dt;
                        }                           
                    }
                });               
            }
            catch (Exception)
            {
                return 1;
            }
            return step;
        }

        /// <summary>
        /// 等待接收设备数据
        /// </summary>
        public static async Task<int> TryGetUartSendDataAsync(int maxcnt)
        {
            // maxcnt counts retries, not attempts. With maxcnt 3, trycnt goes to 1, 2 and 3 after
            // failures, and the fourth failure breaks, so up to four sends in all. Each retry
            // resends the same buffer.
            int trycnt = 0;
            int ret = 0;

            do{
            ret = await SendUartDataAsync();
            if (ret != 3)
            {
                if (trycnt < maxcnt)
                    trycnt++;
                else break;
            }
            }while(ret != 3);
            // Only the final failure shows a message; the last step code is returned either way.
            if (ret != 3)
                MessageBox.Show("Modubus通讯异常！", "提示", MessageBoxButtons.OK);
            return ret;
        }
        

        /// <summary>
        /// Reads the address byte and function code and maps the code to a packet type. A 0x06
        /// reply maps to PACK_06PACK because a write echo has the same layout as the request. An
        /// unknown code fails.
        /// </summary>
        private static bool ValidateRecvModusPack()
        {
            _recvcon.edpt = rbuffer.ReadChar();
            _recvcon.cmd = rbuffer.ReadChar();
            switch (_recvcon.cmd)
            {
                case 0x03: _recvcon.pktp = _PACKTYPE.PACK_03RESP; break;
                case 0x06: _recvcon.pktp = _PACKTYPE.PACK_06PACK; break;
                case 0x10: _recvcon.pktp = _PACKTYPE.PACK_10RESP; break;
                case 0x67: _recvcon.pktp = _PACKTYPE.PACK_103RESP; break;
                case 0x6A: _recvcon.pktp = _PACKTYPE.PACK_106PACK; break;
                case 0x83: _recvcon.pktp = _PACKTYPE.PACK_03ERROR; break;
                case 0x86: _recvcon.pktp = _PACKTYPE.PACK_06ERROR; break;
                case 0x90: _recvcon.pktp = _PACKTYPE.PACK_10ERROR; break;
                default: return false;
            }
            return true;
        }

        public static bool ResolveRecvModusPack()
        {
            // Rewinds the read position so decoding starts from the first byte of the frame.
            rbuffer.StartRead();
            if (!ValidateRecvModusPack())
                return false;

            _recvcon.ertp = _PKERRTYPE.PKERR_NONE;
            switch (_recvcon.pktp)
            {
                case _PACKTYPE.PACK_03RESP:
                case _PACKTYPE.PACK_103RESP:
                    _recvcon.ByteCnt = rbuffer.ReadChar();
                    // The value count is half the byte count; for example, 4 bytes give 2 values.
                    // Values past 16 are not stored. Read replies leave rAddr unset, which is why
                    // callers look registers up by SendCon.rAddr.
                    _recvcon.Count = (UInt16)(_recvcon.ByteCnt >> 1);
                    for (int i = 0; i < _recvcon.Count && i < _recvcon.Data.Length; i++)
                    {
                        _recvcon.Data[i] = rbuffer.ReadShort();                        
                    }
                    break;
                case _PACKTYPE.PACK_06PACK:
                case _PACKTYPE.PACK_106PACK:
                    // A write echo returns the register address and the value written, which
                    // callers compare with what they sent.
                    _recvcon.rAddr = rbuffer.ReadShort();
                    _recvcon.Data[0] = rbuffer.ReadShort();
                    break;
                case _PACKTYPE.PACK_10RESP:
                    _recvcon.rAddr= rbuffer.ReadShort();
                    _recvcon.Count = rbuffer.ReadShort();   
                    _recvcon.ByteCnt = rbuffer.ReadChar();
                    break; 
                case _PACKTYPE.PACK_03ERROR:
                case _PACKTYPE.PACK_06ERROR:             
                case _PACKTYPE.PACK_10ERROR:
                    // The byte after an error code is the device's error type. Values above
                    // PKERR_RUNTIME would run past ERROR_MSG, so they get a generic message.
                    _recvcon.ertp = (_PKERRTYPE)rbuffer.ReadChar();
                    if(_recvcon.ertp <= _PKERRTYPE.PKERR_RUNTIME)
                        MessageBox.Show("寄存器"+ERROR_MSG[(int)_recvcon.ertp], "提示", MessageBoxButtons.OK);
                    else MessageBox.Show("未知错误！", "提示", MessageBoxButtons.OK);
                    break;
                default:
                    return false;
            }
            // An error reply sets ertp, so the result is false for it.
            return _recvcon.ertp == _PKERRTYPE.PKERR_NONE;
        }


        /// <summary>
        /// Resets the send buffer, records the request in SendCon, writes the frame for the packet
        /// type, then appends the CRC with the low byte first. Returns the frame as hex.
        /// </summary>
        public static string BuildModusPack(byte edpt, _PACKTYPE pktp, UInt16[] data, UInt16 regAddr)
        {
            sbuffer.Reset();
            UInt16 cnt = (UInt16)data.Length;            
            bool tstmode = frmMain.TestMode;

            // In test mode only single reads and single writes may be sent. Anything else shows a
            // message and returns an empty string, leaving the send buffer empty.
            if (tstmode && pktp != _PACKTYPE.PACK_03REQU && pktp != _PACKTYPE.PACK_06PACK)
            {
                MessageBox.Show("测试模式下，数据发送中止");
                return String.Empty;
            }

            _sendcon.rAddr = regAddr;
            _sendcon.edpt = edpt;
            // SendCon keeps the type as passed; the switch below swaps only the local copy for
            // test mode.
            _sendcon.pktp = pktp;
            _sendcon.Count = cnt;
            _sendcon.ByteCnt = (byte)(cnt * 2);

            for (int i = 0; i < data.Length && i < _sendcon.Data.Length; i++) _sendcon.Data[i] = data[i];

            sbuffer.WriteChar(edpt);
            switch (pktp)
            {
                case _PACKTYPE.PACK_03REQU:
                // Any type without its own case, such as PACK_103REQU, is sent as a read request.
                default:
                    if (tstmode)
                    {
                        _sendcon.cmd = 0x67;
                        pktp = _PACKTYPE.PACK_103REQU;
                    }
                    else _sendcon.cmd = 0x03;
                    sbuffer.WriteChar(_sendcon.cmd);
                    sbuffer.WriteShort(regAddr);
                    // For a read, the word count is data.Length and the values in data are not
                    // sent.
                    sbuffer.WriteShort(cnt);
                    break;

                case _PACKTYPE.PACK_03RESP:                    
                    if (tstmode)
                    {                        
                        pktp = _PACKTYPE.PACK_103RESP;
                        _sendcon.cmd = 0x67;
                    }
                    else _sendcon.cmd = 0x03;
                    sbuffer.WriteChar(_sendcon.cmd);
                    sbuffer.WriteChar((byte)(cnt * 2));
                    for (int i = 0; i < cnt; i++)
                        sbuffer.WriteShort(data[i]);
                    break;               
                
                case _PACKTYPE.PACK_06PACK:
                    if (tstmode)
                    {
                        pktp = _PACKTYPE.PACK_106PACK;
                        _sendcon.cmd = 0x6A;
                    }
                    else _sendcon.cmd = 0x06;
                    sbuffer.WriteChar(_sendcon.cmd);
                    sbuffer.WriteShort(regAddr);                   
                    sbuffer.WriteShort(data[0]);                   
                    break;
                
                case _PACKTYPE.PACK_10REQU: 
                    _sendcon.cmd = 0x10;
                    sbuffer.WriteChar(_sendcon.cmd);
                    sbuffer.WriteShort(regAddr);
                    sbuffer.WriteShort(cnt);
                    sbuffer.WriteChar((byte)(cnt * 2));
                    for (int i = 0; i < cnt; i++)
                        sbuffer.WriteShort(data[i]);
                    break;

                case _PACKTYPE.PACK_10RESP:
                    _sendcon.cmd = 0x10; 
                    sbuffer.WriteChar(_sendcon.cmd);
                    sbuffer.WriteShort(regAddr);
                    sbuffer.WriteShort(cnt);                   
                    break;

                case _PACKTYPE.PACK_03ERROR:                    
                    _sendcon.cmd = 0x83;
                    sbuffer.WriteChar(_sendcon.cmd);
                    // Error frames carry only the low byte of data[0] as the error code.
                    sbuffer.WriteChar((byte)(data[0] & 0xff));
                    break;

                case _PACKTYPE.PACK_06ERROR:
                    _sendcon.cmd = 0x86;
                    sbuffer.WriteChar(_sendcon.cmd);
                    sbuffer.WriteChar((byte)(data[0] & 0xff));
                    break;

                case _PACKTYPE.PACK_10ERROR:
                    _sendcon.cmd = 0x90;
                    sbuffer.WriteChar(_sendcon.cmd);
                    sbuffer.WriteChar((byte)(data[0] & 0xff));                    
                    break;
            }
            // The CRC covers everything written so far, which matches the check the receive
            // handler makes.
            UInt16 crc = CRC16CHECK.table_crc16(sbuffer.Buffer, sbuffer.Length);
            sbuffer.WriteChar((byte)(crc & 0xff));
            sbuffer.WriteChar((byte)((crc >> 8) & 0xff));
            return SendStr;
        }
    }
}
