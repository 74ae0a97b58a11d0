using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DTUSystem.Tests
{
    static class TestUtil
    {
        public static int FreePort()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>
        /// Polls the condition for up to five seconds.
        /// </summary>
        public static bool WaitFor(Func<bool> cond, int ms = 5000)
        {
            int start = Environment.TickCount;
            while (Environment.TickCount - start < ms)
            {
                if (cond())
                    return true;
                Thread.Sleep(10);
            }
            return cond();
        }

        /// <summary>
        /// Reads until count bytes have arrived or the timeout passes.
        /// </summary>
        public static byte[] Read(Socket s, int count, int ms = 5000)
        {
            byte[] buf = new byte[count];
            int got = 0;
            s.ReceiveTimeout = ms;
            while (got < count)
            {
                int n = s.Receive(buf, got, count - got, SocketFlags.None);
                if (n == 0)
                    break;
                got += n;
            }
            Array.Resize(ref buf, got);
            return buf;
        }

        public static Socket Connect(int port)
        {
            Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            s.Connect(IPAddress.Loopback, port);
            return s;
        }
    }
}
