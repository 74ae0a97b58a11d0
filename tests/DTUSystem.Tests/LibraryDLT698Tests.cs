/*
 * Drives the DL/T 698.45 client end to end over TCP and also checks its parts alone. A test meter
 * on a loopback socket cuts complete frames out of the byte stream and passes each request's frame
 * and APDU to an answer function. It sends back whatever that function returns, and the meter
 * function gives each request kind a fixed reply, so each client service can be traced to known
 * bytes. A second test turns the roles around: the client listens and a raw socket logs in as the
 * device. The remaining tests parse responses, describe APDUs, build every data type and read it
 * back, and check PIID, time tag, security wrapping and saved options.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using BelnoRel;
using BelnoRel.DLT698;
using Xunit;

namespace DTUSystem.Tests
{
    public class LibraryDLT698Tests
    {
        /// <summary>
        /// Address of the test meter. It is used in every frame the meter sends and as the client's
        /// device address.
        /// </summary>
        private const string MID = "000000000001";
        /// <summary>
        /// Two zero bytes that close each response APDU.
        /// </summary>
        private static readonly byte[] END = { 0x00, 0x00 };

        /// <summary>
        /// A DL/T 698.45 meter on TCP, the test answering each request APDU: a reply APDU, or a list
        /// of whole frames, or null for none.
        /// </summary>
        class TcpMeter : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, which is read back into Port once the
            /// listener has started.
            /// </summary>
            private TcpListener m_listener = new TcpListener(IPAddress.Loopback, 0);
            private Socket m_socket;
            public int Port;
            public Exception Error;

            public TcpMeter(Func<byte[], byte[], object> answer)
            {
                m_listener.Start();
                Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
                // The thread serves one connection only. It accepts once, then keeps appending
                // received bytes and answering every complete frame in them until the peer closes.
                Thread t = new Thread(() =>
                {
                    try
                    {
                        m_socket = m_listener.AcceptSocket();
                        List<byte> rx = new List<byte>();
                        byte[] buf = new byte[4096];
                        int n;
                        while ((n = m_socket.Receive(buf)) > 0)
                        {
                            rx.AddRange(buf.Take(n));
                            byte[] f;
                            // Take698 returns null while no complete frame is buffered, so a frame
                            // split over several reads is answered only once it is whole.
                            while ((f = SerialPair.Take698(rx)) != null)
                            {
                                object reply = answer(f, MeterFrames.Apdu698(f));
                                // A byte array is an APDU to be framed with the meter's address. A
                                // list is sent frame by frame as given, and null sends nothing.
                                if (reply is byte[])
                                    m_socket.Send(MeterFrames.Frame698(MID, (byte[])reply));
                                else if (reply != null)
                                    foreach (byte[] frame in (IEnumerable<byte[]>)reply)
                                        m_socket.Send(frame);
                            }
                        }
                    }
                    catch (SocketException)
                    {
                    }
                    catch (Exception e)
                    {
                        // A SocketException ends the thread quietly. Any other exception is kept
                        // here for the tests to assert on.
                        Error = e;
                    }
                });
                // As a background thread it does not keep the test process alive while blocked in
                // Accept or Receive.
                t.IsBackground = true;
                t.Start();
            }

            public void Dispose()
            {
                // Stopping the listener and closing the socket unblock the thread if it is still
                // waiting.
                m_listener.Stop();
                if (m_socket != null)
                    m_socket.Close();
            }
        }

        /// <summary>
        /// Flattens its arguments into one APDU. Byte arrays are copied in and numbers go through
        /// Convert.ToByte, so any value above 255 throws.
        /// </summary>
        private static byte[] apdu(params object[] parts)
        {
            List<byte> b = new List<byte>();
            foreach (object p in parts)
            {
                if (p is byte[])
                    b.AddRange((byte[])p);
                else
                    b.Add(Convert.ToByte(p));
            }
            return b.ToArray();
        }

        private static byte[] oad(byte[] a, int at)
        {
            // Returns four bytes from the given offset: the OAD of a request, e.g. oad(a, 3) for a
            // get-request-normal after its tag, choice and PIID.
            return a.Skip(at).Take(4).ToArray();
        }

        /// <summary>
        /// The meter's answers: each request kind gets the response the standard gives it; 2001
        /// is an object the meter lacks, and 0010 comes back split over two link-layer frames.
        /// </summary>
        private static object meter(byte[] frame, byte[] a)
        {
            // Type 0x06 followed by 00 01 E2 40, which is 123456 as a 32-bit unsigned value.
            byte[] ulong1 = { 0x06, 0x00, 0x01, 0xE2, 0x40 };
            // The APDU tag and its choice byte form the case key, e.g. 05 01 gives 0x0501.
            switch (a[0] * 256 + a[1])
            {
                case 0x0100:
                case 0x0101:
                    // A link request gets a 0x81 answer carrying the same choice byte.
                    return apdu(0x81, a[1], 0x80, new byte[30]);
                case 0x0501:
                    // Object 2001 gets result 00 with error code 6, which the client reports as
                    // GetError and AppLastError.
                    if (a[3] == 0x20 && a[4] == 0x01)
                        return apdu(0x85, 0x01, a[2], oad(a, 3), 0x00, 0x06, END);
                    // Object 4001 gets the meter's own address as a six-byte octet string (type
                    // 0x09), which ReadDeviceAddr reads back.
                    if (a[3] == 0x40 && a[4] == 0x01)
                        return apdu(0x85, 0x01, a[2], oad(a, 3), 0x01, 0x09, 0x06, RSTools.HexStrToByteArray(MID), END);
                    // Any other object, 0010 in the test, gets an array of two 123456 values. Only
                    // the first ten bytes (tag, choice, PIID, OAD, result, array type and count)
                    // go out now, in a frame with control byte 0xE3 behind a two-byte header of
                    // zeros.
                    byte[] whole = apdu(0x85, 0x01, a[2], oad(a, 3), 0x01, 0x01, 0x02, ulong1, ulong1, END);
                    return new[]
                    {
                        MeterFrames.Frame698(MID, apdu(0x00, 0x00, whole.Take(10).ToArray()), 0xE3),
                    };
                case 0x0502:
                    // A get list gets two results: the first OAD with long-unsigned 0x0898 (2200),
                    // the second OAD with error code 6.
                    return apdu(0x85, 0x02, a[2], 0x02, oad(a, 4), 0x01, 0x12, 0x08, 0x98, oad(a, 8), 0x00, 0x06, END);
                case 0x0601:
                    // A set on an object whose OI begins with 0x20 is refused with code 5; any
                    // other set succeeds with 0.
                    return apdu(0x86, 0x01, a[2], oad(a, 3), a[3] == 0x20 ? 0x05 : 0x00, END);
                case 0x0602:
                    // A set list gets two results: the first succeeds and the second is refused
                    // with code 5.
                    return apdu(0x86, 0x02, a[2], 0x02, oad(a, 4), 0x00, oad(a, 11), 0x05, END);
                case 0x0603:
                    // A set-then-get reports success for the set, then the value as unsigned 8-bit
                    // 7 for the get.
                    return apdu(0x86, 0x03, a[2], 0x01, oad(a, 4), 0x00, oad(a, 4), 0x01, 0x11, 0x07, END);
                case 0x0701:
                    // An action gets success with optional data present: unsigned 8-bit 0x2A (42).
                    return apdu(0x87, 0x01, a[2], oad(a, 3), 0x00, 0x01, 0x11, 0x2A, END);
            }
            // A connect request gets a reply whose fields after the ASCII block carry the values
            // the test reads back, such as a 0x04 0x00 pair for the 1024-byte send frame limit.
            if (a[0] == 0x02)
            {
                byte[] info = System.Text.Encoding.ASCII.GetBytes("ABCD0001200101HW0120010201234567");
                return apdu(0x82, a[1], info, 0x00, 0x16, new byte[24], 0x04, 0x00, 0x04, 0x00, 0x01, 0x04, 0x00, 0x00, 0x00, 0x1C, 0x20, 0x00, END);
            }
            // the client's acknowledgement of the first part of a split answer
            if ((frame[3] & 0x20) != 0)
            {
                // The same response as the first part, rebuilt. Only the bytes from the eleventh
                // on (the two values and END) are sent, so this PIID and OAD never reach the
                // client.
                byte[] whole = apdu(0x85, 0x01, 0x00, 0x00, 0x10, 0x02, 0x00, 0x01, 0x01, 0x02, new byte[] { 0x06, 0x00, 0x01, 0xE2, 0x40 }, new byte[] { 0x06, 0x00, 0x01, 0xE2, 0x40 }, END);
                return new[] { MeterFrames.Frame698(MID, apdu(0x01, 0x40, whole.Skip(10).ToArray()), 0xE3) };
            }
            // Anything else goes unanswered.
            return null;
        }

        [Fact]
        public void RemoteNet_ConnectAndEveryService()
        {
            // Setting this to true makes the meter drop every request, so a request can be made to
            // time out.
            bool mute = false;
            using (TcpMeter m = new TcpMeter((f, a) => mute ? null : meter(f, a)))
            {
                RSDLT698 dlt = new RSDLT698();
                dlt.Option.CommInterface = RSDLT698_CommInterface.Remote_Net;
                dlt.Option.Host = "127.0.0.1";
                dlt.Option.Port = m.Port;
                dlt.Option.DeviceAddr = MID;
                dlt.Option.WaitTimeout = 2000;
                // With one attempt, an unanswered request fails without a retry.
                dlt.Option.Attempt = 1;
                RSDLT698Frame linkAnswer = null;
                // Connect sends a link request. The link answer arrives through OnComm as
                // OnReceive, not as a return value.
                dlt.OnComm += (s, flag, f, r) => { if (flag == RSDLT698_CommState.OnReceive) linkAnswer = f; };
                dlt.Connect();
                Assert.True(TestUtil.WaitFor(() => linkAnswer != null));
                Assert.Equal(0x81, linkAnswer.APDU[0]);
                // A completed link exchange leaves the function code at UserData for the requests
                // that follow.
                Assert.Equal(RSDLT698_Function.UserData, dlt.Option.FunctionCode);
                try
                {
                    // an answer split over two link-layer frames, the client acknowledging the first
                    RSDLT698Property energy = new RSDLT698Property { ObjectID = "0010" };
                    // This succeeds only if the client acknowledges the 0xE3 frame, which makes
                    // the meter send the second part, and then joins both parts into one response.
                    Assert.True(dlt.GetNormal(energy));
                    Assert.Equal(new[] { "123456", "123456" }, energy.Data.DataList.Select(d => d.EditValue));

                    RSDLT698Property missing = new RSDLT698Property { ObjectID = "2001" };
                    Assert.False(dlt.GetNormal(missing));
                    Assert.Equal(6, missing.GetError);
                    // The error code is kept both on the property and as the client's last
                    // application error.
                    Assert.Equal(6, dlt.AppLastError);

                    List<RSDLT698Property> list = new List<RSDLT698Property> { new RSDLT698Property { ObjectID = "2000" }, new RSDLT698Property { ObjectID = "2001" } };
                    dlt.GetNormalList(list);
                    Assert.Equal("2200", list[0].Data.EditValue);
                    // Results land on the properties in list order: the first gets its value, the
                    // second only its error code.
                    Assert.Equal(6, list[1].GetError);

                    // The value is the encoded data, here type 0x11 followed by 7.
                    RSDLT698Property set = new RSDLT698Property { ObjectID = "4000", Value = new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8) { EditValue = "7" }.BuildDataBuffer() };
                    Assert.True(dlt.SetNormal(set));
                    RSDLT698Property refused = new RSDLT698Property { ObjectID = "2000", Value = set.Value };
                    Assert.False(dlt.SetNormal(refused));
                    // A refused set returns false and keeps the meter's code in SetError.
                    Assert.Equal(5, refused.SetError);

                    List<RSDLT698Property> sets = new List<RSDLT698Property> { set, refused };
                    dlt.SetNormalList(sets);
                    Assert.Equal(0, set.SetError);
                    Assert.Equal(5, refused.SetError);

                    dlt.SetThenGetNormalList(new List<RSDLT698Property> { set });
                    // The get part of the answer is written back into the property's Data.
                    Assert.Equal("7", set.Data.EditValue);

                    RSDLT698Method reset = new RSDLT698Method { ObjectID = "4300", MethodIndex = 1 };
                    Assert.True(dlt.ActionNormal(reset));
                    // The data returned by the action comes back in DataObject.
                    Assert.Equal("42", reset.DataObject.EditValue);

                    Assert.True(dlt.AppConnect());
                    Assert.Equal("ABCD", dlt.Option.FactoryCode);
                    Assert.Equal(1024, dlt.Option.DeviceSendFrameMax);
                    Assert.Equal(1, dlt.Option.DeviceRecvFrameMaxWindow);

                    // the wildcard address reaches whichever meter is on the line
                    Assert.Equal(MID, dlt.ReadDeviceAddr());
                    Assert.Equal(MID, dlt.Option.DeviceAddr);
                    // unanswered, it leaves the address and its type as they were
                    mute = true;
                    // A short timeout lets the unanswered read fail quickly.
                    dlt.Option.WaitTimeout = 300;
                    dlt.Option.DeviceAddrType = RSDLT698_DeviceAddrType.Group_Addr;
                    Assert.ThrowsAny<Exception>(() => dlt.ReadDeviceAddr());
                    Assert.Equal(MID, dlt.Option.DeviceAddr);
                    Assert.Equal(RSDLT698_DeviceAddrType.Group_Addr, dlt.Option.DeviceAddrType);
                    // The meter thread hit no exception other than socket errors.
                    Assert.Null(m.Error);
                }
                finally
                {
                    // Disconnect runs even when an assertion fails, so the link is closed before
                    // the meter is disposed.
                    dlt.Disconnect();
                }
            }
        }

        [Fact]
        public void LocalServer_DeviceLogsInAndIsAddressed()
        {
            RSDLT698 dlt = new RSDLT698();
            // Local_Server makes the client listen on LocalHost and LocalPort and wait for the
            // device to connect.
            dlt.Option.CommInterface = RSDLT698_CommInterface.Local_Server;
            dlt.Option.LocalHost = "127.0.0.1";
            dlt.Option.LocalPort = TestUtil.FreePort();
            dlt.Option.DeviceAddr = MID;
            dlt.Option.WaitTimeout = 2000;
            List<int> flags = new List<int>();
            // OnComm can fire from the client's own threads, so flags is locked both here and
            // where it is read.
            dlt.OnComm += (s, flag, f, r) => { lock (flags) flags.Add(flag); };
            dlt.Connect();
            try
            {
                Socket device = TestUtil.Connect(dlt.Option.LocalPort);
                // The device's login is a link request framed with control byte 0x81.
                device.Send(MeterFrames.Frame698(MID, apdu(0x01, 0x00, 0x00, 0x00, 0xB4, new byte[10]), 0x81));
                byte[] login = TestUtil.Read(device, 50);
                // The client answers the login with a 0x81 link response.
                Assert.Equal(0x81, MeterFrames.Apdu698(login)[0]);
                Assert.True(TestUtil.WaitFor(() => { lock (flags) return flags.Contains(RSDLT698_CommState.ServerConnect); }));

                // The device answers each request at once; one lost answer fails its request.
                dlt.Option.Attempt = 1;
                System.Threading.Tasks.Task.Run(() =>
                {
                    // Answers 201 requests: 200 whole answers carrying 2200 (0x0898), then a last
                    // one carrying 2300 (0x08FC).
                    for (int i = 0; i <= 200; i++)
                    {
                        // Reads the start byte and the two length bytes first. The length counts
                        // all bytes except start and end, so once three are read, length minus one
                        // remain. Only the low length byte is used, which holds for frames under
                        // 256 bytes.
                        byte[] head = TestUtil.Read(device, 3);
                        byte[] rest = TestUtil.Read(device, head[1] - 1);
                        byte[] a = MeterFrames.Apdu698(head.Concat(rest).ToArray());
                        byte[] answer = MeterFrames.Frame698(MID, apdu(0x85, 0x01, a[2], oad(a, 3), 0x01, 0x12, 0x08, i < 200 ? 0x98 : 0xFC, END));
                        if (i < 200)
                        {
                            device.Send(answer);
                            continue;
                        }
                        // the last answer comes in two parts, the first shorter than the answers before
                        device.Send(answer.Take(16).ToArray());
                        Thread.Sleep(200);
                        device.Send(answer.Skip(16).ToArray());
                    }
                });
                // Runs 200 exchanges in a row, each expected to succeed at its single attempt.
                for (int i = 0; i < 200; i++)
                {
                    RSDLT698Property p = new RSDLT698Property { ObjectID = "2000" };
                    Assert.True(dlt.GetNormal(p));
                    Assert.Equal("2200", p.Data.EditValue);
                }
                RSDLT698Property last = new RSDLT698Property { ObjectID = "2000" };
                Assert.True(dlt.GetNormal(last));
                Assert.Equal("2300", last.Data.EditValue);

                device.Close();
                // Closing the device's socket makes the client report ServerDisconnect.
                Assert.True(TestUtil.WaitFor(() => { lock (flags) return flags.Contains(RSDLT698_CommState.ServerDisconnect); }));
            }
            finally
            {
                dlt.Disconnect();
            }
        }

        [Fact]
        public void PickGetResponse_AndDescription()
        {
            // A get-response-normal for 2000 carrying long-unsigned 0x0898, read as "2200".
            byte[] one = apdu(0x85, 0x01, 0x01, 0x20, 0x00, 0x02, 0x00, 0x01, 0x12, 0x08, 0x98, END);
            RSDLT698Property p = RSDLT698.PickGetResponse(one).Single();
            Assert.Equal("2000", p.ObjectID);
            Assert.Equal("2200", p.Data.EditValue);
            // With result 00 and error code 6 instead of data, no property is returned at all.
            Assert.Null(RSDLT698.PickGetResponse(apdu(0x85, 0x01, 0x01, 0x20, 0x00, 0x02, 0x00, 0x00, 0x06, END)));

            byte[] list = apdu(0x85, 0x02, 0x01, 0x02, 0x20, 0x00, 0x02, 0x00, 0x01, 0x12, 0x08, 0x98, 0x20, 0x01, 0x02, 0x00, 0x00, 0x06, END);
            // From a list, only results that carry data become properties; the one with error 6 is
            // left out.
            Assert.Equal(new[] { "2000" }, RSDLT698.PickGetResponse(list).Select(x => x.ObjectID));
            // inside a security response
            byte[] secured = apdu(0x90, 0x00, (byte)one.Length, one, 0x00);
            Assert.Equal("2000", RSDLT698.PickGetResponse(secured).Single().ObjectID);

            string d = RSDLT698.GetAPDUDescription(one);
            Assert.Contains("GetResponseNormal[01]", d);
            Assert.Contains("OAD = [20 00 02 00]", d);
            Assert.Contains("DLT698_DATA_TYPE_UINT16 = [2200]", d);
            Assert.Contains("Error = [06]", RSDLT698.GetAPDUDescription(list));
            // data of a type that is not picked is described empty
            Assert.EndsWith("Data = [01]\r\n\r\n", RSDLT698.GetAPDUDescription(apdu(0x85, 0x01, 0x01, 0x20, 0x00, 0x02, 0x00, 0x01, 0x5A, 0x00, END)));
        }

        [Fact]
        public void Data_BuildsEachTypeAndPicksItBack()
        {
            var cases = new Dictionary<RSDLT698_DataType, string>
            {
                { RSDLT698_DataType.DLT698_DATA_TYPE_BOOLEAN, "True" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_INT8, "-5" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_UINT8, "200" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_ENUM, "3" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_INT16, "-300" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_UINT16, "60000" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_INT32, "-70000" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_UINT32, "4000000000" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_INT64, "-5000000000" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_UINT64, "9000000000000000000" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_FLOAT32, "1.5" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_FLOAT64, "-2.25" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_OCTET_STRING, "01 02 0A" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_STRING, "meter" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_UTF8_STRING, "表计" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_DATETIME, "2026-12-13 10:20:30.500,0" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_DATE, "2026-12-13,0" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_TIME, "10:20:30" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_DATETIME_S, "2026-12-13 10:20:30" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_OI, "40 01" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_OAD, "40 01 02 00" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_TI, "1,15" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_TSA, "05 00 00 00 00 00 01" },
                { RSDLT698_DataType.DLT698_DATA_TYPE_SCALER_UINT, "-2,35" },
            };
            // Each value must survive building and picking back: the type code comes first, and
            // the bytes and the text come back the same.
            foreach (var c in cases)
            {
                RSDLT698Data data = new RSDLT698Data(c.Key) { EditValue = c.Value };
                byte[] buf = data.BuildDataBuffer();
                Assert.Equal((byte)c.Key, buf[0]);
                RSDLT698Data back = RSDLT698Data.PickDataObject(buf);
                Assert.Equal(c.Key, back.DataType);
                Assert.Equal(buf, back.DataBuffer);
                Assert.Equal(c.Value, back.EditValue);
            }

            // a long octet string, a bit string and a structure holding an array
            RSDLT698Data big = new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_OCTET_STRING) { EditValue = new string('A', 400) };
            // 400 hex digits make 200 bytes. Since 200 exceeds 127, the length is written as 81
            // C8.
            Assert.Equal(new byte[] { 0x09, 0x81, 0xC8 }, big.BuildDataBuffer().Take(3));
            Assert.Equal(200, RSDLT698Data.PickDataObject(big.DataBuffer).ValueBuffer.Length);
            RSDLT698Data bits = new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_BIT_STRING) { EditValue = "10100000" };
            // A bit string is type 04, then the bit count 08, then the bits packed highest first,
            // so 10100000 becomes A0.
            Assert.Equal(new byte[] { 0x04, 0x08, 0xA0 }, bits.BuildDataBuffer());

            RSDLT698Data st = new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_STRUCTURE);
            RSDLT698Data arr = new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_ARRAY);
            arr.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8) { EditValue = "1" });
            arr.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8) { EditValue = "2" });
            st.DataList.Add(arr);
            st.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_BOOLEAN) { EditValue = "False" });
            byte[] sb = st.BuildDataBuffer();
            // Structure 02 with 2 members: array 01 with 2 members of type 11 (1 and 2), then
            // boolean 03 with 00.
            Assert.Equal(new byte[] { 0x02, 0x02, 0x01, 0x02, 0x11, 0x01, 0x11, 0x02, 0x03, 0x00 }, sb);
            RSDLT698Data picked = RSDLT698Data.PickDataObject(sb);
            Assert.Equal("2", picked.DataList[0].DataList[1].EditValue);
            string desc = picked.GetDescription();
            Assert.StartsWith("DLT698_DATA_TYPE_STRUCTURE = [2]  [02 02 01 02 11 01 11 02 03 00]\r\n", desc);
            // Nested members are described with deeper indentation.
            Assert.Contains("      DLT698_DATA_TYPE_ARRAY = [2]", desc);

            // selector 3 of an RSD: its two addresses
            RSDLT698Data rsd = new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_RSD, 3);
            // The selector given to the constructor prepares the members, so the second address
            // can be set by index without adding members first.
            rsd.DataList[1].DataList[1].EditValue = "05 01";
            Assert.Equal(new byte[] { 0x5A, 0x03, 0x04, 0, 0, 0, 0, 0x02, 0x05, 0x01 }, rsd.BuildDataBuffer());
        }

        [Fact]
        public void Option_PiidTimeTagMacAndConfig()
        {
            RSDLT698Option o = new RSDLT698Option { ServerFirstSeq = 5, ServerPriority = RSDLT698_ServerPriority.High_Priority };
            // High priority sets bit 0x80 and the sequence starts at ServerFirstSeq, so 5 gives
            // 0x85. Each call moves on to the next sequence, giving 0x86.
            Assert.Equal(0x85, o.GetPIID());
            Assert.Equal(0x86, o.GetPIID());

            // Without a time tag the option yields a single zero byte.
            Assert.Equal(new byte[] { 0 }, o.GetTimeStamp());
            o.UserTimeStamp = true;
            o.TimeDelayUnit = 1;
            o.TimeDelayInterval = 300;
            byte[] tag = o.GetTimeStamp();
            // One flag byte, seven date-time bytes and three delay bytes make 11.
            Assert.Equal(11, tag.Length);
            // Unit 1, then the interval big-endian: 300 = 0x012C gives 1, 1, 44.
            Assert.Equal(new byte[] { 1, 1, 44 }, tag.Skip(8));
            Assert.Equal(DateTime.Now.Year, tag[1] * 256 + tag[2]);

            o.Security_SID_ID = "12 34";
            o.Security_SID_Data = "01 02";
            o.Security_MAC = "AABBCCDD";
            List<byte> a = new List<byte> { 0x05, 0x01, 0x01 };
            o.AddMAC(a);
            // The APDU is wrapped after 10 00 and its length 03. The SID's ID is padded to four
            // bytes, and its extra data and the MAC each get a length byte.
            Assert.Equal(RSTools.HexStrToByteArray("10 00 03 050101 00 00001234 02 0102 04 AABBCCDD"), a);
            o.Security_DataVerify = RSDLT698_DataVerify.RN;
            o.Security_RN = "0102";
            a = new List<byte> { 0x05 };
            o.AddMAC(a);
            // With RN verification, the wrapper ends in choice 01 and the length-prefixed random
            // number instead of the SID and MAC.
            Assert.Equal(RSTools.HexStrToByteArray("10 00 01 05 01 02 0102"), a);

            List<byte> resp = RSTools.HexStrToByteArray("90 00 03 850101 01 00 04 11223344").ToList();
            o.PeelMAC(resp);
            // PeelMAC leaves only the plain APDU, dropping the wrapper and the verification data
            // behind it.
            Assert.Equal(new byte[] { 0x85, 0x01, 0x01 }, resp);

            o.DeviceAddr = "998877665544";
            o.SC = true;
            o.FunctionCode = RSDLT698_Function.LinkConnect;
            o.DIRPRM = RSDLT698_DIRPRM.Client_Response;
            o.SplitFrameFirstSeq = 1;
            o.DTUID = "A1";
            o.UserSecurityRequest = true;
            o.Security_CipherText = "0A0B";
            o.Serial.PortName = "/dev/ttyS1";
            o.Serial.BaudRate = 2400;
            o.Serial.Parity = System.IO.Ports.Parity.Even;
            // The serial settings are saved as their ToString text in SerialConfig.
            o.SerialConfig = o.Serial.ToString();
            o.CommInterface = RSDLT698_CommInterface.Remote_Net;
            o.Host = "127.0.0.1";
            o.Port = 7000;
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".xml");
            // The option is saved to a temporary XML file and loaded into a fresh option; every
            // field set above must come back.
            o.SaveConfig(file);
            RSDLT698Option back = new RSDLT698Option();
            back.LoadConfig(file);
            Assert.Equal("998877665544", back.DeviceAddr);
            Assert.Equal(RSDLT698_CommInterface.Remote_Net, back.CommInterface);
            Assert.Equal(7000, back.Port);
            Assert.True(back.UserTimeStamp);
            Assert.Equal(RSDLT698_DataVerify.RN, back.Security_DataVerify);
            Assert.Equal(new object[] { true, RSDLT698_Function.LinkConnect, RSDLT698_DIRPRM.Client_Response, 1, 300, 1, "A1", true, "0A0B" },
                new object[] { back.SC, back.FunctionCode, back.DIRPRM, back.TimeDelayUnit, back.TimeDelayInterval, back.SplitFrameFirstSeq, back.DTUID, back.UserSecurityRequest, back.Security_CipherText });
            Assert.Equal("/dev/ttyS1: 2400,Even,8,One;  Rts=False,Dtr=False;", back.Serial.ToString());
        }
    }
}
