/*
 * Runs the serial side of the library against a simulated peer on a SerialPair. The peer's
 * function gets the bytes received so far and returns the bytes to answer with, or null. The tests
 * cover serial settings and waiting for data, and the DL/T 645 exchange classes facing noise, bad
 * checksums and frames that arrive while a handler runs. They also cover a transport supplied
 * through the DoMac event and a DL/T 698.45 client over a local serial line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using BelnoRel;
using BelnoRel.DLT645;
using BelnoRel.DLT698;
using BelnoRel.Serial;
using Xunit;

namespace DTUSystem.Tests
{
    public class LibrarySerialTests
    {
        private const string MID = "000000000001";

        /// <summary>
        /// A DL/T 645 meter: a read of 9010 gets its value, 9020 a reply with a wrong checksum.
        /// </summary>
        private static byte[] meter645(List<byte> rx)
        {
            // Take645 returns null until a complete frame is buffered, and then no answer is sent.
            byte[] f = SerialPair.Take645(rx);
            if (f == null)
                return null;
            byte[] d = MeterFrames.Data645(f);
            // The reply sets bit 0x80 in the request's control byte, so 0x01 becomes 0x81. It
            // echoes the request's data followed by 56 34 12 00.
            byte[] reply = MeterFrames.Frame645(MID, (byte)(f[8] | 0x80), d.Concat(new byte[] { 0x56, 0x34, 0x12, 0x00 }).ToArray());
            // A read of 9020 (data 20 90) gets a reply whose checksum, the byte before the final
            // 0x16, is off by one.
            if (d[1] == 0x90 && d[0] == 0x20)
                reply[reply.Length - 2]++;
            // FE FE and a stray 0x33 ahead of the frame make the client search for the start byte.
            return new byte[] { 0xFE, 0xFE, 0x33 }.Concat(reply).ToArray();
        }

        [Fact]
        public void Serial_ConfigRoundTrip_WaitForData_AndConfigDialog()
        {
            // This peer never answers.
            using (SerialPair pair = new SerialPair(rx => null))
            {
                RSSerial serial = new RSSerial { PortName = pair.End, BaudRate = 4800, Parity = Parity.Even };
                string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
                serial.SaveConfig(file);
                RSSerial back = new RSSerial();
                back.LoadConfig(file);
                Assert.Equal(pair.End + ": 4800,Even,8,One;  Rts=False,Dtr=False;", back.ToString());

                back.Open();
                try
                {
                    // With nothing received, WaitForData returns 0 after its timeout.
                    Assert.Equal(0, back.WaitForData(100));
                    // Stop called from another thread ends the 5000 ms wait early; the time range
                    // allows for scheduling delays.
                    new Thread(() => { Thread.Sleep(200); back.Stop(); }).Start();
                    int start = Environment.TickCount;
                    Assert.Equal(0, back.WaitForData(5000));
                    Assert.InRange(Environment.TickCount - start, 100, 3000);
                    pair.Write(new byte[] { 1, 2, 3, 4 });
                    // With a count of 4, the wait returns as soon as four bytes are in.
                    Assert.Equal(4, back.WaitForData(3000, null, 4));
                }
                finally
                {
                    back.Close();
                }

                // Mono leaves DiscardNull unimplemented: the grid does not show it
                Assert.DoesNotContain("DiscardNull", System.ComponentModel.TypeDescriptor.GetProperties(back, new Attribute[] { System.ComponentModel.BrowsableAttribute.Yes })
                    .Cast<System.ComponentModel.PropertyDescriptor>().Select(p => p.Name));
                object shown = null;
                // AnswerDialogs gets each form that opens. Closing the configuration form ends
                // ShowConfig, after the grid named "pg" has shown which object it edits.
                using (TestUtil.AnswerDialogs(f =>
                {
                    if (f is FormConfig)
                    {
                        shown = ((PropertyGrid)f.Controls["pg"]).SelectedObject;
                        f.Close();
                    }
                }))
                    back.ShowConfig();
                // The dialog edits this serial object itself.
                Assert.Same(back, shown);
            }
        }

        [Fact]
        public void CommDLT645_CommAfterNoiseAcrossReads_BadChecksum_AutoReceive()
        {
            using (SerialPair pair = new SerialPair(meter645))
            {
                RSCommDLT645 comm = new RSCommDLT645 { WaitTimeout = 1000 };
                comm.Serial.PortName = pair.End;
                comm.Serial.Open();
                try
                {
                    RSFrame645 tx = new RSFrame645 { Address = MID, CtrlWord = 0x01, DLen = 2 };
                    tx.Data[0] = 0x10;
                    tx.Data[1] = 0x90;
                    // Comm sends the frame and returns the parsed answer, found after the noise
                    // bytes.
                    RSFrame645 rx = comm.Comm(tx);
                    Assert.Equal(0x81, rx.CtrlWord);
                    Assert.Equal(MID, rx.Address);
                    Assert.Equal(new byte[] { 0x10, 0x90, 0x56, 0x34, 0x12, 0x00 }, rx.Data.Take(rx.DLen));

                    tx.Data[0] = 0x20;
                    comm.Send(tx);
                    // The wrong checksum on the 9020 answer makes Recv return null.
                    Assert.Null(comm.Recv());

                    // An answer shorter than the one Recv just read comes at once; one of the same
                    // length as that comes whole while it is handled.
                    pair.Write(MeterFrames.Frame645(MID, 0x81, 0x26, 0xC0, 0x07, 0x00, 0x00, 0x00), true);
                    Thread.Sleep(100);
                    Assert.Equal(0x07, comm.Recv().Data[2]);
                    List<RSFrame645> auto = new List<RSFrame645>();
                    // Each handler call sleeps 400 ms, so the next frame arrives while one is
                    // still being handled.
                    comm.OnReceive += (s, f) => { auto.Add(f); Thread.Sleep(400); };
                    comm.AutoReceive = true;
                    pair.Write(MeterFrames.Frame645(MID, 0x81, 0x26, 0xC0, 0x07), true);
                    Thread.Sleep(100);
                    pair.Write(MeterFrames.Frame645(MID, 0x81, 0x26, 0xC0, 0x08), true);
                    // Both frames must be delivered, the second arriving while the first handler
                    // sleeps.
                    Assert.True(TestUtil.WaitFor(() => auto.Count == 2, 2000));
                    // lets the second one's handler end
                    Thread.Sleep(400);

                    // Each answer comes in two parts; the second comes while the first is handled.
                    pair.Write(MeterFrames.Frame645(MID, 0x81, 0x26, 0xC0, 0x09));
                    Thread.Sleep(100);
                    pair.Write(MeterFrames.Frame645(MID, 0x81, 0x26, 0xC0, 0x0A));
                    Assert.True(TestUtil.WaitFor(() => auto.Count == 4));
                    // The four frames are delivered in the order they were sent.
                    Assert.Equal(new byte[] { 0x07, 0x08, 0x09, 0x0A }, auto.Select(f => f.Data[2]));
                }
                finally
                {
                    comm.Serial.Close();
                }
            }
        }

        [Fact]
        public void CommDLT645Ex_OverSerialAndThroughDoMac()
        {
            RSFrame645Ex tx = new RSFrame645Ex { Address = MID, CtrlWord = 0x11, Data = new byte[] { 0x00, 0x00, 0x01, 0x00 } };
            using (SerialPair pair = new SerialPair(meter645))
            {
                RSCommDLT645Ex comm = new RSCommDLT645Ex { WaitTimeout = 1000 };
                comm.Serial.PortName = pair.End;
                comm.Serial.Open();
                try
                {
                    RSFrame645Ex rx = comm.Comm(tx);
                    // Control 0x11 is answered as 0x91. The data holds the echoed four-byte
                    // identifier and the value.
                    Assert.Equal(0x91, rx.CtrlWord);
                    Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0x00, 0x56, 0x34, 0x12, 0x00 }, rx.Data);

                    List<RSFrame645Ex> auto = new List<RSFrame645Ex>();
                    comm.OnReceive += (s, f) => { lock (auto) auto.Add(f); };
                    comm.AutoReceive = true;
                    // Two frames in one write must give two events; the second frame carries no
                    // data.
                    pair.Write(MeterFrames.Frame645(MID, 0x81, 0x26, 0xC0, 0x09).Concat(MeterFrames.Frame645(MID, 0x84)).ToArray());
                    Assert.True(TestUtil.WaitFor(() => { lock (auto) return auto.Count == 2; }));
                    Assert.Equal(0x84, auto[1].CtrlWord);
                }
                finally
                {
                    comm.Serial.Close();
                }
            }

            // the transport handed in through DoMac, the reply arriving in two pieces
            Queue<byte[]> line = new Queue<byte[]>();
            RSCommDLT645Ex mac = new RSCommDLT645Ex { WaitTimeout = 1000 };
            // On Mac_Send the handler works out the reply at once and queues it in two pieces, the
            // first five bytes and the rest. Each Mac_Receive hands out one piece, or null when
            // none is left, and Mac_Clear drops whatever is pending.
            mac.DoMac += (s, m) =>
            {
                if (m.MacOperate == RSMacLayer.RSMac_Operate.Mac_Send)
                {
                    byte[] reply = meter645(m.TxBuf.ToList());
                    line.Enqueue(reply.Take(5).ToArray());
                    line.Enqueue(reply.Skip(5).ToArray());
                }
                else if (m.MacOperate == RSMacLayer.RSMac_Operate.Mac_Receive)
                    m.RxBuf = line.Count > 0 ? line.Dequeue() : null;
                else if (m.MacOperate == RSMacLayer.RSMac_Operate.Mac_Clear)
                    line.Clear();
            };
            // The exchange must join both pieces; the value comes after the four echoed identifier
            // bytes.
            Assert.Equal(new byte[] { 0x56, 0x34, 0x12, 0x00 }, mac.Comm(tx).Data.Skip(4));
        }

        [Fact]
        public void DLT698_LocalSerial_GetNormalAndUnsolicitedFrame()
        {
            using (SerialPair pair = new SerialPair(rx =>
            {
                byte[] f = SerialPair.Take698(rx);
                if (f == null)
                    return null;
                byte[] a = MeterFrames.Apdu698(f);
                // Any request gets a get-response that echoes its PIID and OAD and carries
                // long-unsigned 0x0898 (2200).
                return MeterFrames.Frame698(MID, new byte[] { 0x85, 0x01, a[2], a[3], a[4], a[5], a[6], 0x01, 0x12, 0x08, 0x98, 0x00, 0x00 });
            }))
            {
                RSDLT698 dlt = new RSDLT698();
                // CommInterface stays at its default, Local_Serial.
                dlt.Option.Serial.PortName = pair.End;
                dlt.Option.DeviceAddr = MID;
                dlt.Option.WaitTimeout = 2000;
                List<int> flags = new List<int>();
                RSDLT698Frame unsolicited = null;
                dlt.OnComm += (s, flag, frame, recv) =>
                {
                    lock (flags) flags.Add(flag);
                    if (flag == RSDLT698_CommState.OnReceive)
                        unsolicited = frame;
                };
                dlt.Connect();
                try
                {
                    RSDLT698Property p = new RSDLT698Property { ObjectID = "2000" };
                    Assert.True(dlt.GetNormal(p));
                    Assert.Equal("2200", p.Data.EditValue);
                    // A request answered in time raises only StartSend and EndRecv; the answer is
                    // not also passed on as OnReceive.
                    Assert.Equal(new[] { RSDLT698_CommState.StartSend, RSDLT698_CommState.EndRecv }, flags);

                    // A frame that answers no request reaches OnComm as OnReceive.
                    pair.Write(MeterFrames.Frame698(MID, new byte[] { 0x88, 0x01, 0x00 }));
                    Assert.True(TestUtil.WaitFor(() => unsolicited != null));
                    Assert.Equal(0x88, unsolicited.APDU[0]);
                }
                finally
                {
                    dlt.Disconnect();
                }
            }
        }
    }
}
