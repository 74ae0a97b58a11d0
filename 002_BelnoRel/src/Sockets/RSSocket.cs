/*
 * Extends a socket with asynchronous connect, send and receive through three reusable
 * event-argument objects, whose completions all enter onIOCompletedEvent and are routed to a
 * handler for each operation. After a connect, and after the first datagram send, a receive loop
 * re-posts itself. Each block that loop gets is copied into m_recvData, signals m_eventRecv and
 * raises OnReceive or OnReceiveFrom. WaitForData either takes that copied block or reads the
 * socket's buffered bytes directly, depending on whether PostConnect switched the socket to
 * asynchronous receiving. A flag allows only one posted send at a time.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace BelnoRel.Sockets
{
    public class RSSocket : Socket
    {
        /// <summary>
        /// Set by Stop and cleared when a timed WaitForData starts; only its polling loop checks
        /// it.
        /// </summary>
        private bool m_stop = false;
        private SocketAsyncEventArgs m_connectEventArg = null;
        private SocketAsyncEventArgs m_sendEventArg = null;
        private SocketAsyncEventArgs m_recvEventArg = null;

        /// <summary>
        /// True from the moment a send is posted until its completion is handled, so PostSend and
        /// PostSendTo refuse a second send that would reuse the shared argument object while it is
        /// still in flight.
        /// </summary>
        private bool m_outSend = false;
        private bool m_closed = false;
        /// <summary>
        /// Set by PostConnect and cleared by Close and Dispose. It decides whether WaitForData
        /// takes the block the receive loop copied or reads buffered bytes itself.
        /// </summary>
        private bool m_asyncRecv = false;
        private bool m_sendToRetried = false;
        /// <summary>
        /// Holds only the latest received block: a second block that arrives before WaitForData
        /// reads replaces the first.
        /// </summary>
        private byte[] m_recvData = new byte[0];

        /// <summary>
        /// Runs on the completing I/O thread for operations that finished asynchronously. When an
        /// ...Async call returns false, no Completed event is raised, so the callers invoke the
        /// matching handler themselves.
        /// </summary>
        private void onIOCompletedEvent(object sender, SocketAsyncEventArgs e)
        {
            switch (e.LastOperation)
            {
                case SocketAsyncOperation.Receive:
                    processReceive(e);
                    break;
                case SocketAsyncOperation.Send:
                    processSend(e);
                    break;
                case SocketAsyncOperation.ReceiveFrom:
                    processReceiveFrom(e);
                    break;
                case SocketAsyncOperation.SendTo:
                    processSendTo(e);
                    break;
                case SocketAsyncOperation.Connect:
                    processConnect(e);
                    break;
                case SocketAsyncOperation.Disconnect:
                    processConnect(e);
                    break;
                default:
                    throw new ArgumentException("The last operation completed on the socket was not a receive or send");
            }
        }

        /// <summary>
        /// OnConnect is raised whatever the outcome, so subscribers must check e.SocketError; only
        /// a success starts the receive loop on the shared receive arguments.
        /// </summary>
        private void processConnect(SocketAsyncEventArgs e)
        {
            if (e.SocketError == SocketError.Success)
            {

                this.OnConnect?.Invoke(this, e);

                if (!this.ReceiveAsync(m_recvEventArg))
                    processReceive(m_recvEventArg);

            }
            else
            {
                this.OnConnect?.Invoke(this, e);
            }
        }
        private bool processSend(SocketAsyncEventArgs e)
        {
            // Cleared before the result is checked, so the send gate is freed whether the send
            // succeeded or failed.
            m_outSend = false;
            if (e.SocketError == SocketError.Success)
            {
                return true;
            }
            else
            {
                this.OnDisconnect?.Invoke(this, e);
                Close();
            }
            return false;
        }
        private void processReceive(SocketAsyncEventArgs e)
        {
            // Zero bytes reported with success means the peer closed the connection, which falls
            // through to the disconnect branch below.
            if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
            {
                // Signals WaitForData with a copy of the bytes, as the next receive reuses the
                // buffer and Mono clears its byte count when it starts.
                m_recvData = e.Buffer.Take(e.BytesTransferred).ToArray();
                m_eventRecv.Set();
                // Handlers must take what they need from e.Buffer before returning, because the
                // next receive reuses that buffer.
                this.OnReceive?.Invoke(this, e);

                // Not re-posted once Close has run; a receive that completes at once is handled by
                // calling this method again directly.
                if (!this.m_closed && !this.ReceiveAsync(e))
                    processReceive(e);

            }
            else if (e.SocketError != SocketError.OperationAborted)
            {
                this.OnDisconnect?.Invoke(this, e);
                Close();
            }

        }
        /// <summary>
        /// After the first successful datagram send, starts the receive-from loop unless it is
        /// already running. A failed send is retried once, unless the socket was closed, with a
        /// new argument object that replaces the shared one; a second failure ends the send.
        /// </summary>
        private bool processSendTo(SocketAsyncEventArgs e)
        {
            if (e.SocketError == SocketError.Success)
            {
                m_outSend = false;
                m_sendToRetried = false;
                // Once the shared receive arguments have been used for ReceiveFrom, later
                // successful sends do not post a second receive on them.
                if (m_recvEventArg.LastOperation != SocketAsyncOperation.ReceiveFrom)
                    if (!this.ReceiveFromAsync(m_recvEventArg))
                        processReceiveFrom(m_recvEventArg);
                return true;
            }
            else if (!m_sendToRetried && !m_closed && e.SocketError != SocketError.OperationAborted)
            {
                m_sendToRetried = true;
                // The replacement also becomes m_sendEventArg, so later PostSendTo calls use it,
                // while the failed object is disposed here. Example: a first failure sets the
                // retry flag and resends the same buffer range to the same endpoint. Success then
                // clears the flag, while a second failure falls through and returns false.
                SocketAsyncEventArgs se = new SocketAsyncEventArgs();
                se.Completed += new EventHandler<SocketAsyncEventArgs>(onIOCompletedEvent);
                se.UserToken = this;
                se.SetBuffer(e.Buffer, e.Offset, e.Count);
                se.RemoteEndPoint = e.RemoteEndPoint;
                m_sendEventArg = se;
                e.Dispose();
                bool valueResult = this.SendToAsync(se);
                if (!valueResult)
                    return this.processSendTo(se);
                return true;
            }
            m_sendToRetried = false;
            m_outSend = false;
            return false;
        }

        private void processReceiveFrom(SocketAsyncEventArgs e)
        {
            if (e.BytesTransferred > 0 && e.SocketError == SocketError.Success)
            {
                m_recvData = e.Buffer.Take(e.BytesTransferred).ToArray();
                m_eventRecv.Set();
                this.OnReceiveFrom?.Invoke(this, e);

                if (!this.ReceiveFromAsync(e))
                    processReceiveFrom(e);

            }
            else if (e.SocketError == SocketError.Success)
            {
                return;
            }
            else if (e.SocketError != SocketError.OperationAborted)
            {
                if (!this.ReceiveFromAsync(e))
                    processReceiveFrom(e);
            }

        }

        /// <summary>
        /// 异步接收消息有效时，该事件有效。通常是异步触发的。
        /// </summary>
        private System.Threading.AutoResetEvent m_eventRecv = new System.Threading.AutoResetEvent(false);

        /// <summary>
        /// Creates the three argument objects once for the life of the socket, each routed through
        /// onIOCompletedEvent and tagged with this socket as its user token.
        /// </summary>
        public RSSocket(AddressFamily addressFamily, SocketType socketType, ProtocolType protocolType)
            : base(addressFamily, socketType, protocolType)
        {

            m_connectEventArg = new SocketAsyncEventArgs();
            m_connectEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(onIOCompletedEvent);
            m_connectEventArg.UserToken = this;
            m_sendEventArg = new SocketAsyncEventArgs();
            m_sendEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(onIOCompletedEvent);
            m_sendEventArg.UserToken = this;
            m_outSend = false;

            // A single 4096-byte buffer, so one receive delivers at most 4096 bytes and a longer
            // message arrives in several blocks.
            m_recvEventArg = new SocketAsyncEventArgs();
            // 分配空间
            m_recvEventArg.SetBuffer(new byte[4096], 0, 4096);
            m_recvEventArg.Completed += new EventHandler<SocketAsyncEventArgs>(onIOCompletedEvent);
            m_recvEventArg.UserToken = this;
            // Receive-from needs an endpoint of the socket's family to fill in with each sender's
            // address; any address with port 0 serves as that initial value.
            if (addressFamily == AddressFamily.InterNetwork)
                m_recvEventArg.RemoteEndPoint = new IPEndPoint(IPAddress.Any, 0);
            else
                m_recvEventArg.RemoteEndPoint = new IPEndPoint(IPAddress.IPv6Any, 0);
        }

        /// <summary>
        /// Closing makes pending operations complete with OperationAborted. m_closed makes the
        /// receive handler stop re-posting and makes PostSend refuse.
        /// </summary>
        public new void Close()
        {
            base.Close();
            m_asyncRecv = false;
            m_closed = true;
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
            m_sendEventArg.Dispose();
            m_recvEventArg.Dispose();
            m_connectEventArg.Dispose();
            m_asyncRecv = false;
            m_closed = true;
            m_eventRecv.Close();
            m_eventRecv.Dispose();
        }

        ~RSSocket()
        {
            this.Dispose(false);
        }

        /// <summary>
        /// Resets the receive signal so a block that arrived earlier does not satisfy the next
        /// wait. In synchronous mode it also reads and drops every byte already buffered.
        /// </summary>
        public void ClearAvailable()
        {
            m_eventRecv.Reset();
            if (!this.m_asyncRecv && this.Available > 0)
            {
                byte[] buff = new byte[this.Available];
                this.Receive(buff);
            }

        }
        /// <summary>
        /// Returns the received bytes, or null on timeout or Stop. A timeout of 0 checks once
        /// without waiting, and in asynchronous mode returns a block only if one was signalled,
        /// consuming that signal. Longer waits detach OnReceive and OnReceiveFrom for their
        /// duration and restore them before returning.
        /// </summary>
        public byte[] WaitForData(int millisecondsTimeout = 0, Action handleMessage = null)
        {
            if (millisecondsTimeout == 0)
            {

                if (m_asyncRecv && !m_eventRecv.WaitOne(0))
                {
                    return null;
                }

                return recv();
            }

            m_stop = false;
            int lasttime = 0;
            byte[] ret = null;


            EventHandler<SocketAsyncEventArgs> handlerReceive = this.OnReceive;
            EventHandler<SocketAsyncEventArgs> handlerReceiveFrom = this.OnReceiveFrom;
            this.OnReceive = null;
            this.OnReceiveFrom = null;

            // Without a message pump a timed wait is a single blocking wait; otherwise, and for -1
            // so that Stop ends it, it polls in 20 ms steps and calls handleMessage between them.
            if (this.m_asyncRecv && handleMessage == null && millisecondsTimeout != -1)
            {
                //确保禁掉奇怪的事件后使用
                if (m_eventRecv.WaitOne(millisecondsTimeout))
                {
                    ret = recv();
                }
            }
            else
            {
                while (true)
                {
                    // With timeout 100 the loop breaks once lasttime reaches 120, after six 20 ms
                    // steps; -1 never times out and runs until data arrives or Stop is called.
                    if ((millisecondsTimeout != -1 && lasttime > millisecondsTimeout)
                        || m_stop)
                        break;

                    if (m_asyncRecv)//异步接收
                    {
                        //使用事件比较好
                        if (m_eventRecv.WaitOne(20))
                        {
                            ret = recv();
                            break;
                        }
                    }
                    else                    //同步接收
                    {
                        // Synchronous mode returns whatever is buffered, which may be part of a
                        // message or several messages joined together.
                        if ((ret = recv()) != null)
                            break;

                        System.Threading.Thread.Sleep(20);
                    }

                    if (handleMessage != null)
                        handleMessage();

                    lasttime += 20;
                }
            }

            this.OnReceive = handlerReceive;
            this.OnReceiveFrom = handlerReceiveFrom;

            return ret;

            byte[] recv()
            {
                if (m_asyncRecv)
                {
                    // The block is read once, as a receive may put a new one in its place.
                    return m_recvData.ToArray();
                }

                // Reads exactly the bytes already buffered, so the blocking Receive returns
                // without waiting; when nothing is buffered the result is null.
                int len = this.Available;
                if (len <= 0)
                    return null;

                byte[] rt = new byte[len];
                this.Receive(rt, 0, len, SocketFlags.None);
                return rt;
            }
        }

        /// <summary>
        /// 阻塞方式发送一条消息。
        /// </summary>
        /// <param name="msg">消息，UTF8编码。</param>
        /// <returns>实际发送的字节数。</returns>
        public int Send(string msg)
        {
            var buffer = Encoding.UTF8.GetBytes(msg);
            return base.Send(buffer);
        }


        /// <summary>
        /// Raised on the I/O thread with the shared receive arguments before the next receive is
        /// posted; BytesTransferred gives the length of the block.
        /// </summary>
        [System.ComponentModel.Description("每次有异步接收消息需要处理时触发")] //描述
        public event EventHandler<SocketAsyncEventArgs> OnReceive;
        [System.ComponentModel.Description("每次有异步UPD消息需要处理时触发")] //描述
        public event EventHandler<SocketAsyncEventArgs> OnReceiveFrom;
        [System.ComponentModel.Description("每次异步连接断开时触发")] //描述
        public event EventHandler<SocketAsyncEventArgs> OnDisconnect;
        [System.ComponentModel.Description("每次异步连接请求有结果时触发")] //描述
        public event EventHandler<SocketAsyncEventArgs> OnConnect;

        public object UserObject { get; set; }

        /// <summary>
        /// Ends only the polling branch of WaitForData; the single blocking wait runs until its
        /// timeout.
        /// </summary>
        public void Stop()
        {
            m_stop = true;
        }
        /// <summary>
        /// IPAddress.Parse accepts only an address literal, so a host name throws FormatException
        /// here.
        /// </summary>
        public void PostConnect(string host, int port, bool wait = false)
        {
            PostConnect(new IPEndPoint(IPAddress.Parse(host), port), wait);
        }
        public void PostConnect(IPEndPoint remoteEndPoint, bool wait = false)
        {
            // The blocking path starts the receive loop itself and raises no OnConnect; the posted
            // path raises OnConnect from processConnect. Both paths switch on asynchronous
            // receiving, the posted path before the connection exists.
            if (wait)
            {
                this.Connect(remoteEndPoint);
                if (!this.ReceiveAsync(m_recvEventArg))
                    processReceive(m_recvEventArg);
            }
            else
            {
                m_connectEventArg.RemoteEndPoint = remoteEndPoint;
                if (!this.ConnectAsync(m_connectEventArg))
                    this.processConnect(m_connectEventArg);
            }
            m_asyncRecv = true;
        }
        public bool PostSend(string msg)
        {
            var buffer = Encoding.UTF8.GetBytes(msg);
            return PostSend(buffer, 0, buffer.Length);
        }
        /// <summary>
        /// Returns false when the socket is closed or while another send is outstanding. True means
        /// the send was posted or completed at once with success. The buffer is referenced rather
        /// than copied, so it must stay unchanged until the send completes.
        /// </summary>
        public bool PostSend(byte[] buffer, int offset, int len)
        {
            if (m_closed)
                return false;

            if (m_outSend) return false;
            m_outSend = true;
            m_sendEventArg.SetBuffer(buffer, offset, len);
            if (this.SendAsync(m_sendEventArg))
                return true;
            return processSend(m_sendEventArg);
        }

        public bool PostSendTo(string msg, string host, int port)
        {
            return PostSendTo(msg, new IPEndPoint(IPAddress.Parse(host), port));
        }
        public bool PostSendTo(string msg, IPEndPoint remoteEndPoint)
        {
            var buffer = Encoding.UTF8.GetBytes(msg);
            return PostSendTo(buffer, 0, buffer.Length, remoteEndPoint);
        }
        public bool PostSendTo(byte[] buffer, int offset, int len, string host, int port)
        {
            return PostSendTo(buffer, offset, len, new IPEndPoint(IPAddress.Parse(host), port));
        }
        /// <summary>
        /// Uses the same single-send gate as PostSend, with the target set on the shared arguments;
        /// completion goes through processSendTo and its one retry.
        /// </summary>
        public bool PostSendTo(byte[] buffer, int offset, int len, IPEndPoint remoteEndPoint)
        {
            if (m_outSend) return false;
            m_outSend = true;
            m_sendEventArg.SetBuffer(buffer, offset, len);
            m_sendEventArg.RemoteEndPoint = remoteEndPoint;
            if (this.SendToAsync(m_sendEventArg))
                return true;
            return this.processSendTo(m_sendEventArg);
        }
    }
}
