/*
 * Exercises RSSocket against loopback peers built from framework classes. A TcpListener covers
 * connect, send, receive, the WaitForData signal, ClearAvailable and Stop, and a UdpClient covers
 * datagram send and receive. Each test hooks the socket's events before posting work, then polls
 * shared locals through TestUtil.WaitFor, since the events fire on other threads.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using BelnoRel.Sockets;
using Xunit;

namespace DTUSystem.Tests
{
    public class LibrarySocketTests
    {
        [Fact]
        public void Tcp_PostConnectSendReceiveWaitAndClear()
        {
            // Port 0 lets the OS pick a free port; the real one is read back from LocalEndpoint
            // for PostConnect.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            RSSocket s = new RSSocket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                bool connected = false;
                List<byte> received = new List<byte>();
                // Handlers are attached before PostConnect so a quick completion is not missed;
                // connected becomes true only on SocketError.Success.
                s.OnConnect += (o, e) => connected = e.SocketError == SocketError.Success;
                // Only the first BytesTransferred bytes of the buffer are new; the lock keeps the
                // polls below from reading while the event thread adds.
                s.OnReceive += (o, e) => { lock (received) received.AddRange(e.Buffer.Take(e.BytesTransferred)); };
                s.PostConnect("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                // AcceptSocket blocks until the posted connect arrives and gives the server end
                // used as peer.
                Socket peer = listener.AcceptSocket();
                Assert.True(TestUtil.WaitFor(() => connected));

                Assert.True(s.PostSend("hello"));
                Assert.Equal("hello", Encoding.UTF8.GetString(TestUtil.Read(peer, 5)));
                peer.Send(new byte[] { 1, 2 });
                Assert.True(TestUtil.WaitFor(() => { lock (received) return received.Count == 2; }));

                // the last block stays signalled for one look, and a wait gives null when none
                // come (OnReceive may still see a block the wait took, as it is read after the signal)
                Assert.Equal(new byte[] { 1, 2 }, s.WaitForData(0));
                // The signal was taken by the previous look, so a zero wait and a 100 ms wait with
                // nothing sent both return null.
                Assert.Null(s.WaitForData(0));
                Assert.Null(s.WaitForData(100));
                // The 100 ms delay means WaitForData(3000) is already waiting when byte 3 arrives.
                new Thread(() => { Thread.Sleep(100); peer.Send(new byte[] { 3 }); }).Start();
                Assert.Equal(new byte[] { 3 }, s.WaitForData(3000));

                peer.Send(new byte[] { 4 });
                Assert.True(TestUtil.WaitFor(() => { lock (received) return received.Contains(4); }));
                // Byte 4 has reached OnReceive, so its signal is pending; ClearAvailable drops it.
                s.ClearAvailable();
                Assert.Null(s.WaitForData(0));
                // with no time limit the wait ends when Stop is called
                System.Threading.Tasks.Task<byte[]> wait = System.Threading.Tasks.Task.Run(() => s.WaitForData(-1));
                // Stop is called on every poll because the task may not be waiting yet on the
                // first one.
                Assert.True(TestUtil.WaitFor(() => { s.Stop(); return wait.IsCompleted; }, 3000));
                Assert.Null(wait.Result);
                peer.Close();
            }
            finally
            {
                s.Close();
                listener.Stop();
            }
        }

        [Fact]
        public void Udp_PostSendToAndReceiveFrom()
        {
            UdpClient peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            RSSocket s = new RSSocket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            try
            {
                string answer = null;
                s.OnReceiveFrom += (o, e) => answer = Encoding.UTF8.GetString(e.Buffer, 0, e.BytesTransferred);
                // a datagram too large to send fails after one retry, and the next one is sent
                int port = ((IPEndPoint)peer.Client.LocalEndPoint).Port;
                // 70000 bytes exceeds the largest IPv4 UDP payload; this call's result is not
                // checked.
                s.PostSendTo(new byte[70000], 0, 70000, "127.0.0.1", port);
                // PostSendTo is retried until it returns true.
                Assert.True(TestUtil.WaitFor(() => s.PostSendTo("ping", "127.0.0.1", port)));
                IPEndPoint from = null;
                // With a timeout, Receive throws instead of blocking forever if ping never comes.
                peer.Client.ReceiveTimeout = 3000;
                Assert.Equal("ping", Encoding.UTF8.GetString(peer.Receive(ref from)));
                peer.Send(Encoding.UTF8.GetBytes("pong"), 4, from);
                Assert.True(TestUtil.WaitFor(() => answer == "pong"));
            }
            finally
            {
                s.Close();
                peer.Close();
            }
        }
    }
}
