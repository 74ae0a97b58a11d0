/*
 * Drives a TCP server over loopback with real client sockets. Its accept, receive and close
 * handlers record the latest accepted token, every byte received and a count of closes, and the
 * test polls these through TestUtil.WaitFor. It checks three ways a connection ends (the server
 * closes it, the peer closes it, Stop closes all), then restarts the server on the same port.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using BelnoRel.Sockets;
using Xunit;

namespace DTUSystem.Tests
{
    public class SocketServerTests
    {
        [Fact]
        public void ServerReceivesSendsAndCloses()
        {
            RSSocketServer server = new RSSocketServer();
            List<byte> received = new List<byte>();
            int closed = 0;
            RSSocketToken accepted = null;
            server.OnAccept += (s, t) => accepted = t;
            // Only BytesTransferred bytes are copied, since the buffer can hold more; the lock
            // matches the one in the polling check below.
            server.OnReceive += (s, t) => { lock (received) received.AddRange(t.RecvEventArg.Buffer.Take(t.RecvEventArg.BytesTransferred)); };
            server.OnClose += (s, t) => System.Threading.Interlocked.Increment(ref closed);
            int port = TestUtil.FreePort();
            server.Start("127.0.0.1", port, ProtocolType.Tcp);
            try
            {
                Socket a = TestUtil.Connect(port);
                a.Send(new byte[] { 1, 2, 3 });
                Assert.True(TestUtil.WaitFor(() => { lock (received) return received.Count == 3; }));
                Assert.Equal(1, server.ClientCount);

                Assert.True(server.PostSend(accepted, "hello"));
                // Offset 1 and count 2 send bytes 8 and 7, which are backspace and bell, so the
                // client expects "hello\b\a", seven bytes in all.
                Assert.True(server.PostSend(accepted, new byte[] { 9, 8, 7, 6 }, 1, 2));
                Assert.Equal("hello\b\a", Encoding.UTF8.GetString(TestUtil.Read(a, 7)));

                // we close it
                RSSocketToken first = accepted;
                server.CloseSocket(first);
                // A second close of the same token must not raise another close event; closed must
                // stay at 1.
                server.CloseSocket(first);
                Assert.True(TestUtil.WaitFor(() => closed == 1 && server.ClientCount == 0));
                // An empty result means Receive returned 0, so the client saw the connection end.
                Assert.Empty(TestUtil.Read(a, 1));
                Assert.False(server.PostSend(first, "late"));

                // the peer closes it
                Socket b = TestUtil.Connect(port);
                Assert.True(TestUtil.WaitFor(() => server.ClientCount == 1));
                b.Close();
                Assert.True(TestUtil.WaitFor(() => closed == 2 && server.ClientCount == 0));

                // Stop closes every connection, and the server starts again
                Socket c = TestUtil.Connect(port);
                Socket d = TestUtil.Connect(port);
                Assert.True(TestUtil.WaitFor(() => server.ClientCount == 2));
                server.Stop();
                // Two earlier closes plus c and d make four.
                Assert.True(TestUtil.WaitFor(() => closed == 4 && server.ClientCount == 0));
                server.Start("127.0.0.1", port, ProtocolType.Tcp);
                Socket e = TestUtil.Connect(port);
                Assert.True(TestUtil.WaitFor(() => server.ClientCount == 1));
                e.Close();
            }
            finally
            {
                server.Stop();
            }
        }
    }
}
