/*
 * Relays framed TCP traffic between client programs and DTU devices, and mirrors that traffic to
 * log listeners. Three socket servers run side by side: clients (default port 6020), DTUs (default
 * port 6030) and log listeners (fixed port 6040). A DTU joins by sending a REG frame carrying its
 * 12-byte id. A client frame naming that id is forwarded to the DTU, and the client's token is
 * stored on the DTU entry so that later DTU frames go back to it. Connection entries live in two
 * dictionaries, each guarded by its own lock object. An OutOperate flag on each entry acts as a
 * per-connection hold: the lock helpers take it, the unlock helpers clear it and raise the close
 * event for an entry marked Closing.
 */
using BelnoRel;
using BelnoRel.Sockets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DTUSystem.Server
{
    public class CDTUService
    {
        /// <summary>
        /// Both lock objects are static, so every instance of the service shares them. lockDTU
        /// guards m_dtuList and the OutOperate and Closing fields of DTU entries; lockClient does
        /// the same for client entries.
        /// </summary>
        private static object lockDTU = new object();
        private static object lockClient = new object();
        private RSSocketServer m_clientServer;
        private RSSocketServer m_dtuServer;
        private RSSocketServer m_dtuLogServer;
        /// <summary>
        /// Keyed by a 12-byte id with RSByteArrayComparer, so a freshly copied id array finds the
        /// entry by content rather than by reference.
        /// </summary>
        private Dictionary<byte[], CSocketInfo> m_dtuList;
        /// <summary>
        /// A client entry is added on that token's first receive, before the frame is validated.
        /// </summary>
        private Dictionary<RSSocketToken, CSocketInfo> m_clientList;
        /// <summary>
        /// Log listener tokens. Each token's UserObject is its list of id filters, and an empty
        /// list means all ids. Access is synchronized on this list object itself.
        /// </summary>
        private List<RSSocketToken> m_dtuLogList;

        public string ClientIP;

        public int ClientPort;

        public string DeviceIP;

        public int DevicePort;

        public int BufferSize;

        /// <summary>
        /// Receive counters for each side; Start resets both to zero.
        /// </summary>
        public int DeviceIO;

        public int ClientIO;

        /// <summary>
        /// Frame overhead is dlen + KEYSIZE + 4 = dlen + 20 bytes: a '~' at 0, bytes 1–4, the id at
        /// 5–16, a big-endian data length at 17–18, the data from 19, and a closing '~' at 19 +
        /// dlen.
        /// </summary>
        public const int KEYSIZE = 16;
        public event CDCEventComm OnEvent;

        public event CEventException OnException;

        /// <summary>
        /// Counts registered entries. GetClientServerCount counts open connections, so a client
        /// that connected but never sent data appears only in the latter.
        /// </summary>
        public int GetClientCount()
        {
            return m_clientList.Count;
        }

        public int GetDeviceCount()
        {
            return m_dtuList.Count;
        }

        public int GetClientServerCount()
        {
            return m_clientServer.ClientCount;
        }

        public int GetDeviceServerCount()
        {
            return m_dtuServer.ClientCount;
        }

        /// <summary>
        /// Appends a snapshot of the entries, taken under the lock, to the caller's list without
        /// clearing it first.
        /// </summary>
        public void LoadDeviceList(List<CSocketInfo> list)
        {
            lock(lockDTU)
            {
                foreach (KeyValuePair<byte[], CSocketInfo> item in m_dtuList)
                {
                    list.Add(item.Value);
                }
            }
        }

        public void LoadClientList(List<CSocketInfo> list)
        {
            lock(lockClient)
            {
                foreach (KeyValuePair<RSSocketToken, CSocketInfo> item in m_clientList)
                {
                    list.Add(item.Value);
                }
            }
        }

        /// <summary>
        /// Both the client and DTU servers report accepts through the same onAccept handler. The
        /// log server gets its own accept, receive and close handlers.
        /// </summary>
        public CDTUService()
        {
            m_clientServer = new RSSocketServer();
            m_dtuServer = new RSSocketServer();
            m_dtuLogServer = new RSSocketServer();
            m_dtuList = new Dictionary<byte[], CSocketInfo>(new RSByteArrayComparer());
            m_clientList = new Dictionary<RSSocketToken, CSocketInfo>();
            m_dtuLogList = new List<RSSocketToken>();
            m_clientServer.OnAccept += onAccept;
            m_clientServer.OnClose += onClientClose;
            m_clientServer.OnReceive += onClientReceive;
            m_clientServer.OnException += onClientException;
            m_dtuServer.OnAccept += onAccept;
            m_dtuServer.OnClose += onDTUClose;
            m_dtuServer.OnReceive += onDTUReceive;
            m_dtuServer.OnException += onDTUException;
            m_dtuLogServer.OnReceive += onDTULogReceive;
            m_dtuLogServer.OnAccept += onDTULogAccept;
            m_dtuLogServer.OnClose += onDTULogClose;
            // Both default addresses come from the client server's local endpoint. The public
            // fields can be changed before Start.
            ClientIP = m_clientServer.LocalEndPoint.Address.ToString();
            ClientPort = 6020;
            DeviceIP = m_clientServer.LocalEndPoint.Address.ToString();
            DevicePort = 6030;
            BufferSize = 2048;
        }

        /// <summary>
        /// The lists are cleared and the buffer size applied before the servers start, so the first
        /// receives use the configured size. The log server binds to DeviceIP on port 6040.
        /// </summary>
        public void Start()
        {
            m_clientList.Clear();
            m_dtuList.Clear();
            m_clientServer.ReceiveBufferSize = BufferSize;
            m_dtuServer.ReceiveBufferSize = BufferSize;
            DeviceIO = 0;
            ClientIO = 0;
            m_clientServer.Start(ClientIP, ClientPort, ProtocolType.Tcp);
            m_dtuServer.Start(DeviceIP, DevicePort, ProtocolType.Tcp);
            m_dtuLogServer.Start(DeviceIP, 6040, ProtocolType.Tcp);
        }

        /// <summary>
        /// The servers stop before the lists are cleared. Clearing removes entries directly,
        /// without going through the unlock helpers that raise close events.
        /// </summary>
        public void Stop()
        {
            m_clientServer.Stop();
            m_dtuServer.Stop();
            m_dtuLogServer.Stop();
            m_clientList.Clear();
            m_dtuList.Clear();
            m_dtuLogList.Clear();
        }

        /// <summary>
        /// A new log listener starts with an empty filter list, so it receives the traffic of every
        /// DTU.
        /// </summary>
        private void onDTULogAccept(object obj, RSSocketToken token)
        {
            token.UserObject = new List<string>();
            lock (m_dtuLogList)
                m_dtuLogList.Add(token);
        }

        /// <summary>
        /// A command looks like "DTULOG:&lt;id&gt;" or "DTULOG:ALL", in any letter case, since the
        /// text is uppercased first. "ALL" clears the filters back to everything; an id adds one
        /// filter.
        /// </summary>
        private void onDTULogReceive(object obj, RSSocketToken token)
        {
            try
            {
                string text = Encoding.UTF8.GetString(token.RecvEventArg.Buffer, 0, token.RecvEventArg.BytesTransferred);
                text = text.ToUpper();
                var index = text.IndexOf("DTULOG:");
                if (index < 0)
                    return;
                var ids = (List<string>)token.UserObject;
                string filter = text.Substring(index + 7, text.Length - index - 7);
                // Filters change under the list's lock, as receive threads read them there.
                if (filter == "ALL")
                {
                    lock (m_dtuLogList)
                        ids.Clear();
                    return;
                }
                // Ids are padded to 24 characters, the hex width of 12 bytes. For example, "1A2B"
                // becomes twenty zeros followed by "1A2B", so a short id can equal the full hex
                // string built in outDTULog.
                filter = filter.PadLeft(24, '0');
                // A filter already present is not added twice.
                if (ids.IndexOf(filter) >= 0)
                    return;
                lock (m_dtuLogList)
                    ids.Add(filter);
            }
            catch (Exception ex)
            {
                OnException?.Invoke(this, "OnDTULogReceive: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes the closed listener's token so that no more log lines are posted to it.
        /// </summary>
        private void onDTULogClose(object obj, RSSocketToken token)
        {
            try
            {
                lock (m_dtuLogList)
                {
                    foreach (var logToken in m_dtuLogList)
                    {
                        if (logToken == token)
                        {
                            // Returning straight after Remove matters: advancing the foreach
                            // enumerator after the list has changed would throw.
                            m_dtuLogList.Remove(logToken);
                            return;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                OnException?.Invoke(this, "onDTULogClose: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Builds a timestamped hex dump of the token's latest receive and posts it to the matching
        /// listeners. Client-side traffic is labelled Tx and DTU-side traffic Rx.
        /// </summary>
        private void outDTULog(RSSocketToken dtuToken, bool tx)
        {
            void postLog(RSSocketToken logToken)
            {
                string log = string.Format("DTU Log{0} {1}: {2}", DateTime.Now.ToString("[HH:mm:ss]"), tx ? "Tx" : "Rx",
                        RSTools.ByteArrayToHexStr(dtuToken.RecvEventArg.Buffer, 0, dtuToken.RecvEventArg.BytesTransferred, true));
                m_dtuLogServer.PostSend(logToken, log);
            }

            // Quick exit when nobody listens, checked before taking the lock.
            if (m_dtuLogList.Count == 0)
                return;
            bool allFilter = false;
            var psi = (CSocketInfo)dtuToken.UserObject;
            // The id comes from the connection's KeyInfo. For a client that is the target id
            // copied in by its own checkInfo; for a DTU it is the id it registered with.
            var id = RSTools.ByteArrayToHexStr(psi.KeyInfo, 0, psi.KeyInfo.Length, false);
            lock (m_dtuLogList)
            {
                foreach (var logToken in m_dtuLogList)
                {
                    allFilter = false;
                    // A null or empty filter list means the listener gets every line.
                    if (logToken.UserObject == null)
                        allFilter = true;
                    var filter = (List<string>)logToken.UserObject;
                    if (filter.Count <= 0)
                        allFilter = true;
                    if (allFilter)
                    {
                        postLog(logToken);
                        continue;
                    }
                    // Posts once if any filter equals the id, then stops scanning that listener's
                    // filters.
                    foreach (var i in filter)
                    {
                        if (i != id)
                            continue;
                        postLog(logToken);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Removes the connection from the list and closes it, also while another thread holds
        /// it; that thread's release then reports the close.
        /// </summary>
        public void ShutdownDevice(CSocketInfo psi)
        {
            CSocketInfo held = lockDTUSocketInfo(psi.KeyInfo, true, psi);
            if (held != null)
                unlockDTUSocketInfo(held);
            m_dtuServer.CloseSocket(psi.Token);
        }

        /// <summary>
        /// Same close path as ShutdownDevice, without an owner check: the entry is removed and
        /// marked Closing even while another thread holds it.
        /// </summary>
        public void ShutdownClient(CSocketInfo psi)
        {
            CSocketInfo held = lockClientSocketInfo(psi.Token, true);
            if (held != null)
                unlockClientSocketInfo(held);
            m_clientServer.CloseSocket(psi.Token);
        }

        /// <summary>
        /// Closes DTUs whose SessionTime is more than ten minutes old. SessionTime is refreshed by
        /// a REG frame and each time a client addresses the DTU.
        /// </summary>
        public void CheckConnection()
        {
            List<CSocketInfo> idle = new List<CSocketInfo>();
            lock (lockDTU)
            {
                foreach (KeyValuePair<byte[], CSocketInfo> item in m_dtuList)
                {
                    if ((DateTime.Now - item.Value.SessionTime).TotalMinutes > 10.0)
                    {
                        idle.Add(item.Value);
                    }
                }
            }
            // Shutdowns run after the enumeration ends, because ShutdownDevice removes entries
            // from m_dtuList, which would invalidate the running enumerator.
            foreach (CSocketInfo psi in idle)
            {
                ShutdownDevice(psi);
            }
        }

        private void onClientException(object obj, string error)
        {
            OnException?.Invoke(this, "Client " + error);
        }

        private void onDTUException(object obj, string error)
        {
            OnException?.Invoke(this, "DTU " + error);
        }

        /// <summary>
        /// Returns the entry with its hold taken. It returns null when the token is null or
        /// unknown, or when the entry is already held.
        /// </summary>
        private CSocketInfo lockClientSocketInfo(RSSocketToken token, bool bdel = false)
        {
            if (token == null)
            {
                return null;
            }
            CSocketInfo value = null;
            lock (lockClient)
            {
                if (m_clientList.TryGetValue(token, out value))
                {
                    // Removal and the Closing mark happen even when the hold cannot be taken; the
                    // current holder's later unlock then raises the close event.
                    if (bdel)
                    {
                        value.Closing = true;
                        m_clientList.Remove(token);
                    }
                    if (value.OutOperate == 0)
                    {
                        value.OutOperate = 1;
                    }
                    else
                    {
                        value = null;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// The hold is cleared under the lock, but the close event is raised outside it, so
        /// handlers run without lockClient held.
        /// </summary>
        private void unlockClientSocketInfo(CSocketInfo psi)
        {
            lock (lockClient)
            {
                psi.OutOperate = 0;
            }
            if (psi.Closing)
            {
                OnEvent?.Invoke(this, CEnumEvent.sfCloseClient, psi, null, 0, 0);
            }
        }

        /// <summary>
        /// With an owner given, only that entry is taken: a DTU that registered again under the
        /// same id is left alone.
        /// </summary>
        private CSocketInfo lockDTUSocketInfo(byte[] key, bool bdel = false, CSocketInfo owner = null)
        {
            if (key == null)
            {
                return null;
            }
            CSocketInfo value = null;
            lock (lockDTU)
            {
                if (m_dtuList.TryGetValue(key, out value))
                {
                    if (owner != null && value != owner)
                        return null;
                    // Same rule as for clients: removal and the Closing mark happen even if the
                    // entry is held and null is returned.
                    if (bdel)
                    {
                        value.Closing = true;
                        m_dtuList.Remove(key);
                    }
                    if (value.OutOperate == 0)
                    {
                        value.OutOperate = 1;
                    }
                    else
                    {
                        value = null;
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Counterpart of lockDTUSocketInfo. A DTU entry removed while held is reported as closed
        /// here by whichever thread releases it.
        /// </summary>
        private void unlockDTUSocketInfo(CSocketInfo psi)
        {
            lock (lockDTU)
            {
                psi.OutOperate = 0;
            }
            if (psi.Closing)
            {
                OnEvent?.Invoke(this, CEnumEvent.sfCloseDevice, psi, null, 0, 0);
            }
        }

        /// <summary>
        /// Raised with the token as sender and no entry, for both client and DTU connections.
        /// </summary>
        private void onAccept(object obj, RSSocketToken token)
        {
            OnEvent?.Invoke(token, CEnumEvent.sfAcceptSocket, null, null, 0, 0);
        }

        /// <summary>
        /// The close event is raised only when this call obtains the hold. Otherwise the holder's
        /// release reports it, because the entry is already marked Closing.
        /// </summary>
        private void onClientClose(object sender, RSSocketToken token)
        {
            OnEvent?.Invoke(token, CEnumEvent.sfCloseSocket, null, null, 0, 0);
            CSocketInfo psi = null;
            try
            {
                psi = lockClientSocketInfo(token, true);
                if (psi == null)
                {
                    return;
                }
                unlockClientSocketInfo(psi);
            }
            catch (Exception ex)
            {
               OnException?.Invoke(this, "OnClientClose: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Validates the client frame, finds the DTU named by bytes 5–16, and forwards the received
        /// bytes to it. If the DTU is unknown or held, a short "No Online" or "No Busy" reply frame
        /// is sent back instead.
        /// </summary>
        private void onClientReceive(object obj, RSSocketToken token)
        {
            // Interlocked is used because receives for different clients can run on separate
            // threads.
            Interlocked.Increment(ref ClientIO);
            CSocketInfo pclient = null;
            CSocketInfo pdtu = null;
            bool busy = false;
            int dlen = 0;
            byte[] msg = token.RecvEventArg.Buffer;
            int msgLen = token.RecvEventArg.BytesTransferred;
            // Creates the client entry on first use. A frame is accepted only when its length is
            // between 20 and BufferSize − 20 (20–2028 with the default 2048) and the trailing '~'
            // sits inside the received bytes. An invalid frame closes the client.
            bool checkInfo()
            {
                if (token.UserObject == null)
                {
                    CSocketInfo ci = new CSocketInfo(BufferSize);
                    token.UserObject = ci;
                    ci.RemoteEndPoint = token.Socket.RemoteEndPoint;
                    ci.Token = token;
                    lock(lockClient)
                    {
                        m_clientList.Add(token, ci);
                    }
                }
                if (msgLen <= BufferSize - 20 && msgLen >= 20)
                {
                    // Big-endian length. For example, bytes 0x01 and 0x2C give 300, so the frame
                    // needs at least 320 bytes, with '~' at index 319.
                    dlen = msg[17] * 256 + msg[18];
                    if (msg[0] == '~' && dlen + KEYSIZE + 4 <= msgLen && msg[19 + dlen] == '~')
                    {
                        var psi = (CSocketInfo)token.UserObject;
                        Buffer.BlockCopy(msg, 5, psi.KeyInfo, 0, 12);
                        return true;
                    }
                }
                // Removes and closes the client. If another thread holds the entry, that thread's
                // release raises sfCloseClient.
                pclient = lockClientSocketInfo(token, true);
                m_clientServer.CloseSocket(token);
                if (pclient == null)
                {
                    return false;
                }
                unlockClientSocketInfo(pclient);
                return false;
            }
            try
            {
                OnEvent?.Invoke(token, CEnumEvent.sfClientChannel, null, msg, 0, msgLen);
                if (!checkInfo())
                {
                    return;
                }
                outDTULog(token, true);
                // The client's hold is taken before the DTU's, and every branch below releases it.
                pclient = lockClientSocketInfo(token, false);
                if (pclient == null)
                {
                    return;
                }
                byte[] did = new byte[12];
                // The target id is copied into a new array so it can be used as a dictionary key.
                Buffer.BlockCopy(msg, 5, did, 0, 12);
                lock (lockDTU)
                {
                    if (m_dtuList.TryGetValue(did, out pdtu))
                    {
                        if (pdtu.OutOperate == 0)
                        {
                            pdtu.OutOperate = 1;
                        }
                        else
                        {
                            // Held by another thread, which alone releases it.
                            busy = true;
                        }
                    }
                }
                if (pdtu == null || busy)
                {
                    if (pdtu == null)
                    {
                        // Reply frame: 9 data bytes at 19–27, '~' at 28, 29 bytes in total (9 +
                        // 20). The "No Busy" reply is 7 + 20 = 27 bytes.
                        byte[] noOnline = new byte[30];
                        noOnline[0] = (byte)'~';
                        Buffer.BlockCopy(did, 0, noOnline, 5, 12);
                        noOnline[17] = 0;
                        noOnline[18] = 9;
                        Buffer.BlockCopy(Encoding.UTF8.GetBytes("No Online"), 0, noOnline, 19, 9);
                        noOnline[28] = (byte)'~';
                        m_clientServer.PostSend(pclient.Token, noOnline, 0, 29);
                        unlockClientSocketInfo(pclient);
                    }
                    else
                    {
                        byte[] noBusy = new byte[30];
                        noBusy[0] = (byte)'~';
                        Buffer.BlockCopy(did, 0, noBusy, 5, 12);
                        noBusy[17] = 0;
                        noBusy[18] = 7;
                        Buffer.BlockCopy(Encoding.UTF8.GetBytes("No Busy"), 0, noBusy, 19, 7);
                        noBusy[26] = (byte)'~';
                        m_clientServer.PostSend(pclient.Token, noBusy, 0, 27);
                        unlockClientSocketInfo(pclient);
                    }
                }
                else
                {
                    // Recording the client token on the DTU entry is how the DTU's later answers
                    // find this client.
                    pdtu.TokenClient = pclient.Token;
                    pdtu.SessionTime = DateTime.Now;
                    unlockClientSocketInfo(pclient);
                    OnEvent?.Invoke(this, CEnumEvent.sfClientAsk, pdtu, msg, 19, dlen);
                    // Released before the send, so that a DTU answering at once is not refused.
                    unlockDTUSocketInfo(pdtu);
                    // All msgLen received bytes are forwarded unchanged, header included.
                    m_dtuServer.PostSend(pdtu.Token, msg, 0, msgLen);
                }
            }
            catch (Exception ex)
            {
                OnException?.Invoke(this, "OnClientReceive: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// A token that never got an entry, because it closed before its first receive, has nothing
        /// to remove.
        /// </summary>
        private void onDTUClose(object obj, RSSocketToken token)
        {
            OnEvent?.Invoke(token, CEnumEvent.sfCloseSocket, null, null, 0, 0);
            if (token.UserObject == null)
            {
                return;
            }
            CSocketInfo psi = null;
            try
            {
                // The closing token's own entry is passed as owner. If the same id has since
                // registered on a new connection, that newer entry stays in the list.
                psi = lockDTUSocketInfo(((CSocketInfo)token.UserObject).KeyInfo, true, (CSocketInfo)token.UserObject);
                if (psi == null)
                {
                    return;
                }
                unlockDTUSocketInfo(psi);
            }
            catch (Exception ex)
            {
                OnException?.Invoke(this, "OnDTUClose: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Checks that one complete frame starts at src[0]. For example, a REG frame has dlen 3 and
        /// needs len ≥ 23, with '~' at index 22. Extra bytes after the frame are allowed.
        /// </summary>
        private bool checkFrame(byte[] src, int len)
        {
            if (len < 20)
                return false;
            if (src[0] != '~')
                return false;
            int dlen = src[17] * 256 + src[18];
            if (dlen + KEYSIZE + 4 > len)
                return false;
            if (src[19 + dlen] != '~')
                return false;
            return true;
        }

        /// <summary>
        /// Reassembles DTU frames that arrive split across receives, registers a DTU on its first
        /// frame, and then handles each complete frame in the buffer. REG frames get a "REG OK"
        /// reply; other frames go to the client recorded on the DTU entry.
        /// </summary>
        private void onDTUReceive(object obj, RSSocketToken token)
        {
            CSocketInfo pclient = null;
            byte[] did;
            CSocketInfo pdtu = null;
            int dlen = 0;
            int frameLen = 0;
            byte[] msg = token.RecvEventArg.Buffer;
            int msgLen = token.RecvEventArg.BytesTransferred;

            // Receives longer than BufferSize − 20 are dropped without touching the partial
            // buffer.
            bool checkInfo()
            {
                if (msgLen > BufferSize - 20)
                    return false;
                if(token.UserObject != null)
                {
                    CSocketInfo psi = (CSocketInfo)token.UserObject;
                    // A receive that is itself a complete frame discards any earlier partial data.
                    if (checkFrame(msg, msgLen))
                    {
                        psi.MsgLen = 0;
                        return true;
                    }
                    // The partial buffer is reset when appending would reach BufferSize, so a
                    // stream that never forms a frame cannot grow past the buffer.
                    if(psi.MsgLen + msgLen >= BufferSize)
                    {
                        psi.MsgLen = 0;
                        return false;
                    }
                    Buffer.BlockCopy(msg, 0, psi.Msg, psi.MsgLen, msgLen);
                    psi.MsgLen += msgLen;
                    // From here on, msg points at the accumulated buffer rather than the socket
                    // buffer.
                    msg = psi.Msg;
                    msgLen = psi.MsgLen;
                    if (checkFrame(msg, msgLen))
                        return true;
                    return false;
                }
                // The first receive on a token must carry "REG" at data offset 19. Otherwise the
                // connection is closed and reported as a closed device.
                pdtu = new CSocketInfo(BufferSize);
                pdtu.RemoteEndPoint = token.Socket.RemoteEndPoint;
                pdtu.Token = token;
                pdtu.LogTime = DateTime.Now;
                token.UserObject = pdtu;
                if (msg[19] == 'R' && msg[20] == 'E' && msg[21] == 'G')
                {
                    did = new byte[12];
                    Buffer.BlockCopy(msg, 5, did, 0, 12);
                    Buffer.BlockCopy(did, 0, pdtu.KeyInfo, 0, 12);
                    CSocketInfo oldDTU = null;
                    lock (lockDTU)
                    {
                        // A second registration of an id replaces the first. The old socket is
                        // closed, and its close is raised here only if no other thread holds the
                        // old entry.
                        if (m_dtuList.TryGetValue(did, out oldDTU))
                        {
                            m_dtuList.Remove(did);
                            m_dtuServer.CloseSocket(oldDTU.Token);
                            oldDTU.Closing = true;
                            if (oldDTU.OutOperate == 0)
                            {
                                oldDTU.OutOperate = 1;
                            }
                            else
                            {
                                oldDTU = null;
                            }
                        }
                        m_dtuList.Add(did, pdtu);
                    }
                    if (oldDTU != null)
                    {
                        OnEvent?.Invoke(this, CEnumEvent.sfCloseDevice, oldDTU, null, 0, 0);
                    }
                    return true;
                }
                m_dtuServer.CloseSocket(token);
                OnEvent?.Invoke(this, CEnumEvent.sfCloseDevice, pdtu, null, 0, 0);
                return false;
            }
            // DeviceIO is incremented under lockDTU, unlike ClientIO, which uses Interlocked.
            lock (lockDTU)
            {
                DeviceIO++;
            }
            try
            {
                OnEvent?.Invoke(token, CEnumEvent.sfDeviceChannel, null, msg, 0, msgLen);
                if (!checkInfo())
                {
                    return;
                }
                outDTULog(token, false);
                // Handles one frame per pass. For example, 49 bytes made of a 23-byte REG frame
                // and a 26-byte frame are handled in two passes: the first leaves 26 bytes, and
                // the second consumes them.
                do
                {
                    dlen = msg[17] * 256 + msg[18];
                    frameLen = dlen + KEYSIZE + 4;
                    did = new byte[12];
                    Buffer.BlockCopy(msg, 5, did, 0, 12);
                    // The entry is looked up by the id inside the frame, not from the token. Null
                    // (unknown id or held entry) ends processing of the whole buffer.
                    pdtu = lockDTUSocketInfo(did);
                    if (pdtu == null)
                    {
                        return;
                    }
                    pdtu.ResponseTime = DateTime.Now;
                    // Only a REG frame with exactly 3 data bytes refreshes SessionTime and gets
                    // the 26-byte "REG OK" reply.
                    if (dlen == 3 && msg[19] == 'R' && msg[20] == 'E' && msg[21] == 'G')
                    {
                        pdtu.SessionTime = DateTime.Now;
                        OnEvent?.Invoke(this, CEnumEvent.sfDeviceAsk, pdtu, msg, 19, dlen);
                        byte[] okMsg = new byte[30];
                        okMsg[0] = (byte)'~';
                        Buffer.BlockCopy(did, 0, okMsg, 5, 12);
                        okMsg[17] = 0;
                        okMsg[18] = 6;
                        Buffer.BlockCopy(Encoding.UTF8.GetBytes("REG OK"), 0, okMsg, 19, 6);
                        okMsg[25] = (byte)'~';
                        m_dtuServer.PostSend(pdtu.Token, okMsg, 0, 26);
                        unlockDTUSocketInfo(pdtu);
                        OnEvent?.Invoke(this, CEnumEvent.sfDeviceRespon, pdtu, okMsg, 19, 6);
                    }
                    else
                    {
                        // If no client is recorded, or the client is held, the frame is dropped
                        // without a reply.
                        pclient = lockClientSocketInfo(pdtu.TokenClient);
                        if (pclient == null)
                        {
                            unlockDTUSocketInfo(pdtu);
                        }
                        else
                        {
                            unlockDTUSocketInfo(pdtu);
                            OnEvent?.Invoke(this, CEnumEvent.sfDeviceRespon, pdtu, msg, 19, dlen);
                            unlockClientSocketInfo(pclient);
                            m_clientServer.PostSend(pclient.Token, msg, 0, frameLen);
                        }
                    }
                    // The whole buffer was used, so no partial data is kept.
                    if (frameLen >= msgLen)
                    {
                        pdtu.MsgLen = 0;
                        return;
                    }
                    msgLen = msgLen - frameLen;
                    // Leftover bytes are moved to the start of the entry's Msg, where a later
                    // receive can complete them if they do not yet form a frame.
                    msg = msg.Skip(frameLen).Take(msgLen).ToArray();
                    pdtu.MsgLen = msgLen;
                    Array.Clear(pdtu.Msg, 0, pdtu.Msg.Length);
                    Buffer.BlockCopy(msg, 0, pdtu.Msg, 0, msgLen);
                } while (checkFrame(msg, msgLen));
            }
            catch (Exception ex)
            {
                OnException?.Invoke(this, "OnDTUReceive: " + ex.Message + "\r\n" + ex.StackTrace);
            }
        }

        /// <summary>
        /// dst must hold at least dataLen + 20 bytes and did at least 12; bytes 1–4 of dst are left
        /// untouched. Returns the frame length, for example 320 for 300 data bytes.
        /// </summary>
        public static int FillFrame(byte[] dst, byte[] did, byte[] data, int dataOffset, int dataLen)
        {
            dst[0] = (byte)'~';
            Buffer.BlockCopy(did, 0, dst, 5, 12);
            // The length is written big-endian: 300 gives 1 and 44.
            dst[17] = (byte)(dataLen / 256);
            dst[18] = (byte)(dataLen % 256);
            Buffer.BlockCopy(data, dataOffset, dst, 19, dataLen);
            // KEYSIZE + dataLen + 3 equals 19 + dataLen, the byte just after the data.
            dst[KEYSIZE+dataLen+3] = (byte)'~';
            return KEYSIZE + dataLen + 4;
        }

        /// <summary>
        /// The id is given as hex. The data is hex when bhex is true, and UTF-8 text otherwise.
        /// </summary>
        public static byte[] GetFrame(string did, string strData, bool bhex = true, bool bfactory = false)
        {
            byte[] byid = RSTools.HexStrToByteArray(did);
            byte[] data;
            if (bhex)
                data = RSTools.HexStrToByteArray(strData);
            else
                data = Encoding.UTF8.GetBytes(strData);
            // The array is sized exactly, so the frame fills it completely.
            byte[] frame = new byte[data.Length + 20];
            FillFrame(frame, byid, data, 0, data.Length);
            // Bytes 1 and 2 are set after FillFrame, which does not touch them; byte 2 is set only
            // when bfactory is true.
            frame[1] = 1;
            if (bfactory)
                frame[2] = 1;
            return frame;
        }
    }
}
