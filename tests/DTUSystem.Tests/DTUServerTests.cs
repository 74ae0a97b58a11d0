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
            return Encoding.ASCII.GetString(frame, 19, frame[17] * 256 + frame[18]);
        }

        private static bool pump(Func<bool> cond)
        {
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
            service.OnEvent += (s, flag, psi, d, o, l) => { lock (events) events.Add(flag); };
            try
            {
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
                Assert.Equal(ask, TestUtil.Read(dtu, ask.Length));
                byte[] reply = Frame("A1", new byte[] { 0x68, 0x81, 0x16 });
                dtu.Send(reply);
                Assert.Equal(reply, TestUtil.Read(client, reply.Length));

                Socket other = TestUtil.Connect(clientPort);
                other.Send(Frame("B2", new byte[] { 0x68, 0x01, 0x16 }));
                byte[] answer = TestUtil.Read(other, 29);
                Assert.Equal("No Online", payload(answer));
                Assert.Equal(BelnoRel.RSTools.HexStrToByteArray("0000000000000000000000B2"), answer.Skip(5).Take(12).ToArray());

                string logText = "";
                Assert.True(TestUtil.WaitFor(() =>
                {
                    if (log.Available > 0)
                        logText += Encoding.UTF8.GetString(TestUtil.Read(log, log.Available));
                    return logText.Contains("Tx: 7E 00 00 00 00") && logText.Contains("Rx: ");
                }), logText);
                TextBox tbLog = (TextBox)TestUtil.Get(form, "tbLog");
                Assert.True(pump(() => tbLog.Text.Contains("sfDeviceRespon 0000000000000000000000A1: 68 81 16")), tbLog.Text);

                TestUtil.Call(form, "timer1_Tick", null, EventArgs.Empty);
                ListView lvClient = (ListView)TestUtil.Get(form, "lvClient");
                Assert.Equal(2, lvClient.Items.Count);

                // The DTU and the clients close their own connections: all leave the lists.
                client.Close();
                other.Close();
                dtu.Close();
                Label lbCount = (Label)TestUtil.Get(form, "lbCount");
                Assert.True(pump(() =>
                {
                    TestUtil.Call(form, "timer1_Tick", null, EventArgs.Empty);
                    return lvDevice.Items.Count + lvClient.Items.Count == 0;
                }), lbCount.Text);
                Assert.Equal("DTU: 0  (connections 0)    Client: 0  (connections 0)", lbCount.Text);
                Assert.DoesNotContain("Error", tbLog.Text);
                Socket late = TestUtil.Connect(clientPort);
                late.Send(ask);
                Assert.Equal("No Online", payload(TestUtil.Read(late, 29)));

                dtu = TestUtil.Connect(devicePort);
                dtu.Send(Frame("A1", Encoding.ASCII.GetBytes("REG")));
                Assert.Equal("REG OK", payload(TestUtil.Read(dtu, 26)));
                TestUtil.Call(form, "timer1_Tick", null, EventArgs.Empty);
                lvDevice.Items[0].Selected = true;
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
            Assert.Equal(0, service.GetDeviceServerCount() + service.GetClientServerCount());
        }
    }
}
