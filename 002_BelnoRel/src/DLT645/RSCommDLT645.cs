/*
 * Sends and receives DL/T 645 frames over a serial port. Each frame is 0x68, six address bytes,
 * 0x68, a control byte, a length byte L, L data bytes, a checksum and 0x16, so it is L + 12 bytes
 * long. Received bytes are appended to m_rxBuf, with m_rxLen counting them. has645 finds the first
 * valid frame in them, and parse645 turns it into an RSFrame645. The consumed bytes are then
 * shifted out. Both the blocking path (Comm → Send → Recv → wait645) and the AutoReceive event
 * path (OnSerialComm → OnReceive) use this same buffer and counter.
 */
using System;
using System.ComponentModel;
using BelnoRel.Serial;

namespace BelnoRel.DLT645
{
    /// <summary>
    /// 电科院工作组对《DLT/645-2007 多功能电能表通信协议》疑问的解答--2013-7-29
    /// 问题1: 握手过程中，若请求后未回答，多长时间后表/电脑主站允许再次发送
    /// 答:对电能表而言，无需等待时间，因为其不会在主动和电脑端同时通讯。
    ///    对电脑端主站而言，如果采用同步的异步通讯方式，无需等待时间，由于异步采用串口等待，不会同时通讯；
    ///    如果采用异步通讯方式，需要等待一定的时间后再次通许，推荐时间是500ms。(未测试，不保证为最佳方案。)
    /// 
    /// 问题2: FE前导符（请求帧前面是2个FE）前导符理解是后续数据为链路数据，用于告诉接收方数据是有效的通信数据，接收方应该跳过前面的FE进行操作。
    /// 那么FEFE68和FE68是一样吗？这2个通信方式，电表都应该可以接收吧。
    /// 另外，其他档案是否也有类似的说明，少写或者多写几个FE是否对电表握手不会影响呢，
    /// 因为我在通信过程中，发现有时候电脑发送握手时发送的FE前导符少时，电表无应答。
    /// 强制电表无应答的功能吗
    /// 
    /// 问题3：0x33的理解，0x33写在这里是发送或是接收方可以移除的，用来“欺骗”软件和编程员的，使得传输有用数据按字节+33。
    /// 还是必须写的，作为数据的一部分。
    /// 
    /// 总结：前导符为【主动】上报报文第一个字节起始位(见单片机教程，例如AT89C52)的同步信息，
    /// 否则物理层将不能正确区分出报文起始位。电能表在收到请求状态和数据帧命令时可以将其忽略。
    /// </summary>

    public class RSCommDLT645 : System.ComponentModel.Component
    {
        /// <summary>
        /// Upper bound for both buffers. Any read that would push m_rxLen past it clears the
        /// receive buffer instead of storing a partial chunk.
        /// </summary>
        private const int BUFFER_SIZE = 1024;
        private byte[] m_txBuf = new byte[BUFFER_SIZE];
        private byte[] m_rxBuf = new byte[BUFFER_SIZE];
        /// <summary>
        /// Number of valid bytes at the front of m_rxBuf. Every trimming step zeroes the bytes
        /// after it.
        /// </summary>
        private int m_rxLen = 0;

        [DescriptionAttribute("通讯等待超时时间 毫秒级别")]
        public int WaitTimeout { get; set; }

        /// <summary>
        /// 是否自动接收通讯帧
        /// </summary>
        [DescriptionAttribute("是否自动接收通讯帧")]
        public bool AutoReceive { get; set; }

        /// <summary>
        /// 通讯尝试的次数
        /// </summary>
        [DescriptionAttribute("通讯尝试的次数")]
        public int AttemptTimes { get; set; }


        /// <summary>
        /// Serial port owned by this component. The constructor opens nothing, but it hooks
        /// OnSerialComm to the port's DataReceived.
        /// </summary>
        public RSSerial Serial;

        public RSCommDLT645()
        {
            // Defaults: a 5000 ms wait, manual receive and a single attempt per Comm call, at 9600
            // baud.
            WaitTimeout = 5000;
            AutoReceive = false;
            AttemptTimes = 1;

            Serial = new RSSerial();
            Serial.BaudRate = 9600;
            Serial.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(OnSerialComm);
        }

        /// <summary>
        /// Returns the offset of the first frame with start bytes at i and i+7, end byte 0x16 at
        /// i+L+11 and a matching checksum at i+L+10, where L is the byte at i+9. For example, L = 4
        /// gives a 16-byte frame with its checksum at i+14.
        /// </summary>
        private int has645()
        {
            for (int i = 0; i < m_rxLen; i++)
            {
                // Candidates with fewer than 12 bytes left, or whose declared length runs past
                // m_rxLen, are skipped. A partial frame therefore stays buffered for a later call.
                if (i + 12 > m_rxLen || i + m_rxBuf[i + 9] + 12 > m_rxLen)
                    continue;

                if (m_rxBuf[i] == 0x68
                    && m_rxBuf[i + 7] == 0x68
                    && m_rxBuf[i + m_rxBuf[i + 9] + 11] == 0x16)
                {
                    // On a checksum mismatch, everything up to and including that frame is
                    // dropped. For example, i = 3 with L = 4 removes 19 bytes. The method then
                    // returns -1 without scanning further, so a following frame is found only on
                    // the next call.
                    if (RSTools.CalcCS(m_rxBuf, i, m_rxBuf[i + 9] + 10) != m_rxBuf[i + m_rxBuf[i + 9] + 10])
                    {
                        int ibytes = m_rxBuf[i + 9] + 12;
                        
                        Buffer.BlockCopy(m_rxBuf, i + ibytes, m_rxBuf, 0, m_rxLen - (i + ibytes));
                        m_rxLen -= i + ibytes;

                        Array.Clear(m_rxBuf, m_rxLen, BUFFER_SIZE - m_rxLen);
                        return -1;
                    }
                    else
                        return i;

                }
            }
            return -1;
        }

        private int wait645()
        {
            int inRead = 0;
            int inRet = -1;

            // 在接收缓冲区中首先看是否已经由一组正确的数据帧
            if ((inRet = has645()) >= 0)
            {
                return inRet;
            }

            // The loop deadline is measured from here in milliseconds, yet each WaitForData call
            // is also given the full WaitTimeout.
            int ticks = Environment.TickCount;

            while ((Environment.TickCount - ticks) < WaitTimeout)
            {
                // 等待数据超时则退出
                if ((inRead = Serial.WaitForData(WaitTimeout, null, 1)) <= 0)
                {
                    return -1;
                }

                // 将数据读取到缓冲区中末尾部
                if (inRead + m_rxLen > BUFFER_SIZE)
                {
                    ClearBuffer();
                    return -1;
                }

                Serial.Read(m_rxBuf, m_rxLen, inRead);
                m_rxLen += inRead;

                // 再抓取一组数据帧
                if ((inRet = has645()) >= 0)
                {
                    return inRet;
                }
            }

            return -1;
        }

        /// <summary>
        /// Copies the frame at iStart into the frame object. The six address bytes arrive low byte
        /// first and are written high byte first as hex: bytes 01 02 03 04 05 06 give
        /// "060504030201".
        /// </summary>
        private void parse645(RSFrame645 frame, byte[] srcBuf, int iStart)
        {
            frame.Address = srcBuf[iStart + 6].ToString("X2")
                + srcBuf[iStart + 5].ToString("X2")
                + srcBuf[iStart + 4].ToString("X2")
                + srcBuf[iStart + 3].ToString("X2")
                + srcBuf[iStart + 2].ToString("X2")
                + srcBuf[iStart + 1].ToString("X2");

            frame.CtrlWord = srcBuf[iStart + 8];
            frame.DLen = srcBuf[iStart + 9];
            for (int i = 0; i < frame.DLen; i++)
            {
                // The byte cast wraps the subtraction, so a raw 0x20 decodes to 0xED.
                if (frame.Handle33)
                    frame.Data[i] = (byte)(srcBuf[10 + i + iStart] - 0x33);
                else
                    frame.Data[i] = srcBuf[10 + i + iStart];
            }
        }

        /// <summary>
        /// Runs only when AutoReceive is set. It keeps reading whatever the port reports until
        /// has645 finds a frame. If the bytes run out first, it returns and leaves the partial data
        /// buffered for the next event. At most one frame is parsed and raised per call.
        /// </summary>
        private void OnSerialComm(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            if (AutoReceive == false)
            {
                return;
            }

            int inRead = 0;
            int inStart = -1;

            do
            {
                inRead = Serial.BytesToRead;
                if (inRead <= 0) return;

                if (inRead + m_rxLen > BUFFER_SIZE)
                {
                    ClearBuffer();
                    return;
                }

                Serial.Read(m_rxBuf, m_rxLen, inRead);
                m_rxLen += inRead;

                // 处理接收的所有数据
                inStart = has645();
            }
            while (inStart < 0);

            // 转换为对象
            RSFrame645 a_Frame = new RSFrame645();
            parse645(a_Frame, this.m_rxBuf, inStart);

            // 截去对象
            int offset = a_Frame.DLen + 12;
            Buffer.BlockCopy(m_rxBuf, inStart + offset, m_rxBuf, 0, m_rxLen - (inStart + offset));
            m_rxLen -= inStart + offset;
            Array.Clear(m_rxBuf, m_rxLen, BUFFER_SIZE - m_rxLen);

            // 发送事件
            if (OnReceive != null)
            {
                OnReceive(this, a_Frame);
            }
        }

        /// <summary>
        /// 清除当前通讯的缓冲区
        /// 一般情况下应在驱动源以后，读写数据之前调用一次
        /// </summary>
        public void ClearBuffer()
        {
            Array.Clear(m_rxBuf, 0, BUFFER_SIZE);
            m_rxLen = 0;
        }

        [Browsable(true)]
        [Description("在自动接收模式下收到DLT645完整帧的时触发")]
        public event RSDLT645_ReceiveHandler OnReceive;

        /// <summary>
        /// Serializes into m_txBuf, including any PrefixChar bytes, and writes that many bytes to
        /// the port.
        /// </summary>
        public void Send(RSFrame645 txFrame)
        {
            int txLen = txFrame.ToBuffer(m_txBuf, 0);
            Serial.Write(m_txBuf, 0, txLen);
        }

        /// <summary>
        /// Clears the buffer first, so bytes collected earlier, including by the auto-receive
        /// handler, are discarded. It returns null if no valid frame arrives within WaitTimeout.
        /// </summary>
        public RSFrame645 Recv()
        {
            RSFrame645 rxFrame = null;

            ClearBuffer();

            int iStart = wait645();
            if (iStart >= 0)
            {
                rxFrame = new RSFrame645();
                parse645(rxFrame, this.m_rxBuf, iStart);

                // 截去对象
                int offset = rxFrame.DLen + 12;
                Buffer.BlockCopy(m_rxBuf, iStart + offset, m_rxBuf, 0, m_rxLen - (iStart + offset));
                m_rxLen -= iStart + offset;
                Array.Clear(m_rxBuf, m_rxLen, BUFFER_SIZE - m_rxLen);
            }
            return rxFrame;
        }

        /// <summary>
        /// Performs up to AttemptTimes send-and-receive rounds and stops at the first reply. When
        /// AttemptTimes is 0 or less, nothing is sent and null is returned.
        /// </summary>
        public RSFrame645 Comm(RSFrame645 txFrame)
        {
            RSFrame645 rxFrame = null;
            ClearBuffer();

            for (int i = 0; i < AttemptTimes; i++)
            {
                Send(txFrame);
                rxFrame = Recv();
                if (rxFrame != null)
                    break;
            }

            return rxFrame;
        }
    }
}
