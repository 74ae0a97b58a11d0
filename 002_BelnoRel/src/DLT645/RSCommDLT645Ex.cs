/*
 * Exchanges DL/T 645 frames, as the byte-array variant does, but through a pluggable transport. If
 * a DoMac handler is attached, send, receive and clear requests go to it through one shared
 * RSMacLayer object. Otherwise they go straight to the serial port. Recv polls the transport every
 * 20 ms into a local list until RSFrame645Ex.PickFrame finds a frame, a Stop call, a reported
 * MacError, an oversize buffer or the timeout. In AutoReceive mode, onSerialComm reads the serial
 * port itself into m_rx and raises OnReceive for each frame it extracts.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using BelnoRel.Serial;
using System.Threading;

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

    public class RSCommDLT645Ex : System.ComponentModel.Component
    {
        private const int BUFFER_SIZE = 1024;
        /// <summary>
        /// Holds only auto-receive bytes. Recv collects into its own local list.
        /// </summary>
        private List<byte> m_rx = new List<byte>();
        /// <summary>
        /// One object is reused for every DoMac call. Its operation and MacError are reset before
        /// each call, and the handler reports back through RxBuf and MacError.
        /// </summary>
        private RSMacLayer m_mac = new RSMacLayer();
        /// <summary>
        /// Set by Stop and checked on each Recv poll. Recv resets it when it starts.
        /// </summary>
        private bool m_stop = false;
        private bool m_auto = false;

        [DescriptionAttribute("通讯等待超时时间 毫秒级别")]
        public int WaitTimeout { get; set; }

        /// <summary>
        /// 是否自动接收通讯帧
        /// </summary>
        [DescriptionAttribute("是否自动接收通讯帧")]
        public bool AutoReceive
        {
            set
            {
                // Switching the mode empties m_rx, so bytes from before the switch never join a
                // later frame.
                m_auto = value;
                m_rx.Clear();
            }

            get
            {
                return m_auto;
            }
        }

        /// <summary>
        /// 通讯尝试的次数
        /// </summary>
        [DescriptionAttribute("通讯尝试的次数")]
        public int AttemptTimes { get; set; }

        public RSSerial Serial;

        public RSCommDLT645Ex()
        {
            WaitTimeout = 5000;
            AutoReceive = false;
            AttemptTimes = 1;

            Serial = new RSSerial();
            Serial.BaudRate = 9600;
            Serial.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(onSerialComm);
        }

        /// <summary>
        /// Returns whatever RxBuf the DoMac handler leaves, or the bytes currently available on the
        /// port. Without a handler, it returns null when no bytes are waiting.
        /// </summary>
        private byte[] mac_recv()
        {
            if (DoMac != null)
            {
                m_mac.MacOperate = RSMacLayer.RSMac_Operate.Mac_Receive;
                m_mac.MacError = false;
                DoMac(this, m_mac);
                return m_mac.RxBuf;
            }
            else
            {
                int inRead = Serial.BytesToRead;
                if (inRead <= 0)
                {
                    return null;
                }

                byte[] rxBuf = new byte[inRead];
                Serial.Read(rxBuf, 0, inRead);

                return rxBuf;
            }
        }

        /// <summary>
        /// With a DoMac handler, the buffer is passed through TxBuf and the handler does the
        /// sending.
        /// </summary>
        private void mac_send(byte[] buf)
        {
            if (DoMac != null)
            {
                m_mac.MacOperate = RSMacLayer.RSMac_Operate.Mac_Send;
                m_mac.MacError = false;
                m_mac.TxBuf = buf;
                DoMac(this, m_mac);
            }
            else
            {
                Serial.Write(buf, 0, buf.Length);
            }
        }

        /// <summary>
        /// Without a handler, this only discards the serial port's input buffer.
        /// </summary>
        private void mac_clear()
        {
            if (DoMac != null)
            {
                m_mac.MacOperate = RSMacLayer.RSMac_Operate.Mac_Clear;
                m_mac.MacError = false;
                DoMac(this, m_mac);
            }
            else
            {
                Serial.DiscardInBuffer();
            }
        }

        /// <summary>
        /// Reads the serial port directly even when a DoMac handler exists. It then extracts and
        /// raises every complete frame found in the accumulated bytes.
        /// </summary>
        private void onSerialComm(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            if (AutoReceive == false)
            {
                return;
            }

            int inRead = Serial.BytesToRead;
            if (inRead <= 0)
            {
                return;
            }

            // 将数据读取到缓冲区中末尾部
            byte[] rxTemp = new byte[inRead];
            Serial.Read(rxTemp, 0, inRead);
            m_rx.AddRange(rxTemp);

            int inStart = -1;

            while (true)
            {
                RSFrame645Ex frame = new RSFrame645Ex();
                // PickFrame also accepts frames with a bad checksum, marking them with CSError.
                // Such frames are raised like any other.
                inStart = frame.PickFrame(m_rx.ToArray());
                if (inStart < 0)
                {
                    // With no complete frame, the bytes are kept for the next event, unless more
                    // than 1024 have piled up.
                    if (m_rx.Count > BUFFER_SIZE)
                        m_rx.Clear();

                    return;
                }

                if (OnReceive != null)
                {
                    OnReceive(this, frame);
                }

                // The frame length plus its start offset is removed. For example, a start of 2
                // with 3 data bytes drops 17 bytes, and the remainder is scanned again.
                int nRemove = frame.GetFrameLen() + inStart;
                if (m_rx.Count > nRemove)
                    m_rx = m_rx.GetRange(nRemove, m_rx.Count - nRemove);
                else
                    break;
            }

            // Reached only when no bytes remain after the last extracted frame.
            m_rx.Clear();
        }

        public event EventHandler<RSMacLayer> DoMac;

        public event EventHandler HandleMessage;

        public event EventHandler<RSFrame645Ex> OnReceive;

        /// <summary>
        /// Interrupts a Recv loop that is running. A Stop before Recv starts has no effect, because
        /// Recv clears the flag.
        /// </summary>
        public void Stop()
        {
            m_stop = true;
        }

        public void Send(RSFrame645Ex txFrame)
        {
            mac_send(txFrame.BuildFrame());
        }

        /// <summary>
        /// Returns the first frame found in bytes received since the call began, or null on
        /// timeout, stop, MacError or more than 1024 collected bytes.
        /// </summary>
        public RSFrame645Ex Recv()
        {
            m_stop = false;

            RSFrame645Ex rxFrame = new RSFrame645Ex();
            int iStart = -1;
            int ticks = Environment.TickCount;

            List<byte> bLst = new List<byte>();
            while ((Environment.TickCount - ticks) < WaitTimeout)
            {
                if (m_stop)
                    break;

                byte[] bBuf = mac_recv();
                if (m_mac.MacError)
                {
                    break;
                }

                if (bBuf != null)
                {
                    bLst.AddRange(bBuf);
                }

                // The whole collected list is rescanned on every poll, so a frame split across
                // reads is found once its last byte arrives.
                iStart = rxFrame.PickFrame(bLst.ToArray());
                if (bLst.Count > BUFFER_SIZE)
                {
                    break;
                }

                if (iStart < 0)
                {
                    // HandleMessage is raised once per empty poll before the 20 ms sleep.
                    if (HandleMessage != null)
                    {
                        HandleMessage(this, null);
                    }

                    Thread.Sleep(20);
                }
                else
                {
                    // 解析出帧了
                    return rxFrame;
                }
            }

            return null;
        }

        public RSFrame645Ex Comm(RSFrame645Ex txFrame)
        {
            RSFrame645Ex rxFrame = null;

            // The transport is cleared once before the first attempt, not between retries.
            mac_clear();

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
