/*
 * Holds one DL/T 645 frame whose Data array is sized to the payload and always uses the 0x33
 * offset. PickFrame locates the first frame with both start bytes and a valid end byte, decodes
 * it, and keeps a raw copy in FrameBuffer. A checksum mismatch only sets CSError. BuildFrame does
 * the reverse, producing and storing the raw bytes. The string helpers render FrameBuffer or Data,
 * so they show whichever of the two methods ran last.
 */
using System;

namespace BelnoRel.DLT645
{
    public class RSFrame645Ex
    {
        private string m_address = "000000000000";
        public byte CtrlWord = 0;
        /// <summary>
        /// Decoded payload with 0x33 already removed. Its length gives the frame's length byte.
        /// </summary>
        public byte[] Data = new byte[0];

        public string Address
        {
            get
            {
                return m_address;
            }
            set
            {
                m_address = value.PadLeft(12, '0');
            }
        }

        /// <summary>
        /// Set by PickFrame when the received checksum differs from the computed one. The frame is
        /// still accepted.
        /// </summary>
        public bool CSError
        {
            get;
            internal set;
        }

        /// <summary>
        /// Raw frame bytes from the last PickFrame or BuildFrame, with no prefix.
        /// </summary>
        public byte[] FrameBuffer
        {
            get;
            internal set;
        }

        public RSFrame645Ex()
        {
            m_address = "000000000000";
            CtrlWord = 0;
            Data = new byte[0];
            FrameBuffer = new byte[0];
        }

        /// <summary>
        /// Data bytes plus 12 bytes of framing: two start bytes, six address bytes, the control and
        /// length bytes, the checksum and the end byte.
        /// </summary>
        public int GetFrameLen()
        {
            return Data.Length + 12;
        }

        /// <summary>
        /// Returns the index of the first candidate with 0x68 at i and i+7 and 0x16 at i+L+11, or
        /// -1. A 0x68 without enough bytes after it ends the search instead of skipping ahead.
        /// </summary>
        public int PickFrame(byte[] src)
        {
            int srcLen = src.Length;
            if (srcLen < 12)
                return -1;

            int iStart = -1;
            for (int i = 0; i < srcLen; i++)
            {
                if (src[i] == 0x68)
                {
                    if (srcLen < i + 12)
                        return -1;

                    if (src[i + 7] == 0x68)
                    {
                        if (srcLen < src[i + 9] + 12 + i)
                            return -1;

                        if (src[i + src[i + 9] + 11] == 0x16)
                        {
                            CSError = false;
                            // The checksum covers the L + 10 bytes from the first 0x68 through the
                            // last data byte.
                            if (RSTools.CalcCS(src, i, src[i + 9] + 10) != src[i + src[i + 9] + 10])
                            {
                                CSError = true;
                            }
                           
                            iStart = i;

                            break;
                        }
                    }
                }
            }

            if (iStart == -1)
                return -1;

            this.Address = src[iStart + 6].ToString("X2")
                + src[iStart + 5].ToString("X2")
                + src[iStart + 4].ToString("X2")
                + src[iStart + 3].ToString("X2")
                + src[iStart + 2].ToString("X2")
                + src[iStart + 1].ToString("X2");

            this.CtrlWord = src[iStart + 8];
            int dataLen= src[iStart + 9];
            this.Data = new byte[dataLen];
            for (int i = 0; i < dataLen; i++)
            {
                // The byte cast wraps the subtraction, so a raw 0x20 decodes to 0xED.
                Data[i] = (byte)(src[10 + i + iStart] - 0x33);
            }

            this.FrameBuffer = new byte[dataLen + 12];
            Buffer.BlockCopy(src, iStart, FrameBuffer, 0, dataLen + 12);

            return iStart;
        }

        /// <summary>
        /// 构造gb645数据帧
        /// </summary>
        public byte[] BuildFrame()
        {
            // For example, three data bytes give a 15-byte frame, with the checksum at index 13
            // and 0x16 at index 14.
            int len = GetFrameLen();
            this.FrameBuffer = new byte[len];

            this.FrameBuffer[0] = 0x68;
            this.FrameBuffer[1] = Convert.ToByte(Address.Substring(10, 2), 16);
            this.FrameBuffer[2] = Convert.ToByte(Address.Substring(8, 2), 16);
            this.FrameBuffer[3] = Convert.ToByte(Address.Substring(6, 2), 16);
            this.FrameBuffer[4] = Convert.ToByte(Address.Substring(4, 2), 16);
            this.FrameBuffer[5] = Convert.ToByte(Address.Substring(2, 2), 16);
            this.FrameBuffer[6] = Convert.ToByte(Address.Substring(0, 2), 16);
            this.FrameBuffer[7] = 0x68;
            this.FrameBuffer[8] = CtrlWord;
            this.FrameBuffer[9] = (byte)Data.Length;
            
            for (int i = 0; i < Data.Length; i++)
            {
               FrameBuffer[i + 10] = (byte)(Data[i] + 0x33);
            }

            // The checksum covers every byte before itself, from the first 0x68 through the last
            // data byte.
            FrameBuffer[len-2] = RSTools.CalcCS(FrameBuffer, 0, len-2);
            FrameBuffer[len-1]= 0x16;

            return FrameBuffer;
        }

        /// <summary>
        /// 获取数据域(hex格式字符串)
        /// </summary>
        public string GetDataString()
        {
            return RSTools.ByteArrayToHexStr(this.Data, 0, Data.Length, true);
        }

        /// <summary>
        /// 获取帧数据(hex格式字符串)
        /// </summary>
        public string GetFrameString()
        {
            return RSTools.ByteArrayToHexStr(this.FrameBuffer, 0, FrameBuffer.Length, true);
        }

        /// <summary>
        /// 获取帧数据(hex格式字符串)
        /// 其中数据域元素不进行+0x33或者-0x33处理
        /// </summary>
        /// <returns></returns>
        public string GetFrameStringSub33()
        {
            byte[] bs = new byte[FrameBuffer.Length];
            Buffer.BlockCopy(FrameBuffer, 0, bs, 0, bs.Length);

            // Relies on FrameBuffer already holding a frame from PickFrame or BuildFrame whose
            // length byte matches Data.
            for (int i = 0; i < bs[9]; i++)
            {
                bs[i + 10] = Data[i];
            }
            return RSTools.ByteArrayToHexStr(bs, 0, bs.Length, true);
        }
    }
}
