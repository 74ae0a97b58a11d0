/*
 * Runs a TCP listener on SocketAsyncEventArgs. One args object loops over accepts, and each
 * accepted connection gets an RSSocketToken with its own receive and send args. Receives loop
 * through postReceive and processReceive, raising OnReceive for each chunk. PostSend keeps one
 * send in flight per token, queues the rest in m_sendList, and processSend drains that queue.
 * m_lock guards the token list, the queues and each token's Closed and OutSend flags; CloseSocket
 * is the only place a token is removed, so OnClose fires once per connection.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BelnoRel.Sockets
{
    /// <summary>
    /// TCP server with asynchronous accept, receive and send; each connection is one
    /// RSSocketToken, and results are reported through the On* events on socket threads.
    /// </summary>
    public class RSSocketServer
    {
        /// <summary>
        /// The current listener; accept loops compare their own listener with it and end when they
        /// no longer match.
        /// </summary>
        private Socket m_listener;
        private object m_lock = new object();
        /// <summary>
        /// Both collections change only under m_lock, and a token is in m_sendList exactly when it
        /// is in m_tokenList.
        /// </summary>
        private List<RSSocketToken> m_tokenList = new List<RSSocketToken>();
        private Dictionary<RSSocketToken, Queue<byte[]>> m_sendList = new Dictionary<RSSocketToken, Queue<byte[]>>();

        /// <summary>
        /// OnAccept is raised after the token is listed and before its first receive is armed, so a
        /// handler may already send on it or close it.
        /// </summary>
        [System.ComponentModel.Description("每次有客户端连接时触发")]
        public event EventHandler<RSSocketToken> OnAccept;
        [System.ComponentModel.Description("每次有异步接收消息需要处理时触发")]
        public event EventHandler<RSSocketToken> OnReceive;
        [System.ComponentModel.Description("每次连接关闭时触发")]
        public event EventHandler<RSSocketToken> OnClose;
        [System.ComponentModel.Description("服务内部发生异常时触发")]
        public event EventHandler<string> OnException;

        /// <summary>
        /// The address and port listened on; the any-address until Start binds.
        /// </summary>
        public IPEndPoint LocalEndPoint { get; private set; }

        /// <summary>
        /// Size of each connection's receive buffer.
        /// </summary>
        public int ReceiveBufferSize { get; set; }

        /// <summary>
        /// Connections open now.
        /// </summary>
        public int ClientCount
        {
            get
            {
                lock (m_lock)
                    return m_tokenList.Count;
            }
        }

        public RSSocketServer()
        {
            LocalEndPoint = new IPEndPoint(IPAddress.Any, 0);
            ReceiveBufferSize = 4096;
        }

        public void Start(string ip, int port, ProtocolType protocolType)
        {
            // A failed Parse, Bind or Listen throws before m_listener is set, so the field keeps
            // its previous value.
            IPEndPoint ep = new IPEndPoint(IPAddress.Parse(ip), port);
            Socket listener = new Socket(ep.AddressFamily, SocketType.Stream, protocolType);
            // ReuseAddress lets the port be bound again soon after a Stop.
            listener.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Bind(ep);
            listener.Listen(100);
            m_listener = listener;
            LocalEndPoint = (IPEndPoint)listener.LocalEndPoint;

            SocketAsyncEventArgs acceptEventArg = new SocketAsyncEventArgs();
            // UserToken records which listener this accept loop serves; after Stop or a new Start
            // the loop sees a mismatch and ends.
            acceptEventArg.UserToken = listener;
            acceptEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(onAcceptCompleted);
            postAccept(acceptEventArg);
        }

        /// <summary>
        /// Closes the listener and every connection.
        /// </summary>
        public void Stop()
        {
            // Clearing m_listener ends the accept loop, since postAccept and processAccept check
            // their listener against it.
            if (m_listener != null)
            {
                m_listener.Close();
                m_listener = null;
            }

            List<RSSocketToken> list;
            // The list is copied under the lock and closed outside it, because CloseSocket removes
            // entries from m_tokenList and runs OnClose.
            lock (m_lock)
                list = new List<RSSocketToken>(m_tokenList);
            foreach (RSSocketToken token in list)
                CloseSocket(token);
        }

        private void exception(string where, Exception ex)
        {
            OnException?.Invoke(this, where + ": " + ex.Message + "\r\n" + ex.StackTrace);
        }

        private void postAccept(SocketAsyncEventArgs e)
        {
            Socket listener = (Socket)e.UserToken;
            // Loops while AcceptAsync completes synchronously; a true return hands the next step
            // to onAcceptCompleted.
            while (listener == m_listener)
            {
                // Reset so that each accept creates a new socket instead of reusing the previous
                // one.
                e.AcceptSocket = null;
                try
                {
                    if (listener.AcceptAsync(e))
                        return;
                }
                catch (ObjectDisposedException)
                {
                    // Closing the listener in Stop can make AcceptAsync throw
                    // ObjectDisposedException, which ends this loop.
                    return;
                }
                processAccept(e);
            }
        }

        private void onAcceptCompleted(object sender, SocketAsyncEventArgs e)
        {
            processAccept(e);
            postAccept(e);
        }

        private void processAccept(SocketAsyncEventArgs e)
        {
            // Completions belonging to a listener that is no longer current are ignored.
            if (e.UserToken != m_listener)
                return;
            if (e.SocketError != SocketError.Success)
            {
                // After a failed accept, onAcceptCompleted still arms the next accept while the
                // listener is current.
                OnException?.Invoke(this, "Accept: " + e.SocketError.ToString());
                return;
            }

            RSSocketToken token = new RSSocketToken();
            token.Socket = e.AcceptSocket;
            token.RecvEventArg = new SocketAsyncEventArgs();
            // The buffer size is read at accept time, so a changed ReceiveBufferSize affects only
            // later connections.
            token.RecvEventArg.SetBuffer(new byte[ReceiveBufferSize], 0, ReceiveBufferSize);
            token.RecvEventArg.UserToken = token;
            token.RecvEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(onIOCompleted);
            token.SendEventArg = new SocketAsyncEventArgs();
            token.SendEventArg.UserToken = token;
            token.SendEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(onIOCompleted);
            // Listed before OnAccept runs, so PostSend inside the handler finds the token's queue.
            lock (m_lock)
            {
                m_tokenList.Add(token);
                m_sendList.Add(token, new Queue<byte[]>());
            }

            try
            {
                OnAccept?.Invoke(this, token);
            }
            catch (Exception ex)
            {
                exception("OnAccept", ex);
            }
            postReceive(token);
        }

        private void onIOCompleted(object sender, SocketAsyncEventArgs e)
        {
            // Both args of a token share this handler; LastOperation tells a send completion from
            // a receive completion.
            if (e.LastOperation == SocketAsyncOperation.Send)
            {
                processSend(e);
                return;
            }
            // The next receive is armed only if the connection is still open.
            if (processReceive(e))
                postReceive((RSSocketToken)e.UserToken);
        }

        /// <summary>
        /// Arms the next receive; synchronous completions are handled in this loop.
        /// </summary>
        private void postReceive(RSSocketToken token)
        {
            while (!token.Closed)
            {
                try
                {
                    if (token.Socket.ReceiveAsync(token.RecvEventArg))
                        return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                // A synchronous completion is handled in this loop rather than by recursion.
                if (!processReceive(token.RecvEventArg))
                    return;
            }
        }

        /// <summary>
        /// Returns true when the next receive is to be armed; zero bytes or an error closes the
        /// connection.
        /// </summary>
        private bool processReceive(SocketAsyncEventArgs e)
        {
            RSSocketToken token = (RSSocketToken)e.UserToken;
            if (token.Closed)
                return false;
            // Zero bytes with success means the peer closed its side.
            if (e.BytesTransferred <= 0 || e.SocketError != SocketError.Success)
            {
                CloseSocket(token);
                return false;
            }

            try
            {
                // The bytes remain in the token's receive buffer only until the next receive is
                // armed, because the same buffer is reused.
                OnReceive?.Invoke(this, token);
            }
            catch (Exception ex)
            {
                exception("OnReceive", ex);
            }
            // A handler that closed the token stops the receive loop.
            return !token.Closed;
        }

        /// <summary>
        /// Closes one connection; OnClose fires once for it.
        /// </summary>
        public void CloseSocket(RSSocketToken token)
        {
            // Closed is tested and set under the lock, so only the first of concurrent closes from
            // receive, send or Stop goes on.
            lock (m_lock)
            {
                if (token.Closed)
                    return;
                token.Closed = true;
                m_tokenList.Remove(token);
                m_sendList.Remove(token);
            }

            try
            {
                // Errors from Shutdown on a broken or disposed socket are ignored, so OnClose and
                // Dispose still run.
                token.Socket.Shutdown(SocketShutdown.Both);
            }
            catch (Exception)
            {
            }

            try
            {
                // The token has already left the lists here, so ClientCount no longer counts it
                // inside the handler.
                OnClose?.Invoke(this, token);
            }
            catch (Exception ex)
            {
                exception("OnClose", ex);
            }
            token.Dispose();
        }

        public bool PostSend(RSSocketToken token, string msg)
        {
            byte[] buffer = Encoding.UTF8.GetBytes(msg);
            return PostSend(token, buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Sends asynchronously; a send asked for while another is pending waits its turn.
        /// Returns false when the connection is closed.
        /// </summary>
        public bool PostSend(RSSocketToken token, byte[] buffer, int offset, int len)
        {
            // The bytes are copied, so the caller may reuse its buffer at once; e.g. offset 4 and
            // len 10 copy buffer[4] to buffer[13].
            byte[] data = new byte[len];
            Buffer.BlockCopy(buffer, offset, data, 0, len);
            lock (m_lock)
            {
                if (token.Closed)
                    return false;
                // While a send is in flight the data is queued, and processSend sends queued items
                // in order.
                if (token.OutSend)
                {
                    m_sendList[token].Enqueue(data);
                    return true;
                }
                // OutSend is set under the lock, but the send itself starts outside it.
                token.OutSend = true;
            }
            sendAsync(token, data);
            return true;
        }

        private void sendAsync(RSSocketToken token, byte[] data)
        {
            try
            {
                token.SendEventArg.SetBuffer(data, 0, data.Length);
                // A synchronous completion is processed here and may chain into the next queued
                // send.
                if (!token.Socket.SendAsync(token.SendEventArg))
                    processSend(token.SendEventArg);
            }
            catch (ObjectDisposedException)
            {
            }
        }

        private void processSend(SocketAsyncEventArgs e)
        {
            RSSocketToken token = (RSSocketToken)e.UserToken;
            // A failed send closes the connection, and its queued data goes with the token's
            // entry.
            if (e.SocketError != SocketError.Success)
            {
                CloseSocket(token);
                return;
            }

            byte[] next = null;
            lock (m_lock)
            {
                // A token closed meanwhile has no entry in m_sendList, so this test must come
                // before the lookup.
                if (token.Closed)
                    return;
                // Either the next item is taken and OutSend stays true, or OutSend is cleared so
                // the next PostSend sends directly.
                if (m_sendList[token].Count > 0)
                    next = m_sendList[token].Dequeue();
                else
                    token.OutSend = false;
            }
            if (next != null)
                sendAsync(token, next);
        }
    }
}
