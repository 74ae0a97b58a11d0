/*
 * Tests of the DTU server run over real sockets on free ports and on the fixed log port 6040. They
 * drive it once through its form and once through CDTUService directly, and reach private fields
 * and handlers by name through TestUtil.Get and TestUtil.Call. Each frame is built with Frame and
 * read back with payload. The form test calls timer1_Tick by hand to refresh the list views
 * instead of waiting for the timer, and uses pump where a change has to pass through the form's
 * message loop.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Windows.Forms;
using DTUSystem.Server;
using Xunit;

namespace DTUSystem.Tests
{
    public class DTUServerTests
    {
        /// <summary>
        /// '~', four bytes, the 12-byte id, a 2-byte length, the data, '~'.
        /// </summary>
        public static byte[] Frame(string id, byte[] data)
        {
            List<byte> f = new List<byte> { (byte)'~', 0, 0, 0, 0 };
            f.AddRange(BelnoRel.RSTools.HexStrToByteArray(id.PadLeft(24, '0')));
            f.Add((byte)(data.Length / 256));
            f.Add((byte)(data.Length % 256));
            f.AddRange(data);
            f.Add((byte)'~');
            return f.ToArray();
        }

        private static string payload(byte[] frame)
        {
            // The text length comes from the big-endian length at bytes 17 and 18, and the text
            // starts right after them at byte 19.
            return Encoding.ASCII.GetString(frame, 19, frame[17] * 256 + frame[18]);
        }

        private static bool pump(Func<bool> cond)
        {
            // Application.DoEvents lets the form handle its pending window messages between
            // checks, because this test runs on the form's thread, and work queued to that thread
            // would otherwise not run while it waits.
            return TestUtil.WaitFor(() => { Application.DoEvents(); return cond(); });
        }

        [Fact]
        public void ServerForm_RegistersForwardsAnswersNoOnlineLogsAndShutsDown()
        {
            FormDTUServer form = new FormDTUServer();
            int clientPort = TestUtil.FreePort(), devicePort = TestUtil.FreePort();
            ((TextBox)TestUtil.Get(form, "tbClientPort")).Text = clientPort.ToString();
            ((TextBox)TestUtil.Get(form, "tbDevicePort")).Text = devicePort.ToString();
            form.Show();
            TestUtil.Call(form, "btnStart_Click", null, EventArgs.Empty);
            CDTUService service = (CDTUService)TestUtil.Get(form, "m_service");
            List<CEnumEvent> events = new List<CEnumEvent>();
            // The list is locked because the handler may run on a service thread while the test
            // reads the list.
            service.OnEvent += (s, flag, psi, d, o, l) => { lock (events) events.Add(flag); };
            try
            {
                // A log client subscribes to every DTU with "DTULOG:ALL" before any traffic, so
                // the Tx and Rx lines checked further down reach it.
                Socket log = TestUtil.Connect(6040);
                log.Send(Encoding.ASCII.GetBytes("DTULOG:ALL"));

                Socket dtu = TestUtil.Connect(devicePort);
                dtu.Send(Frame("A1", Encoding.ASCII.GetBytes("REG")));
                Assert.Equal("REG OK", payload(TestUtil.Read(dtu, 26)));

                TestUtil.Call(form, "timer1_Tick", null, EventArgs.Empty);
                ListView lvDevice = (ListView)TestUtil.Get(form, "lvDevice");
                Assert.Equal("0000000000000000000000A1", lvDevice.Items[0].Text);

                Socket client = TestUtil.Connect(clientPort);
                byte[] ask = Frame("A1", new byte[] { 0x68, 0x01, 0x16 });
                client.Send(ask);
                // The server passes the client's frame to the DTU with the same id byte for byte,
                // and passes the DTU's reply back the same way.
                Assert.Equal(ask, TestUtil.Read(dtu, ask.Length));
                byte[] reply = Frame("A1", new byte[] { 0x68, 0x81, 0x16 });
                dtu.Send(reply);
                Assert.Equal(reply, TestUtil.Read(client, reply.Length));

                Socket other = TestUtil.Connect(clientPort);
                // B2 never registered, so the server answers by itself with "No Online" and puts
                // B2's padded id in bytes 5 to 16.
                other.Send(Frame("B2", new byte[] { 0x68, 0x01, 0x16 }));
                byte[] answer = TestUtil.Read(other, 29);
                Assert.Equal("No Online", payload(answer));
                Assert.Equal(BelnoRel.RSTools.HexStrToByteArray("0000000000000000000000B2"), answer.Skip(5).Take(12).ToArray());

                string logText = "";
                Assert.True(TestUtil.WaitFor(() =>
                {
                    if (log.Available > 0)
                        logText += Encoding.UTF8.GetString(TestUtil.Read(log, log.Available));
                    // Logged frames appear as hex bytes, and 7E is the '~' that starts every
                    // frame.
                    return logText.Contains("Tx: 7E 00 00 00 00") && logText.Contains("Rx: ");
                }), logText);
                TextBox tbLog = (TextBox)TestUtil.Get(form, "tbLog");
                Assert.True(pump(() => tbLog.Text.Contains("sfDeviceRespon 0000000000000000000000A1: 68 81 16")), tbLog.Text);

                TestUtil.Call(form, "timer1_Tick", null, EventArgs.Empty);
                ListView lvClient = (ListView)TestUtil.Get(form, "lvClient");
                // Both client connections, client and other, are still listed at this point.
                Assert.Equal(2, lvClient.Items.Count);

                // The DTU and the clients close their own connections: all leave the lists.
                client.Close();
                other.Close();
                dtu.Close();
                Label lbCount = (Label)TestUtil.Get(form, "lbCount");
                // The closes are noticed asynchronously, so the loop keeps refreshing the lists
                // until both are empty.
                Assert.True(pump(() =>
                {
                    TestUtil.Call(form, "timer1_Tick", null, EventArgs.Empty);
                    return lvDevice.Items.Count + lvClient.Items.Count == 0;
                }), lbCount.Text);
                Assert.Equal("DTU: 0  (connections 0)    Client: 0  (connections 0)", lbCount.Text);
                Assert.DoesNotContain("Error", tbLog.Text);
                Socket late = TestUtil.Connect(clientPort);
                late.Send(ask);
                // With A1 gone, a fresh client sending to A1 gets "No Online".
                Assert.Equal("No Online", payload(TestUtil.Read(late, 29)));

                dtu = TestUtil.Connect(devicePort);
                dtu.Send(Frame("A1", Encoding.ASCII.GetBytes("REG")));
                Assert.Equal("REG OK", payload(TestUtil.Read(dtu, 26)));
                TestUtil.Call(form, "timer1_Tick", null, EventArgs.Empty);
                lvDevice.Items[0].Selected = true;
                // btnShutdownDTU_Click acts on the selected device row, and an empty read from the
                // DTU shows that the server closed its socket.
                TestUtil.Call(form, "btnShutdownDTU_Click", null, EventArgs.Empty);
                Assert.Empty(TestUtil.Read(dtu, 1));
                lock (events)
                    Assert.Contains(CEnumEvent.sfCloseDevice, events);
                Assert.Equal(0, service.GetDeviceCount());
            }
            finally
            {
                TestUtil.Call(form, "btnStop_Click", null, EventArgs.Empty);
                form.Close();
            }
            // btnStop_Click has to leave no listening device or client server behind.
            Assert.Equal(0, service.GetDeviceServerCount() + service.GetClientServerCount());
        }

        [Fact]
        public void Service_BusyDTU_ShortFrames_RegisterAgain_Shutdown_AndLogClientsComingAndGoing()
        {
            CDTUService service = new CDTUService { ClientPort = TestUtil.FreePort(), DevicePort = TestUtil.FreePort() };
            List<string> errors = new List<string>();
            service.OnException += (s, e) => { lock (errors) errors.Add(e); };
            service.Start();
            try
            {
                Socket dtu = TestUtil.Connect(service.DevicePort);
                dtu.Send(Frame("A1", Encoding.ASCII.GetBytes("REG")));
                Assert.Equal("REG OK", payload(TestUtil.Read(dtu, 26)));
                List<CSocketInfo> list = new List<CSocketInfo>();
                service.LoadDeviceList(list);
                CSocketInfo a1 = list.Single();
                byte[] ask = Frame("A1", new byte[] { 0x68, 0x01, 0x16 });

                // While another thread holds the DTU every client is told it is busy, until that
                // thread lets it go.
                TestUtil.Call(service, "lockDTUSocketInfo", a1.KeyInfo, false, null);
                for (int i = 0; i < 2; i++)
                {
                    Socket busy = TestUtil.Connect(service.ClientPort);
                    busy.Send(ask);
                    Assert.Equal("No Busy", payload(TestUtil.Read(busy, 27)));
                }
                TestUtil.Call(service, "unlockDTUSocketInfo", a1);
                Socket client = TestUtil.Connect(service.ClientPort);
                client.Send(ask);
                Assert.Equal(ask, TestUtil.Read(dtu, ask.Length));

                // A frame cut short after a whole one is refused, not made whole from the old bytes.
                Assert.True(TestUtil.WaitFor(() => a1.OutOperate == 0));
                client.Send(ask.Take(ask.Length - 1).ToArray());
                Assert.Empty(TestUtil.Read(client, 1));
                dtu.ReceiveTimeout = 300;
                Assert.Throws<SocketException>(() => dtu.Receive(new byte[1]));

                // The DTU registers again on a new connection: the old one's late close and a
                // shutdown of its stale entry leave the new one online.
                Socket again = TestUtil.Connect(service.DevicePort);
                again.Send(Frame("A1", Encoding.ASCII.GetBytes("REG")));
                Assert.Equal("REG OK", payload(TestUtil.Read(again, 26)));
                // Registering A1 again on a new connection closes the old DTU connection.
                Assert.Empty(TestUtil.Read(dtu, 1));
                // A late close handler for the old token and a shutdown of the stale a1 entry must
                // not touch the new registration, which the forwarded frame below proves.
                TestUtil.Call(service, "onDTUClose", null, a1.Token);
                service.ShutdownDevice(a1);
                client = TestUtil.Connect(service.ClientPort);
                client.Send(ask);
                Assert.Equal(ask, TestUtil.Read(again, ask.Length));

                // A shutdown closes the DTU also while another thread holds it.
                list.Clear();
                service.LoadDeviceList(list);
                Assert.True(TestUtil.WaitFor(() => list[0].OutOperate == 0));
                // With the entry locked, ShutdownDevice must still close the connection and remove
                // the device.
                TestUtil.Call(service, "lockDTUSocketInfo", list[0].KeyInfo, false, null);
                service.ShutdownDevice(list[0]);
                Assert.Empty(TestUtil.Read(again, 1));
                Assert.Equal(0, service.GetDeviceCount());

                // Log clients come and go while a DTU's frames are logged.
                Socket b7 = TestUtil.Connect(service.DevicePort);
                bool done = false;
                // A background task keeps opening and closing log connections subscribed to B7
                // while B7 registers 300 times, and any exception raised through OnException fails
                // the test.
                System.Threading.Tasks.Task logs = System.Threading.Tasks.Task.Run(() =>
                {
                    while (!done)
                    {
                        Socket log = TestUtil.Connect(6040);
                        log.Send(Encoding.ASCII.GetBytes("DTULOG:B7"));
                        log.Close();
                    }
                });
                for (int i = 0; i < 300; i++)
                {
                    b7.Send(Frame("B7", Encoding.ASCII.GetBytes("REG")));
                    Assert.Equal("REG OK", payload(TestUtil.Read(b7, 26)));
                }
                done = true;
                logs.Wait();
                lock (errors)
                    Assert.Empty(errors);
            }
            finally
            {
                service.Stop();
            }
        }
    }
}
