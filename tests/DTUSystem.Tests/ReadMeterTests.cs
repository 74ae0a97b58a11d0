/*
 * Reads meter values through the program's own DTU server, with test threads playing the DTU and
 * its meter. DTUServerFixture starts one CDTUService on two free loopback ports for the whole
 * class. TestDTU registers a DTU on the device port and answers each forwarded meter frame from a
 * callback. read() connects a CDTUSystem to the client port in remote mode, reads one item and
 * returns the filled CDTUMeterData. A TestDTU is disposed before the next one registers, because
 * Dispose waits for the server to drop it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using DTUSystem.Common;
using DTUSystem.Server;
using Xunit;

namespace DTUSystem.Tests
{
    /// <summary>
    /// The program's own DTU server on 127.0.0.1, shared by the reading tests.
    /// </summary>
    public class DTUServerFixture : IDisposable
    {
        /// <summary>
        /// Readers connect to ClientPort and DTUs to DevicePort, both taken from TestUtil.FreePort.
        /// </summary>
        public CDTUService Service = new CDTUService { ClientPort = TestUtil.FreePort(), DevicePort = TestUtil.FreePort() };

        public DTUServerFixture()
        {
            Service.Start();
        }

        public void Dispose()
        {
            Service.Stop();
        }
    }

    /// <summary>
    /// A DTU registered at the server that answers each forwarded meter frame with answer().
    /// </summary>
    class TestDTU : IDisposable
    {
        private Socket m_socket;
        private Thread m_thread;
        /// <summary>
        /// What answer() threw, a failed assertion among them.
        /// </summary>
        public Exception Error;

        private CDTUService m_service;

        public TestDTU(CDTUService service, string id, Func<byte[], byte[]> answer)
        {
            m_service = service;
            m_socket = TestUtil.Connect(service.DevicePort);
            // Registration sends a REG payload framed by DTUServerTests.Frame; the 26-byte answer
            // is read and discarded before the loop starts.
            m_socket.Send(DTUServerTests.Frame(id, Encoding.ASCII.GetBytes("REG")));
            TestUtil.Read(m_socket, 26);
            m_thread = new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        // Each forwarded frame has a 19-byte header whose bytes 17 and 18 give the
                        // payload length; a short read means the socket closed or 60 s passed, and
                        // the thread ends.
                        byte[] head = TestUtil.Read(m_socket, 19, 60000);
                        if (head.Length < 19)
                            return;
                        // One byte past the payload is read and dropped, so a length of 0x00 0x10
                        // reads 17 bytes and request keeps 16.
                        byte[] rest = TestUtil.Read(m_socket, head[17] * 256 + head[18] + 1);
                        byte[] request = rest.Take(rest.Length - 1).ToArray();
                        byte[] reply = answer(request);
                        // A null reply sends nothing, so the reader runs into its wait timeout.
                        if (reply != null)
                            m_socket.Send(DTUServerTests.Frame(id, reply));
                    }
                }
                catch (Exception e) when (!(e is SocketException || e is ObjectDisposedException))
                {
                    Error = e;
                }
                catch (Exception)
                {
                }
            });
            // A background thread blocked in Read cannot keep the test process alive.
            m_thread.IsBackground = true;
            m_thread.Start();
        }

        /// <summary>
        /// Waits until the server has let the DTU go, so the next one registers afresh.
        /// </summary>
        public void Dispose()
        {
            m_socket.Close();
            // WaitFor's result is not checked, so Dispose also returns if the count never reaches
            // zero.
            TestUtil.WaitFor(() => m_service.GetDeviceCount() == 0);
        }
    }

    public class ReadMeterTests : IClassFixture<DTUServerFixture>
    {
        private const string MID = "000000000001";
        private DTUServerFixture m_server;

        public ReadMeterTests(DTUServerFixture server)
        {
            m_server = server;
        }

        private CDTUSystem system()
        {
            // With one attempt and a 1500 ms wait, a silent DTU fails after a single wait.
            CDTUSystemOption o = new CDTUSystemOption
            {
                ReadMode = CDTUSystem_ReadMode.DTU_Remote_Read,
                RemoteHost = "127.0.0.1:" + m_server.Service.ClientPort,
                WaitTimeOut_Remote = 1500,
                Attempts = 1,
            };
            CDTUSystem s = new CDTUSystem { Option = o };
            s.Connect();
            return s;
        }

        private static CReadItem item(string format = "XXXXXX.XX", int symbol = 0)
        {
            // 1997 requests carry di0 then di1 and 2007 requests carry d0 to d3, as the answers
            // below check; one format serves both 645 versions.
            return new CReadItem { enname = "EP+", di1 = "90", di0 = "10", d3 = "00", d2 = "01", d1 = "00", d0 = "00", DI698 = "0010", format = format, format2007 = format, symbol = symbol };
        }

        private CDTUMeterData read(int ptype, CReadItem ri, Func<byte[], byte[]> answer, string did = "A1")
        {
            // The DTU always registers as A1; did only changes which DTU the meter is read
            // through.
            using (TestDTU dtu = new TestDTU(m_server.Service, "A1", answer))
            {
                CDTUSystem s = system();
                CDTUMeterData data = new CDTUMeterData { ReadItem = ri };
                s.ReadItem(new CDTUMeter { MID = MID, DID = did, ProtocolType = ptype }, data);
                s.Disconnect();
                // A failed assertion inside answer is surfaced here on the test thread.
                Assert.Null(dtu.Error);
                return data;
            }
        }

        [Fact]
        public void Read645_1997()
        {
            CDTUMeterData data = read(0, item(), req =>
            {
                Assert.Equal(new byte[] { 0x10, 0x90 }, MeterFrames.Data645(req));
                // After the echoed identifier, the data 56 34 12 00 is taken lowest byte first as
                // 001234.56 and reported as 1234.56.
                return MeterFrames.Frame645(MID, 0x81, 0x10, 0x90, 0x56, 0x34, 0x12, 0x00);
            });
            Assert.Equal(1, data.ReadResult);
            Assert.Equal("1234.56", data.DataValue);
        }

        [Fact]
        public void Read645_2007()
        {
            CDTUMeterData data = read(1, item(), req =>
            {
                Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0x00 }, MeterFrames.Data645(req));
                // Data 21 43 65 87, highest byte last, reads as 876543.21.
                return MeterFrames.Frame645(MID, 0x91, 0x00, 0x00, 0x01, 0x00, 0x21, 0x43, 0x65, 0x87);
            });
            Assert.Equal("876543.21", data.DataValue);
        }

        [Fact]
        public void Read645_FormatRules()
        {
            // Every case below gets the same reply: the 4-byte identifier, then 34 12 78 86.
            Func<byte[], byte[]> reply = req => MeterFrames.Frame645(MID, 0x91, new byte[] { 0x00, 0x00, 0x01, 0x00, 0x34, 0x12, 0x78, 0x86 });
            // the sign bit of the highest byte, and leading zeros dropped from the integer part
            Assert.Equal("-678.1234", read(1, item("XXXX.XXXX", 1), reply).DataValue);
            // several formats joined by '|' take their bytes in turn
            Assert.Equal("12.34|86.78|", read(1, item("XX.XX|XX.XX"), reply).DataValue);
            // a reply that echoes another identifier is a data error
            CDTUMeterData bad = read(1, item(), req => MeterFrames.Frame645(MID, 0x91, 0x00, 0x00, 0x02, 0x00, 0x01));
            // ReadResult 4 marks a data error, against 1 for a good read and 0 for a timeout.
            Assert.Equal(4, bad.ReadResult);
            Assert.Equal("data error", bad.Error);
        }

        [Fact]
        public void Read698_ArrayOfEnergy()
        {
            CDTUMeterData data = read(2, item(), req =>
            {
                byte[] apdu = MeterFrames.Apdu698(req);
                // Byte 2 of the request APDU is echoed at the same place in the response.
                Assert.Equal(new byte[] { 0x05, 0x01 }, apdu.Take(2));
                Assert.Equal(new byte[] { 0x00, 0x10, 0x02, 0x00 }, apdu.Skip(3).Take(4));
                byte[] resp = new byte[] { 0x85, 0x01, apdu[2], 0x00, 0x10, 0x02, 0x00, 0x01, 0x01, 0x02, 0x06, 0x00, 0x01, 0xE2, 0x40, 0x06, 0x00, 0x00, 0x03, 0xE8, 0x00, 0x00 };
                return MeterFrames.Frame698(MID, resp);
            });
            Assert.Equal(1, data.ReadResult);
            // Two values come back joined by '|' with a trailing separator, as in the multi-format
            // 645 read.
            Assert.Equal("1234.56|10.00|", data.DataValue);
        }

        [Fact]
        public void Read_NoAnswerIsAWaitTimeout_AndAnUnknownDTUIsNotOnline()
        {
            // The DTU gets the request but never replies, so the reader waits out
            // WaitTimeOut_Remote.
            CDTUMeterData data = read(0, item(), req => null);
            Assert.Equal(0, data.ReadResult);
            Assert.Equal("wait timeout", data.Error);

            // The meter names DTU B2 while only A1 is registered, so the server reports it
            // offline.
            data = read(0, item(), req => null, "B2");
            Assert.Equal("DTU No Online", data.Error);
        }

        [Fact]
        public void Power_OffThenState()
        {
            bool on = true;
            using (new TestDTU(m_server.Service, "A1", req =>
            {
                byte[] d = MeterFrames.Data645(req);
                // Byte 8 after the first 68 is the control code; a 04 request sets on from its
                // first data byte and gets a bare 84 answer.
                if (req[Array.IndexOf(req, (byte)0x68) + 8] == 0x04)
                {
                    on = d[0] == 0x3D;
                    return MeterFrames.Frame645(MID, 0x84);
                }
                // Any other request is answered as a read whose state byte follows on.
                return MeterFrames.Frame645(MID, 0x81, 0x26, 0xC0, (byte)(on ? 0x09 : 0x00));
            }))
            {
                CDTUSystem s = system();
                CDTUMeter meter = new CDTUMeter { MID = MID, DID = "A1", ProtocolType = 0 };
                // Power with 3 reads the state into meter.PowerStatus; with 2 it sends the command
                // that clears on.
                Assert.True(s.Power(meter, 3));
                Assert.Equal(1, meter.PowerStatus);
                Assert.True(s.Power(meter, 2));
                Assert.False(on);
                Assert.True(s.Power(meter, 3));
                Assert.Equal(0, meter.PowerStatus);
                s.Disconnect();
            }
        }
    }
}
