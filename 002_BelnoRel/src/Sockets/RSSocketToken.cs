/*
 * Bundles what one socket connection needs beyond the socket itself: its receive and send argument
 * objects, a receive signal, send and closed flags, and a caller object. Dispose releases them
 * together.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace BelnoRel.Sockets
{
    public class RSSocketToken : IDisposable
    {
        private bool m_disposed = false;
        public object UserObject { get; set; }
        public bool Closed { get; internal set; }

        public SocketAsyncEventArgs RecvEventArg { get; set; }
        public bool UseRecvEvent { get; set; }
        /// <summary>
        /// Created once and never replaced; it is auto-reset, so each Set releases a single wait.
        /// </summary>
        public AutoResetEvent RecvEvent { get; }
        public Socket Socket { get; internal set; }

        internal SocketAsyncEventArgs SendEventArg { get; set; }
        internal bool OutSend { get; set; }//客户端作为Send过程

        public RSSocketToken()
        {
            UseRecvEvent = false;
            RecvEvent = new AutoResetEvent(false);
            OutSend = false;
            Closed = false;
        }

        ~RSSocketToken()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Guarded so a second call does nothing. The finalizer path touches no other managed
        /// objects, which may be finalized already.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (m_disposed || !disposing)
                return;

            RecvEvent.Close();
            RecvEvent.Dispose();
            Closed = true;
            // The socket and both argument objects are optional, and each is closed or disposed
            // only when it has been set.
            if (Socket != null)
            {
                Socket.Close();
                Socket.Dispose();
            }
            if (RecvEventArg != null)
                RecvEventArg.Dispose();

            if (SendEventArg != null)
                SendEventArg.Dispose();
            m_disposed = true;
        }
    }
}
