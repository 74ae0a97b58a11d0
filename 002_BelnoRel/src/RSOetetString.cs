/*
 * Encodes and decodes the ASN.1 BER-style length prefix of an octet string. Lengths up to 127 take
 * one byte; longer ones take a byte 128+n followed by n big-endian length bytes. GetOctetLenInfo
 * builds only the prefix for a value, while PickOetetString reads a prefix at the start of a
 * buffer and splits it and the value into a new instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BelnoRel
{
    public class RSOetetString
    {
        public byte[] LenInfo;
        public byte[] ValueBuffer;

        public static byte[] GetOctetLenInfo(byte[] src)
        {
            List<byte> bufferlst = new List<byte>();

            int i_len = src.Length;

            if (i_len <= 127)
            {
                bufferlst.Add((byte)i_len);
            }
            else
            {
                List<byte> lenbuffer = new List<byte>();
                while (i_len > 0)
                {
                    // Bytes are gathered least significant first, so 300 yields 0x2C, 0x01, then
                    // Reverse makes 0x01, 0x2C and the prefix becomes 0x82 0x01 0x2C.
                    byte b = (byte)(i_len % 256);
                    lenbuffer.Add(b);

                    i_len >>= 8;
                }

                lenbuffer.Reverse();

                bufferlst.Add((byte)(128 + lenbuffer.Count));

                bufferlst.AddRange(lenbuffer);
            }

            return bufferlst.ToArray();
        }

        public static RSOetetString PickOetetString(byte[] full)
        {
            // An empty array fails here with an index exception, before any length check.
            int i_len = full[0];
            int i_skiplen = 1;
            if (i_len >= 128)
            {
                int i_lenlen = full[0] - 128;
                int i_xlen = 0;

                // A first byte of 0x80 gives zero length bytes, so it is read as an empty value
                // with a one-byte prefix.
                if (i_lenlen > sizeof(int) || i_lenlen > full.Length - 1)
                {
                    throw new ArgumentException("Invalid octet string length field.", "full");
                }

                for (int i = 0; i < i_lenlen; i++)
                {
                    i_xlen <<= 8;
                    i_xlen += full[1 + i];
                }

                i_skiplen = i_lenlen + 1;
                i_len = i_xlen;
            }

            // Four length bytes with the top bit set overflow into a negative int, which this
            // check also rejects.
            if (i_len < 0 || i_len > full.Length - i_skiplen)
            {
                throw new ArgumentException("Octet string length exceeds available data.", "full");
            }

            RSOetetString rs = new RSOetetString();
            rs.LenInfo = new byte[i_skiplen];
            rs.ValueBuffer = new byte[i_len];

            Buffer.BlockCopy(full, 0, rs.LenInfo, 0, i_skiplen);
            // Bytes after the value are ignored, so the caller must advance by LenInfo plus
            // ValueBuffer lengths.
            Buffer.BlockCopy(full, i_skiplen, rs.ValueBuffer, 0, i_len);

            return rs;
        }
    }
}
