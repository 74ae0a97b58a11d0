/*
 * Reads values from electricity meters, either over a local serial port or over a TCP link to a
 * remote DTU, and speaks DL/T 645 or DL/T 698 through the BelnoRel clients. Connect picks the
 * transport from Option and must run before ReadItem or Power, which share m_did, m_macError and
 * the open port. The protocol clients hand their byte traffic back through doMac, which sends it
 * to the serial port or, in remote mode, wraps each payload in a DID-addressed 0x7E frame. Replies
 * are checked against the request, turned into text by getFormatInfo and stored with a result
 * code.
 */
using DTUSystem.Server;
using BelnoRel;
using BelnoRel.DLT645;
using BelnoRel.DLT698;
using BelnoRel.Serial;
using BelnoRel.Sockets;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
namespace DTUSystem.Common
{
    public enum CDTUSystem_ReadMode
    {
        [Description("Local serial reading meter")]
        Local_Read,
        [Description("Remote DTU reading meter")]
        DTU_Remote_Read
    }
    public class CDTUSystem
    {
        /// <summary>
        /// DID of the meter being read. ReadItem and Power set it, and mac_send packs it into each
        /// remote frame header.
        /// </summary>
        private string m_did = "";
        private RSSocket m_socket;
        private RSSerial m_serial;
        /// <summary>
        /// True for serial mode and false for remote DTU mode. Connect sets it from
        /// Option.ReadMode, and every MAC operation branches on it.
        /// </summary>
        private bool m_local = true;
        private bool m_stop = true;
        /// <summary>
        /// Reply wait passed to the DL/T 645 client. Connect sets it to the remote or the local
        /// timeout to match the mode.
        /// </summary>
        private int m_timeout = 0;
        /// <summary>
        /// Holds a status text from the DTU. mac_recv sets it, and ReadItem and Power reset it at
        /// the start of each request. While it is non-empty, doMac flags each receive as a MAC
        /// error, and the callers report this text instead of "wait timeout".
        /// </summary>
        private string m_macError = "";
        /// <summary>
        /// Must be assigned before Connect, which reads the mode, timeouts, serial port and remote
        /// host from it.
        /// </summary>
        public CDTUSystemOption Option;

        public CDTUSystem()
        {
        }
        /// <summary>
        /// Attached to the DLT645 client's HandleMessage event so the Windows Forms message queue
        /// keeps being processed during an exchange.
        /// </summary>
        private void handleMessage(object s, EventArgs e)
        {
            Application.DoEvents();
        }
        /// <summary>
        /// In serial mode the payload goes out unchanged. In remote mode it becomes 0x7E, 16 DID
        /// bytes, a two-byte big-endian length, the payload and a closing 0x7E. A 20-byte payload
        /// therefore gives a 40-byte frame.
        /// </summary>
        private void mac_send(byte[] buf)
        {
            if (m_local)
            {
                m_serial.Write(buf, 0, buf.Length);
                return;
            }
            List<byte> frame = new List<byte>();
            int len = buf.Length;
            frame.Add(0x7e);
            // The DID is left-padded with '0' to 32 hex characters, so the header is always 16
            // bytes for a DID of up to 32 hex digits.
            frame.AddRange(RSTools.HexStrToByteArray(m_did.PadLeft(32, '0')));
            frame.Add((byte)(len / 256));
            frame.Add((byte)(len % 256));
            frame.AddRange(buf);
            frame.Add(0x7e);

            m_socket.Send(frame.ToArray(), frame.Count, SocketFlags.None);
        }
        /// <summary>
        /// Returns one chunk of received payload, or null when nothing is there yet or the DTU
        /// answered with a status text instead of meter data.
        /// </summary>
        private byte[] mac_recv()
        {
            if (m_local)
            {
                // Serial mode takes whatever bytes are buffered right now, so a single call may
                // return only part of a reply.
                int len = m_serial.BytesToRead;
                if (len <= 0)
                    return null;
                byte[] buf = new byte[len];
                m_serial.Read(buf, 0, len);
                return buf;
            }
            else
            {
                byte[] frame = m_socket.WaitForData(0, null);
                if (frame == null)
                    return null;
                // Bytes 17 and 18 hold the big-endian payload length after the 0x7E and the 16 DID
                // bytes, so a reply shorter than 19 bytes throws here.
                int len = frame[17] * 256 + frame[18];
                byte[] buf = frame.Skip(19).Take(len).ToArray();
                // The DTU reports its own state as short ASCII texts in the payload. Those texts
                // are turned into m_macError and a null result, so they are never passed up as
                // meter data.
                if (len == 9 && Encoding.UTF8.GetString(buf, 0, len) == "No Online")
                {
                    m_macError = "DTU No Online";
                    return null;
                }
                else if (len == 7 && Encoding.UTF8.GetString(buf, 0, len) == "No Busy")
                {
                    m_macError = "DTU Busy";
                    return null;
                }
                return buf;
            }
        }
        /// <summary>
        /// Callback that the protocol clients use for all transport work. Connect and Disconnect do
        /// nothing here because Connect and Disconnect on this class manage the port.
        /// </summary>
        private void doMac(object sender, RSMacLayer mac)
        {
            switch (mac.MacOperate)
            {
                case RSMacLayer.RSMac_Operate.Mac_Connect:
                    break;
                case RSMacLayer.RSMac_Operate.Mac_Disconnect:
                    break;
                case RSMacLayer.RSMac_Operate.Mac_Send:
                    mac_send(mac.TxBuf);
                    break;
                case RSMacLayer.RSMac_Operate.Mac_Receive:
                    mac.RxBuf = mac_recv();
                    // m_macError can also be left over from an earlier receive in the same
                    // request, so once it is set every later receive is flagged too.
                    if (m_macError.Length > 0)
                        mac.MacError = true;
                    break;
                // Discards unread bytes on whichever transport is active, so a stale reply is not
                // taken as the answer to the next request.
                case RSMacLayer.RSMac_Operate.Mac_Clear:
                    if (m_local)
                        m_serial.DiscardInBuffer();
                    else
                        m_socket.ClearAvailable();
                    break;
            }
        }
        /// <summary>
        /// Turns reply bytes into text using a format mask in which each 'X' stands for one hex
        /// digit and every other character is copied literally. A format containing '|' holds
        /// several fields, which are decoded one after another from the front of fd. The result
        /// then ends with '|', and "null|" is written for each field left once fd is used up.
        /// </summary>
        private string getFormatInfo(byte[] fd, string format, int symbol = 0)
        {
            // Fills the X positions from right to left with digits taken from the end of info.
            // Example: info "001234" with fmt "XXXX.XX" builds "0012.34", and the integer part is
            // then reparsed to give "12.34".
            string getFmtInfo(string info, string fmt)
            {
                string str = "";
                int k = 0;

                k = info.Length - 1;
                for (int i = fmt.Length - 1; i >= 0; i--)
                {
                    if (fmt[i] == 'X')
                    {
                        str = info[k] + str;
                        k--;
                    }
                    else
                        str = fmt[i] + str;
                    //此为数据高位为0的缺省
                    if (k < 0)
                        break;
                }
                // Results with no '.' or with a space are returned as built. Only dotted values
                // lose their leading zeros.
                if (str.IndexOf('.') < 0 || str.IndexOf(' ') >= 0)
                    return str;

                str = Convert.ToInt32(str.Split('.')[0]).ToString() + "." + str.Split('.')[1];

                return str;
            }
            string val = "";
            if (format.IndexOf('|') < 0)
            {
                bool neg = false;
                byte f0;
                //如果为负数,需要在最高位减去0x80
                if (symbol == 1)
                {
                    f0 = fd[fd.Length - 1];
                    if ((f0 & 0x80) == 0x80)
                    {
                        f0 &= 0x7f;
                        fd[fd.Length - 1] = f0;
                        neg = true;
                    }
                }
                // Bytes are read from last to first, so the low-order byte comes first in fd. For
                // example {0x34,0x12,0x00} gives "001234".
                for (int i = 1; i <= fd.Length; i++)
                    val += fd[fd.Length - i].ToString("X2");
                string fVal = getFmtInfo(val, format);
                if (neg)
                    fVal = "-" + fVal;
                return fVal;
            }
            else
            {
                string[] fms = format.Split('|');
                for (int i = 0; i < fms.Length; i++)
                {
                    if (fd.Length == 0)
                        val += "null|";
                    else
                    {
                        string f = fms[i];
                        //格式长度字节数
                        int fLen = 0;
                        //有效数据真正长度
                        int dataLen = 0;
                        byte[] dVal;

                        // Each field uses half as many bytes as it has 'X' digits. "XX.XX"
                        // therefore takes 2 bytes, and a shorter remainder is zero-filled at the
                        // end.
                        for (int k = 0; k < f.Length; k++)
                        {
                            if (f[k] == 'X')
                                fLen++;
                        }
                        dVal = new byte[fLen / 2];
                        //取出当前格式信息真实数据
                        if (fd.Length < dVal.Length)
                            dataLen = fd.Length;
                        else dataLen = dVal.Length;
                        Buffer.BlockCopy(fd, 0, dVal, 0, dataLen);
                        val += getFormatInfo(dVal, f, symbol) + "|";
                        //除去上面取出的真实数据剩余数据
                        fd = fd.Skip(dVal.Length).Take(fd.Length - dataLen).ToArray();
                    }
                }
                return val;
            }
        }
        /// <summary>
        /// Closes any open port or socket, then opens the transport that Option.ReadMode selects.
        /// It has to run before ReadItem or Power, because they use m_serial or m_socket directly.
        /// </summary>
        public void Connect()
        {
            if (m_serial != null)
                m_serial.Close();
            if (m_socket != null)
                m_socket.Close();
            m_local = Option.ReadMode != CDTUSystem_ReadMode.DTU_Remote_Read;
            m_timeout = (Option.ReadMode == CDTUSystem_ReadMode.DTU_Remote_Read) ? Option.WaitTimeOut_Remote : Option.WaitTimeOut_Local;
            if (m_local)
            {
                m_serial = Option.SerialMeter;
                m_serial.Open();
            }
            else
            {
                // RemoteHost must have the form "host:port". Without a ':' the port lookup throws.
                string host = Option.RemoteHost.Split(':')[0];
                int port = Convert.ToInt32(Option.RemoteHost.Split(':')[1]);
                m_socket = new RSSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                m_socket.Connect(host, port);
                // Set non-blocking after the connect, so receives do not block the caller.
                m_socket.Blocking = false;
            }
        }
        public void Disconnect()
        {
            if (m_serial != null)
                m_serial.Close();
            if (m_socket != null)
                m_socket.Close();
        }
        public void Stop()
        {
            m_stop = true;
        }
        /// <summary>
        /// Reads one item for a meter and fills meterData. ReadResult 1 means success, 0 means no
        /// reply (timeout or a DTU status), and 4 means a reply that failed the checks or an
        /// exception. A ProtocolType other than 0, 1 or 2 returns false and leaves meterData
        /// untouched.
        /// </summary>
        public bool ReadItem(CDTUMeter meter, CDTUMeterData meterData)
        {
            m_stop = false;
            m_did = meter.DID;
            m_macError = "";
            CReadItem ri = meterData.ReadItem;

            bool dlt645Comm()
            {
                RSCommDLT645Ex commClient = new RSCommDLT645Ex();
                commClient.DoMac += new EventHandler<RSMacLayer>(this.doMac);
                commClient.HandleMessage += new EventHandler(this.handleMessage);
                commClient.AttemptTimes = Option.Attempts;
                commClient.WaitTimeout = m_timeout;
                commClient.Serial = m_serial;
                RSFrame645Ex txFrame = new RSFrame645Ex();
                RSFrame645Ex rxFrame = new RSFrame645Ex();
                txFrame.Address = meter.MID;
                // ProtocolType 0 sends a 2-byte identifier with control word 0x01 and decodes with
                // ri.format. ProtocolType 1 sends a 4-byte identifier with 0x11 and decodes with
                // ri.format2007.
                if (meter.ProtocolType == 0)
                {
                    txFrame.CtrlWord = 0x01;
                    txFrame.Data = new byte[] { Convert.ToByte(ri.di0, 16), Convert.ToByte(ri.di1, 16) };
                }
                else
                {
                    txFrame.CtrlWord = 0x11;
                    txFrame.Data = new byte[] { Convert.ToByte(ri.d0, 16), Convert.ToByte(ri.d1, 16), Convert.ToByte(ri.d2, 16), Convert.ToByte(ri.d3, 16) };
                }
                rxFrame = commClient.Comm(txFrame);
                if (rxFrame == null)
                {
                    meterData.ReadResult = 0;
                    if (m_macError.Length == 0)
                        meterData.Error = "wait timeout";
                    else meterData.Error = m_macError;
                    return false;
                }
                // The reply must come from the addressed meter and must echo the identifier that
                // was sent. A 3- or 4-byte reply under ProtocolType 1 passes this length test, but
                // the echo check then throws and ends in the catch with ReadResult 4.
                if (rxFrame.Data.Length <= 2)
                {
                    meterData.Error = "data error";
                    meterData.ReadResult = 4;
                    return false;
                }
                if (rxFrame.Address != meter.MID)
                {
                    meterData.Error = "data error";
                    meterData.ReadResult = 4;
                    return false;
                }
                try
                {
                    if (meter.ProtocolType == 0)
                    {
                        if (txFrame.Data[0] != rxFrame.Data[0] || txFrame.Data[1] != rxFrame.Data[1])
                        {
                            meterData.Error = "data error";
                            meterData.ReadResult = 4;
                            return false;
                        }
                        // Whatever follows the echoed identifier is the value passed to
                        // getFormatInfo.
                        byte[] data = rxFrame.Data.Skip(2).Take(rxFrame.Data.Length - 2).ToArray();
                        meterData.DataValue = getFormatInfo(data, ri.format, ri.symbol);
                    }
                    else
                    {
                        if (txFrame.Data[0] != rxFrame.Data[0] || txFrame.Data[1] != rxFrame.Data[1] || txFrame.Data[2] != rxFrame.Data[2] || txFrame.Data[3] != rxFrame.Data[3])
                        {
                            meterData.Error = "data error";
                            meterData.ReadResult = 4;
                            return false;
                        }
                        byte[] data = rxFrame.Data.Skip(4).Take(rxFrame.Data.Length - 4).ToArray();
                        meterData.DataValue = getFormatInfo(data, ri.format2007, ri.symbol);
                    }
                    meterData.ReadResult = 1;
                    return true;
                }
                catch (Exception ex)
                {
                    meterData.ReadResult = 4;
                    meterData.Error = ex.Message;
                }
                return false;
            }
            bool dlt698Comm()
            {
                RSDLT698 client = new RSDLT698();
                client.Option.DeviceAddr = meter.MID;
                client.Option.Attempt = Option.Attempts;
                client.DoMac += new EventHandler<RSMacLayer>(this.doMac);

                RSDLT698Property property = new RSDLT698Property();
                property.ObjectID = ri.DI698;
                // Reads attribute 2 of object ri.DI698.
                property.PropertyIndex = 2;
                try
                {
                    if (!client.GetNormal(property))
                    {
                        meterData.ReadResult = 0;
                        if (m_macError.Length == 0)
                            meterData.Error = "wait timeout " + property.GetError.ToString();
                        else meterData.Error = m_macError;
                        return false;
                    }
                    if (property.Data == null)
                    {
                        meterData.ReadResult = 0;
                        meterData.Error = "wait timeout";
                        return false;
                    }
                    meterData.ReadResult = 1;
                    if (property.Data.DataType == RSDLT698_DataType.DLT698_DATA_TYPE_ARRAY)
                    {
                        foreach (RSDLT698Data dt in property.Data.DataList)
                        {
                            // Array elements are read as integers in hundredths. 22015 becomes
                            // "220.15|", and each one is appended to whatever DataValue already
                            // holds.
                            float vv = (float)Convert.ToInt32(dt.EditValue) / 100;
                            string val = vv.ToString("F2");
                            meterData.DataValue += (val + "|");
                        }
                    }
                    else meterData.DataValue = property.Data.EditValue;
                    return true;
                }
                catch (Exception ex)
                {
                    meterData.ReadResult = 4;
                    meterData.Error = ex.Message;
                }
                return false;
            }

            // ProtocolTypes 0 and 1 both go through the DL/T 645 path, which then splits on the
            // identifier length.
            if (meter.ProtocolType == 0 || meter.ProtocolType == 1)//dlt645
                return dlt645Comm();
            else if (meter.ProtocolType == 2)//dlt698
                return dlt698Comm();

            return false;
        }

        /// <summary>
        /// Sends flag 1 or 2 as a 0x04 command under ProtocolType 0, or otherwise reads a status
        /// byte, and records PowerStatus, ReadResult and Error on the meter itself. ProtocolType 2
        /// and any unknown type return false without sending anything.
        /// </summary>
        public bool Power(CDTUMeter meter, int flag)
        {
            bool dlt645Comm()
            {
                RSCommDLT645Ex commClient = new RSCommDLT645Ex();
                commClient.DoMac += new EventHandler<RSMacLayer>(this.doMac);
                commClient.HandleMessage += new EventHandler(this.handleMessage);
                commClient.AttemptTimes = Option.Attempts;
                commClient.Serial = m_serial;
                RSFrame645Ex txFrame = new RSFrame645Ex();
                RSFrame645Ex rxFrame = new RSFrame645Ex();
                txFrame.Address = meter.MID;
                if (meter.ProtocolType == 0)
                {
                    txFrame.CtrlWord = 0x04;
                    // Flags 1 and 2 differ only in the first data byte. Any other flag becomes a
                    // 0x01 read of identifier 0x26 0xc0.
                    if (flag == 1) txFrame.Data = new byte[] { 0x3d, 0xc0, 0x00, 0x66, 0x66, 0x66 };
                    else if (flag == 2) txFrame.Data = new byte[] { 0x3c, 0xc0, 0x00, 0x66, 0x66, 0x66 };
                    else
                    {
                        txFrame.CtrlWord = 0x01;
                        txFrame.Data = new byte[] { 0x26, 0xc0 };
                    }
                }
                else
                {
                    txFrame.CtrlWord = 0x11;
                }
                rxFrame = commClient.Comm(txFrame);
                if (rxFrame == null)
                {
                    meter.ReadResult = 0;
                    if (m_macError.Length == 0)
                        meter.Error = "wait timeout";
                    else meter.Error = m_macError;
                    return false;
                }
                if (rxFrame.Address != meter.MID)
                {
                    meter.Error = "data error";
                    meter.ReadResult = 4;
                    return false;
                }
                // A command counts as done only when the reply control word is 0x84. Flag 1 then
                // records PowerStatus 1, and flag 2 records 0.
                if (flag == 1)
                {
                    if (rxFrame.CtrlWord != 0x84)
                    {
                        meter.Error = "data error";
                        meter.ReadResult = 4;
                        return false;
                    }
                    else
                        meter.PowerStatus = 1;
                }
                else if (flag == 2)
                {
                    if (rxFrame.CtrlWord != 0x84)
                    {
                        meter.Error = "data error";
                        meter.ReadResult = 4;
                        return false;
                    }
                    else
                        meter.PowerStatus = 0;
                }
                else
                {
                    if (rxFrame.CtrlWord != 0x81)
                    {
                        meter.Error = "data error";
                        meter.ReadResult = 4;
                        return false;
                    }
                    // The byte is turned into an 8-character binary string, so v[4] and v[7] are
                    // bits 3 and 0. For example 0x09 gives "00001001", both are '1', and
                    // PowerStatus becomes 1.
                    string v = Convert.ToString(rxFrame.Data[2], 2);
                    v = v.PadLeft(8, '0');
                    if (v[4] == '1' && v[7] == '1')
                        meter.PowerStatus = 1;
                    else
                        meter.PowerStatus = 0;
                }
                meter.ReadResult = 1;
                return true;
            }

            // Resets the shared per-request state, the same way ReadItem does, before any frame is
            // sent.
            m_stop = false;
            m_did = meter.DID;
            m_macError = "";

            if (meter.ProtocolType == 0 || meter.ProtocolType == 1)//dlt645
                return dlt645Comm();
            else if (meter.ProtocolType == 2)//dlt698
                return false;

            return false;
        }
    }
}
