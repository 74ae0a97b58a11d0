// Stand-in for the devices the program talks to: electricity meters (DL/T 645-1997, DL/T
// 645-2007, DL/T 698.45), a DTU that forwards their frames over TCP, and the data collector's boot
// loader that takes a firmware image page by page. It is written from the standards' frame
// layouts, not with BelnoRel, so that a fault in the library shows.
//
//   mono MeterStub.exe <meters.txt> serial <port> [<firmware out file>]
//   mono MeterStub.exe <meters.txt> dtu <host:port> <dtu id>
//
// meters.txt: "meter <address> <645-1997|645-2007|698> [on|off]" starts a meter; each following
// line "<identifier> <value>" holds one register. A DL/T 645 value is its BCD digits, most
// significant first; a DL/T 698.45 value is "<dlu|dl|lu> n n ..." for an array of
// double-long-unsigned, double-long or long-unsigned. Lines starting with '#' are comments.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Text;

namespace MeterStub
{
    /// <summary>
    /// A simulated set of meters and a DTU: load fills the shared static meter list from the text
    /// file, and then either serial or dtu runs a receive loop that gathers bytes into a buffer and
    /// calls take until no whole frame is left. take drops bytes before a frame start, sizes the
    /// frame by its kind (boot loader, DL/T 645 or DL/T 698.45) and hands it to bootLoader,
    /// answer645 or answer698. In DTU mode each '~' frame's payload goes through the same take, and
    /// every answer is wrapped back into a '~' frame with the DTU id. Relay state lives in Meter.On
    /// and is changed by a DL/T 645 write, so later status reads see it; firmware pages are written
    /// into firmwareFile.
    /// </summary>
    class Meter
    {
        public string Address;
        public string Protocol;
        public bool On = true;
        public Dictionary<string, string> Registers = new Dictionary<string, string>();
    }

    class Program
    {
        static List<Meter> meters = new List<Meter>();
        static string firmwareFile;

        static int Main(string[] args)
        {
            if (args.Length < 3)
            {
                Console.Error.WriteLine("usage: MeterStub <meters.txt> serial <port> [<firmware out>] | dtu <host:port> <dtu id>");
                return 2;
            }
            load(args[0]);
            if (args[1] == "serial")
            {
                firmwareFile = args.Length > 3 ? args[3] : "firmware.bin";
                serial(args[2]);
            }
            else
                dtu(args[2], args[3]);
            return 0;
        }

        static void load(string file)
        {
            Meter m = null;
            foreach (string raw in File.ReadAllLines(file))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] w = line.Split(new[] { ' ', '\t' }, 2, StringSplitOptions.RemoveEmptyEntries);
                if (w[0] == "meter")
                {
                    string[] p = w[1].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    m = new Meter { Address = p[0].PadLeft(12, '0'), Protocol = p[1], On = p.Length < 3 || p[2] != "off" };
                    meters.Add(m);
                }
                else
                    m.Registers[w[0].ToUpper()] = w[1].Trim();
            }
        }

        // ---------- serial: meters and the boot loader on one port ----------

        static void serial(string port)
        {
            SerialPort sp = new SerialPort(port, 9600, Parity.None, 8, StopBits.One);
            sp.Open();
            List<byte> rx = new List<byte>();
            byte[] buf = new byte[4096];
            Console.WriteLine("MeterStub: {0} meters on {1}", meters.Count, port);
            while (true)
            {
                int n = sp.Read(buf, 0, buf.Length);
                rx.AddRange(buf.Take(n));
                byte[] reply;
                while ((reply = take(rx)) != null)
                {
                    if (reply.Length > 0)
                        sp.Write(reply, 0, reply.Length);
                }
            }
        }

        /// <summary>
        /// Takes one whole frame off the front of rx and returns its answer (empty when none is
        /// due), or null when rx holds no whole frame yet.
        /// </summary>
        static byte[] take(List<byte> rx)
        {
            while (rx.Count > 0 && rx[0] != 0x68 && rx[0] != 0x7E)
                rx.RemoveAt(0);
            if (rx.Count == 0)
                return null;
            byte[] b = rx.ToArray();
            int len;
            if (b[0] == 0x7E)
            {
                if (b.Length < 18)
                    return null;
                len = b[17] == 0x04 ? 1050 : 21;
            }
            else if (b.Length >= 10 && b[7] == 0x68 && b.Length >= 12 + b[9] && b[11 + b[9]] == 0x16)
                len = 12 + b[9];
            else if (b.Length >= 3 && (len = (b[1] | (b[2] & 0x3F) << 8) + 2) <= b.Length && b[len - 1] == 0x16)
            {
            }
            else
            {
                if (b.Length > 2048)
                    rx.RemoveAt(0);
                return null;
            }
            if (b.Length < len)
                return null;
            rx.RemoveRange(0, len);
            byte[] frame = b.Take(len).ToArray();
            if (frame[0] == 0x7E)
                return bootLoader(frame);
            return answer(frame) ?? new byte[0];
        }

        static byte[] answer(byte[] frame)
        {
            if (frame.Length >= 12 && frame[7] == 0x68)
                return answer645(frame);
            return answer698(frame);
        }

        static byte[] bootLoader(byte[] frame)
        {
            if (frame.Length == 21)
            {
                Console.WriteLine("MeterStub: firmware update closed, pages in {0}", firmwareFile);
                return new byte[0];
            }
            int page = frame[21] * 256 + frame[22];
            using (FileStream fs = new FileStream(firmwareFile, page == 1 ? FileMode.Create : FileMode.OpenOrCreate))
            {
                fs.Position = (page - 1) * 1024;
                fs.Write(frame, 25, 1024);
            }
            byte[] reply = new byte[23];
            Buffer.BlockCopy(frame, 0, reply, 0, 21);
            reply[21] = 1;
            reply[22] = 0x7E;
            return reply;
        }

        // ---------- DL/T 645 ----------

        static byte[] bcd(string digits)
        {
            if (digits.Length % 2 != 0)
                digits = "0" + digits;
            byte[] v = new byte[digits.Length / 2];
            for (int i = 0; i < v.Length; i++)
                v[v.Length - 1 - i] = Convert.ToByte(digits.Substring(i * 2, 2), 16);
            return v;
        }

        static string address645(byte[] f)
        {
            string a = "";
            for (int i = 6; i >= 1; i--)
                a += f[i].ToString("X2");
            return a;
        }

        static byte[] frame645(byte[] request, byte ctrl, byte[] data)
        {
            byte[] f = new byte[12 + data.Length];
            Buffer.BlockCopy(request, 0, f, 0, 8);
            f[8] = ctrl;
            f[9] = (byte)data.Length;
            for (int i = 0; i < data.Length; i++)
                f[10 + i] = (byte)(data[i] + 0x33);
            int cs = 0;
            for (int i = 0; i < 10 + data.Length; i++)
                cs += f[i];
            f[10 + data.Length] = (byte)cs;
            f[11 + data.Length] = 0x16;
            return f;
        }

        static byte[] answer645(byte[] f)
        {
            int cs = 0;
            for (int i = 0; i < 10 + f[9]; i++)
                cs += f[i];
            if ((byte)cs != f[10 + f[9]])
                return null;
            Meter m = meters.FirstOrDefault(x => x.Address == address645(f) && x.Protocol.StartsWith("645"));
            if (m == null)
                return null;
            byte[] data = new byte[f[9]];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(f[10 + i] - 0x33);
            byte ctrl = f[8];

            if (ctrl == 0x01 && data.Length >= 2)
            {
                string id = data[1].ToString("X2") + data[0].ToString("X2");
                if (id == "C026")
                    return frame645(f, 0x81, new byte[] { data[0], data[1], (byte)(m.On ? 0x09 : 0x00) });
                if (!m.Registers.ContainsKey(id))
                    return frame645(f, 0xC1, new byte[] { 0x02 });
                return frame645(f, 0x81, data.Take(2).Concat(bcd(m.Registers[id])).ToArray());
            }
            if (ctrl == 0x04 && data.Length >= 2)
            {
                string id = data[1].ToString("X2") + data[0].ToString("X2");
                if (id == "C03D" || id == "C03C")
                {
                    m.On = id == "C03D";
                    Console.WriteLine("MeterStub: meter {0} relay {1}", m.Address, m.On ? "on" : "off");
                    return frame645(f, 0x84, new byte[0]);
                }
                return frame645(f, 0xC4, new byte[] { 0x02 });
            }
            if (ctrl == 0x11 && data.Length >= 4)
            {
                string id = data[3].ToString("X2") + data[2].ToString("X2") + data[1].ToString("X2") + data[0].ToString("X2");
                if (!m.Registers.ContainsKey(id))
                    return frame645(f, 0xD1, new byte[] { 0x02 });
                return frame645(f, 0x91, data.Take(4).Concat(bcd(m.Registers[id])).ToArray());
            }
            return null;
        }

        // ---------- DL/T 698.45 ----------

        /// <summary>
        /// HCS and FCS: CRC-16/X-25.
        /// </summary>
        static ushort fcs(byte[] b, int start, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = start; i < start + len; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++)
                    crc = (ushort)((crc & 1) != 0 ? (crc >> 1) ^ 0x8408 : crc >> 1);
            }
            return (ushort)~crc;
        }

        static byte[] data698(string value)
        {
            string[] w = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            List<byte> d = new List<byte> { 0x01, (byte)(w.Length - 1) };
            foreach (string n in w.Skip(1))
            {
                long v = Convert.ToInt64(n);
                if (w[0] == "lu")
                    d.AddRange(new byte[] { 18, (byte)(v >> 8), (byte)v });
                else
                    d.AddRange(new byte[] { (byte)(w[0] == "dl" ? 5 : 6), (byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v });
            }
            return d.ToArray();
        }

        static byte[] answer698(byte[] f)
        {
            int saLen = (f[4] & 0x0F) + 1;
            int hcsAt = 5 + saLen + 1;
            if (fcs(f, 1, hcsAt - 1) != (f[hcsAt] | f[hcsAt + 1] << 8) || fcs(f, 1, f.Length - 4) != (f[f.Length - 3] | f[f.Length - 2] << 8))
                return null;
            string addr = "";
            for (int i = 4 + saLen; i >= 5; i--)
                addr += f[i].ToString("X2");
            Meter m = meters.FirstOrDefault(x => x.Protocol == "698" && addr.TrimEnd('F') == x.Address);
            if (m == null)
                return null;
            byte[] apdu = f.Skip(hcsAt + 2).Take(f.Length - hcsAt - 5).ToArray();
            if (apdu.Length < 7 || apdu[0] != 0x05 || apdu[1] != 0x01)
                return null;

            // GET-Response-Normal: PIID, the OAD, then the data or a DAR, no follow report, no time tag
            string oi = apdu[3].ToString("X2") + apdu[4].ToString("X2");
            List<byte> resp = new List<byte> { 0x85, 0x01, apdu[2], apdu[3], apdu[4], apdu[5], apdu[6] };
            if (apdu[5] == 2 && m.Registers.ContainsKey(oi))
            {
                resp.Add(0x01);
                resp.AddRange(data698(m.Registers[oi]));
            }
            else
                resp.AddRange(new byte[] { 0x00, 0x06 });
            resp.AddRange(new byte[] { 0x00, 0x00 });

            List<byte> r = new List<byte> { 0x68, 0, 0, 0xC3 };
            r.AddRange(f.Skip(4).Take(saLen + 2));
            int hcs = r.Count;
            r.AddRange(new byte[] { 0, 0 });
            r.AddRange(resp);
            r.AddRange(new byte[] { 0, 0, 0x16 });
            byte[] rb = r.ToArray();
            rb[1] = (byte)(rb.Length - 2);
            rb[2] = (byte)((rb.Length - 2) >> 8);
            ushort h = fcs(rb, 1, hcs - 1);
            rb[hcs] = (byte)h;
            rb[hcs + 1] = (byte)(h >> 8);
            ushort c = fcs(rb, 1, rb.Length - 4);
            rb[rb.Length - 3] = (byte)c;
            rb[rb.Length - 2] = (byte)(c >> 8);
            return rb;
        }

        // ---------- DTU: forwards meter frames over TCP ----------

        static byte[] dtuFrame(byte[] id, byte[] payload)
        {
            List<byte> f = new List<byte> { (byte)'~', 0, 0, 0, 0 };
            f.AddRange(id);
            f.Add((byte)(payload.Length >> 8));
            f.Add((byte)payload.Length);
            f.AddRange(payload);
            f.Add((byte)'~');
            return f.ToArray();
        }

        static void dtu(string hostPort, string dtuId)
        {
            byte[] id = new byte[12];
            string hex = dtuId.PadLeft(24, '0');
            for (int i = 0; i < 12; i++)
                id[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            TcpClient tcp = new TcpClient(hostPort.Split(':')[0], Convert.ToInt32(hostPort.Split(':')[1]));
            NetworkStream ns = tcp.GetStream();
            byte[] reg = dtuFrame(id, Encoding.ASCII.GetBytes("REG"));
            ns.Write(reg, 0, reg.Length);
            Console.WriteLine("MeterStub: DTU {0} registering at {1}", hex, hostPort);

            List<byte> rx = new List<byte>();
            byte[] buf = new byte[4096];
            int n;
            while ((n = ns.Read(buf, 0, buf.Length)) > 0)
            {
                rx.AddRange(buf.Take(n));
                while (rx.Count >= 20 && rx[0] == '~')
                {
                    int len = rx[17] * 256 + rx[18];
                    if (rx.Count < len + 20)
                        break;
                    byte[] payload = rx.Skip(19).Take(len).ToArray();
                    rx.RemoveRange(0, len + 20);
                    if (Encoding.ASCII.GetString(payload) == "REG OK")
                    {
                        Console.WriteLine("MeterStub: DTU registered");
                        continue;
                    }
                    List<byte> meterRx = payload.ToList();
                    byte[] reply;
                    while ((reply = take(meterRx)) != null)
                    {
                        if (reply.Length > 0)
                        {
                            byte[] f = dtuFrame(id, reply);
                            ns.Write(f, 0, f.Length);
                        }
                    }
                }
                while (rx.Count > 0 && rx[0] != '~')
                    rx.RemoveAt(0);
            }
        }
    }
}
