using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace DTUSystem.Tests
{
    /// <summary>
    /// A socat pty pair: the library opens End, the device that the test plays sits on the other
    /// end and answers through respond, which takes what it needs from the bytes received so far
    /// and returns a reply or null. Each reply is written in two pieces, so readers see it split.
    /// </summary>
    class SerialPair : IDisposable
    {
        private Process m_socat;
        private SerialPort m_device;
        private Thread m_thread;
        private volatile bool m_stop;
        public string End;
        public Exception Error;

        public SerialPair(Func<List<byte>, byte[]> respond)
        {
            string dir = Path.Combine(Path.GetTempPath(), "pty" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            End = Path.Combine(dir, "a");
            string other = Path.Combine(dir, "b");
            m_socat = Process.Start(new ProcessStartInfo("socat", string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", End, other)) { UseShellExecute = false });
            TestUtil.WaitFor(() => File.Exists(End) && File.Exists(other));
            m_device = new SerialPort(other, 9600) { ReadTimeout = 50 };
            m_device.Open();
            m_thread = new Thread(() =>
            {
                List<byte> rx = new List<byte>();
                byte[] buf = new byte[4096];
                while (!m_stop)
                {
                    try
                    {
                        int n = m_device.Read(buf, 0, buf.Length);
                        rx.AddRange(buf.Take(n));
                        byte[] reply = respond(rx);
                        if (reply != null)
                            Write(reply);
                    }
                    catch (TimeoutException)
                    {
                    }
                    catch (Exception e)
                    {
                        Error = Error ?? e;
                    }
                }
            });
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        public void Write(byte[] data, bool whole = false)
        {
            int half = whole ? data.Length : data.Length / 2;
            m_device.Write(data, 0, half);
            if (whole)
                return;
            Thread.Sleep(60);
            m_device.Write(data, half, data.Length - half);
        }

        public void Dispose()
        {
            m_stop = true;
            m_thread.Join(1000);
            m_device.Close();
            m_socat.Kill();
        }

        /// <summary>
        /// Takes the first whole DL/T 645 frame out of rx, with what precedes it.
        /// </summary>
        public static byte[] Take645(List<byte> rx)
        {
            for (int i = 0; i + 12 <= rx.Count; i++)
            {
                if (rx[i] == 0x68 && rx[i + 7] == 0x68 && i + 12 + rx[i + 9] <= rx.Count)
                {
                    byte[] f = rx.Skip(i).Take(12 + rx[i + 9]).ToArray();
                    rx.RemoveRange(0, i + f.Length);
                    return f;
                }
            }
            return null;
        }

        /// <summary>
        /// Takes the first whole DL/T 698.45 frame out of rx, with what precedes it.
        /// </summary>
        public static byte[] Take698(List<byte> rx)
        {
            int i = rx.IndexOf(0x68);
            if (i < 0 || i + 3 > rx.Count)
                return null;
            int len = rx[i + 1] + (rx[i + 2] & 0x3F) * 256 + 2;
            if (i + len > rx.Count)
                return null;
            byte[] f = rx.Skip(i).Take(len).ToArray();
            rx.RemoveRange(0, i + len);
            return f;
        }
    }
}
