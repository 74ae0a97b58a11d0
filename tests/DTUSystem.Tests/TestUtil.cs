using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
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
        /// Makes a folder laid out as the program's own, whose Data holds only a copy of
        /// DTUSystem.sql as on a first start, and points Database at it; returns the folder.
        /// </summary>
        public static string NewDatabase()
        {
            string dir = Path.Combine(Path.GetTempPath(), "dtu" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(dir, "Data"));
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data/DTUSystem.sql"), Path.Combine(dir, "Data/DTUSystem.sql"));
            if (Database.DBParam != null)
                Database.DBDisconnect();
            Database.DBParam = "Provider=Microsoft.Jet.OLEDB.4.0;Password=;Data Source=" + dir + "\\Data\\DTUSystem.mdb";
            return dir;
        }

        public static object Get(object obj, string field)
        {
            return obj.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(obj);
        }

        public static void Set(object obj, string field, object value)
        {
            obj.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(obj, value);
        }

        public static object Call(object obj, string method, params object[] args)
        {
            return obj.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(obj, args);
        }

        /// <summary>
        /// Opens the main window on the program folder dir, as the program's start does.
        /// </summary>
        public static FormDTUSystem OpenMainForm(string dir)
        {
            FormDTUSystem form = new FormDTUSystem();
            Set(form, "fnMDB", dir + "\\Data\\DTUSystem.mdb");
            Set(form, "fnPath", dir + "/");
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// While it lives, each modal window that opens is handed to answer on the UI thread.
        /// </summary>
        public static IDisposable AnswerDialogs(Action<Form> answer)
        {
            System.Windows.Forms.Timer t = new System.Windows.Forms.Timer { Interval = 50 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (f.Modal && f.Visible)
                        answer(f);
                }
            };
            t.Start();
            return t;
        }

        /// <summary>
        /// Answers a message box with the result given, or a file dialog with the file name.
        /// </summary>
        public static IDisposable Answer(DialogResult result, string fileName = null)
        {
            return AnswerDialogs(f =>
            {
                ComboBox name = f.Controls.OfType<ComboBox>().FirstOrDefault(c => c.DropDownStyle == ComboBoxStyle.DropDown);
                if (fileName != null && name != null && f.AcceptButton != null)
                {
                    name.Text = fileName;
                    f.AcceptButton.PerformClick();
                }
                else if (f.GetType().Name == "MessageBoxForm")
                    f.DialogResult = result;
            });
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
