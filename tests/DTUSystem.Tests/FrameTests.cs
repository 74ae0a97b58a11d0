/*
 * Checks the DL/T 645 and DL/T 698.45 frame classes against bytes worked out by hand. Each frame
 * test builds a frame and compares it with expected bytes or checksums. It then parses the frame
 * back, often with preamble bytes ahead of it, and corrupts a checksum to see the parse fail. A
 * local bit-by-bit CRC-16/X-25 is the reference for the 698 header and frame checks. The last
 * tests cover long length prefixes of octet strings and the option class hiding properties while
 * it runs.
 */
using System;
using System.ComponentModel;
using System.Linq;
using BelnoRel;
using BelnoRel.DLT645;
using BelnoRel.DLT698;
using Xunit;

namespace DTUSystem.Tests
{
    public class FrameTests
    {
        // CRC-16/X-25 written bit by bit from its definition, independent of RSTools.
        private static ushort X25(byte[] buf, int start, int len)
        {
            ushort crc = 0xFFFF;
            for (int i = start; i < start + len; i++)
            {
                for (int bit = 0; bit < 8; bit++)
                {
                    // Input bits are taken lowest first and the register shifts right, so the
                    // polynomial appears mirrored as 0x8408. It is applied when the incoming bit
                    // differs from the bit shifted out.
                    bool inBit = ((buf[i] >> bit) & 1) != 0;
                    bool top = (crc & 1) != 0;
                    crc >>= 1;
                    if (inBit ^ top)
                        crc ^= 0x8408;
                }
            }
            return (ushort)~crc;
        }

        [Fact]
        public void Frame645Ex_BuildsAndPicksBack_AndFlagsBadChecksum()
        {
            RSFrame645Ex tx = new RSFrame645Ex { Address = "123456789012", CtrlWord = 0x11, Data = new byte[] { 0x00, 0x00, 0x01, 0x00 } };
            byte[] buf = tx.BuildFrame();
            // The address's digit pairs go out reversed, so "12 34 56 78 90 12" becomes 12 90 78
            // 56 34 12. Each data byte has 0x33 added, so 00 00 01 00 is sent as 33 33 34 33.
            Assert.Equal("68 12 90 78 56 34 12 68 11 04 33 33 34 33", RSTools.ByteArrayToHexStr(buf, 0, 14, true));
            // The checksum is the byte sum of everything from the first 0x68 up to it, modulo 256.
            Assert.Equal((byte)(buf.Take(14).Sum(b => b) % 256), buf[14]);

            byte[] noisy = new byte[] { 0xFE, 0xFE }.Concat(buf).ToArray();
            RSFrame645Ex rx = new RSFrame645Ex();
            // PickFrame returns the index of the start byte, here 2 after the two 0xFE.
            Assert.Equal(2, rx.PickFrame(noisy));
            Assert.False(rx.CSError);
            Assert.Equal("123456789012", rx.Address);
            Assert.Equal(new byte[] { 0x00, 0x00, 0x01, 0x00 }, rx.Data);

            // Inverting the checksum byte is enough to set CSError on the next parse.
            buf[14] ^= 0xFF;
            rx.PickFrame(buf);
            Assert.True(rx.CSError);
        }

        [Fact]
        public void Frame645_ToBufferAndToFrame()
        {
            // The one-digit address is padded to twelve digits, and PrefixCharCount puts two 0xFE
            // ahead of the start byte.
            RSFrame645 tx = new RSFrame645 { Address = "1", CtrlWord = 0x01, DLen = 2, PrefixCharCount = 2 };
            tx.Data[0] = 0x10;
            tx.Data[1] = 0x90;
            byte[] buf = tx.ToBuffer();
            Assert.Equal("FE FE 68 01 00 00 00 00 00 68 01 02 43 C3", RSTools.ByteArrayToHexStr(buf, 0, 14, true));

            RSFrame645 rx = new RSFrame645();
            Assert.Equal(2, rx.ToFrame(buf, 0, buf.Length));
            Assert.Equal("000000000001", rx.Address);
            Assert.Equal(0x90, rx.Data[1]);

            // Index 14 is the checksum here because of the two prefix bytes. A wrong checksum
            // makes ToFrame return -1 instead of the start index.
            buf[14]++;
            Assert.Equal(-1, new RSFrame645().ToFrame(buf, 0, buf.Length));

            // built at an offset, the frame is parsed back from there and leaves the bytes before it
            byte[] at = Enumerable.Repeat((byte)0x55, 5 + buf.Length).ToArray();
            Assert.Equal(buf.Length, tx.ToBuffer(at, 5));
            Assert.Equal(tx.ToBuffer(), at.Skip(5));
            Assert.Equal(0x55, at[4]);
            // The returned index counts from the array's beginning: offset 5 plus the two prefix
            // bytes gives 7.
            Assert.Equal(7, rx.ToFrame(at, 5, buf.Length));
        }

        [Fact]
        public void Frame698_ChecksumsMatchX25_AndPickBack()
        {
            RSDLT698Frame tx = new RSDLT698Frame { DeviceAddr = "123456789012", APDU = new byte[] { 0x05, 0x01, 0x01, 0x40, 0x01, 0x02, 0x00, 0x00 } };
            byte[] f = tx.BuildFrame();
            Assert.Equal(0x68, f[0]);
            // The length field, low byte first, counts every byte except the leading 0x68 and the
            // closing 0x16.
            Assert.Equal(f.Length - 2, f[1] + f[2] * 256);
            Assert.Equal(0x43, f[3]);
            Assert.Equal(0x05, f[4]);
            // The header check covers the 11 bytes after the start byte: length, control, the
            // address type byte with its six address bytes, and the client address. It is stored
            // low byte first.
            ushort hcs = X25(f, 1, 11);
            Assert.Equal(hcs & 0xFF, f[12]);
            Assert.Equal(hcs >> 8, f[13]);
            // The frame check covers everything from the length field up to the byte before
            // itself.
            ushort fcs = X25(f, 1, f.Length - 4);
            Assert.Equal(fcs & 0xFF, f[f.Length - 3]);
            Assert.Equal(fcs >> 8, f[f.Length - 2]);
            Assert.Equal(0x16, f[f.Length - 1]);
            // the standard's check value of CRC-16/X-25
            Assert.Equal(0x906E, RSTools.CalcFcs(System.Text.Encoding.ASCII.GetBytes("123456789"), 0, 9));

            RSDLT698Frame rx = new RSDLT698Frame();
            // With one 0xFE ahead, the start byte sits at index 1.
            Assert.Equal(1, rx.PickFrame(new byte[] { 0xFE }.Concat(f).ToArray()));
            Assert.Equal("123456789012", rx.DeviceAddr);
            Assert.Equal(RSDLT698_DeviceAddrType.Single_Addr, rx.DeviceAddrType);
            Assert.Equal(RSDLT698_DIRPRM.Client_Request, rx.CW_DIRPRM);
            Assert.Equal(tx.APDU, rx.APDU);
        }

        [Fact]
        public void OctetString_LongLengths()
        {
            // Up to 127 the length is a single byte. Beyond that, 0x80 plus the count of length
            // bytes comes first, then the big-endian length, so 300 (0x012C) becomes 82 01 2C.
            Assert.Equal(new byte[] { 0x7F }, RSOetetString.GetOctetLenInfo(new byte[127]));
            Assert.Equal(new byte[] { 0x81, 0x80 }, RSOetetString.GetOctetLenInfo(new byte[128]));
            Assert.Equal(new byte[] { 0x82, 0x01, 0x2C }, RSOetetString.GetOctetLenInfo(new byte[300]));

            byte[] full = new byte[] { 0x82, 0x01, 0x2C }.Concat(Enumerable.Range(0, 300).Select(i => (byte)i)).ToArray();
            RSOetetString s = RSOetetString.PickOetetString(full);
            Assert.Equal(3, s.LenInfo.Length);
            Assert.Equal(300, s.ValueBuffer.Length);
            Assert.Equal(255, s.ValueBuffer[255]);
            // A prefix announcing 300 bytes with only 197 following raises ArgumentException.
            Assert.Throws<ArgumentException>(() => RSOetetString.PickOetetString(full.Take(200).ToArray()));
        }

        [Fact]
        public void SetPropertyVisibility_HidesFromBrowsableFilter()
        {
            RSDLT698Option o = new RSDLT698Option();
            // Filtering on BrowsableAttribute.Yes leaves out whatever properties the option has
            // marked unbrowsable at that moment.
            Func<string[]> visible = () => TypeDescriptor.GetProperties(o, new Attribute[] { BrowsableAttribute.Yes })
                .Cast<PropertyDescriptor>().Select(p => p.Name).ToArray();

            // Local_Serial, the default, shows the serial settings and hides the hosts.
            Assert.Contains("SerialConfig", visible());
            Assert.DoesNotContain("Host", visible());

            o.CommInterface = RSDLT698_CommInterface.Remote_Net;
            Assert.Contains("Host", visible());
            Assert.DoesNotContain("SerialConfig", visible());
            o.CommInterface = RSDLT698_CommInterface.Local_Serial;
        }
    }
}
