/*
 * Holds one DL/T 645 frame and converts it to and from bytes. ToFrame scans a buffer for the first
 * frame with both start bytes, a valid end byte and a matching checksum, then fills the fields.
 * ToBuffer writes optional prefix bytes, then the frame, adding 0x33 to each data byte when
 * Handle33 is set. The string helpers serialize the current fields into a scratch buffer and
 * render them as hex.
 */
using System;

namespace BelnoRel.DLT645
{
    public class RSFrame645
    {
        private string m_address = "000000000000";
        public byte CtrlWord = 0;
        public int DLen = 0;
        /// <summary>
        /// Fixed 1024-byte store. Only the first DLen bytes belong to the frame.
        /// </summary>
        public byte[] Data = new byte[1024];
        /// <summary>
        /// Number of PrefixChar bytes written before the frame by ToBuffer. ToFrame does not use
        /// it.
        /// </summary>
        public int PrefixCharCount = 0;
        public byte PrefixChar = 0xFE;
        /// <summary>
        /// When set, data bytes are stored with 0x33 subtracted and sent with 0x33 added. When
        /// clear, they pass through unchanged.
        /// </summary>
        public bool Handle33 = true;

        public string Address
        {
            get
            {
                return m_address;
            }
            set
            {
                // Short addresses are left-padded with zeros, so "1234" becomes "000000001234".
                // ToBuffer reads the first 12 characters as six hex pairs.
                m_address = value.PadLeft(12, '0');
            }
        }

        /// <summary>
        /// Scans srcBuf from offset for len bytes and returns the index of the first valid frame,
        /// or -1. Candidates whose second start byte or end byte does not match are skipped.
        /// </summary>
        public int ToFrame(byte[] srcBuf, int offset, int len)
        {
            if (len < 12)
                return -1;

            int iStart = -1;
            for (int i = offset; i < offset + len; i++)
            {
                if (srcBuf[i] == 0x68)
                {
                    // A 0x68 too close to the end stops the search with -1, rather than moving on
                    // to later bytes.
                    if (offset + len < i + 12)
                        return -1;

                    if (srcBuf[i + 7] == 0x68)
                    {
                        if (offset + len < srcBuf[i + 9] + 12 + i)
                            return -1;

                        if (srcBuf[i + srcBuf[i + 9] + 11] == 0x16)
                        {
                            // A checksum mismatch on the first well-formed candidate also returns
                            // -1 immediately.
                            if (RSTools.CalcCS(srcBuf, i, srcBuf[i + 9] + 10) != srcBuf[i + srcBuf[i + 9] + 10])
                                return -1;

                            iStart = i;
                            break;
                        }
                    }
                }
            }

            if (iStart == -1)
                return -1;

            m_address = srcBuf[iStart + 6].ToString("X2")
                + srcBuf[iStart + 5].ToString("X2")
                + srcBuf[iStart + 4].ToString("X2")
                + srcBuf[iStart + 3].ToString("X2")
                + srcBuf[iStart + 2].ToString("X2")
                + srcBuf[iStart + 1].ToString("X2");

            CtrlWord = srcBuf[iStart + 8];
            DLen = srcBuf[iStart + 9];
            for (int i = 0; i < DLen; i++)
            {
                if (Handle33)
                    Data[i] = (byte)(srcBuf[10 + i + iStart] - 0x33);
                else
                    Data[i] = srcBuf[10 + i + iStart];
            }

            return iStart;
        }

        /// <summary>
        /// The new array is sized exactly: for example, DLen 3 with no prefix gives 15 bytes.
        /// </summary>
        public byte[] ToBuffer()
        {
            byte[] outBuf = new byte[DLen + 12 + PrefixCharCount];
            ToBuffer(outBuf, 0);
            return outBuf;
        }

        /// <summary>
        /// Writes the prefix and then the frame at offset, and returns the number of bytes written.
        /// For example, DLen 2 with PrefixCharCount 2 writes 16 bytes.
        /// </summary>
        public int ToBuffer(byte[] destBuf, int offset)
        {
            int iTotal = DLen + 12;
            int inRoffset = offset + PrefixCharCount;

            for (int i = offset; i < inRoffset; i++)
                destBuf[i] = this.PrefixChar;

            destBuf[inRoffset] = 0x68;
            destBuf[1 + inRoffset] = Convert.ToByte(Address.Substring(10, 2), 16);
            destBuf[2 + inRoffset] = Convert.ToByte(Address.Substring(8, 2), 16);
            destBuf[3 + inRoffset] = Convert.ToByte(Address.Substring(6, 2), 16);
            destBuf[4 + inRoffset] = Convert.ToByte(Address.Substring(4, 2), 16);
            destBuf[5 + inRoffset] = Convert.ToByte(Address.Substring(2, 2), 16);
            destBuf[6 + inRoffset] = Convert.ToByte(Address.Substring(0, 2), 16);
            destBuf[7 + inRoffset] = 0x68;
            destBuf[8 + inRoffset] = CtrlWord;
            destBuf[9 + inRoffset] = (byte)DLen;
            if (Handle33)
            {
                for (int i = 0; i < destBuf[9 + inRoffset]; i++)
                    destBuf[i + 10 + inRoffset] = (byte)(Data[i] + 0x33);
            }
            else
            {
                for (int i = 0; i < destBuf[9 + inRoffset]; i++)
                    destBuf[i + 10 + inRoffset] = Data[i];
            }
            // The checksum covers the 10 + DLen bytes from the first 0x68 through the last data
            // byte, so it excludes the prefix.
            destBuf[10 + destBuf[9 + inRoffset] + inRoffset] = RSTools.CalcCS(destBuf, inRoffset, destBuf[inRoffset + 9] + 10);
            destBuf[11 + destBuf[9 + inRoffset] + inRoffset] = 0x16;
            
            return iTotal + PrefixCharCount;
        }

        public RSFrame645()
        {
        }

        public string GetDataString()
        {
            return RSTools.ByteArrayToHexStr(Data, 0, DLen, true);
        }

        public string GetFrameString()
        {
            // A 512-byte scratch array is used, so the prefix and the frame must fit in it.
            byte[] sb = new byte[512];
            int itotal = ToBuffer(sb,0);
            return RSTools.ByteArrayToHexStr(sb, 0, itotal, true);
        }

        /// <summary>
        /// Serializes as usual, then overwrites the data area with the stored Data bytes. The hex
        /// therefore shows data values without the 0x33 offset.
        /// </summary>
        public string GetFrameStringSub33()
        {
            byte[] sb = new byte[512];
            int itotal = ToBuffer(sb, 0);

            for (int i = 0; i < sb[9 + PrefixCharCount]; i++)
            {
                sb[i + 10 + PrefixCharCount] = Data[i];
            }

            return RSTools.ByteArrayToHexStr(sb, 0, itotal, true);
        }


    }
}
