using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using DTUSystem.Common;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace DTUSystem.Tests
{
    static class TestUtil
    {
        /// <summary>
        /// Points Database at a new folder holding only a copy of DTUSystem.sql, as the program's
        /// Data folder is on its first start; returns that folder.
        /// </summary>
        public static string NewDatabase()
        {
            string dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "dtu" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(dir);
            System.IO.File.Copy(System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data/DTUSystem.sql"), dir + "/DTUSystem.sql");
            if (Database.DBParam != null)
                Database.DBDisconnect();
            Database.DBParam = "Provider=Microsoft.Jet.OLEDB.4.0;Password=;Data Source=" + dir + "\\DTUSystem.mdb";
            return dir;
        }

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
