/*
 * Builds and parses DL/T 698 link-layer frames. A frame is 0x68, a two-byte length, a control
 * byte, an address region (flag byte, device address low byte first, client address), a two-byte
 * header check, the APDU, a two-byte frame check and 0x16. BuildFrame sizes the buffer from
 * GetFrameLen, then fills it from GetCtrlWord, GetAddrRegion and the two RSTools.CalcFcs checks.
 * PickFrame finds a frame by its length and end byte and decodes the same fields back, using the
 * static Pick helpers.
 */
using System;
using System.Linq;

namespace BelnoRel.DLT698
{
    /// <summary>
    /// 698帧格式数据对象
    /// </summary>
    public class RSDLT698Frame
    {
        /// <summary>
        /// Hex string of the device address, high digits first. An odd length is padded with 'F'
        /// when the frame is built.
        /// </summary>
        public string DeviceAddr = "01";
        public byte ClientAddr = 0x0B;      //上位机地址
        public RSDLT698_DeviceAddrType DeviceAddrType = RSDLT698_DeviceAddrType.Single_Addr;
        public byte DeviceLogicalAddr = 0;
        public RSDLT698_DIRPRM CW_DIRPRM = RSDLT698_DIRPRM.Client_Request;
        public byte CW_Split = 0;
        public byte CW_SC = 0;
        public RSDLT698_Function CW_Function = RSDLT698_Function.UserData;
        public byte[] APDU = new byte[0];
        public byte[] FrameBuffer = new byte[0];

        /// <summary>
        /// 获取数据长度
        /// </summary>
        /// <returns></returns>
        public int GetDataLen()
        {
            int iDeviceLen = 0;

            // 设备地址
            if (this.DeviceAddrType != RSDLT698_DeviceAddrType.Broadcast_Addr)
            {
                iDeviceLen = this.DeviceAddr.Length;
                // An odd digit count rounds up, matching the 'F' padding in GetAddrRegion: "123"
                // counts as 2 bytes.
                if (iDeviceLen % 2 != 0)
                    iDeviceLen++;
                iDeviceLen /= 2;
            }
            else
                iDeviceLen = 1; // 最后的一个0xAA

            return iDeviceLen + this.APDU.Length + 9;
        }

        /// <summary>
        /// 获取帧长度
        /// </summary>
        /// <returns></returns>
        public int GetFrameLen()
        {
            // The start and end bytes are added, so the 20-byte example is a 22-byte frame. The
            // length field holds the frame length minus 2.
            return GetDataLen() + 2;
        }

        /// <summary>
        /// 获取地址域
        /// </summary>
        public byte[] GetAddrRegion()
        {
            // This changes DeviceAddr itself: "123" becomes "123F", and a broadcast address
            // becomes "AA". A second call sees an even length and adds no further 'F'.
            byte[] getDeviceAddr()
            {
                if (this.DeviceAddrType != RSDLT698_DeviceAddrType.Broadcast_Addr)
                {
                    // 如果不是偶数长度需要补0xF
                    if (this.DeviceAddr.Length % 2 != 0)
                        this.DeviceAddr = this.DeviceAddr + "F";
                }
                else
                    this.DeviceAddr = "AA";

                return RSTools.HexStrToByteArray(this.DeviceAddr).Reverse().ToArray();
            }


            // 地址标识：bit7～bit6 为地址类型，bit5～bit4 为逻辑地址，
            // bit3～bit0 为地址长度减1
            byte getDeviceAddrFlag(int saLen)
            {
                // The address type goes in bits 7–6, the logical address in bits 5–4 and the
                // address length minus 1 in bits 3–0. For example, type value 0, logical address 0
                // and a 6-byte address give 0x05.
                byte addrHex =
                        (byte)(
                                (byte)0 | ((byte)this.DeviceAddrType << 6) |
                                ((this.DeviceLogicalAddr & 0x03) << 4) |
                                (byte)(saLen - 1) & 0x0F
                               );
                return addrHex;
            }

            // 设置地址域
            byte[] addr = getDeviceAddr();

            // 设置源地址表示域
            byte saddrFlag = getDeviceAddrFlag(addr.Length);



            // 构造地址域Buffer
            byte[] region = new byte[addr.Length + 2];
            region[0] = saddrFlag;
            Buffer.BlockCopy(addr, 0, region, 1, addr.Length);
            region[region.Length - 1] = this.ClientAddr;

            return region;
        }

        /// <summary>
        /// 获取控制域
        /// </summary>
        public byte GetCtrlWord()
        {
            // The function goes in bits 0–2, SC in bit 3, split in bit 5 and DIR/PRM in bits 6–7.
            // For example, function 3 with DIR/PRM value 1 and both flags clear gives 0x43.
            byte cw = (byte)(
                    ((byte)CW_Function & 0x07)|
                    ((CW_SC & 0x01) << 3) |
                    ((CW_Split & 0x01) << 5) |
                    (((byte)CW_DIRPRM & 0x03) << 6)
                    );
            return cw;
        }

        /// <summary>
        /// 创建新的报文帧结构
        /// </summary>
        public byte[] BuildFrame()
        {
            // The buffer is sized before GetAddrRegion pads DeviceAddr. GetDataLen already rounds
            // odd lengths up, so the sizes agree.
            FrameBuffer = new byte[GetFrameLen()];
            int offset = 0;

            #region - 起始 68 LL LL C

            Buffer.BlockCopy(new byte[] { 0x68, 0x00, 0x00 }, 0, FrameBuffer, offset, 3);

            // 计算数据长度
            int dataLen = FrameBuffer.Length - 2;
            // The length is stored low byte first: 22 - 2 = 20 gives bytes 0x14, 0x00.
            FrameBuffer[1] = (byte)(dataLen % 256);
            FrameBuffer[2] = (byte)(dataLen / 256);

            // 设置控制域
            FrameBuffer[3] = GetCtrlWord();

            offset += 4;
            #endregion

            #region - 地址域
            // 设置地址域
            var addressRegion = GetAddrRegion();
            Buffer.BlockCopy(addressRegion, 0, FrameBuffer, offset, addressRegion.Length);
            offset += addressRegion.Length;

            // 计算帧头校验HCS
            UInt16 headCs = RSTools.CalcFcs(FrameBuffer, 1, offset - 1);
            FrameBuffer[offset] = (byte)headCs;
            FrameBuffer[offset + 1] = (byte)(headCs >> 8);

            offset += 2;
            #endregion

            #region - APDU
            Buffer.BlockCopy(APDU, 0, FrameBuffer, offset, APDU.Length);
            offset += APDU.Length;
            #endregion

            #region - end fcs 16
            // 计算帧校验FCS
            UInt16 fcs = RSTools.CalcFcs(FrameBuffer, 1, offset - 1);
            FrameBuffer[offset] = (byte)fcs;
            FrameBuffer[offset + 1] = (byte)(fcs >> 8);

            FrameBuffer[offset + 2] = 0x16;
            #endregion

            return FrameBuffer;
        }

        /// <summary>
        /// 获取数据域长度【DL】，范围(0~16383)
        /// </summary>
        public static Int32 PickDataLen(byte[] srcFrame)
        {
            // Only the low 6 bits of the high byte count toward the length. For example, bytes
            // 0x20 and 0x41 give 1 * 256 + 32 = 288.
            return (srcFrame[2] & 0x3F) * 256 + srcFrame[1];
        }

        /// <summary>
        /// 获取公共控制位【CW】
        /// </summary>
        public static byte PickCtrlWord(byte[] srcFrame)
        {
            return srcFrame[3];
        }

        /// <summary>
        /// 获取地址域【EPA，上行/下行，逻辑地址，SA，CA】
        /// </summary>
        public static byte[] PickAddrRegion(byte[] srcFrame)
        {
            // The low nibble of the address flag is the device-address length minus 1. The
            // returned region holds the flag, the address and the client address.
            int addrLen = (srcFrame[4] & 0x0F) + 1;
            byte[] addrRegion = new byte[addrLen + 2];

            // 设备地址 【A1,A2】
            Buffer.BlockCopy(srcFrame, 4, addrRegion, 0, addrLen + 2);

            return addrRegion;
        }

        #region - 解析报文帧 -

        /// <summary>
        /// 解析报文帧
        /// </summary>
        public int PickFrame(byte[] src)
        {
            // Returns the offset of the first 0x68 whose declared length fits in src and ends with
            // 0x16, and sets frameLen to that length plus 2. A 0x68 with fewer than 12 bytes after
            // it ends the search.
            int findFrame(ref int frameLen)
            {
                int srcLen = src.Length;
                int len = 0;

                if (srcLen < 12)
                    return -1;

                for (int i = 0; i < srcLen; i++)
                {
                    if (src[i] == 0x68)
                    {
                        #region 检出最小长度
                        if (srcLen < i + 12)
                            return -1;
                        #endregion

                        #region 取出帧长度
                        len = ((src[i + 2] & 0x3F) * 256 + src[i + 1]);
                        // A stray start byte whose length runs past the data does not end the search.
                        if (srcLen < len + 2 + i)
                            continue;
                        #endregion

                        #region 取出帧
                        // The length must cover the header up to its check sequence.
                        if (src[i + len + 1] == 0x16 && len >= (src[i + 4] & 0x0F) + 10)
                        {
                            frameLen = len + 2;
                            return i;
                        }
                        #endregion
                    }
                }

                return -1;
            }

            // 取长度
            int frameSize = 0;
            int iStart = findFrame(ref frameSize);
            if (iStart < 0)
            {
                return -1;
            }

            // 成功取得数据 - 初始化缓冲区
            this.FrameBuffer = new byte[frameSize];
            Buffer.BlockCopy(src, iStart, this.FrameBuffer, 0, frameSize);

            // 转换为对象



            // 3 C 控制域
            byte[] bufFrame = FrameBuffer;
            // Decodes the control byte with the same bit positions that GetCtrlWord packs.
            byte cw = RSDLT698Frame.PickCtrlWord(bufFrame);
            this.CW_Function = (RSDLT698_Function)(cw & 0x07);
            this.CW_SC = (byte)((cw >> 3) & 0x01);
            this.CW_Split = (byte)((cw >> 5) & 0x01);
            this.CW_DIRPRM = (RSDLT698_DIRPRM)((cw >> 6) & 0x03);

            // 4 SA ~ 5
            byte[] addrRegion = RSDLT698Frame.PickAddrRegion(bufFrame);
            byte saflag = addrRegion[0];
            int addrLen = addrRegion.Length - 2;

            // 设备地址格式/逻辑地址
            this.DeviceAddrType = (RSDLT698_DeviceAddrType)((saflag >> 6) & 0x03);
            this.DeviceLogicalAddr = (byte)((saflag >> 4) & 0x03);

            byte[] daBuf = new byte[addrLen];
            Buffer.BlockCopy(addrRegion, 1, daBuf, 0, addrLen);

            // 地址域
            daBuf = daBuf.Reverse().ToArray(); // 高字←→低字
            this.DeviceAddr = RSTools.ByteArrayToHexStr(daBuf, 0, daBuf.Length, false);
            if (this.DeviceAddr[this.DeviceAddr.Length - 1] == 'F')
            {
                this.DeviceAddr = this.DeviceAddr.Substring(0, this.DeviceAddr.Length - 1);
            }

            // 客户端地址
            this.ClientAddr = addrRegion[addrRegion.Length - 1];

            // 设置Apdu数据
            int headOffset = 4 + addrRegion.Length + 2;
            int apduLen = bufFrame.Length - headOffset - 3;

            this.APDU = new byte[apduLen];
            Buffer.BlockCopy(bufFrame, headOffset, this.APDU, 0, apduLen);

            return iStart;
        }

        #endregion
    }
}
