using System;
using System.Collections.Generic;
using System.Linq;

namespace DTUSystem.Tests
{
    /// <summary>
    /// Meter replies built from the standards' layouts, for the tests that play the device.
    /// </summary>
    static class MeterFrames
    {
        /// <summary>
        /// DL/T 645: 68, address low byte first, 68, control, length, data + 33h, sum, 16.
        /// </summary>
        public static byte[] Frame645(string address, byte ctrl, params byte[] data)
        {
            List<byte> f = new List<byte> { 0x68 };
            for (int i = 5; i >= 0; i--)
                f.Add(Convert.ToByte(address.Substring(i * 2, 2), 16));
            f.Add(0x68);
            f.Add(ctrl);
            f.Add((byte)data.Length);
            f.AddRange(data.Select(b => (byte)(b + 0x33)));
            f.Add((byte)f.Sum(b => b));
            f.Add(0x16);
            return f.ToArray();
        }

        /// <summary>
        /// The data field of a DL/T 645 request, 33h taken off.
        /// </summary>
        public static byte[] Data645(byte[] frame)
        {
            int i = Array.IndexOf(frame, (byte)0x68);
            return frame.Skip(i + 10).Take(frame[i + 9]).Select(b => (byte)(b - 0x33)).ToArray();
        }

        public static ushort X25(byte[] buf, int start, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = start; i < start + len; i++)
            {
                for (int bit = 0; bit < 8; bit++)
                {
                    bool top = (crc & 1) != 0;
                    crc >>= 1;
                    if (top ^ (((buf[i] >> bit) & 1) != 0))
                        crc ^= 0x8408;
                }
            }
            return (ushort)~crc;
        }

        /// <summary>
        /// DL/T 698.45 frame from the server: 68, length, C3h, a single 6-byte address, client
        /// address 0B, HCS, the APDU, FCS, 16.
        /// </summary>
        public static byte[] Frame698(string address, byte[] apdu, byte ctrl = 0xC3)
        {
            List<byte> f = new List<byte> { 0x68, 0, 0, ctrl, 0x05 };
            for (int i = 5; i >= 0; i--)
                f.Add(Convert.ToByte(address.Substring(i * 2, 2), 16));
            f.Add(0x0B);
            f.AddRange(new byte[] { 0, 0 });
            f.AddRange(apdu);
            f.AddRange(new byte[] { 0, 0, 0x16 });
            byte[] b = f.ToArray();
            b[1] = (byte)(b.Length - 2);
            b[2] = (byte)((b.Length - 2) >> 8);
            ushort hcs = X25(b, 1, 11);
            b[12] = (byte)hcs;
            b[13] = (byte)(hcs >> 8);
            ushort fcs = X25(b, 1, b.Length - 4);
            b[b.Length - 3] = (byte)fcs;
            b[b.Length - 2] = (byte)(fcs >> 8);
            return b;
        }

        /// <summary>
        /// The APDU of a DL/T 698.45 frame with a 6-byte address.
        /// </summary>
        public static byte[] Apdu698(byte[] frame)
        {
            int i = Array.IndexOf(frame, (byte)0x68);
            return frame.Skip(i + 14).Take(frame.Length - i - 17).ToArray();
        }
    }
}
