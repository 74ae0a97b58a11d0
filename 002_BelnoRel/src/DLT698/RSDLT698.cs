/*
 * Runs request and response exchanges of the DLT698 framing over one of three links chosen by
 * Option.CommInterface: a serial port, an outgoing TCP socket, or a TCP server that drops an older
 * connection reporting the same device address. Public operations (get, set, set-then-get, action,
 * application connect) build an APDU byte list and hand it to APDU_Comm, which wraps it in an
 * RSDLT698Frame and follows split-frame replies. Frame_Comm sends the frame and polls the mac_*
 * layer until a whole frame is picked or Option.WaitTimeout passes. The mac_* methods hand serial
 * and TCP-client work to a DoMac handler when one is attached. The m_working flag lets only one
 * operation run at a time and keeps Frame_Comm polling, and m_enableRecv switches off the handlers
 * for unsolicited data while an exchange runs, so frames arriving outside an exchange are reported
 * through OnComm instead.
 */
using System;
using System.Linq;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using BelnoRel.Sockets;
using BelnoRel.Serial;

namespace BelnoRel.DLT698
{
    /// <summary>
    /// Holds fields for all three links, but every mac_* method acts only on the one named by
    /// Option.CommInterface at the moment of the call, so changing CommInterface while connected
    /// makes later calls use a different link than the one opened.
    /// </summary>
    public class RSDLT698
    {
        /// <summary>
        /// Set by Connect only after the link opens and, for Remote_Net, the link-connect frame is
        /// sent; cleared by Disconnect. Of the exchange methods only SetThenGetNormalList checks
        /// it.
        /// </summary>
        public bool Connected { get; private set; }

        /// <summary>
        /// Shared request/result object for the DoMac handler: each delegated mac_* call writes
        /// MacOperate (and TxBuf for sends), and mac_recv reads RxBuf back. Frame_Comm reads
        /// MacError after every receive, so a handler that sets it ends the wait at once.
        /// </summary>
        private RSMacLayer m_mac = new RSMacLayer();
        /// <summary>
        /// Busy flag. Each public exchange throws if it is set, sets it, and clears it on every
        /// return and in its catch. Frame_Comm keeps polling only while it is true, so APDU_Comm
        /// called directly with the flag clear sends but gives up before its first receive.
        /// </summary>
        private bool m_working;
        /// <summary>
        /// Cleared by APDU_Comm for the length of an exchange so onSerialEvent and onSocketEvent
        /// leave incoming bytes alone for mac_recv to poll; APDU_Comm sets it again before it
        /// returns or throws its 0xEE exception. onServerRecv does not look at it.
        /// </summary>
        private bool m_enableRecv = true;

        /// <summary>
        /// Taken from Option.Serial once in the constructor, and the DataReceived handler is
        /// attached to this object, so assigning a new Option later moves neither.
        /// </summary>
        private RSSerial m_serial;
        private RSSocket m_socket;
        private RSSocketServer m_server;
        /// <summary>
        /// Server-side connections that have sent at least one complete frame. Each token's
        /// UserObject is the RSDLT698Frame of that first frame: its DeviceAddr is the lookup key
        /// for mac_send and mac_recv, and its FrameBuffer holds incoming reply bytes, cleared by
        /// mac_send before each request.
        /// </summary>
        private List<RSSocketToken> m_deviceList;
        /// <summary>
        /// Bytes from onSerialEvent not yet formed into a complete frame, kept between events so a
        /// frame split over several reads is joined.
        /// </summary>
        private List<byte> m_recvList = new List<byte>();

        /// <summary>
        /// Reports progress and unsolicited traffic: StartSend, EndRecv and EndSend from Frame_Comm
        /// (EndSend also on timeout, with a null frame), OnReceive from the serial and socket
        /// handlers, and the Server* states from the server handlers.
        /// </summary>
        public event RSDLT698_CommEventHandler OnComm;
        /// <summary>
        /// When attached, replaces the built-in serial and TCP-client handling in every mac_*
        /// method; the Local_Server link never goes through it.
        /// </summary>
        public event EventHandler<RSMacLayer> DoMac;

        /// <summary>
        /// Settings read on every call: link choice, addresses, timeouts, frame limits, the
        /// security switch, and the PIID and timestamp sources used in each APDU.
        /// </summary>
        public RSDLT698Option Option;
        /// <summary>
        /// Result code from the last reply read, never reset to 0 by these methods. SetNormalList
        /// and SetThenGetNormalList overwrite it for each item, so it holds the last item's code;
        /// the get methods change it only when an item fails.
        /// </summary>
        public int AppLastError = 0;

        /// <summary>
        /// Creates a fresh Option and hooks the serial receive event once for the object's life;
        /// the port itself is opened later by mac_connect.
        /// </summary>
        public RSDLT698()
        {
            m_working = false;
            Connected = false;
            Option = new RSDLT698Option();
            m_serial = Option.Serial;
            m_serial.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(onSerialEvent);
        }

        /// <summary>
        /// Opens the selected link, first tearing down any earlier one of the same kind so Connect
        /// can be repeated after Disconnect.
        /// </summary>
        private void mac_connect()
        {
            // Only serial and TCP-client links may be delegated; with a handler attached, none of
            // the switch below runs for them.
            if (DoMac != null &&
                (Option.CommInterface == RSDLT698_CommInterface.Local_Serial || Option.CommInterface == RSDLT698_CommInterface.Remote_Net))
            {
                m_mac.MacOperate = RSMacLayer.RSMac_Operate.Mac_Connect;
                // MacError is reset before the handler runs, so a failure left from an earlier
                // operation does not count against this one.
                m_mac.MacError = false;
                DoMac(this, m_mac);
                return;
            }
            switch (Option.CommInterface)
            {
                case RSDLT698_CommInterface.Local_Serial:
                    {
                        // Closing first means a port that is already open is reopened rather than
                        // opened twice.
                        m_serial.Close();
                        m_serial.Open();
                    }
                    break;

                case RSDLT698_CommInterface.Remote_Net:
                    {
                        if (m_socket != null)
                            m_socket.Close();
                        m_socket = new RSSocket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                        m_socket.PostConnect(Option.Host, Option.Port, true);
                        // The receive handler is attached to this new socket; frames it reports
                        // reach onSocketEvent, which ignores them while an exchange runs.
                        m_socket.OnReceive += new EventHandler<System.Net.Sockets.SocketAsyncEventArgs>(onSocketEvent);
                    }
                    break;

                case RSDLT698_CommInterface.Local_Server:
                    {
                        if (m_server != null)
                            m_server.Stop();
                        m_server = new RSSocketServer();
                        m_server.OnReceive += new EventHandler<RSSocketToken>(onServerRecv);
                        m_server.OnClose += new EventHandler<RSSocketToken>(onServerClose);
                        // A fresh device list goes with each new server, so connections of a
                        // stopped server are not looked up again.
                        m_deviceList = new List<RSSocketToken>();
                        // Listening starts only after both handlers and the list are in place, so
                        // the first receive or close from a device already finds them.
                        m_server.Start(Option.LocalHost, Option.LocalPort, System.Net.Sockets.ProtocolType.Tcp);
                    }
                    break;
            }
        }

        /// <summary>
        /// Mirror of mac_connect. The TCP socket is closed, disposed and set to null, so the
        /// built-in Remote_Net paths of mac_clear, mac_send and mac_recv need a new connect before
        /// use.
        /// </summary>
        private void mac_disconnect()
        {
            if (DoMac != null &&
                (Option.CommInterface == RSDLT698_CommInterface.Local_Serial || Option.CommInterface == RSDLT698_CommInterface.Remote_Net))
            {
                m_mac.MacOperate = RSMacLayer.RSMac_Operate.Mac_Disconnect;
                m_mac.MacError = false;
                DoMac(this, m_mac);
                return;
            }
            switch (Option.CommInterface)
            {
                case RSDLT698_CommInterface.Local_Serial:
                    {
                        m_serial.Close();
                    }
                    break;

                case RSDLT698_CommInterface.Remote_Net:
                    {
                        if (m_socket != null)
                        {
                            m_socket.Close();
                            m_socket.Dispose();
                            m_socket = null;
                        }
                    }
                    break;

                case RSDLT698_CommInterface.Local_Server:
                    {
                        if (m_server != null)
                            m_server.Stop();
                        m_server = null;
                        // Emptying the list makes later mac_send calls throw for every device
                        // address until devices register with a new server.
                        m_deviceList.Clear();
                    }
                    break;
            }
        }

        /// <summary>
        /// Drops unread input before each send (Frame_Comm calls it first) so leftover bytes are
        /// not taken for the reply. There is no Local_Server case; for that link mac_send clears
        /// the device's stored buffer instead.
        /// </summary>
        private void mac_clear()
        {
            if (DoMac != null &&
                (Option.CommInterface == RSDLT698_CommInterface.Local_Serial || Option.CommInterface == RSDLT698_CommInterface.Remote_Net))
            {
                m_mac.MacOperate = RSMacLayer.RSMac_Operate.Mac_Clear;
                m_mac.MacError = false;
                DoMac(this, m_mac);
                return;
            }
            switch (Option.CommInterface)
            {
                case RSDLT698_CommInterface.Local_Serial:
                    {
                        m_serial.DiscardInBuffer();
                        break;
                    }
                case RSDLT698_CommInterface.Remote_Net:
                    {
                        m_socket.ClearAvailable();
                        break;
                    }
            }
        }

        /// <summary>
        /// Sends one built frame. For the server link the target connection is found by deviceAddr,
        /// which APDU_Comm copies from Option.DeviceAddr into the frame.
        /// </summary>
        private void mac_send(byte[] buf, string deviceAddr)
        {
            if (DoMac != null &&
                (Option.CommInterface == RSDLT698_CommInterface.Local_Serial || Option.CommInterface == RSDLT698_CommInterface.Remote_Net))
            {
                m_mac.MacOperate = RSMacLayer.RSMac_Operate.Mac_Send;
                m_mac.MacError = false;
                // The handler gets the frame bytes through TxBuf; no address is passed, since
                // delegation covers only the single-device links.
                m_mac.TxBuf = buf;
                DoMac(this, m_mac);
                return;
            }
            switch (Option.CommInterface)
            {
                case RSDLT698_CommInterface.Local_Serial:
                    m_serial.Write(buf, 0, buf.Length);
                    break;

                case RSDLT698_CommInterface.Remote_Net:
                    m_socket.Send(buf, buf.Length, System.Net.Sockets.SocketFlags.None);
                    break;

                case RSDLT698_CommInterface.Local_Server:
                    {
                        // Linear search over the registered connections; the first whose
                        // registered address equals deviceAddr is used.
                        foreach (RSSocketToken token in m_deviceList)
                        {
                            RSDLT698Frame f = (RSDLT698Frame)token.UserObject;
                            if (f.DeviceAddr == deviceAddr)
                            {
                                // Clearing the pending bytes before sending means mac_recv only
                                // sees data that arrives after this request.
                                f.FrameBuffer = null;
                                m_server.PostSend(token, buf, 0, buf.Length);
                                return;
                            }
                        }
                        // Thrown when no registered connection has this address, for example
                        // before the device's first frame or after it disconnected.
                        throw new Exception("device is not exists!");
                    }
            }
        }

        /// <summary>
        /// 从接口中读取一帧
        /// </summary>
        /// <returns>返回读取的报文</returns>
        private byte[] mac_recv(string deviceAddr)
        {
            // The handler's RxBuf is returned as it is; null means nothing yet and Frame_Comm goes
            // on polling. MacError is not reset for receives, so the value the handler leaves in
            // this call or the preceding send decides whether the wait ends.
            if (DoMac != null &&
                (Option.CommInterface == RSDLT698_CommInterface.Local_Serial || Option.CommInterface == RSDLT698_CommInterface.Remote_Net))
            {
                m_mac.MacOperate = RSMacLayer.RSMac_Operate.Mac_Receive;
                DoMac(this, m_mac);
                return m_mac.RxBuf;
            }
            switch (Option.CommInterface)
            {
                case RSDLT698_CommInterface.Local_Serial:
                    {
                        // Returns only what is already buffered, which may be part of a frame or
                        // more than one; Frame_Comm joins the pieces. With nothing buffered it
                        // returns null rather than an empty array.
                        int iCount = m_serial.BytesToRead;
                        if (iCount <= 0)
                            return null;
                        byte[] buff = new byte[iCount];
                        m_serial.Read(buff, 0, iCount);
                        return buff;
                    }
                case RSDLT698_CommInterface.Remote_Net:
                    {
                        return m_socket.WaitForData();
                    }
                // A device's bytes are returned only once they hold a complete frame, and then the
                // whole stored buffer is returned; a partial buffer gives null. Frame_Comm
                // therefore receives the data once, picks the frame on that poll and returns, so
                // the buffer is not appended twice.
                case RSDLT698_CommInterface.Local_Server:
                    {
                        foreach (RSSocketToken token in m_deviceList)
                        {
                            RSDLT698Frame frame = (RSDLT698Frame)token.UserObject;
                            if (frame.DeviceAddr == deviceAddr)
                            {
                                // A throwaway frame used only to test completeness; PickFrame
                                // returns -1 when no whole frame is found.
                                RSDLT698Frame f = new RSDLT698Frame();
                                if (frame.FrameBuffer == null)
                                    return null;
                                int ret = f.PickFrame(frame.FrameBuffer);
                                if (ret != -1)
                                    return frame.FrameBuffer;
                                return null;
                            }
                        }
                        // No registered connection with this address is treated the same as no
                        // data yet.
                        return null;
                    }
            }
            return null;
        }

        /// <summary>
        /// Called between polls. In non-blocking mode it pumps the Windows Forms message queue so
        /// the UI keeps responding and can, for example, call Stop during the wait; in blocking
        /// mode the thread only sleeps.
        /// </summary>
        private void handleMessage()
        {
            if (Option.Blocking == false)
                Application.DoEvents();
        }

        #region 与设备连接和断开

        /// <summary>
        /// 与设备连接（联机）
        /// </summary>
        public void Connect()
        {
            // Refuses to start while another exchange holds the busy flag, and refuses a second
            // Connect; Disconnect must come first to reconnect.
            if (m_working)
                throw new Exception("Device is communicating......");
            if (Connected == true)
                throw new Exception("Device already connected!");
            Connected = false;
            // The busy flag is held for the whole connect so no exchange can start on a half-open
            // link.
            m_working = true;
            try
            {
                mac_connect();
                // Only the TCP-client link sends the link-connect frame; serial and server links
                // are ready once opened.
                if (Option.CommInterface == RSDLT698_CommInterface.Remote_Net)
                {
                    PreConnect();
                }
                // Reached only if opening and the link-connect send both succeed; on failure
                // Connected stays false and the catch clears the busy flag.
                Connected = true;
                m_working = false;
            }
            catch
            {
                m_working = false;
                throw;
            }
        }

        /// <summary>
        /// Builds the link-connect APDU (0x01, a PIID, the fixed bytes 0x00 0x00 0xB4, then the
        /// current date-time from RSDLT698Data) and sends it without waiting, so no reply is read
        /// or checked here.
        /// </summary>
        private void PreConnect()
        {
            List<byte> APDU = new List<byte>();
            List<byte> Response = new List<byte>();
            try
            {
                Response.Clear();
                APDU.Clear();
                APDU.Add(0x01);
                APDU.Add(Option.GetPIID());
                APDU.Add(0x00);
                APDU.Add(0x00);
                APDU.Add(0xB4);
                APDU.AddRange(RSDLT698Data.GetDate_Time_Value());
                // APDU_Comm copies Option.FunctionCode into the frame's control field, so the
                // function is switched to LinkConnect just for this send and set back to UserData
                // afterwards; otherwise every later request would go out with the link function.
                Option.FunctionCode = RSDLT698_Function.LinkConnect;
                APDU_Comm(APDU, Response, false);
                Option.FunctionCode = RSDLT698_Function.UserData;
            }
            catch
            {
                // Restored here too before rethrowing, so a failed connect does not leave
                // LinkConnect as the function of later requests.
                Option.FunctionCode = RSDLT698_Function.UserData;
                throw;
            }
        }

        /// <summary>
        /// 与设备断开（脱机）
        /// </summary>
        public void Disconnect()
        {
            // Connected is cleared before the link is closed, so even if closing throws the object
            // reports itself as disconnected. The busy flag is not touched.
            Connected = false;
            mac_disconnect();
        }

        #endregion

        /// <summary>
        /// 停止当前正在进行的通讯
        /// </summary>
        public void Stop()
        {
            // Clearing the flag makes Frame_Comm break out of its polling loop on its next pass
            // and return null; the running method then finds an empty reply and throws its timeout
            // exception, whose catch clears the flag again.
            m_working = false;
        }

        #region ReadDeviceAddr Get......Set......Action......AppConnect APDU_Comm

        /// <summary>
        /// 读取通讯地址
        /// </summary>
        /// <returns>返回通讯地址</returns>
        public string ReadDeviceAddr()
        {
            RSDLT698Property prop = new RSDLT698Property();
            string backup = Option.DeviceAddr;
            RSDLT698_DeviceAddrType backupType = Option.DeviceAddrType;
            // Addresses the request to the wildcard address so the device answers whatever its own
            // address is; APDU_Comm skips its reply-address check whenever the configured address
            // contains "AA", so that reply is accepted.
            Option.DeviceAddr = "AAAAAAAAAAAA";
            Option.DeviceAddrType = RSDLT698_DeviceAddrType.Wildcard_Addr;
            // Object 4001 property 2 is requested through GetNormal, so all of GetNormal's busy,
            // timeout and error rules apply to this call.
            prop.ObjectID = "4001";
            prop.PropertyIndex = 2;
            bool ret;
            // The address and its type come back also when the read fails or throws.
            try
            {
                ret = GetNormal(prop);
            }
            finally
            {
                Option.DeviceAddrType = backupType;
                Option.DeviceAddr = backup;
            }
            // A device-reported error gives an empty string; link failures and malformed replies
            // throw from GetNormal instead.
            if (ret == false)
                return "";
            // The address is returned as the hex text of the decoded data object's ValueBuffer.
            return BelnoRel.RSTools.ByteArrayToHexStr(prop.Data.ValueBuffer.ToArray(), false);
        }

        /// <summary>
        /// 读取单个
        /// </summary>
        /// <param name="property">结构化对象</param>
        /// <returns>是否成功</returns>
        public bool GetNormal(RSDLT698Property property)
        {
            if (m_working)
                throw new Exception("Device is communicating......");
            m_working = true;
            List<byte> APDU = new List<byte>();
            List<byte> Response = new List<byte>();
            // The object ID hex string is turned into bytes once; only its first two bytes are
            // compared with the reply, so with a four-character ID such as "4001" the request
            // carries 0x40 0x01.
            byte[] OAD = BelnoRel.RSTools.HexStrToByteArray(property.ObjectID);
            try
            {
                property.GetError = 0;
                property.Value = new byte[] { };
                Response.Clear();
                APDU.Clear();
                // Request layout: 0x05 0x01 and a PIID, the object ID bytes, property index,
                // element index, then Option's timestamp bytes. For ObjectID "4001", property 2,
                // element 0 this gives 05 01 PIID 40 01 02 00 followed by the timestamp.
                APDU.AddRange(new byte[] { 0x05, 0x01, Option.GetPIID() });       //从1开始
                APDU.AddRange(OAD);
                APDU.Add((byte)property.PropertyIndex);
                APDU.Add((byte)property.ElementIndex);
                APDU.AddRange(Option.GetTimeStamp());

                // The loop runs again only for block-wise replies (0x85 0x05): each pass sends the
                // current APDU and then either returns, throws, or replaces APDU with a request
                // for the next block.
                while (true)
                {
                    // Security is applied on every pass, so follow-up block requests are wrapped
                    // the same way as the first one.
                    if (Option.UserSecurityRequest)
                        Option.AddMAC(APDU);
                    APDU_Comm(APDU, Response);
                    // An empty reply covers every case where APDU_Comm got no usable frame:
                    // timeout, Stop, a MacError from the handler, or a reply from an address other
                    // than the one requested.
                    if (Response.Count <= 0)
                        throw new Exception("link layer wait timeout!");
                    if (Option.UserSecurityRequest)
                        Option.PeelMAC(Response);

                    //判断接收到的数据类型
                    if (Response[0] == 0xEE)
                        throw new Exception("apdu responsed exception!");
                    //正常单个读取返回GetResponseNormal
                    if (Response[0] == 0x85 && Response[1] == 1)
                    {
                        // Single reply layout: 85 01 PIID, object ID (2 bytes), property, element,
                        // a result byte at index 7, then either the error code at index 8 or the
                        // data object from index 8. Only the object ID and property index are
                        // checked against the request.
                        if (Response[3] != OAD[0] || Response[4] != OAD[1])
                            throw new Exception("apdu object id error!");
                        if (Response[5] != property.PropertyIndex)
                            throw new Exception("apdu property index error!");
                        // A result byte of 0 means the device returned an error: the code is
                        // stored and false returned, with no exception.
                        if (Response[7] == 0)
                        {
                            AppLastError = Response[8];
                            property.GetError = AppLastError;
                            m_working = false;
                            return false;
                        }
                        // If PickDataObject returns null, Data becomes null, Value stays the empty
                        // array set above, and the call still returns true.
                        RSDLT698Data data = RSDLT698Data.PickDataObject(Response.Skip(8).ToArray());
                        property.Data = data;
                        if (data != null)
                        {
                            data.Property = property;
                            property.Value = data.DataBuffer;
                        }
                        m_working = false;
                        return true;
                    }
                    //分帧读取返回GetResponseRecord
                    if (Response[0] == 0x85 && Response[1] == 5)
                    {
                        // Block reply layout: 85 05 PIID, last-block flag, two bytes echoed back
                        // to ask for the next block, a choice byte that must be 1, an item count
                        // that must be 1, object ID, property, element, a result byte at index 12
                        // and the error code or data from index 13.
                        byte invokeId = Response[2];
                        byte isLastFrame = Response[3];
                        byte[] nextDataAPDU = new byte[] { Response[4], Response[5] };
                        if (Response[6] != 1)
                            throw new Exception("not SEQUENCE OF A-ResultNormal!");
                        if (Response[7] != 1)
                            throw new Exception("SEQUENCE count > 1!");
                        if (Response[8] != OAD[0] || Response[9] != OAD[1])
                            throw new Exception("apdu object id error!");
                        if (Response[10] != property.PropertyIndex)
                            throw new Exception("apdu property index error!");
                        if (Response[12] == 0)
                        {
                            AppLastError = Response[13];
                            property.GetError = AppLastError;
                            m_working = false;
                            return false;
                        }
                        RSDLT698Data data = RSDLT698Data.PickDataObject(Response.Skip(13).ToArray());
                        if (data != null)
                        {
                            data.Property = property;
                            // Each block's data is appended to DataList as it stands on entry;
                            // Value holds only the latest block, and Data is not set on this path.
                            property.DataList.Add(data);
                            property.Value = data.DataBuffer;
                        }
                        // A last-block flag of 1 ends the read; any other value sends the
                        // follow-up request below.
                        if (isLastFrame == 1)
                        {
                            m_working = false;
                            return true;
                        }
                        //不是最后一级继续读
                        Response.Clear();
                        APDU.Clear();
                        // The follow-up APDU is 05 05, the previous PIID byte plus one, the two
                        // echoed bytes and a timestamp; it carries no object ID, so the checks
                        // above rely on the device repeating the same object in each block.
                        APDU.AddRange(new byte[] { 0x05, 0x05 });
                        // The byte cast wraps, so a PIID of 0xFF is followed by 0x00.
                        APDU.Add((byte)(invokeId + 1));
                        APDU.AddRange(nextDataAPDU);
                        APDU.AddRange(Option.GetTimeStamp());
                        continue;
                    }
                    // Any other reply type, including a list reply, ends with an exception.
                    throw new Exception("apdu responsed code error!");
                }
            }
            catch
            {
                m_working = false;
                throw;
            }
        }

        /// <summary>
        /// 读取列表
        /// </summary>
        /// <param name="list">列表</param>
        public void GetNormalList(List<RSDLT698Property> list)
        {
            if (m_working)
                throw new Exception("Device is communicating......");
            m_working = true;
            List<byte> APDU = new List<byte>();
            List<byte> Response = new List<byte>();
            // Position in list across all blocks of a block-wise reply; each item of each block
            // takes the next entry, so items must come back in request order.
            int count = 0;

            try
            {
                Response.Clear();
                APDU.Clear();
                APDU.AddRange(new byte[] { 0x05, 0x02, Option.GetPIID() });     //从1开始
                // The item count is a single byte and is followed by the items in list order.
                APDU.Add((byte)list.Count);
                foreach (RSDLT698Property property in list)
                {
                    property.GetError = 0;
                    property.Value = new byte[] { };
                    // Each item contributes its object ID bytes, property index and element index;
                    // Value and GetError are reset first so items that get no answer are left with
                    // an empty Value.
                    APDU.AddRange(BelnoRel.RSTools.HexStrToByteArray(property.ObjectID));
                    APDU.Add((byte)property.PropertyIndex);
                    APDU.Add((byte)property.ElementIndex);
                }
                APDU.AddRange(Option.GetTimeStamp());

                while (true)
                {
                    if (Option.UserSecurityRequest)
                        Option.AddMAC(APDU);
                    APDU_Comm(APDU, Response);
                    if (Response.Count <= 0)
                        throw new Exception("link layer wait timeout!");
                    if (Option.UserSecurityRequest)
                        Option.PeelMAC(Response);

                    if (Response[0] == 0xEE)
                        throw new Exception("apdu responsed exception!");
                    //多个列表分帧返回GetResponseNormalList[2]
                    if (Response[0] == 0x85 && Response[1] == 2)
                    {
                        // Reply layout: 85 02 PIID count, then per item four address bytes (object
                        // ID, property, element), a result byte at offset 4, and either an error
                        // code at offset 5 or a data object from offset 5. The header is dropped
                        // first so the offsets below are relative to the current item.
                        int rCount = Response[3];
                        Response = Response.Skip(4).ToList();
                        for (int i = 0; i < rCount; i++)
                        {
                            // Replies are matched to list entries by position only; the object ID
                            // in the reply is not compared.
                            RSDLT698Property prop = list[i];
                            // A failed item uses six bytes (four address bytes, result 0, error
                            // code); two failing items in a row take offsets 0-5 and 6-11 of what
                            // follows the header.
                            if (Response[4] == 0)
                            {
                                AppLastError = Response[5];
                                prop.GetError = AppLastError;
                                Response = Response.Skip(6).ToList();
                            }
                            else
                            {
                                Response = Response.Skip(5).ToList();
                                RSDLT698Data data = RSDLT698Data.PickDataObject(Response.ToArray());
                                prop.Data = data;
                                if (data != null)
                                {
                                    data.Property = prop;
                                    prop.Value = data.DataBuffer;
                                    // A data item uses five header bytes plus the encoded data
                                    // length, so with a 3-byte data object the next item starts 8
                                    // bytes later. When PickDataObject returns null nothing
                                    // further is skipped.
                                    Response = Response.Skip(data.DataBuffer.Length).ToList();
                                }
                                // The loop stops after a data item when six or fewer bytes remain,
                                // even if the count says more items follow; the failure branch has
                                // no such stop.
                                if (Response.Count <= 6)
                                    break;
                            }
                        }
                        m_working = false;
                        return;
                    }
                    //多个列表分帧返回GetResponseRecordList[6]
                    if (Response[0] == 0x85 && Response[1] == 5)
                    {
                        byte invokeId = Response[2];
                        byte rLastFrame = Response[3];
                        byte[] rNextDataAPDU = new byte[] { Response[4], Response[5] };
                        if (Response[6] != 1)
                            throw new Exception("not SEQUENCE OF A-ResultNormal!");
                        // Same header as GetNormal's block reply, except the byte at index 7 is
                        // the number of items in this block; items start at index 8 with the
                        // per-item layout of the plain list reply.
                        int rCount = Response[7];
                        Response = Response.Skip(8).ToList();
                        for (int i = 0; i < rCount; i++)
                        {
                            // count carries on from earlier blocks, so the first item of a second
                            // block fills the entry after the last one of the first block.
                            RSDLT698Property prop = list[count]; count++;

                            if (Response[4] == 0)
                            {
                                AppLastError = Response[5];
                                prop.GetError = AppLastError;
                                Response = Response.Skip(6).ToList();
                            }
                            else
                            {
                                Response = Response.Skip(5).ToList();
                                RSDLT698Data data = RSDLT698Data.PickDataObject(Response.ToArray());
                                prop.Data = data;
                                if (data != null)
                                {
                                    data.Property = prop;
                                    prop.Value = data.DataBuffer;
                                    Response = Response.Skip(data.DataBuffer.Length).ToList();
                                }
                                if (Response.Count <= 6)
                                    break;
                            }
                        }
                        if (rLastFrame == 1)
                        {
                            m_working = false;
                            return;
                        }
                        //分帧继续读
                        Response.Clear();
                        APDU.Clear();
                        // The follow-up request has the same 05 05 form as in GetNormal, so the
                        // device continues the list from where it stopped.
                        APDU.AddRange(new byte[] { 0x05, 0x05 });
                        APDU.Add((byte)(invokeId + 1));
                        APDU.AddRange(rNextDataAPDU);
                        APDU.AddRange(Option.GetTimeStamp());
                        continue;
                    }
                    throw new Exception("apdu responsed code error!");
                }
            }
            catch
            {
                m_working = false;
                throw;
            }
        }

        /// <summary>
        /// 设置单个
        /// </summary>
        /// <param name="property">结构化对象</param>
        /// <returns>是否成功</returns>
        public bool SetNormal(RSDLT698Property property)
        {
            if (m_working)
                throw new Exception("Device is communicating......");
            m_working = true;
            List<byte> APDU = new List<byte>();
            List<byte> Response = new List<byte>();
            byte[] OAD = BelnoRel.RSTools.HexStrToByteArray(property.ObjectID);
            try
            {
                property.SetError = 0;
                Response.Clear();
                APDU.Clear();
                // Request layout: 06 01 PIID, object ID, property, element, then property.Value as
                // is (it must already hold an encoded data object), then the timestamp.
                APDU.AddRange(new byte[] { 0x06, 0x01, Option.GetPIID() });       //从1开始
                APDU.AddRange(OAD);
                APDU.Add((byte)property.PropertyIndex);
                APDU.Add((byte)property.ElementIndex);
                APDU.AddRange(property.Value);
                APDU.AddRange(Option.GetTimeStamp());

                if (Option.UserSecurityRequest)
                    Option.AddMAC(APDU);
                APDU_Comm(APDU, Response);
                if (Response.Count <= 0)
                    throw new Exception("link layer wait timeout!");
                if (Option.UserSecurityRequest)
                    Option.PeelMAC(Response);

                if (Response[0] == 0xEE)
                    throw new Exception("apdu responsed exception!");
                // The 0xEE check comes before the length check so a short exception reply reports
                // the exception; after it at least eight bytes are needed to reach the result byte
                // at index 7.
                if (Response.Count < 8)
                    throw new Exception("apdu length error!");
                // Reply layout: 86 01 PIID, object ID, property, element, result. Unlike the get
                // replies, a result of 0 here means success and any other value is the error code.
                if (Response[0] != 0x86 || Response[1] != 1)
                    throw new Exception("apdu format error!");
                if (Response[3] != OAD[0] || Response[4] != OAD[1])
                    throw new Exception("apdu object id error!");
                if (Response[5] != property.PropertyIndex)
                    throw new Exception("apdu property index error!");
                if (Response[7] != 0)
                {
                    AppLastError = Response[7];
                    property.SetError = AppLastError;
                    m_working = false;
                    return false;
                }
                m_working = false;
                return true;
            }
            catch
            {
                m_working = false;
                throw;
            }
        }

        /// <summary>
        /// 设置列表
        /// </summary>
        /// <param name="list">列表</param>
        public void SetNormalList(List<RSDLT698Property> list)
        {
            if (m_working)
                throw new Exception("Device is communicating......");
            m_working = true;
            List<byte> APDU = new List<byte>();
            List<byte> Response = new List<byte>();
            try
            {
                Response.Clear();
                APDU.Clear();
                // Request: 06 02 PIID count, then per item object ID, property, element and
                // encoded Value, then one timestamp for the whole list.
                APDU.AddRange(new byte[] { 0x06, 0x02, Option.GetPIID() });       //从1开始
                APDU.Add((byte)list.Count);
                foreach (RSDLT698Property property in list)
                {
                    property.SetError = 0;
                    APDU.AddRange(BelnoRel.RSTools.HexStrToByteArray(property.ObjectID));
                    APDU.Add((byte)property.PropertyIndex);
                    APDU.Add((byte)property.ElementIndex);
                    APDU.AddRange(property.Value);
                }
                APDU.AddRange(Option.GetTimeStamp());

                if (Option.UserSecurityRequest)
                    Option.AddMAC(APDU);
                APDU_Comm(APDU, Response);
                if (Response.Count <= 0)
                    throw new Exception("link layer wait timeout!");
                if (Option.UserSecurityRequest)
                    Option.PeelMAC(Response);

                if (Response[0] == 0xEE)
                    throw new Exception("apdu responsed exception!");
                if (Response[0] != 0x86 || Response[1] != 2)
                    throw new Exception("apdu responsed code error!");
                // Reply layout: 86 02 PIID count, then five bytes per item: object ID (2),
                // property, element, and the result at offset 4. With three items the results sit
                // at offsets 4, 9 and 14 after the header.
                int rCount = Response[3];
                Response = Response.Skip(4).ToList();
                for (int i = 0; i < rCount; i++)
                {
                    RSDLT698Property prop = list[i];
                    // Every item's result is copied, success (0) included, so AppLastError ends
                    // with the last item's result.
                    AppLastError = Response[4];
                    prop.SetError = AppLastError;
                    Response = Response.Skip(5).ToList();
                    // Stops when six or fewer bytes remain after an item, which can end the loop
                    // before the count is reached.
                    if (Response.Count <= 6)
                        break;
                }
                m_working = false;
            }
            catch
            {
                m_working = false;
                throw;
            }
        }

        /// <summary>
        /// 设置（先写入再读出）
        /// </summary>
        /// <param name="list">列表</param>
        public void SetThenGetNormalList(List<RSDLT698Property> list)
        {
            // The only exchange that checks Connected; it does so before the busy check, so a
            // disconnected object throws here even when idle.
            if (Connected == false)
                throw new Exception("Device is not connected!");
            if (m_working)
                throw new Exception("Device is communicating......");
            m_working = true;
            List<byte> APDU = new List<byte>();
            List<byte> Response = new List<byte>();
            try
            {
                Response.Clear();
                APDU.Clear();
                // Request type 06 03: for each item a set part (object ID, property, element,
                // encoded Value) followed by a read-back part with the same object ID, property
                // and element and the fixed byte 3.
                APDU.AddRange(new byte[] { 0x06, 0x03, Option.GetPIID() });
                APDU.Add((byte)list.Count);
                foreach (RSDLT698Property property in list)
                {
                    property.GetError = 0;
                    property.SetError = 0;
                    APDU.AddRange(BelnoRel.RSTools.HexStrToByteArray(property.ObjectID));
                    APDU.Add((byte)property.PropertyIndex);
                    APDU.Add((byte)property.ElementIndex);
                    APDU.AddRange(property.Value);
                    APDU.AddRange(BelnoRel.RSTools.HexStrToByteArray(property.ObjectID));
                    APDU.Add((byte)property.PropertyIndex);
                    APDU.Add((byte)property.ElementIndex);
                    APDU.Add(3);
                }
                APDU.AddRange(Option.GetTimeStamp());

                if (Option.UserSecurityRequest)
                    Option.AddMAC(APDU);
                APDU_Comm(APDU, Response);
                if (Response.Count <= 0)
                    throw new Exception("link layer wait timeout!");
                if (Option.UserSecurityRequest)
                    Option.PeelMAC(Response);

                if (Response[0] == 0xEE)
                    throw new Exception("apdu responsed exception!");
                if (Response[0] != 0x86 || Response[1] != 3)
                    throw new Exception("apdu responsed code error!");
                // Per item after the 4-byte header: the set part's object ID, property, element
                // and set result (offset 4), then the read part's object ID, property, element and
                // read result (offset 9), followed by an error code at offset 10 or a data object
                // from offset 10.
                int rCount = Response[3];
                Response = Response.Skip(4).ToList();
                for (int i = 0; i < rCount; i++)
                {
                    RSDLT698Property prop = list[i];
                    AppLastError = Response[4];
                    prop.SetError = AppLastError;
                    // A failed read uses 11 bytes; a successful one uses 10 plus the data length,
                    // for example 12 bytes for a 2-byte data object.
                    if (Response[9] == 0)
                    {
                        AppLastError = Response[10];
                        prop.GetError = AppLastError;
                        Response = Response.Skip(11).ToList();
                    }
                    else
                    {
                        // On success Value is replaced by the encoded data read back, so after the
                        // call it holds the device's value rather than the one sent.
                        Response = Response.Skip(10).ToList();
                        RSDLT698Data data = RSDLT698Data.PickDataObject(Response.ToArray());
                        prop.Data = data;
                        if (data != null)
                        {
                            data.Property = prop;
                            prop.Value = data.DataBuffer;
                            Response = Response.Skip(data.DataBuffer.Length).ToList();
                        }
                    }
                    // Unlike the other list methods, this stop applies after both failed and
                    // successful reads.
                    if (Response.Count <= 6)
                        break;
                }

                m_working = false;
            }
            catch
            {
                m_working = false;
                throw;
            }
        }

        /// <summary>
        /// 执行
        /// </summary>
        /// <param name="method">结构化方法</param>
        /// <returns>是否成功</returns>
        public bool ActionNormal(RSDLT698Method method)
        {
            if (m_working)
                throw new Exception("Device is communicating......");
            m_working = true;
            List<byte> APDU = new List<byte>();
            List<byte> Response = new List<byte>();
            // As in the property methods, only the first two object ID bytes are checked against
            // the reply.
            byte[] OAD = BelnoRel.RSTools.HexStrToByteArray(method.ObjectID);
            try
            {
                Response.Clear();
                APDU.Clear();
                // Request: 07 01 PIID, object ID, method index, a zero byte, the parameter, then
                // the timestamp.
                APDU.AddRange(new byte[] { 0x07, 0x01, Option.GetPIID() });       //从1开始
                APDU.AddRange(OAD);
                APDU.Add((byte)method.MethodIndex);
                APDU.Add(0);
                // An empty Value is sent as a single 0 byte, so the request always carries a
                // parameter field.
                if (method.Value.Length == 0)
                    APDU.Add(0);
                else
                    APDU.AddRange(method.Value);
                APDU.AddRange(Option.GetTimeStamp());

                if (Option.UserSecurityRequest)
                    Option.AddMAC(APDU);
                APDU_Comm(APDU, Response);
                if (Response.Count <= 0)
                    throw new Exception("link layer wait timeout!");
                if (Option.UserSecurityRequest)
                    Option.PeelMAC(Response);

                if (Response[0] == 0xEE)
                    throw new Exception("apdu responsed exception!");
                if (Response.Count < 8)
                    throw new Exception("apdu length error!");
                // Reply layout: 87 01 PIID, object ID, method index, a byte at index 6, the result
                // at index 7 (0 is success, as for set), a flag at index 8 and, when that flag is
                // non-zero, a data object from index 9.
                if (Response[0] != 0x87 || Response[1] != 1)
                    throw new Exception("apdu format error!");
                if (Response[3] != OAD[0] || Response[4] != OAD[1])
                    throw new Exception("apdu object id error!");
                if (Response[5] != method.MethodIndex)
                    throw new Exception("apdu method index error!");
                // A failed action sets only AppLastError; no error field of the method object is
                // set here.
                if (Response[7] != 0)
                {
                    AppLastError = Response[7];
                    m_working = false;
                    return false;
                }
                //是否有数据返回
                if (Response[8] != 0)
                {
                    RSDLT698Data data = RSDLT698Data.PickDataObject(Response.Skip(9).ToArray());
                    int len = 0;
                    if (data != null)
                        len = data.DataBuffer.Length;
                    method.DataObject = data;
                    // Value is replaced by exactly the bytes the returned data object spans; if
                    // parsing gives null, Value becomes an empty array and DataObject null. With a
                    // zero flag both keep their earlier contents.
                    method.Value = Response.Skip(9).Take(len).ToArray();
                }
                m_working = false;
                return true;
            }
            catch
            {
                m_working = false;
                throw;
            }
        }

        /// <summary>
        /// 应用连接
        /// </summary>
        public bool AppConnect()
        {
            if (m_working)
                throw new Exception("Device is communicating......");
            m_working = true;
            List<byte> APDU = new List<byte>();
            List<byte> Response = new List<byte>();
            try
            {
                Response.Clear();
                APDU.Clear();
                // Request: 0x02 and a PIID, two fixed bytes, 8 and then 16 bytes of 0xFF, the
                // client frame and APDU limits, four fixed bytes, a zero byte and the timestamp.
                // No security wrapping is applied, unlike the get, set and action methods.
                APDU.Add(0x02);
                APDU.Add(Option.GetPIID());
                APDU.AddRange(new byte[] { 0x00, 0x10 });
                APDU.AddRange(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
                APDU.AddRange(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF, 0xFF });
                // Limits go out big-endian in two bytes: a ClientSendFrameMax of 512 becomes 0x02
                // 0x00, and values above 65535 keep only their low 16 bits. The receive window is
                // a single byte.
                APDU.AddRange(new byte[] { (byte)(Option.ClientSendFrameMax / 256), (byte)(Option.ClientSendFrameMax % 256) });
                APDU.AddRange(new byte[] { (byte)(Option.ClientRecvFrameMax / 256), (byte)(Option.ClientRecvFrameMax % 256) });
                APDU.Add((byte)Option.ClientRecvFrameMaxWindow);
                APDU.AddRange(new byte[] { (byte)(Option.ClientAPDUMax / 256), (byte)(Option.ClientAPDUMax % 256) });
                APDU.AddRange(new byte[] { 0x00, 0x00, 0x00, 100 });
                APDU.Add(0);
                APDU.AddRange(Option.GetTimeStamp());

                APDU_Comm(APDU, Response);
                if (Response.Count <= 0)
                    throw new Exception("link layer wait timeout!");

                if (Response[0] == 0xEE)
                    throw new Exception("apdu responsed exception!");
                if (Response.Count < 8)
                    throw new Exception("apdu length error!");
                // Only the reply type is checked; the PIID at index 1 is passed over by starting
                // the field parse at index 2.
                if (Response[0] != 0x82)
                    throw new Exception("apdu format error!");

                // Offsets in data: factory code 0-3, software version 4-7 and its date 8-13,
                // hardware version 14-17 and its date 18-23, factory information 24-31 (all read
                // as UTF-8 text), then protocol version 32-33 and the protocol and function blocks
                // 34-41 and 42-57 (as hex text).
                byte[] data = Response.Skip(2).ToArray();
                Option.FactoryCode = Encoding.UTF8.GetString(data, 0, 4);
                Option.SoftWareVer = Encoding.UTF8.GetString(data, 4, 4);
                Option.SoftWareVerDate = Encoding.UTF8.GetString(data, 8, 6);
                Option.HardWareVer = Encoding.UTF8.GetString(data, 14, 4);
                Option.HardWareVerDate = Encoding.UTF8.GetString(data, 18, 6);
                Option.FactoryInfo = Encoding.UTF8.GetString(data, 24, 8);
                Option.ProtocolVer = RSTools.ByteArrayToHexStr(data, 32, 2, true);
                Option.ProtocolBlock = RSTools.ByteArrayToHexStr(data, 34, 8, true);
                Option.FunctionBlock = RSTools.ByteArrayToHexStr(data, 42, 16, true);
                // Device limits are read big-endian: bytes 0x04 0x00 at 58-59 give a send-frame
                // maximum of 1024; the window is the single byte at 62 and the APDU maximum is at
                // 63-64.
                Option.DeviceSendFrameMax = data[58] * 256 + data[59];
                Option.DeviceRecvFrameMax = data[60] * 256 + data[61];
                Option.DeviceRecvFrameMaxWindow = data[62];
                Option.DeviceAPDUMax = data[63] * 256 + data[64];
                // The connect timeout is kept as hex text of bytes 65-68 rather than a number, so
                // this parse needs a reply of at least 71 bytes.
                Option.DeviceConnectTimeOut = RSTools.ByteArrayToHexStr(data, 65, 4, true);
                m_working = false;
                return true;
            }
            catch
            {
                m_working = false;
                throw;
            }
        }

        /// <summary>
        /// 应用层通讯
        /// </summary>
        /// <param name="txAPDU">请求报文</param>
        /// <param name="rxAPDU">返回报文</param>
        public void APDU_Comm(List<byte> txAPDU, List<byte> rxAPDU, bool wait = true)
        {
            // Turns off the unsolicited-receive handlers for the whole exchange; the returns below
            // turn them on again.
            m_enableRecv = false;
            RSDLT698Option o = Option;
            RSDLT698Frame TxFrame = new RSDLT698Frame();
            RSDLT698Frame rxFrame = new RSDLT698Frame();
            rxAPDU.Clear();
            // The frame takes its addresses, direction and function from Option at the time of the
            // call, so temporary changes such as ReadDeviceAddr's wildcard address or PreConnect's
            // LinkConnect must be in place before calling.
            TxFrame.DeviceAddr = o.DeviceAddr;
            TxFrame.DeviceAddrType = o.DeviceAddrType;
            TxFrame.DeviceLogicalAddr = (byte)o.DeviceLogicalAddr;
            TxFrame.ClientAddr = (byte)o.ClientAddr;
            TxFrame.CW_DIRPRM = o.DIRPRM;
            TxFrame.CW_Function = o.FunctionCode;
            TxFrame.APDU = txAPDU.ToArray();
            while (true)
            {
                // BuildFrame runs on every pass because the APDU and split flag change when a
                // segment is acknowledged.
                TxFrame.BuildFrame();
                // Send-only mode: the frame goes out once with no retries, and rxAPDU stays empty.
                if (wait == false)
                {
                    Frame_Comm(TxFrame, false);
                    m_enableRecv = true;
                    return;
                }
                // Each attempt is a full send-and-wait in Frame_Comm, and the first complete frame
                // ends the retries; with Attempt at 3 and WaitTimeout at 1000 ms a silent device
                // holds the call for about three seconds.
                for (int i = 0; i < o.Attempt; i++)
                {
                    rxFrame = Frame_Comm(TxFrame);
                    if (rxFrame != null)
                        break;
                }
                // No frame after all attempts: returns with rxAPDU empty, which the callers turn
                // into their timeout exception.
                if (rxFrame == null)
                {
                    m_enableRecv = true;
                    return;
                }
                // The reply address is compared only when the configured address has no "AA" in
                // it; on a mismatch the reply is dropped and rxAPDU stays empty, which looks like
                // a timeout to the caller.
                if (o.DeviceAddr.IndexOf("AA") < 0 && rxFrame.DeviceAddr != o.DeviceAddr)
                {
                    m_enableRecv = true;
                    return;
                }
                // An exception reply (first APDU byte 0xEE) throws here, before the callers' own
                // 0xEE checks are reached.
                if (rxFrame.APDU[0] == 0xEE)
                {
                    m_enableRecv = true;
                    throw new Exception("apdu responsed exception!");
                }
                // Unsplit reply: the whole APDU is the result.
                if (rxFrame.CW_Split == 0)
                {
                    rxAPDU.AddRange(rxFrame.APDU);
                    m_enableRecv = true;
                    return;
                }

                //分帧
                UInt16 SEQ = (UInt16)(rxFrame.APDU[1] * 256 + rxFrame.APDU[0]);
                // Split reply: the APDU starts with a little-endian 16-bit segment word, low 14
                // bits the segment number and top two bits the type. Bytes 0x05 0x00 give 0x0005,
                // type 0; bytes 0x07 0x40 give 0x4007, type 1, which ends the reassembly, while
                // any other type asks for the next segment.
                byte FIR = (byte)(SEQ >> 14);
                // The segment word is dropped and the rest appended, so rxAPDU holds the joined
                // APDU without segment headers.
                rxAPDU.AddRange(rxFrame.APDU.Skip(2));
                if (FIR == 0x01)
                {
                    m_enableRecv = true;
                    return;
                }
                // The acknowledgement keeps the segment number and sets the top bits to binary 10:
                // segment 0x0005 is acknowledged as 0x8005, sent as bytes 0x05 0x80 in the next
                // frame's APDU with the split flag set.
                SEQ = (UInt16)((SEQ & 0x3FFF) | 0x8000);
                TxFrame.APDU = new byte[2] { (byte)(SEQ % 256), (byte)(SEQ / 256) };
                TxFrame.CW_Split = 1;
            }
        }

        /// <summary>
        /// 链路层通讯
        /// </summary>
        /// <param name="tx">请求报文</param>
        /// <returns>返回报文</returns>
        public RSDLT698Frame Frame_Comm(RSDLT698Frame tx, bool wait = true)
        {
            // Sends tx.FrameBuffer as already built, so BuildFrame must have run on tx before this
            // call.
            byte[] tFrame = tx.FrameBuffer;
            RSDLT698Frame rx = new RSDLT698Frame();
            byte[] Buffer;
            if (OnComm != null)
                OnComm(this, RSDLT698_CommState.StartSend, tx, null);

            // Pending input is discarded right before sending so anything read afterwards belongs
            // to this request.
            mac_clear();
            mac_send(tFrame, tx.DeviceAddr);
            if (wait == false)
            {
                if (OnComm != null)
                    OnComm(this, RSDLT698_CommState.EndSend, null, null);
                return null;
            }

            // The wait is measured in milliseconds with Environment.TickCount against
            // Option.WaitTimeout; subtracting the start value from the current one still gives the
            // elapsed time when the counter wraps.
            int tickCount = Environment.TickCount;
            List<byte> rBuffer = new List<byte>();
            while ((Environment.TickCount - tickCount) <= Option.WaitTimeout)
            {
                // Stop, or anything else that clears the busy flag, ends the wait here and the
                // method returns null.
                if (m_working == false)
                    break;
                Buffer = mac_recv(tx.DeviceAddr);
                // A receive error reported by the DoMac handler ends the wait the same way as a
                // timeout.
                if (m_mac.MacError)
                    break;
                //数据处理和整帧侦测
                if (Buffer != null)
                    rBuffer.AddRange(Buffer);
                // Each poll re-scans everything received so far; PickFrame returns a non-negative
                // index once a complete frame is found.
                int index = rx.PickFrame(rBuffer.ToArray());
                // The size limit is tested before the PickFrame result, so once more than
                // ClientRecvFrameMax bytes have arrived the wait ends even if they hold a frame.
                if (rBuffer.Count > Option.ClientRecvFrameMax)
                    break;
                if (index < 0)
                {
                    handleMessage();
                    // Between polls: pump messages if non-blocking, then sleep 20 ms, so a 1000 ms
                    // timeout allows at most about 50 polls.
                    System.Threading.Thread.Sleep(20);
                    continue;
                }
                else
                {
                    if (OnComm != null)
                        OnComm(this, RSDLT698_CommState.EndRecv, rx, null);
                    return rx;
                }
            }
            // On timeout or abort EndSend is reported with no frame, the same state a send-only
            // call reports.
            if (OnComm != null)
                OnComm(this, RSDLT698_CommState.EndSend, null, null);
            return null;
        }

        /// <summary>
        /// 处理返回的数据单个有效格式(非list)
        /// </summary>
        /// <param name="apdu">返回的内容</param>
        /// <returns></returns>
        public static List<RSDLT698Property> PickGetResponse(byte[] apdu)
        {
            List<RSDLT698Property> rlist = new List<RSDLT698Property>();
            List<byte> list = new List<byte>();
            // A 0x90 wrapper is opened only when its byte at index 1 is not 1; the inner APDU
            // length is the single byte at index 2 and the APDU starts at index 3. A plain 0x85
            // reply is used as it is, and anything else gives null.
            if (apdu[0] == 0x90)
            {
                if (apdu[1] == 1)
                    return null;
                list.AddRange(apdu.Skip(3).Take(apdu[2]));
            }
            else if (apdu[0] == 0x85)
            {
                list.AddRange(apdu);
            }
            else
                return null;


            //正常单个类型
            if (list[1] == 0x01)
            {
                // The object ID is rebuilt as four hex characters from indexes 3 and 4, matching
                // the ObjectID form the request methods use. A failed result gives null rather
                // than a list with an error entry.
                RSDLT698Property prop = new RSDLT698Property();
                prop.ObjectID = list[3].ToString("X2") + list[4].ToString("X2");
                prop.PropertyIndex = list[5];
                prop.ElementIndex = list[6];

                if (list[7] == 0)
                    return null;
                // Only Data is filled for a single item; Value and data.Property stay unset,
                // unlike the list case below.
                RSDLT698Data data = RSDLT698Data.PickDataObject(list.Skip(8).ToArray());
                prop.Data = data;
                rlist.Add(prop);
                return rlist;
            }
            //有多个时的类型
            if (list[1] == 0x02)
            {
                // List items follow the same offsets and stop rule as in GetNormalList; failed
                // items are skipped without being added, so the result can hold fewer entries than
                // the count and positions need not line up with it.
                int rCount = list[3];
                list = list.Skip(4).ToList();
                for (int i = 0; i < rCount; i++)
                {
                    RSDLT698Property prop = new RSDLT698Property();
                    prop.ObjectID = list[0].ToString("X2") + list[1].ToString("X2");
                    prop.PropertyIndex = list[2];
                    prop.ElementIndex = list[3];
                    if (list[4] == 0)
                    {
                        list = list.Skip(6).ToList();
                    }
                    else
                    {
                        list = list.Skip(5).ToList();
                        RSDLT698Data data = RSDLT698Data.PickDataObject(list.ToArray());
                        prop.Data = data;
                        rlist.Add(prop);
                        if (data != null)
                        {
                            data.Property = prop;
                            prop.Value = data.DataBuffer;
                            list = list.Skip(data.DataBuffer.Length).ToList();
                        }
                        if (list.Count <= 6)
                            break;
                    }
                }
                return rlist;
            }
            // Reply kinds other than 01 and 02 give null.
            return null;
        }

        /// <summary>
        /// 通过APDU返回的数据得到描述
        /// </summary>
        /// <param name="apdu">apdu格式数据流</param>
        /// <returns>字符串描述</returns>
        public static string GetAPDUDescription(byte[] apdu)
        {
            // Builds readable text for a GET reply, optionally inside a security request or
            // response wrapper; reply kinds it does not know add nothing to the text.
            byte[] arr = new byte[] { };
            int type = apdu[0];
            //SECURITY-Request[10]
            //SECURITY-Response[90]
            string description = "";

            // For a wrapper, the text starts with its tag and the bytes at indexes 1 and 2.
            if (type == 0x10 || type == 0x90)
            {
                if (type == 0x10)
                    description = string.Format("SECURITY-Request[10] = [{0} {1}]\r\n", apdu[1].ToString("X2"), apdu[2].ToString("X2"));
                else
                    description = string.Format("SECURITY-Response[90] = [{0} {1}]\r\n", apdu[1].ToString("X2"), apdu[2].ToString("X2"));
                // When byte 1 is 1 the rest is only dumped as hex and not decoded further.
                if (apdu[1] == 1)
                {
                    description += string.Format("[{0}]", RSTools.ByteArrayToHexStr(apdu.Skip(3).ToArray(), true));
                    return description;
                }
                else
                {
                    // Otherwise the inner APDU is the next apdu[2] bytes and apdu is cut to what
                    // follows, the trailer decoded at the end: with apdu[2] = 20 the inner APDU is
                    // bytes 3-22 and the trailer starts at byte 23.
                    arr = apdu.Skip(3).Take(apdu[2]).ToArray();
                    apdu = apdu.Skip(3 + apdu[2]).ToArray();
                }
            }
            else
                arr = apdu;
            // Only GET replies are decoded, with the same offsets as GetNormal and GetNormalList.
            if (arr[0] == 0x85)
            {
                if (arr[1] == 0x01)
                {
                    description += string.Format("GET-Response[85]\r\nGetResponseNormal[01]\r\nPIID = [{0}]\r\n", arr[2].ToString("X2"));
                    string oad = RSTools.ByteArrayToHexStr(arr, 3, 4, true);
                    description += string.Format("OAD = [{0}]\r\n", oad);
                    if (arr[7] == 0)
                    {
                        description += string.Format("Data = [{0}] Error = [{1}]\r\n", arr[7].ToString("X2"), arr[8].ToString("X2"));
                        return description;
                    }
                    // The ?. call means a data object that cannot be parsed leaves the line after
                    // the Data header empty.
                    RSDLT698Data data = RSDLT698Data.PickDataObject(arr.Skip(8).ToArray());
                    description += string.Format("Data = [{0}]\r\n{1}\r\n", arr[7].ToString("X2"), data?.GetDescription());
                }
                if (arr[1] == 0x02)
                {
                    description += string.Format("GET-Response[85]\r\nGetResponseNormalList[02]\r\nPIID = [{0}]  Count = [{1}]\r\n", arr[2].ToString("X2"), arr[3].ToString("X2"));
                    int rCount = arr[3];
                    arr = arr.Skip(4).ToArray();
                    for (int i = 0; i < rCount; i++)
                    {
                        string oad = RSTools.ByteArrayToHexStr(arr, 0, 4, true);
                        description += string.Format("OAD = [{0}]\r\n", oad);
                        if (arr[4] == 0)
                        {
                            description += string.Format("Data = [{0}] Error = [{1}]\r\n", arr[4].ToString("X2"), arr[5].ToString("X2"));
                            arr = arr.Skip(6).ToArray();
                        }
                        else
                        {
                            arr = arr.Skip(5).ToArray();
                            RSDLT698Data data = RSDLT698Data.PickDataObject(arr);
                            if (data != null)
                            {
                                description += string.Format("Data = [01]\r\n{0}\r\n", data.GetDescription());
                                arr = arr.Skip(data.DataBuffer.Length).ToArray();
                            }
                            // Same stop rule as GetNormalList: after a data item, six or fewer
                            // remaining bytes end the listing.
                            if (arr.Length <= 6)
                                break;
                        }
                    }
                }
            }
            // Request trailer, chosen by its first byte 0-3. Each field with a length byte is
            // dumped with that byte included: for SID_MAC, a value of 2 at index 5 makes the SID
            // data span indexes 5-7 and puts the MAC length byte at index 8.
            if (type == 0x10)
            {
                if (apdu[0] == 0)
                    description += string.Format("SID_MAC[00] = SID[ID: {0}  Data: {1}],  MAC[{2}]", RSTools.ByteArrayToHexStr(apdu, 1, 4, true), RSTools.ByteArrayToHexStr(apdu, 5, 1 + apdu[5], true), RSTools.ByteArrayToHexStr(apdu, 6 + apdu[5], 1 + apdu[6 + apdu[5]], true));
                if (apdu[0] == 1)
                    description += string.Format("RN[01] = [{0}]", RSTools.ByteArrayToHexStr(apdu, 1, 1 + apdu[1], true));
                // For RN_MAC the RN field starts at index 1 with its length byte, and the MAC
                // length byte sits right after it at 2 + RN length.
                if (apdu[0] == 2)
                    description += string.Format("RN_MAC[02] = RN[{0}],  MAC[{1}]", RSTools.ByteArrayToHexStr(apdu, 1, 1 + apdu[1], true), RSTools.ByteArrayToHexStr(apdu, 2 + apdu[1], 1 + apdu[apdu[1] + 2], true));
                if (apdu[0] == 3)
                    description += string.Format("SID[03] = [ID: {0}  Data: {1}]", RSTools.ByteArrayToHexStr(apdu, 1, 4, true), RSTools.ByteArrayToHexStr(apdu, 5, 1 + apdu[5], true));
            }
            // Response trailer: only choice 1 is described, as a MAC whose length byte is at index
            // 2.
            if (type == 0x90)
            {
                if (apdu[0] == 0x01)
                    description += string.Format("[01] MAC[00] = [{0}]", RSTools.ByteArrayToHexStr(apdu, 2, 1 + apdu[2], true));
            }
            return description;
        }

        #endregion

        #region EventHandler

        //串口数据通讯事件
        private void onSerialEvent(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // Ignored while an exchange runs; the bytes stay in the port for mac_recv to read.
            if (m_enableRecv == false)
                return;
            if (m_serial.BytesToRead <= 0)
                return;
            byte[] buf = new byte[m_serial.BytesToRead];
            m_serial.Read(buf, 0, buf.Length);
            // New bytes join any incomplete remainder from earlier events.
            m_recvList.AddRange(buf);
            // Reports every complete frame now in the buffer, one OnReceive per frame.
            while (true)
            {
                RSDLT698Frame f = new RSDLT698Frame();
                int index = f.PickFrame(m_recvList.ToArray());
                if (index >= 0)
                {
                    // Keeps only the bytes after the frame; any bytes before the frame's start go
                    // with it. With 30 bytes buffered and a 20-byte frame at index 3, bytes 23-29
                    // remain.
                    m_recvList = m_recvList.GetRange(index + f.FrameBuffer.Length, m_recvList.Count - f.FrameBuffer.Length - index);
                    if (OnComm != null)
                        OnComm(this, RSDLT698_CommState.OnReceive, f, null);
                }
                else
                {
                    // With no complete frame the remainder waits for the next event, unless it has
                    // grown past ClientRecvFrameMax, in which case it is thrown away.
                    if (m_recvList.Count > Option.ClientRecvFrameMax)
                        m_recvList.Clear();
                    break;
                }
                if (m_recvList.Count <= 0)
                    break;
            }
        }

        /// <summary>
        /// Each receive is handled alone: at most the first complete frame in it is reported, and a
        /// frame split across two receives is not joined.
        /// </summary>
        private void onSocketEvent(object sender, System.Net.Sockets.SocketAsyncEventArgs e)
        {
            if (m_enableRecv == false)
                return;
            // Copies BytesTransferred bytes from the start of e.Buffer.
            byte[] recv = new byte[e.BytesTransferred];
            Buffer.BlockCopy(e.Buffer, 0, recv, 0, recv.Length);
            RSDLT698Frame f = new RSDLT698Frame();
            int index = f.PickFrame(recv);
            if (index < 0)
                return;
            if (OnComm != null)
                OnComm(this, RSDLT698_CommState.OnReceive, f, null);
            return;
        }

        /// <summary>
        /// Per-connection receive for the server link: registers a device by its first complete
        /// frame, answers link-connect requests, and stores other frames or fragments as the
        /// connection's pending reply for mac_recv.
        /// </summary>
        private void onServerRecv(object sender, RSSocketToken token)
        {
            byte[] recv = token.RecvEventArg.Buffer;
            int len = token.RecvEventArg.BytesTransferred;
            RSDLT698Frame f = new RSDLT698Frame();
            // Only the bytes of this receive: the buffer is reused and holds older ones after them.
            int index = f.PickFrame(recv.Take(len).ToArray());
            if (index == -1)
            {
                // A connection whose first data holds no complete frame is closed and never
                // registered.
                if (token.UserObject == null)
                {
                    m_deviceList.Remove(token);
                    m_server.CloseSocket(token);
                    return;
                }
                //拼接帧数据
                if (((RSDLT698Frame)token.UserObject).FrameBuffer != null)
                {
                    // For a registered device, fragments are joined onto its pending buffer; if
                    // the total exceeds ClientRecvFrameMax the buffer is dropped and collection
                    // starts over with the next chunk.
                    List<byte> list = new List<byte>();
                    list.AddRange(((RSDLT698Frame)token.UserObject).FrameBuffer);
                    list.AddRange(recv.Take(len));
                    if (list.Count > Option.ClientRecvFrameMax)
                        ((RSDLT698Frame)token.UserObject).FrameBuffer = null;
                    else
                        ((RSDLT698Frame)token.UserObject).FrameBuffer = list.ToArray();
                }
                else
                    ((RSDLT698Frame)token.UserObject).FrameBuffer = recv.Take(len).ToArray();
                return;
            }


            // First complete frame from this connection: its address becomes the connection's key.
            if (token.UserObject == null)
            {
                //去掉重复的连接, 如果发生客户端重新网络连接服务器, 不会发生两个连接都有相同的设备地址
                foreach (RSSocketToken t in m_deviceList)
                {
                    // The break right after Remove is needed because the list is changed inside
                    // its own foreach; at most one older connection is removed per registration.
                    if (((RSDLT698Frame)t.UserObject).DeviceAddr == f.DeviceAddr)
                    {
                        m_deviceList.Remove(t);
                        m_server.CloseSocket(t);
                        break;
                    }
                }
                // The frame object itself becomes UserObject, so the FrameBuffer assignments below
                // and in mac_send and mac_recv work on it.
                m_deviceList.Add(token);
                token.UserObject = f;
            }

            //回连接应答
            byte[] apdu = f.APDU;
            // Link requests (first APDU byte 0x01) whose byte at index 2 is 0 or 1 get an
            // immediate reply built in place of the request frame.
            if (apdu[0] == 0x01)
            {
                if (apdu[2] == 0 || apdu[2] == 1)
                {
                    List<byte> list = new List<byte>();
                    // Reply APDU: 0x81 0x00 0x80 followed by the same 10-byte local clock three
                    // times.
                    list.AddRange(new byte[] { 0x81, 0x00, 0x80 });
                    DateTime dt = DateTime.Now;
                    // Clock layout: year as two big-endian bytes (year / 256, year % 256), month,
                    // day, day of week (Sunday is 0 from DayOfWeek), hour, minute, second and two
                    // zero bytes.
                    byte[] clock = new byte[] { (byte)(dt.Year / 256), (byte)(dt.Year % 256), (byte)dt.Month, (byte)dt.Day, (byte)dt.DayOfWeek, (byte)dt.Hour, (byte)dt.Minute, (byte)dt.Second, 0, 0 };
                    list.AddRange(clock);
                    list.AddRange(clock);
                    list.AddRange(clock);
                    // Reusing f turns the request into the response: direction and function are
                    // set, the APDU replaced and the frame rebuilt, while the rest of f stays as
                    // it came in.
                    f.CW_DIRPRM = RSDLT698_DIRPRM.Client_Response;
                    f.CW_Function = RSDLT698_Function.LinkConnect;
                    f.APDU = list.ToArray();
                    f.BuildFrame();
                    m_server.PostSend(token, f.FrameBuffer, 0, f.FrameBuffer.Length);
                    // The byte at index 2 chooses the event after the reply is queued: 0 raises
                    // ServerConnect, 1 raises ServerPacket.
                    if (apdu[2] == 0)
                    {
                        if (OnComm != null)
                            OnComm(this, RSDLT698_CommState.ServerConnect, f, null);
                    }
                    else
                    {
                        if (OnComm != null)
                            OnComm(this, RSDLT698_CommState.ServerPacket, f, null);
                    }
                    return;
                }

            }

            // 0x88 frames raise ServerReset and get no reply; any other complete frame replaces
            // the connection's pending buffer below, where mac_recv finds it as the reply.
            if (apdu[0] == 0x88)
            {
                if (OnComm != null)
                    OnComm(this, RSDLT698_CommState.ServerReset, f, null);
                return;
            }

            ((RSDLT698Frame)token.UserObject).FrameBuffer = f.FrameBuffer;
            return;

        }
        /// <summary>
        /// A closed connection is removed so mac_send no longer finds it; the event carries its
        /// registered frame, or null if it never sent one.
        /// </summary>
        private void onServerClose(object sender, RSSocketToken token)
        {
            m_deviceList.Remove(token);
            if (OnComm != null)
                OnComm(this, RSDLT698_CommState.ServerDisconnect, (RSDLT698Frame)token.UserObject, null);
        }

        #endregion
    }
}
