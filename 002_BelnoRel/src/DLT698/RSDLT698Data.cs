/*
 * Models one value of the DL/T 698.45 data encoding as a tree of RSDLT698Data nodes, and converts
 * it both ways between editable text and bytes. The constructor seeds a node with default text in
 * EditValue and, for composite types, a fixed set of child nodes. BuildDataBuffer then walks the
 * tree and turns each EditValue into ValueBuffer and DataBuffer, where DataBuffer is the value
 * with its type tag and any length or count bytes. PickDataObject goes the other way: it reads a
 * tagged byte array recursively into a new tree and fills EditValue back in from the bytes.
 * GetDescription prints the tree using the DataBuffer each node last built or parsed, so an edited
 * tree needs BuildDataBuffer first for its hex column to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace BelnoRel.DLT698
{
    /// <summary>
    /// DL/T 698.45 数据类
    /// </summary>
    public class RSDLT698Data
    {
        /// <summary>
        /// Backing field for Property. The setter writes each new value into every child through
        /// the child's own Property setter, so the whole subtree below ends up holding the same
        /// value.
        /// </summary>
        private RSDLT698Property m_property;
        /// <summary>
        /// OAD 13class特有参数
        /// </summary>
        public int Choice;
        /// <summary>
        /// 成员集合
        /// </summary>
        public List<RSDLT698Data> DataList;
        /// <summary>
        /// 数据属性
        /// </summary>
        public RSDLT698Property Property
        {
            get { return m_property; }
            set
            {
                m_property = value;
                // Scalar nodes leave DataList null, so this check ends the recursion at the leaves
                // instead of throwing.
                if (DataList != null)
                    foreach (RSDLT698Data data in DataList)
                        data.Property = value;
            }
        }
        /// <summary>
        /// 父数据层级
        /// </summary>
        public int Level
        {
            get
            {
                // Counts this node plus every ancestor reached through ParentData, so a root
                // returns 1 and its direct child returns 2. ParentData is assigned only in
                // PickDataObject. Nodes created through the constructor keep a null parent and so
                // report 1 at any depth.
                RSDLT698Data parent = this;
                int level = 0;
                while (parent != null)
                {
                    ++level;
                    parent = parent.ParentData;
                }
                return level;
            }
        }
        /// <summary>
        /// 父数据
        /// </summary>
        public RSDLT698Data ParentData { get; private set; }
        /// <summary>
        /// 数据序号
        /// </summary>
        public int DataIndex { get; private set; } = 1;
        /// <summary>
        /// 数据首字节，标识类型
        /// </summary>
        public RSDLT698_DataType DataType = RSDLT698_DataType.DLT698_DATA_TYPE_INT32;
        /// <summary>
        /// 数据类型的长度
        /// </summary>
        public int ValueLen = 4;
        /// <summary>
        /// 编辑的时候的值
        /// </summary>
        public string EditValue = "0";
        /// <summary>
        /// 仅包含值的缓存，没有类型和长度信息
        /// </summary>
        public byte[] ValueBuffer = new byte[0];
        /// <summary>
        /// 包含类型、长度、值的数据缓存
        /// </summary>
        public byte[] DataBuffer = new byte[0];
        /// <summary>
        /// 无参的构造函数，设定基本属性的默认值
        /// </summary>
        public RSDLT698Data()
        {

        }

        /// <summary>
        /// 有参数的构造函数，根据变量类型设定变量的子结构
        /// </summary>
        /// <param name="dataType">变量类型</param>
        /// <param name="choice">OAD中的[level]选项</param>
        public RSDLT698Data(RSDLT698_DataType dataType, int choice = 0)
        {
            // The type decides the default EditValue, which is text that BuildDataBuffer can parse
            // back for that type. For composite types it also decides which child nodes are
            // created up front. The choice argument affects only the RSD, CSD and MS layouts and
            // is also kept in Choice.
            DataType = dataType;
            Choice = choice;
            switch (DataType)
            {
                // ARRAY and STRUCTURE start with an empty list. Members are added by the caller,
                // and BuildDataBuffer writes the member count from DataList.Count.
                case RSDLT698_DataType.DLT698_DATA_TYPE_ARRAY:
                case RSDLT698_DataType.DLT698_DATA_TYPE_STRUCTURE:
                    {
                        DataList = new List<RSDLT698Data>();
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_BIT_STRING:
                    {
                        // Bit strings are edited as a string of '0' and '1' characters. The
                        // default has eight characters, so it packs into exactly one byte.
                        EditValue = "10101010";
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_OCTET_STRING:
                case RSDLT698_DataType.DLT698_DATA_TYPE_STRING:
                case RSDLT698_DataType.DLT698_DATA_TYPE_UTF8_STRING:
                    {
                        // String types start as empty text. For STRING and UTF8_STRING this
                        // encodes as the type byte followed by a zero length byte.
                        EditValue = ""; break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_BOOLEAN:
                    {
                        // BuildDataBuffer treats only "false" and "0" as false, so this TrueString
                        // default encodes as 1.
                        EditValue = bool.TrueString; break;
                    }
                // Every integer and enum type shares the "0" default. BuildDataBuffer converts the
                // text with the Convert method for the matching width, so the text must fit that
                // width or the conversion throws.
                case RSDLT698_DataType.DLT698_DATA_TYPE_INT32:
                case RSDLT698_DataType.DLT698_DATA_TYPE_UINT32:
                case RSDLT698_DataType.DLT698_DATA_TYPE_INT8:
                case RSDLT698_DataType.DLT698_DATA_TYPE_INT16:
                case RSDLT698_DataType.DLT698_DATA_TYPE_UINT8:
                case RSDLT698_DataType.DLT698_DATA_TYPE_UINT16:
                case RSDLT698_DataType.DLT698_DATA_TYPE_INT64:
                case RSDLT698_DataType.DLT698_DATA_TYPE_UINT64:
                case RSDLT698_DataType.DLT698_DATA_TYPE_ENUM:
                    {
                        EditValue = "0";
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_FLOAT32:
                case RSDLT698_DataType.DLT698_DATA_TYPE_FLOAT64:
                    {
                        // Floating types start at zero written with a decimal point.
                        EditValue = "0.0";
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_DATETIME:
                    {
                        // DATETIME text has the layout "yyyy-MM-dd HH:mm:ss.fff,w", where w is the
                        // DayOfWeek number (Sunday is 0). BuildDataBuffer splits on the space, the
                        // dot and the comma in exactly this layout.
                        EditValue = string.Format("{0},{1}", DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss.fff"), (byte)DateTime.Now.DayOfWeek);
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_DATE:
                    {
                        // DATE text is "yyyy-MM-dd,w", with the same day-of-week suffix as
                        // DATETIME.
                        EditValue = string.Format("{0},{1}", DateTime.Now.ToString(@"yyyy-MM-dd"), (byte)DateTime.Now.DayOfWeek);
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_TIME:
                    {
                        // TIME holds only hours, minutes and seconds, matching its three-byte
                        // encoding.
                        EditValue = string.Format("{0}", DateTime.Now.ToString(@"HH:mm:ss"));
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_DATETIME_S:
                    {
                        // DATETIME_S drops the milliseconds and the weekday, matching its
                        // seven-byte encoding.
                        EditValue = string.Format("{0}", DateTime.Now.ToString(@"yyyy-MM-dd HH:mm:ss"));
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_OI:
                    {
                        // OI is edited as hex text; "0000" gives the two zero value bytes that
                        // BuildDataBuffer expects.
                        EditValue = string.Format("{0}", "0000"); break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_OAD:
                case RSDLT698_DataType.DLT698_DATA_TYPE_OMD:
                    {
                        // OAD and OMD are four bytes of hex text. BuildDataBuffer removes spaces
                        // before converting, so this spaced default becomes "00000200".
                        EditValue = string.Format("{0}", "00 00 02 00"); break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_ROAD:
                    {
                        // ROAD is modelled as a leading OAD followed by further OADs. The two
                        // defaults give a ROAD with one OAD after the first, which BuildDataBuffer
                        // encodes with a count byte of 1.
                        DataList = new List<RSDLT698Data>();
                        DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_OAD, 0));
                        DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_OAD, 0));
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_TI:
                    {
                        // TI text is two comma-separated numbers. BuildDataBuffer reads the first
                        // as a byte and the second as a 16-bit value, so this default parses as 0
                        // and 0.
                        EditValue = string.Format("{0}", "0,000"); break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_TSA:
                case RSDLT698_DataType.DLT698_DATA_TYPE_MAC:
                case RSDLT698_DataType.DLT698_DATA_TYPE_RN:
                    {
                        // TSA, MAC and RN are stored as hex text with a length prefix, and the
                        // default is four zero bytes written with spaces.
                        EditValue = string.Format("{0}", "00 00 00 00"); break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_REGION:
                    {
                        // REGION gets an ENUM child and two UINT32 children. BuildDataBuffer reads
                        // them by index 0, 1 and 2 in this order.
                        DataList = new List<RSDLT698Data>();
                        DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_ENUM, 0));
                        DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT32, 0));
                        DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT32, 0));
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_SCALER_UINT:
                    {
                        // SCALER_UINT text is two comma-separated numbers: the first is read as a
                        // signed byte and the second as an unsigned byte.
                        EditValue = string.Format("{0}", "0,1"); break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_RSD:
                    {
                        // RSD is a two-child node: a UINT8 whose EditValue is the choice, and a
                        // STRUCTURE holding the fields for that choice. BuildDataBuffer reads the
                        // choice back from this first child, not from the Choice field. Changing
                        // the choice later therefore means editing DataList[0].EditValue and
                        // reshaping DataList[1] to match.
                        DataList = new List<RSDLT698Data>();
                        RSDLT698Data data = new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8, 0);
                        data.EditValue = string.Format("{0}", choice);
                        DataList.Add(data);

                        data = new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_STRUCTURE, 0);
                        DataList.Add(data);
                        // Each choice fills the structure with the children that BuildDataBuffer
                        // indexes for it. A choice of 0, or any value above 10, leaves the
                        // structure empty.
                        if (choice == 1)
                        {
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_OAD, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8, 0));
                        }
                        if (choice == 2)
                        {
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_OAD, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8, 0));
                        }
                        if (choice == 3)
                        {
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_TSA, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_TSA, 0));
                        }
                        if (choice == 4)
                        {
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_DATETIME_S, 0));
                            // The nested MS is created with choice 3, so its array carries two TSA
                            // items.
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_MS, 3));
                        }
                        if (choice == 5)
                        {
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_DATETIME_S, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_MS, 3));
                        }
                        // Choices 6, 7 and 8 share one four-field layout, and BuildDataBuffer
                        // handles them with the same branch.
                        if (choice == 6 || choice == 7 || choice == 8)
                        {
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_DATETIME_S, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_DATETIME_S, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_TI, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_MS, 3));
                        }
                        if (choice == 9)
                        {
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8, 0));
                        }
                        if (choice == 10)
                        {
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_MS, 3));
                        }
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_CSD:
                    {
                        DataList = new List<RSDLT698Data>();
                        RSDLT698Data data = new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8, 0);
                        data.EditValue = string.Format("{0}", choice);
                        DataList.Add(data);
                        // CSD keeps its choice in a UINT8 child and the selected target as the
                        // second child: choice 0 gets an OAD and every other value gets a ROAD.
                        // BuildDataBuffer picks the choice byte from the second child's type, not
                        // from this text.
                        if (choice == 0)
                            DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_OAD, 0));
                        else
                            DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_ROAD, 0));
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_MS:
                    {
                        // MS mirrors RSD: the first child holds the choice text and the second is
                        // an ARRAY whose items depend on it. Choices 0 and 1 leave the array
                        // empty, and BuildDataBuffer writes no items for them.
                        DataList = new List<RSDLT698Data>();
                        RSDLT698Data data = new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8, 0);
                        data.EditValue = string.Format("{0}", choice);
                        DataList.Add(data);

                        data = new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_ARRAY, 0);
                        DataList.Add(data);
                        if (choice == 2)
                        {
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8, 0));
                        }
                        if (choice == 3)
                        {
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_TSA, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_TSA, 0));
                        }
                        if (choice == 4)
                        {
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT16, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT16, 0));
                        }
                        // Choices 5 to 7 get REGION items. When encoding these choices,
                        // BuildDataBuffer strips two leading bytes from each item.
                        if (choice == 5 || choice == 6 || choice == 7)
                        {
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_REGION, 0));
                            data.DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_REGION, 0));
                        }

                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_SID:
                    {
                        // SID is a UINT32 followed by an OCTET_STRING, the two indices that its
                        // encoding reads.
                        DataList = new List<RSDLT698Data>();
                        DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT32, 0));
                        DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_OCTET_STRING, 0));
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_SID_MAC:
                    {
                        // SID_MAC pairs a nested SID with a MAC, in the order that encoding and
                        // parsing expect.
                        DataList = new List<RSDLT698Data>();
                        DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_SID, 0));
                        DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_MAC, 0));
                        break;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_RCSD:
                    {
                        // RCSD starts with one CSD of choice 0, so it holds an OAD target.
                        DataList = new List<RSDLT698Data>();
                        DataList.Add(new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_CSD, 0));
                        break;
                    }
                // Any other type keeps the field initializer values: EditValue "0" and a null
                // DataList.
                default:
                    break;
            }
        }
        /// <summary>
        /// 根据结构体创建字节数组
        /// </summary>
        /// <returns></returns>
        public byte[] BuildDataBuffer()
        {
            // Rebuilds ValueBuffer, DataBuffer and ValueLen from EditValue and the children, then
            // returns DataBuffer. Composite cases call BuildDataBuffer on their children, so one
            // call on the root refreshes the whole subtree. Text is parsed with Convert and string
            // splitting. Text that doesn't match the expected layout or range throws
            // FormatException, OverflowException or IndexOutOfRangeException out of this method.
            switch (DataType)
            {
                case RSDLT698_DataType.DLT698_DATA_TYPE_ARRAY:
                case RSDLT698_DataType.DLT698_DATA_TYPE_STRUCTURE:
                    {
                        List<byte> buffer = new List<byte>();
                        List<RSDLT698Data> list = DataList;
                        // For containers, ValueLen is the member count, not a byte length.
                        ValueLen = list.Count;

                        buffer.Add((byte)DataType);
                        // The count goes into a single byte, so more than 255 members keep only
                        // the low 8 bits of the count.
                        buffer.Add((byte)list.Count);

                        foreach (RSDLT698Data data in list)
                        {
                            // Each member contributes its full tagged encoding, type byte first.
                            byte[] temp = data.BuildDataBuffer();
                            if (temp != null)
                                buffer.AddRange(temp);
                        }

                        DataBuffer = buffer.ToArray();
                        // ValueBuffer is the encoding without the tag and count bytes. Example: a
                        // STRUCTURE holding UINT8 5 and UINT16 258 gives DataBuffer [STRUCTURE,
                        // 02, UINT8, 05, UINT16, 01, 02], and ValueBuffer is the last five of
                        // those bytes.
                        ValueBuffer = new byte[DataBuffer.Length - 2];
                        Buffer.BlockCopy(DataBuffer, 2, ValueBuffer, 0, ValueBuffer.Length);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_BIT_STRING:
                    {
                        // ValueLen is the number of bit characters, and the byte count rounds up
                        // to whole octets. Example: "101" has 3 characters and needs 1 byte, while
                        // 12 characters need 2.
                        ValueLen = EditValue.Length;
                        int len = 0;
                        if (ValueLen % 8 == 0)
                            len = ValueLen / 8;
                        else
                            len = ValueLen / 8 + 1;
                        // Left-padding with '0' puts the last character in the lowest bit of the
                        // last byte. Example: "101" is padded to "00000101", which becomes value
                        // byte 0x05.
                        string bits = EditValue.PadLeft(len * 8, '0');
                        ValueBuffer = new byte[len];
                        for (int i = 0; i < len; i++)
                        {
                            // Convert.ToByte with base 2 throws FormatException on any character
                            // other than '0' or '1'.
                            ValueBuffer[i] = Convert.ToByte(bits.Substring(i * 8, 8), 2);
                        }
                        DataBuffer = new byte[len + 2];
                        DataBuffer[0] = (byte)DataType;
                        // The length byte carries the bit count, not the byte count. Beyond 255
                        // bits it keeps only the low 8 bits.
                        DataBuffer[1] = (byte)ValueLen;
                        Buffer.BlockCopy(ValueBuffer, 0, DataBuffer, 2, len);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_OCTET_STRING:
                case RSDLT698_DataType.DLT698_DATA_TYPE_STRING:
                case RSDLT698_DataType.DLT698_DATA_TYPE_UTF8_STRING:
                    {
                        byte[] temp;
                        // OCTET_STRING text is hex and goes through RSTools.HexStrToByteArray; the
                        // other two string types are stored as their UTF-8 bytes.
                        if (DataType == RSDLT698_DataType.DLT698_DATA_TYPE_OCTET_STRING)
                            temp = RSTools.HexStrToByteArray(EditValue);
                        else
                            temp = Encoding.UTF8.GetBytes(EditValue);
                        ValueLen = temp.Length;
                        ValueBuffer = temp;

                        int tempLen = temp.Length;
                        // Lengths up to 127 fit in the single length byte after the tag.
                        if (tempLen <= 127)
                        {
                            DataBuffer = new byte[temp.Length + 2];
                            DataBuffer[0] = (byte)DataType;
                            DataBuffer[1] = (byte)ValueLen;
                            Buffer.BlockCopy(temp, 0, DataBuffer, 2, ValueLen);
                        }
                        else
                        {
                            //增加长度的子长度
                            List<byte> tempList = new List<byte>();
                            // Longer values use the extended form. The length byte is 0x80 plus
                            // the number of length bytes that follow, and those bytes carry the
                            // length most significant first. The loop collects the bytes least
                            // significant first, and Reverse puts them in order. Example: 300
                            // bytes is 0x012C, collected as [2C, 01], reversed to [01, 2C], with a
                            // length byte of 0x82.
                            for (; tempLen > 0; tempLen >>= 8)
                            {
                                byte value = (byte)(tempLen % 256);
                                tempList.Add(value);
                            }
                            tempList.Reverse();

                            DataBuffer = new byte[temp.Length + 2 + tempList.Count];
                            DataBuffer[0] = (byte)DataType;
                            DataBuffer[1] = (byte)(0x80 + tempList.Count);
                            Buffer.BlockCopy(tempList.ToArray(), 0, DataBuffer, 2, tempList.Count);
                            // The value bytes start after the tag, the marker byte and the extra
                            // length bytes.
                            Buffer.BlockCopy(temp, 0, DataBuffer, 2 + tempList.Count, ValueLen);
                        }
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_BOOLEAN:
                case RSDLT698_DataType.DLT698_DATA_TYPE_INT8:
                case RSDLT698_DataType.DLT698_DATA_TYPE_UINT8:
                case RSDLT698_DataType.DLT698_DATA_TYPE_ENUM:
                    {
                        // Single-byte types are one tag byte and one value byte, with no length
                        // prefix.
                        ValueLen = 1;
                        DataBuffer = new byte[2];
                        DataBuffer[0] = (byte)DataType;
                        if (DataType == RSDLT698_DataType.DLT698_DATA_TYPE_BOOLEAN)
                        {
                            // Any text other than "false" (in any letter case) or "0" encodes as
                            // 1. So "no" or an empty string also encode as true.
                            if (EditValue.ToLower() == "false" || EditValue == "0")
                                DataBuffer[1] = 0x00;
                            else
                                DataBuffer[1] = 0x01;
                        }
                        else if (DataType == RSDLT698_DataType.DLT698_DATA_TYPE_INT8)
                        {
                            // INT8 parses the text as signed and stores its two's-complement byte,
                            // so "-1" becomes 0xFF. Values outside -128..127 throw
                            // OverflowException.
                            sbyte value = Convert.ToSByte(EditValue);
                            DataBuffer[1] = (byte)value;
                        }
                        else
                        {
                            // UINT8 and ENUM accept only 0..255; Convert.ToByte throws outside
                            // that range.
                            byte value = Convert.ToByte(EditValue);
                            DataBuffer[1] = value;
                        }
                        ValueBuffer = new byte[1];
                        ValueBuffer[0] = DataBuffer[1];
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_INT16:
                case RSDLT698_DataType.DLT698_DATA_TYPE_UINT16:
                    {
                        ValueLen = 2;
                        if (DataType == RSDLT698_DataType.DLT698_DATA_TYPE_INT16)
                        {
                            Int16 value = Convert.ToInt16(EditValue);
                            // Values are written high byte first. Example: INT16 -2 gives FF FE,
                            // and the division form below turns UINT16 258 into 01 02.
                            ValueBuffer = new byte[] { (byte)(value >> 8), (byte)(value) };
                        }
                        else
                        {
                            UInt16 value = Convert.ToUInt16(EditValue);
                            ValueBuffer = new byte[] { (byte)(value / 256), (byte)(value % 256) };
                        }
                        // Fixed-width numbers have no length byte: DataBuffer is the tag followed
                        // by ValueLen value bytes.
                        DataBuffer = new byte[ValueLen + 1];
                        DataBuffer[0] = (byte)DataType;
                        Buffer.BlockCopy(ValueBuffer, 0, DataBuffer, 1, ValueLen);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_INT32:
                case RSDLT698_DataType.DLT698_DATA_TYPE_UINT32:
                    {
                        ValueLen = 4;
                        if (DataType == RSDLT698_DataType.DLT698_DATA_TYPE_INT32)
                        {
                            Int32 value = Convert.ToInt32(EditValue);
                            // The shifts take each byte from most to least significant. Each
                            // (byte) cast keeps the low 8 bits of the shifted value, which yields
                            // the two's-complement bytes for negative numbers. Example: 1000 gives
                            // 00 00 03 E8.
                            ValueBuffer = new byte[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)(value) };
                        }
                        else
                        {
                            UInt32 value = Convert.ToUInt32(EditValue);
                            // Dividing by powers of 256 and casting to byte picks the same bytes
                            // as shifting, because the cast drops everything above the low 8 bits.
                            ValueBuffer = new byte[] { (byte)(value / (256 * 256 * 256)), (byte)(value / (256 * 256)), (byte)(value / 256), (byte)(value % 256) };
                        }
                        DataBuffer = new byte[ValueLen + 1];
                        DataBuffer[0] = (byte)DataType;
                        Buffer.BlockCopy(ValueBuffer, 0, DataBuffer, 1, ValueLen);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_INT64:
                case RSDLT698_DataType.DLT698_DATA_TYPE_UINT64:
                    {
                        ValueLen = 8;
                        if (DataType == RSDLT698_DataType.DLT698_DATA_TYPE_INT64)
                        {
                            Int64 value = Convert.ToInt64(EditValue);
                            // The same high-to-low shift pattern as INT32, extended to eight
                            // bytes.
                            ValueBuffer = new byte[] { (byte)(value >> 56), (byte)(value >> 48), (byte)(value >> 40), (byte)(value >> 32), (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)(value) };
                        }
                        else
                        {
                            UInt64 value = Convert.ToUInt64(EditValue);
                            // The ulong constants keep the divisors from overflowing int, and the
                            // byte casts keep one byte per position.
                            ValueBuffer = new byte[] { (byte)(value / (256UL * 256 * 256 * 256 * 256 * 256 * 256)), (byte)(value / (256UL * 256 * 256 * 256 * 256 * 256)), (byte)(value / (256UL * 256 * 256 * 256 * 256)), (byte)(value / (256UL * 256 * 256 * 256)), (byte)(value / (256UL * 256 * 256)), (byte)(value / (256UL * 256)), (byte)(value / (256)), (byte)(value % (256)) };
                        }
                        DataBuffer = new byte[ValueLen + 1];
                        DataBuffer[0] = (byte)DataType;
                        Buffer.BlockCopy(ValueBuffer, 0, DataBuffer, 1, ValueLen);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_FLOAT32:
                case RSDLT698_DataType.DLT698_DATA_TYPE_FLOAT64:
                    {
                        if (DataType == RSDLT698_DataType.DLT698_DATA_TYPE_FLOAT32)
                        {
                            DataBuffer = new byte[5];
                            ValueLen = 4;
                            // BitConverter returns bytes in host order, so reversing them gives
                            // big-endian output on a little-endian host. Example: FLOAT32 1.0
                            // becomes 3F 80 00 00.
                            ValueBuffer = BitConverter.GetBytes(Convert.ToSingle(EditValue)).Reverse().ToArray();
                        }
                        else
                        {
                            DataBuffer = new byte[9];
                            ValueLen = 8;
                            ValueBuffer = BitConverter.GetBytes(Convert.ToDouble(EditValue)).Reverse().ToArray();
                        }
                        DataBuffer[0] = (byte)DataType;
                        Buffer.BlockCopy(ValueBuffer, 0, DataBuffer, 1, ValueLen);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_DATETIME:
                    {
                        ValueLen = 10;
                        byte[] buffer = new byte[10];
                        // The text must have a space between date and time, a dot before the
                        // milliseconds and a comma before the weekday. If any of them is missing,
                        // an index lookup throws IndexOutOfRangeException.
                        string date = EditValue.Split(' ')[0];
                        string time = EditValue.Split(' ')[1].Split('.')[0];

                        // Splitting on '.' and then on ',' isolates the millisecond digits between
                        // the dot and the weekday.
                        string time2 = EditValue.Split('.')[1].Split(',')[0];

                        // The year takes two bytes, high then low, via division and remainder by
                        // 256.
                        buffer[0] = (byte)(Convert.ToInt32(date.Split('-')[0]) / 256);
                        buffer[1] = (byte)(Convert.ToInt32(date.Split('-')[0]) % 256);
                        buffer[2] = (byte)Convert.ToInt32(date.Split('-')[1]);
                        buffer[3] = (byte)Convert.ToInt32(date.Split('-')[2]);
                        // The weekday is stored at index 4, between the day and the hour, although
                        // it comes last in the text.
                        buffer[4] = (byte)Convert.ToInt32(EditValue.Split(',')[1]);

                        buffer[5] = (byte)Convert.ToInt32(time.Split(':')[0]);
                        buffer[6] = (byte)Convert.ToInt32(time.Split(':')[1]);
                        buffer[7] = (byte)Convert.ToInt32(time.Split(':')[2]);

                        // Milliseconds take two bytes, high then low. Example: 123 gives 00 7B,
                        // and 999 gives 03 E7.
                        buffer[8] = (byte)(Convert.ToInt32(time2) / 256);
                        buffer[9] = (byte)(Convert.ToInt32(time2) % 256);

                        ValueBuffer = buffer;
                        DataBuffer = new byte[ValueLen + 1];
                        DataBuffer[0] = (byte)DataType;
                        Buffer.BlockCopy(buffer, 0, DataBuffer, 1, ValueLen);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_DATE:
                    {
                        // DATE uses the first five bytes of the DATETIME layout: two year bytes,
                        // month, day, and the weekday taken from after the comma.
                        ValueLen = 5;
                        byte[] buffer = new byte[5];
                        string date = EditValue.Split(',')[0];

                        buffer[0] = (byte)(Convert.ToInt32(date.Split('-')[0]) / 256);
                        buffer[1] = (byte)(Convert.ToInt32(date.Split('-')[0]) % 256);
                        buffer[2] = (byte)Convert.ToInt32(date.Split('-')[1]);
                        buffer[3] = (byte)Convert.ToInt32(date.Split('-')[2]);
                        buffer[4] = (byte)Convert.ToInt32(EditValue.Split(',')[1]);

                        ValueBuffer = buffer;
                        DataBuffer = new byte[ValueLen + 1];
                        DataBuffer[0] = (byte)DataType;
                        Buffer.BlockCopy(buffer, 0, DataBuffer, 1, ValueLen);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_TIME:
                    {
                        // TIME is three bytes: hour, minute and second, each parsed from the
                        // colon-separated text and cast to a byte.
                        ValueLen = 3;
                        byte[] buffer = new byte[3];
                        string time = EditValue;

                        buffer[0] = (byte)Convert.ToInt32(time.Split(':')[0]);
                        buffer[1] = (byte)Convert.ToInt32(time.Split(':')[1]);
                        buffer[2] = (byte)Convert.ToInt32(time.Split(':')[2]);
                        ValueBuffer = buffer;
                        DataBuffer = new byte[ValueLen + 1];
                        DataBuffer[0] = (byte)DataType;
                        Buffer.BlockCopy(buffer, 0, DataBuffer, 1, ValueLen);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_DATETIME_S:
                    {
                        // DATETIME_S is the DATETIME layout without the weekday and milliseconds:
                        // year high and low, month, day, hour, minute, second.
                        ValueLen = 7;
                        byte[] buffer = new byte[7];
                        string date = EditValue.Split(' ')[0];
                        string time = EditValue.Split(' ')[1];

                        buffer[0] = (byte)(Convert.ToInt32(date.Split('-')[0]) / 256);
                        buffer[1] = (byte)(Convert.ToInt32(date.Split('-')[0]) % 256);
                        buffer[2] = (byte)Convert.ToInt32(date.Split('-')[1]);
                        buffer[3] = (byte)Convert.ToInt32(date.Split('-')[2]);

                        buffer[4] = (byte)Convert.ToInt32(time.Split(':')[0]);
                        buffer[5] = (byte)Convert.ToInt32(time.Split(':')[1]);
                        buffer[6] = (byte)Convert.ToInt32(time.Split(':')[2]);

                        ValueBuffer = buffer;
                        DataBuffer = new byte[ValueLen + 1];
                        DataBuffer[0] = (byte)DataType;
                        Buffer.BlockCopy(buffer, 0, DataBuffer, 1, ValueLen);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_OI:
                    {
                        string oi = EditValue.Trim();
                        oi = oi.Trim();
                        oi = oi.Replace(" ", "");
                        // Spaces are removed and the hex text is padded on the left to four
                        // digits, so "1" becomes "0001". ValueLen is fixed at 2, so only the first
                        // two converted bytes go into DataBuffer, and fewer than two bytes make
                        // the copy throw.
                        oi = oi.PadLeft(4, '0');
                        ValueLen = 2;
                        ValueBuffer = RSTools.HexStrToByteArray(oi);
                        DataBuffer = new byte[ValueLen + 1];
                        DataBuffer[0] = (byte)DataType;
                        Buffer.BlockCopy(ValueBuffer, 0, DataBuffer, 1, ValueLen);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_OAD:
                case RSDLT698_DataType.DLT698_DATA_TYPE_OMD:
                    {
                        string oad = EditValue.Trim();
                        oad = oad.Trim();
                        oad = oad.Replace(" ", "");
                        // Same normalising as OI, but padded to eight hex digits. Only the first
                        // four converted bytes are copied into DataBuffer.
                        oad = oad.PadLeft(8, '0');
                        ValueLen = 4;
                        ValueBuffer = RSTools.HexStrToByteArray(oad);
                        DataBuffer = new byte[ValueLen + 1];
                        DataBuffer[0] = (byte)DataType;
                        Buffer.BlockCopy(ValueBuffer, 0, DataBuffer, 1, ValueLen);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_ROAD:
                    {
                        // An empty list breaks out of the switch to the fallback at the end, which
                        // returns a single 0 byte. A first child that isn't an OAD does the same.
                        if (DataList.Count <= 0)
                            break;
                        List<byte> buffer = new List<byte>();
                        buffer.Add((byte)DataType);
                        RSDLT698Data data = DataList[0];
                        if (data.DataType != RSDLT698_DataType.DLT698_DATA_TYPE_OAD)
                            break;
                        // OADs inside a ROAD carry no tag, so each child's encoding is added with
                        // its first byte skipped.
                        buffer.AddRange(data.BuildDataBuffer().Skip(1));
                        // The count byte is DataList.Count - 1, the number of OADs after the
                        // first. The loop below stops at the first child that isn't an OAD.
                        // Example: the constructor's two OADs give the tag, 4 bytes, 01 and 4 more
                        // bytes, ten bytes in all.
                        buffer.Add((byte)(DataList.Count - 1));
                        for (int i = 1; i < DataList.Count; i++)
                        {
                            data = DataList[i];
                            if (data.DataType != RSDLT698_DataType.DLT698_DATA_TYPE_OAD)
                                break;
                            buffer.AddRange(data.BuildDataBuffer().Skip(1));
                        }
                        DataBuffer = buffer.ToArray();
                        // ValueLen counts all the OADs including the first, and ValueBuffer drops
                        // only the tag byte.
                        ValueLen = DataList.Count;
                        ValueBuffer = new byte[DataBuffer.Length - 1];
                        Buffer.BlockCopy(DataBuffer, 1, ValueBuffer, 0, ValueBuffer.Length);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_TI:
                    {
                        // The first number becomes one byte and the second a 16-bit value written
                        // high byte first; Convert.ToUInt16 throws outside 0..65535. Example:
                        // "3,15" gives 03 00 0F.
                        byte unitType = Convert.ToByte(EditValue.Split(',')[0]);
                        int interval = Convert.ToUInt16(EditValue.Split(',')[1]);
                        ValueLen = 3;
                        ValueBuffer = new byte[3] { unitType, (byte)(interval / 256), (byte)(interval % 256) };
                        DataBuffer = new byte[ValueLen + 1];
                        DataBuffer[0] = (byte)DataType;
                        Buffer.BlockCopy(ValueBuffer, 0, DataBuffer, 1, ValueLen);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_TSA:
                case RSDLT698_DataType.DLT698_DATA_TYPE_MAC:
                case RSDLT698_DataType.DLT698_DATA_TYPE_RN:
                    {
                        // The hex content gets a single length byte. Lengths over 255 keep only
                        // the low 8 bits there, unlike the extended form used for strings.
                        byte[] temp = RSTools.HexStrToByteArray(EditValue);
                        ValueLen = temp.Length;
                        ValueBuffer = temp;
                        DataBuffer = new byte[temp.Length + 2];
                        DataBuffer[0] = (byte)DataType;
                        DataBuffer[1] = (byte)ValueLen;
                        Buffer.BlockCopy(temp, 0, DataBuffer, 2, ValueLen);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_REGION:
                    {
                        // Children 0 to 2 are read by index, so a REGION with fewer than three
                        // children throws ArgumentOutOfRangeException.
                        if (DataList.Count <= 0)
                            break;
                        List<byte> buffer = new List<byte>();
                        buffer.Add((byte)DataType);
                        // A fixed value of 3 follows the tag. The first child then adds only its
                        // EditValue parsed as one byte, with no tag. The other two children add
                        // their full tagged encodings.
                        buffer.Add(3);

                        buffer.Add(Convert.ToByte(DataList[0].EditValue));
                        buffer.AddRange(DataList[1].BuildDataBuffer());
                        buffer.AddRange(DataList[2].BuildDataBuffer());
                        DataBuffer = buffer.ToArray();
                        ValueLen = DataList.Count;
                        // ValueBuffer skips the tag and the fixed byte, and ValueLen is the child
                        // count, which is 3 in the constructor's layout.
                        ValueBuffer = new byte[DataBuffer.Length - 2];
                        Buffer.BlockCopy(DataBuffer, 2, ValueBuffer, 0, ValueBuffer.Length);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_SCALER_UINT:
                    {
                        // The first field is parsed as a signed byte and stored as its
                        // two's-complement pattern; the second must be 0..255. Example: "-2,33"
                        // gives FE 21.
                        byte t = (byte)Convert.ToSByte(EditValue.Split(',')[0]);
                        byte v = Convert.ToByte(EditValue.Split(',')[1]);
                        ValueLen = 2;
                        ValueBuffer = new byte[2] { t, v };
                        DataBuffer = new byte[3];
                        DataBuffer[0] = (byte)DataType;
                        Buffer.BlockCopy(ValueBuffer, 0, DataBuffer, 1, ValueLen);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_RSD:
                    {
                        if (DataList.Count <= 0)
                            break;
                        List<byte> buffer = new List<byte>();
                        // The choice is read from the first child's EditValue rather than from the
                        // Choice field. Choice 0 encodes as just the tag and the choice byte.
                        byte c = Convert.ToByte(DataList[0].EditValue);
                        buffer.Add((byte)DataType);
                        buffer.Add(c);
                        if (c == 0)
                        {
                            DataBuffer = buffer.ToArray();
                            ValueLen = 1;
                            ValueBuffer = new byte[1] { c };
                            return DataBuffer;
                        }
                        // Every nonzero choice reads its fields by index from the STRUCTURE at
                        // DataList[1]. That structure must hold at least as many children as the
                        // choice uses.
                        RSDLT698Data data = DataList[1];
                        ValueLen = 2;
                        if (c == 1)
                        {
                            // Choice 1: the OAD child goes in without its tag, while the second
                            // child keeps its full tagged encoding.
                            buffer.AddRange(data.DataList[0].BuildDataBuffer().Skip(1).ToArray());
                            buffer.AddRange(data.DataList[1].BuildDataBuffer());
                            DataBuffer = buffer.ToArray();
                            ValueBuffer = new byte[DataBuffer.Length - 1];
                            Buffer.BlockCopy(DataBuffer, 1, ValueBuffer, 0, ValueBuffer.Length);
                            return DataBuffer;
                        }
                        if (c == 2)
                        {
                            // Choice 2: the OAD goes in without its tag, and the remaining three
                            // children keep theirs.
                            buffer.AddRange(data.DataList[0].BuildDataBuffer().Skip(1).ToArray());
                            buffer.AddRange(data.DataList[1].BuildDataBuffer());
                            buffer.AddRange(data.DataList[2].BuildDataBuffer());
                            buffer.AddRange(data.DataList[3].BuildDataBuffer());
                            DataBuffer = buffer.ToArray();
                            ValueBuffer = new byte[DataBuffer.Length - 1];
                            Buffer.BlockCopy(DataBuffer, 1, ValueBuffer, 0, ValueBuffer.Length);
                            return DataBuffer;
                        }
                        if (c == 3 || c == 4 || c == 5)
                        {
                            // Choices 3 to 5: both children drop only their tag byte. A TSA child
                            // therefore keeps its length byte, and an MS child keeps its choice
                            // byte.
                            buffer.AddRange(data.DataList[0].BuildDataBuffer().Skip(1).ToArray());
                            buffer.AddRange(data.DataList[1].BuildDataBuffer().Skip(1).ToArray());
                            DataBuffer = buffer.ToArray();
                            ValueBuffer = new byte[DataBuffer.Length - 1];
                            Buffer.BlockCopy(DataBuffer, 1, ValueBuffer, 0, ValueBuffer.Length);
                            return DataBuffer;
                        }
                        if (c == 6 || c == 7 || c == 8)
                        {
                            // Choices 6 to 8: four children, each without its tag byte.
                            buffer.AddRange(data.DataList[0].BuildDataBuffer().Skip(1).ToArray());
                            buffer.AddRange(data.DataList[1].BuildDataBuffer().Skip(1).ToArray());
                            buffer.AddRange(data.DataList[2].BuildDataBuffer().Skip(1).ToArray());
                            buffer.AddRange(data.DataList[3].BuildDataBuffer().Skip(1).ToArray());
                            DataBuffer = buffer.ToArray();
                            ValueBuffer = new byte[DataBuffer.Length - 1];
                            Buffer.BlockCopy(DataBuffer, 1, ValueBuffer, 0, ValueBuffer.Length);
                            return DataBuffer;
                        }
                        if (c == 9)
                        {
                            // Choice 9: a single child, without its tag byte.
                            buffer.AddRange(data.DataList[0].BuildDataBuffer().Skip(1).ToArray());
                            DataBuffer = buffer.ToArray();
                            ValueBuffer = new byte[DataBuffer.Length - 1];
                            Buffer.BlockCopy(DataBuffer, 1, ValueBuffer, 0, ValueBuffer.Length);
                            return DataBuffer;
                        }

                        if (c == 10)
                        {
                            // Choice 10: two children, each without its tag byte.
                            buffer.AddRange(data.DataList[0].BuildDataBuffer().Skip(1).ToArray());
                            buffer.AddRange(data.DataList[1].BuildDataBuffer().Skip(1).ToArray());
                            DataBuffer = buffer.ToArray();
                            ValueBuffer = new byte[DataBuffer.Length - 1];
                            Buffer.BlockCopy(DataBuffer, 1, ValueBuffer, 0, ValueBuffer.Length);
                            return DataBuffer;
                        }
                        // Choices above 10 build nothing and return whatever DataBuffer held
                        // before this call, with ValueLen already set to 2.
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_CSD:
                    {
                        if (DataList.Count <= 0)
                            break;
                        List<byte> buffer = new List<byte>();
                        // The choice byte comes from the second child's type: 0 for an OAD and 1
                        // for anything else. The child then follows without its tag. DataList[1]
                        // is read by index, so a CSD with a single child throws
                        // ArgumentOutOfRangeException.
                        RSDLT698Data data = DataList[1];
                        buffer.Add((byte)DataType);
                        if (data.DataType == RSDLT698_DataType.DLT698_DATA_TYPE_OAD)
                        {
                            buffer.Add(0);
                            buffer.AddRange(data.BuildDataBuffer().Skip(1).ToArray());
                        }
                        else
                        {
                            buffer.Add(1);
                            buffer.AddRange(data.BuildDataBuffer().Skip(1).ToArray());
                        }
                        DataBuffer = buffer.ToArray();
                        // ValueLen holds the child count, and ValueBuffer is everything after the
                        // tag.
                        ValueLen = DataList.Count;
                        ValueBuffer = new byte[DataBuffer.Length - 1];
                        Buffer.BlockCopy(DataBuffer, 1, ValueBuffer, 0, ValueBuffer.Length);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_MS:
                    {
                        if (DataList.Count <= 0)
                            break;
                        List<byte> buffer = new List<byte>();
                        byte c = Convert.ToByte(DataList[0].EditValue);
                        buffer.Add((byte)DataType);
                        buffer.Add(c);

                        // Choices 0 and 1 produce only the tag and the choice byte, with no item
                        // list.
                        if (c == 0 || c == 1)
                        {
                            DataBuffer = buffer.ToArray();
                            ValueLen = 1;
                            ValueBuffer = new byte[1] { c };
                            return DataBuffer;
                        }
                        ValueLen = 2;
                        // For any other choice, the item count of the inner ARRAY is written as
                        // one byte, followed by each item.
                        buffer.Add((byte)DataList[1].DataList.Count);
                        for (int i = 0; i < DataList[1].DataList.Count; i++)
                        {
                            // Choices 2 to 4 drop each item's tag byte; higher choices drop two
                            // bytes. For a REGION item, dropping two bytes removes the tag and its
                            // fixed 3, leaving the enum byte and the two tagged children.
                            if (c >= 2 && c <= 4)
                                buffer.AddRange(DataList[1].DataList[i].BuildDataBuffer().Skip(1).ToArray());
                            else
                                buffer.AddRange(DataList[1].DataList[i].BuildDataBuffer().Skip(2).ToArray());
                        }
                        DataBuffer = buffer.ToArray();
                        ValueBuffer = new byte[DataBuffer.Length - 1];
                        Buffer.BlockCopy(DataBuffer, 1, ValueBuffer, 0, ValueBuffer.Length);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_SID:
                    {
                        List<byte> buffer = new List<byte>();
                        buffer.Add((byte)DataType);
                        // SID: the UINT32 child adds its four value bytes and the OCTET_STRING
                        // child adds its length prefix and content, both without tags.
                        buffer.AddRange(DataList[0].BuildDataBuffer().Skip(1));
                        buffer.AddRange(DataList[1].BuildDataBuffer().Skip(1));
                        DataBuffer = buffer.ToArray();
                        ValueLen = DataList.Count;
                        ValueBuffer = new byte[DataBuffer.Length - 1];
                        Buffer.BlockCopy(DataBuffer, 1, ValueBuffer, 0, ValueBuffer.Length);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_SID_MAC:
                    {
                        List<byte> buffer = new List<byte>();
                        buffer.Add((byte)DataType);
                        // SID_MAC: the SID child's untagged encoding is followed by the MAC's
                        // length byte and content.
                        buffer.AddRange(DataList[0].BuildDataBuffer().Skip(1));
                        buffer.AddRange(DataList[1].BuildDataBuffer().Skip(1));
                        DataBuffer = buffer.ToArray();
                        ValueLen = DataList.Count;
                        ValueBuffer = new byte[DataBuffer.Length - 1];
                        Buffer.BlockCopy(DataBuffer, 1, ValueBuffer, 0, ValueBuffer.Length);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_RCSD:
                    {
                        List<byte> buffer = new List<byte>();
                        buffer.Add((byte)DataType);
                        // RCSD writes the child count, then each CSD without its tag. A child that
                        // isn't a CSD ends the loop.
                        buffer.Add((byte)DataList.Count);
                        for (int i = 0; i < DataList.Count; i++)
                        {
                            RSDLT698Data data = DataList[i];
                            if (data.DataType != RSDLT698_DataType.DLT698_DATA_TYPE_CSD)
                                break;
                            buffer.AddRange(data.BuildDataBuffer().Skip(1));
                        }
                        DataBuffer = buffer.ToArray();
                        ValueLen = DataList.Count;
                        ValueBuffer = new byte[DataBuffer.Length - 1];
                        Buffer.BlockCopy(DataBuffer, 1, ValueBuffer, 0, ValueBuffer.Length);
                        return DataBuffer;
                    }
                // Same layout as RCSD: a count byte, then CSD children without tags.
                case RSDLT698_DataType.DLT698_DATA_TYPE_REQUESTRECORD:
                    {
                        List<byte> buffer = new List<byte>();
                        buffer.Add((byte)DataType);
                        buffer.Add((byte)DataList.Count);
                        for (int i = 0; i < DataList.Count; i++)
                        {
                            RSDLT698Data data = DataList[i];
                            if (data.DataType != RSDLT698_DataType.DLT698_DATA_TYPE_CSD)
                                break;
                            buffer.AddRange(data.BuildDataBuffer().Skip(1));
                        }
                        DataBuffer = buffer.ToArray();
                        ValueLen = DataList.Count;
                        ValueBuffer = new byte[DataBuffer.Length - 1];
                        Buffer.BlockCopy(DataBuffer, 1, ValueBuffer, 0, ValueBuffer.Length);
                        return DataBuffer;
                    }
                case RSDLT698_DataType.DLT698_DATA_TYPE_NULL:
                    {
                        // NULL encodes as a one-byte array left at 0, with ValueLen 0; ValueBuffer
                        // keeps whatever it held.
                        ValueLen = 0;
                        DataBuffer = new byte[1];
                        return DataBuffer;
                    }
                default:
                    break;
            }
            // Fallback for types without a case and for the composite cases that break out: no
            // value bytes, and DataBuffer is a single 0 byte.
            ValueLen = 0;
            ValueBuffer = new byte[] { };
            DataBuffer = new byte[1];
            DataBuffer[0] = 0;
            return DataBuffer;
        }
        /// <summary>
        /// 根据属性获取描述
        /// </summary>
        /// <returns></returns>
        public string GetDescription()
        {
            // Recursive local function. A leaf prints its type name, its EditValue and its
            // DataBuffer in hex. A node with children prints the child count in place of
            // EditValue, then each child on the following lines, indented six more spaces.
            string fillDataNode(RSDLT698Data data, int level)
            {
                string prefix = "";
                // PadLeft on an empty string yields exactly level spaces, so a node n levels deep
                // is indented 6 * n spaces.
                prefix = prefix.PadLeft(level, ' ');
                // A null node adds nothing to the text.
                if (data == null)
                {
                    return "";
                }
                if (data.DataList == null || data.DataList.Count == 0)
                {
                    // The hex column comes from the stored DataBuffer. It shows the last
                    // BuildDataBuffer or PickDataObject result, not the current EditValue.
                    return string.Format("{0}{1} = [{2}]  [{3}]\r\n", prefix, data.DataType.ToString(), data.EditValue, RSTools.ByteArrayToHexStr(data.DataBuffer, true));
                }
                else
                {
                    string str = "";
                    List<RSDLT698Data> list = data.DataList;
                    str = string.Format("{0}{1} = [{2}]  [{3}]\r\n", prefix, data.DataType.ToString(), list.Count, RSTools.ByteArrayToHexStr(data.DataBuffer, true));
                    // The increase is local to this call, so sibling subtrees all start from the
                    // same indent.
                    level += 6;
                    foreach (RSDLT698Data temp in list)
                    {
                        str += fillDataNode(temp, level);
                    }
                    return str;
                }
            }
            // Starts at depth 0, so the root line has no indent. Example: a STRUCTURE with two
            // UINT8 children prints three lines, and the child lines begin with six spaces.
            return fillDataNode(this, 0);
        }
        /// <summary>
        /// 根据字节数组创建多层数据对象
        /// </summary>
        /// <param name="dataBuf">数据字节数组</param>
        /// <returns>数据对象</returns>
        public static RSDLT698Data PickDataObject(byte[] dataBuf)
        {
            // Recursive local parser. buf starts at the tag byte of the value to read and may
            // carry trailing bytes that belong to later siblings. Each case sets DataBuffer to
            // exactly the bytes it consumed, and callers advance by DataBuffer.Length. Tags
            // without a case return null.
            RSDLT698Data pickDataObject(byte[] buf)
            {
                // The first byte is cast straight to the enum. An undefined value matches no case
                // and reaches the default, and an empty buffer throws IndexOutOfRangeException.
                RSDLT698_DataType type = (RSDLT698_DataType)buf[0];
                // The parameterless constructor creates no default children; each case sets the
                // type, the lengths and the children itself.
                RSDLT698Data dataInfo = new RSDLT698Data();
                switch (type)
                {
                    case RSDLT698_DataType.DLT698_DATA_TYPE_ARRAY:
                    case RSDLT698_DataType.DLT698_DATA_TYPE_STRUCTURE:
                        {
                            List<RSDLT698Data> list = new List<RSDLT698Data>();
                            dataInfo.DataType = type;
                            // ValueLen and the loop count both come from the count byte.
                            dataInfo.ValueLen = buf[1];
                            dataInfo.DataList = list;

                            int bufLen = 0;
                            int count = 0;
                            int subLen;
                            count = buf[1];
                            bufLen = 2;
                            for (int i = 0; i < count; i++)
                            {
                                // Each member is parsed from a copy of everything after the bytes
                                // already consumed, so the child sees its own tag at index 0.
                                byte[] temp = new byte[buf.Length - bufLen];
                                Buffer.BlockCopy(buf, bufLen, temp, 0, buf.Length - bufLen);
                                RSDLT698Data subData = pickDataObject(temp);
                                // A member that can't be parsed ends the loop. The rest of the
                                // count is ignored, and DataBuffer covers only the members parsed
                                // so far.
                                if (subData == null)
                                    break;
                                list.Add(subData);
                                // The parent link and the 1-based position set here are what Level
                                // and DataIndex report later.
                                subData.ParentData = dataInfo;
                                subData.DataIndex = list.Count;
                                subLen = subData.DataBuffer.Length;
                                // The offset advances by the child's consumed length. Example:
                                // [STRUCTURE, 02, UINT8, 05, UINT16, 01, 02] consumes 2 bytes for
                                // the UINT8 and 3 for the UINT16, so bufLen ends at 7.
                                bufLen += subLen;
                            }
                            // For containers ValueBuffer is not set, so it stays at its empty
                            // initial value.
                            dataInfo.DataBuffer = new byte[bufLen];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, bufLen);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_BIT_STRING:
                        {
                            dataInfo.DataType = type;
                            dataInfo.ValueLen = buf[1];
                            int bufLen = 0;
                            // The length byte is a bit count, and the byte count rounds up.
                            // Example: 3 bits read 1 byte, 12 bits read 2.
                            if (buf[1] % 8 == 0)
                                bufLen = buf[1] / 8;
                            else
                                bufLen = buf[1] / 8 + 1;
                            dataInfo.ValueBuffer = new byte[bufLen];
                            Buffer.BlockCopy(buf, 2, dataInfo.ValueBuffer, 0, bufLen);
                            dataInfo.DataBuffer = new byte[bufLen + 2];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, bufLen + 2);

                            // Each byte becomes eight binary digits appended to EditValue.
                            for (int i = 0; i < bufLen; i++)
                            {
                                string temp = Convert.ToString(dataInfo.ValueBuffer[i], 2);
                                temp = temp.PadLeft(8, '0');
                                dataInfo.EditValue += temp;
                            }
                            // Keeping the last ValueLen characters drops the left padding that
                            // BuildDataBuffer added. It also drops the "0" that EditValue held
                            // from its initializer before the digits were appended. Example: byte
                            // 0x05 with a bit count of 3 gives "0" + "00000101" and then "101".
                            dataInfo.EditValue = dataInfo.EditValue.Substring(dataInfo.EditValue.Length - dataInfo.ValueLen, dataInfo.ValueLen);

                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_OCTET_STRING:
                    case RSDLT698_DataType.DLT698_DATA_TYPE_STRING:
                    case RSDLT698_DataType.DLT698_DATA_TYPE_UTF8_STRING:
                        {
                            // pos marks where the content starts: 2 for the short form, or 2 plus
                            // the number of extra length bytes for the extended form.
                            int pos = 2;
                            dataInfo.ValueLen = buf[1];
                            // A length byte of 128 or more is the extended form built in
                            // BuildDataBuffer, whose low bits give the number of big-endian length
                            // bytes that follow. Example: 82 01 2C gives a 300-byte value starting
                            // at pos 4.
                            if (buf[1] >= 128)
                            {
                                int len = buf[1] - 0x80;
                                long val = 0;
                                for (int i = 0; i < len; i++)
                                {
                                    val <<= 8;
                                    val += buf[2 + i];
                                    // The running length is checked against the whole buffer after
                                    // each byte, so an oversized length throws ArgumentException
                                    // naming dataBuf before more bytes are folded in.
                                    if (val > buf.Length)
                                        throw new ArgumentException("数据长度超出缓冲区范围", nameof(dataBuf));
                                }
                                pos = 2 + len;
                                dataInfo.ValueLen = (int)val;
                            }
                            // Second bound check: the content must fit in the bytes that follow
                            // pos.
                            if (dataInfo.ValueLen > buf.Length - pos)
                                throw new ArgumentException("数据长度超出缓冲区范围", nameof(dataBuf));
                            dataInfo.DataType = type;
                            dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                            Buffer.BlockCopy(buf, pos, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + pos];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + pos);

                            // EditValue is rebuilt per type: RSTools renders OCTET_STRING as hex
                            // and STRING through its ASCII conversion, and UTF8_STRING is decoded
                            // as UTF-8.
                            if (type == RSDLT698_DataType.DLT698_DATA_TYPE_OCTET_STRING)
                                dataInfo.EditValue = RSTools.ByteArrayToHexStr(buf, pos, dataInfo.ValueLen, true);
                            else if (type == RSDLT698_DataType.DLT698_DATA_TYPE_STRING)
                                dataInfo.EditValue = RSTools.ByteArrayToASCIIStr(buf, pos, dataInfo.ValueLen);
                            else
                                dataInfo.EditValue = Encoding.UTF8.GetString(buf, pos, dataInfo.ValueLen);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_BOOLEAN:
                    case RSDLT698_DataType.DLT698_DATA_TYPE_INT8:
                    case RSDLT698_DataType.DLT698_DATA_TYPE_UINT8:
                    case RSDLT698_DataType.DLT698_DATA_TYPE_ENUM:
                        {
                            dataInfo.DataType = type;
                            // Single-byte types read the one value byte after the tag, and
                            // DataBuffer is those two bytes.
                            dataInfo.ValueLen = 1;
                            dataInfo.ValueBuffer = new byte[1];
                            dataInfo.ValueBuffer[0] = buf[1];
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                            if (type == RSDLT698_DataType.DLT698_DATA_TYPE_BOOLEAN)
                            {
                                // Any nonzero byte reads as true, so values other than 0 and 1 are
                                // accepted.
                                if (dataInfo.ValueBuffer[0] != 0)
                                    dataInfo.EditValue = bool.TrueString;
                                else
                                    dataInfo.EditValue = bool.FalseString;
                            }
                            else if (type == RSDLT698_DataType.DLT698_DATA_TYPE_INT8)
                            {
                                // INT8 reinterprets the byte as signed, so 0xFF reads as -1.
                                sbyte temp = (sbyte)(buf[1]);
                                dataInfo.EditValue = temp.ToString();
                            }
                            else
                            {
                                dataInfo.EditValue = buf[1].ToString();
                            }
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_INT16:
                    case RSDLT698_DataType.DLT698_DATA_TYPE_UINT16:
                        {
                            dataInfo.DataType = type;
                            dataInfo.ValueLen = 2;
                            dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                            Buffer.BlockCopy(buf, 1, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                            if (type == RSDLT698_DataType.DLT698_DATA_TYPE_INT16)
                            {
                                // The two bytes are combined high byte first. In the default
                                // unchecked context, the Int16 cast turns sums from 32768 upward
                                // negative, so FF FE reads as -2.
                                Int16 temp = (Int16)(buf[1] * 256 + buf[2]);
                                dataInfo.EditValue = temp.ToString();
                            }
                            else
                            {
                                UInt16 temp = (UInt16)(buf[1] * 256 + buf[2]);
                                dataInfo.EditValue = temp.ToString();
                            }
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_INT32:
                    case RSDLT698_DataType.DLT698_DATA_TYPE_UINT32:
                        {
                            dataInfo.DataType = type;
                            dataInfo.ValueLen = 4;
                            dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                            Buffer.BlockCopy(buf, 1, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                            if (type == RSDLT698_DataType.DLT698_DATA_TYPE_INT32)
                            {
                                // The four bytes are combined high byte first in Int32 arithmetic,
                                // which wraps in the default unchecked context, so FF FF FF FE
                                // reads as -2. The UInt32 branch casts the same wrapped sum back,
                                // which restores 4294967294.
                                Int32 temp = (buf[1] * (256 * 256 * 256) + buf[2] * (256 * 256) + buf[3] * (256) + buf[4]);
                                dataInfo.EditValue = temp.ToString();
                            }
                            else
                            {
                                UInt32 temp = (UInt32)(buf[1] * (256 * 256 * 256) + buf[2] * (256 * 256) + buf[3] * (256) + buf[4]);
                                dataInfo.EditValue = temp.ToString();
                            }
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_INT64:
                    case RSDLT698_DataType.DLT698_DATA_TYPE_UINT64:
                        {
                            dataInfo.DataType = type;
                            dataInfo.ValueLen = 8;
                            dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                            Buffer.BlockCopy(buf, 1, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                            if (type == RSDLT698_DataType.DLT698_DATA_TYPE_INT64)
                            {
                                // The long constants keep the high terms from overflowing int. In
                                // the default unchecked context the sum wraps into the signed
                                // value, so a leading FF byte gives a negative number.
                                Int64 temp = buf[1] * (256L * 256 * 256 * 256 * 256 * 256 * 256) + buf[2] * (256L * 256 * 256 * 256 * 256 * 256) + buf[3] * (256L * 256 * 256 * 256 * 256) + buf[4] * (256L * 256 * 256 * 256) + buf[5] * (256L * 256 * 256) + buf[6] * (256 * 256) + buf[7] * (256) + buf[8];
                                dataInfo.EditValue = temp.ToString();
                            }
                            else
                            {
                                // The ulong constants keep every term unsigned, so all eight bytes
                                // map to the full 0..2^64-1 range.
                                UInt64 temp = buf[1] * (256UL * 256 * 256 * 256 * 256 * 256 * 256) + buf[2] * (256UL * 256 * 256 * 256 * 256 * 256) + buf[3] * (256UL * 256 * 256 * 256 * 256) + buf[4] * (256UL * 256 * 256 * 256) + buf[5] * (256UL * 256 * 256) + (256UL * 256 * buf[6]) + (256UL * buf[7]) + buf[8];
                                dataInfo.EditValue = temp.ToString();
                            }
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_FLOAT32:
                    case RSDLT698_DataType.DLT698_DATA_TYPE_FLOAT64:
                        {
                            dataInfo.DataType = type;
                            if (type == RSDLT698_DataType.DLT698_DATA_TYPE_FLOAT32)
                            {
                                dataInfo.ValueLen = 4;
                                dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                                Buffer.BlockCopy(buf, 1, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                                dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                                Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                                // The stored bytes are big-endian, and reversing them restores
                                // host order for BitConverter on a little-endian host. Example: 3F
                                // 80 00 00 reads as 1. ToString formats with the current culture.
                                dataInfo.EditValue = BitConverter.ToSingle(dataInfo.ValueBuffer.Reverse().ToArray(), 0).ToString();
                            }
                            else
                            {
                                dataInfo.ValueLen = 8;
                                dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                                Buffer.BlockCopy(buf, 1, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                                dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                                Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                                // Same reversal as FLOAT32, over eight bytes.
                                dataInfo.EditValue = BitConverter.ToDouble(dataInfo.ValueBuffer.Reverse().ToArray(), 0).ToString();
                            }
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_DATETIME:
                        {
                            dataInfo.DataType = type;
                            dataInfo.ValueLen = 10;
                            dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                            Buffer.BlockCopy(buf, 1, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                            byte[] date = dataInfo.ValueBuffer;
                            // Produces the text layout that BuildDataBuffer reads. The weekday
                            // moves from index 4 to the end, and milliseconds come from the last
                            // two bytes without zero padding, so 7 ms prints as ".7".
                            dataInfo.EditValue = string.Format(@"{0:D2}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}.{6},{7}", date[0] * 256 + date[1], date[2], date[3], date[5], date[6], date[7], date[8] * 256 + date[9], date[4]);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_DATE:
                        {
                            dataInfo.DataType = type;
                            dataInfo.ValueLen = 5;
                            dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                            Buffer.BlockCopy(buf, 1, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                            byte[] date = dataInfo.ValueBuffer;
                            // DATE text is the date followed by a comma and the weekday byte.
                            dataInfo.EditValue = string.Format(@"{0:D2}-{1:D2}-{2:D2},{3}", date[0] * 256 + date[1], date[2], date[3], date[4]);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_TIME:
                        {
                            dataInfo.DataType = type;
                            dataInfo.ValueLen = 3;
                            dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                            Buffer.BlockCopy(buf, 1, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                            byte[] date = dataInfo.ValueBuffer;
                            // TIME text is the three bytes as two-digit hour, minute and second.
                            dataInfo.EditValue = string.Format(@"{0:D2}:{1:D2}:{2:D2}", date[0], date[1], date[2]);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_DATETIME_S:
                        {
                            dataInfo.DataType = type;
                            dataInfo.ValueLen = 7;
                            dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                            Buffer.BlockCopy(buf, 1, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                            byte[] date = dataInfo.ValueBuffer;
                            // The year prints with at least four digits, and the other fields with
                            // two.
                            dataInfo.EditValue = string.Format(@"{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}", date[0] * 256 + date[1], date[2], date[3], date[4], date[5], date[6]);
                            return dataInfo;
                        }

                    case RSDLT698_DataType.DLT698_DATA_TYPE_OI:
                        {
                            dataInfo.DataType = type;
                            dataInfo.ValueLen = 2;
                            dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                            Buffer.BlockCopy(buf, 1, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                            // EditValue is the two value bytes rendered as hex by
                            // RSTools.ByteArrayToHexStr.
                            dataInfo.EditValue = RSTools.ByteArrayToHexStr(buf, 1, dataInfo.ValueLen, true);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_OAD:
                    case RSDLT698_DataType.DLT698_DATA_TYPE_OMD:
                        {
                            dataInfo.DataType = type;
                            dataInfo.ValueLen = 4;
                            dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                            Buffer.BlockCopy(buf, 1, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                            // EditValue is the four value bytes rendered as hex by
                            // RSTools.ByteArrayToHexStr.
                            dataInfo.EditValue = RSTools.ByteArrayToHexStr(buf, 1, dataInfo.ValueLen, true);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_ROAD:
                        {
                            dataInfo.DataType = type;
                            dataInfo.DataList = new List<RSDLT698Data>();

                            // ROAD children are built by hand rather than by recursion, because
                            // the OADs inside a ROAD carry no tag bytes. Bytes 1 to 4 are the
                            // leading OAD, byte 5 is the count of OADs that follow, and each of
                            // those takes four bytes.
                            RSDLT698Data oad = new RSDLT698Data();
                            oad.DataType = RSDLT698_DataType.DLT698_DATA_TYPE_OAD;
                            oad.ValueLen = 4;
                            oad.ValueBuffer = new byte[oad.ValueLen];
                            Buffer.BlockCopy(buf, 1, oad.ValueBuffer, 0, oad.ValueLen);
                            oad.EditValue = RSTools.ByteArrayToHexStr(oad.ValueBuffer, 0, dataInfo.ValueLen, true);
                            // For these children DataBuffer is the same array as ValueBuffer and
                            // has no tag byte, unlike OADs parsed by the OAD case.
                            oad.DataBuffer = oad.ValueBuffer;
                            dataInfo.DataList.Add(oad);
                            int count = buf[5];
                            for (int i = 0; i < count; i++)
                            {
                                oad = new RSDLT698Data();
                                oad.DataType = RSDLT698_DataType.DLT698_DATA_TYPE_OAD;
                                oad.ValueLen = 4;
                                oad.ValueBuffer = new byte[oad.ValueLen];
                                // The OAD with index i starts at 6 + 4 * i, right after the count
                                // byte.
                                Buffer.BlockCopy(buf, 6 + i * 4, oad.ValueBuffer, 0, oad.ValueLen);
                                oad.EditValue = RSTools.ByteArrayToHexStr(oad.ValueBuffer, 0, dataInfo.ValueLen, true);
                                oad.DataBuffer = oad.ValueBuffer;
                                dataInfo.DataList.Add(oad);
                            }
                            // ValueLen is the number of OADs, the leading one included.
                            dataInfo.ValueLen = dataInfo.DataList.Count;
                            // The consumed length is the tag, the count byte and four bytes per
                            // OAD: (count + 1) * 4 + 2. Example: a count of 1 gives 10 bytes.
                            dataInfo.DataBuffer = new byte[dataInfo.DataList.Count * 4 + 2];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.DataBuffer.Length);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_TI:
                        {
                            dataInfo.DataType = type;
                            dataInfo.ValueLen = 3;
                            dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                            Buffer.BlockCopy(buf, 1, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                            // TI text is the unit byte and the interval rebuilt high byte first,
                            // so 03 00 0F gives "3,15".
                            dataInfo.EditValue = string.Format("{0},{1}", dataInfo.ValueBuffer[0], dataInfo.ValueBuffer[1] * 256 + dataInfo.ValueBuffer[2]);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_TSA:
                    case RSDLT698_DataType.DLT698_DATA_TYPE_MAC:
                    case RSDLT698_DataType.DLT698_DATA_TYPE_RN:
                        {
                            dataInfo.DataType = type;
                            // The length byte gives the content size, and DataBuffer is the tag,
                            // the length and the content.
                            dataInfo.ValueLen = buf[1];
                            dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                            Buffer.BlockCopy(buf, 2, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 2];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 2);
                            dataInfo.EditValue = RSTools.ByteArrayToHexStr(buf, 2, dataInfo.ValueLen, true);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_SCALER_UINT:
                        {
                            dataInfo.DataType = type;
                            dataInfo.ValueLen = 2;
                            dataInfo.ValueBuffer = new byte[dataInfo.ValueLen];
                            Buffer.BlockCopy(buf, 1, dataInfo.ValueBuffer, 0, dataInfo.ValueLen);
                            dataInfo.DataBuffer = new byte[dataInfo.ValueLen + 1];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfo.ValueLen + 1);
                            // The first byte is shown signed and the second unsigned, so FE 21
                            // gives "-2,33".
                            dataInfo.EditValue = string.Format("{0},{1}", (sbyte)dataInfo.ValueBuffer[0], dataInfo.ValueBuffer[1]);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_CSD:
                        {
                            dataInfo.DataType = type;
                            dataInfo.ValueLen = 1;
                            List<RSDLT698Data> list = new List<RSDLT698Data>();
                            dataInfo.DataList = list;
                            int dataInfoLen = 0;
                            dataInfoLen = 1;

                            byte[] temp = new byte[buf.Length - dataInfoLen];
                            // CSD content is a choice byte followed by an untagged OAD or ROAD.
                            // The copy starts at index 1, which puts the choice byte at temp[0].
                            // Overwriting it with an OAD or ROAD tag lets the recursive call parse
                            // the target as if it were tagged.
                            Buffer.BlockCopy(buf, 1, temp, 0, buf.Length - dataInfoLen);
                            if (buf[1] == 0)
                                temp[0] = (byte)RSDLT698_DataType.DLT698_DATA_TYPE_OAD;
                            else
                                temp[0] = (byte)RSDLT698_DataType.DLT698_DATA_TYPE_ROAD;
                            // The choice is kept as a UINT8 child made through the constructor,
                            // matching the shape the constructor gives a CSD. This child has no
                            // ParentData.
                            RSDLT698Data data = new RSDLT698Data(RSDLT698_DataType.DLT698_DATA_TYPE_UINT8, 0);
                            data.EditValue = string.Format("{0}", buf[1]);
                            list.Add(data);
                            data = pickDataObject(temp);
                            if (data != null)
                            {
                                list.Add(data);
                                data.ParentData = dataInfo;
                                data.DataIndex = list.Count;
                                // The child's DataBuffer includes the substituted tag, which sits
                                // where the choice byte was, so 1 plus its length is the CSD's
                                // full size. Example: choice 0 with an OAD consumes 1 + 5 = 6
                                // bytes.
                                dataInfoLen += data.DataBuffer.Length;
                            }
                            // If the target can't be parsed, DataBuffer holds only the tag byte
                            // and the list only the choice child.
                            dataInfo.DataBuffer = new byte[dataInfoLen];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, dataInfoLen);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_RCSD:
                        {
                            dataInfo.DataType = type;
                            dataInfo.DataList = new List<RSDLT698Data>();
                            int count = buf[1];
                            dataInfo.ValueLen = count;
                            int bufLen = 2;

                            for (int i = 0; i < count; i++)
                            {
                                // CSDs inside an RCSD have no tag. Each one is copied one position
                                // to the right into a buffer one byte longer, and a CSD tag is
                                // written at the front.
                                byte[] temp = new byte[buf.Length - bufLen + 1];
                                Buffer.BlockCopy(buf, bufLen, temp, 1, buf.Length - bufLen);
                                temp[0] = (byte)RSDLT698_DataType.DLT698_DATA_TYPE_CSD;
                                RSDLT698Data data = pickDataObject(temp);
                                if (data == null)
                                    break;
                                dataInfo.DataList.Add(data);
                                data.ParentData = dataInfo;
                                data.DataIndex = dataInfo.DataList.Count;
                                // Subtracting 1 takes the inserted tag out of the advance.
                                // Example: [RCSD, 01, 00, four OAD bytes] parses one 6-byte CSD
                                // and ends with bufLen 2 + 5 = 7.
                                bufLen += data.DataBuffer.Length - 1;
                            }
                            dataInfo.DataBuffer = new byte[bufLen];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, bufLen);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_SID:
                        {
                            dataInfo.DataType = type;
                            dataInfo.DataList = new List<RSDLT698Data>();
                            dataInfo.ValueLen = 2;
                            int bufLen = 1;
                            // In a copy, the SID's tag byte is replaced by a UINT32 tag, so the
                            // first four content bytes parse as the UINT32 child, 5 bytes with the
                            // tag.
                            byte[] oidBuf = buf.ToArray();
                            oidBuf[0] = (byte)(RSDLT698_DataType.DLT698_DATA_TYPE_UINT32);
                            RSDLT698Data oid = pickDataObject(oidBuf);
                            // A child that fails to parse breaks out to the default path, so the
                            // whole SID parse returns null.
                            if (oid == null)
                                break;
                            dataInfo.DataList.Add(oid);
                            oid.ParentData = dataInfo;
                            oid.DataIndex = dataInfo.DataList.Count;
                            bufLen += oid.DataBuffer.Length - 1;

                            // Skipping DataBuffer.Length - 1 bytes starts the next copy on the
                            // last byte of the UINT32. Overwriting that byte with an OCTET_STRING
                            // tag leaves the length byte right after it. Example: [SID, a, b, c,
                            // d, 02, x, y] parses a 5-byte UINT32, then [OCTET_STRING, 02, x, y],
                            // and bufLen ends at 1 + 4 + 3 = 8.
                            byte[] arrayBuf = buf.Skip(oid.DataBuffer.Length - 1).ToArray();
                            arrayBuf[0] = (byte)RSDLT698_DataType.DLT698_DATA_TYPE_OCTET_STRING;
                            oid = pickDataObject(arrayBuf);
                            if (oid == null)
                                break;
                            dataInfo.DataList.Add(oid);
                            oid.ParentData = dataInfo;
                            oid.DataIndex = dataInfo.DataList.Count;
                            bufLen += oid.DataBuffer.Length - 1;
                            dataInfo.DataBuffer = new byte[bufLen];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, bufLen);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_SID_MAC:
                        {
                            dataInfo.DataType = type;
                            dataInfo.DataList = new List<RSDLT698Data>();
                            dataInfo.ValueLen = 2;
                            int bufLen = 1;
                            byte[] tsaBuf = buf.ToArray();
                            // Same technique as SID, one level up: the copy is relabelled as a SID
                            // and parsed recursively, which in turn splits out its UINT32 and
                            // octet string.
                            tsaBuf[0] = (byte)(RSDLT698_DataType.DLT698_DATA_TYPE_SID);
                            RSDLT698Data tsa = pickDataObject(tsaBuf);
                            if (tsa == null)
                                break;
                            dataInfo.DataList.Add(tsa);
                            tsa.ParentData = dataInfo;
                            tsa.DataIndex = dataInfo.DataList.Count;
                            bufLen += tsa.DataBuffer.Length - 1;

                            // The next copy starts on the SID's last byte, which is overwritten
                            // with a MAC tag, so the MAC's length byte follows the tag directly.
                            byte[] tempBuf = buf.Skip(tsa.DataBuffer.Length - 1).ToArray();
                            tempBuf[0] = (byte)RSDLT698_DataType.DLT698_DATA_TYPE_MAC;
                            tsa = pickDataObject(tempBuf);
                            if (tsa == null)
                                break;
                            dataInfo.DataList.Add(tsa);
                            tsa.ParentData = dataInfo;
                            tsa.DataIndex = dataInfo.DataList.Count;
                            // bufLen is the tag plus each child's size minus its substituted tag,
                            // which is the SID_MAC's full length.
                            bufLen += tsa.DataBuffer.Length - 1;
                            dataInfo.DataBuffer = new byte[bufLen];
                            Buffer.BlockCopy(buf, 0, dataInfo.DataBuffer, 0, bufLen);
                            return dataInfo;
                        }
                    case RSDLT698_DataType.DLT698_DATA_TYPE_NULL:
                        {
                            dataInfo.DataType = type;
                            // NULL consumes one byte, and ValueBuffer and EditValue keep their
                            // initializer values.
                            dataInfo.DataBuffer = new byte[1];
                            dataInfo.DataBuffer[0] = 0;
                            dataInfo.ValueLen = 0;
                            return dataInfo;
                        }
                    default:
                        break;
                }
                // Types with no case end here. The partly filled dataInfo is discarded, and the
                // null result makes container parsers stop.
                dataInfo.DataType = RSDLT698_DataType.DLT698_DATA_TYPE_NONE;
                dataInfo.ValueLen = 0;
                return null;
            }

            // Parses only the first value in dataBuf and leaves any trailing bytes unread. The
            // root's DataBuffer length tells the caller how many bytes were used.
            return pickDataObject(dataBuf);
        }
        /// <summary>
        /// 获取当前时间yyyyMMddHHmmss格式
        /// </summary>
        /// <returns></returns>
        public static byte[] GetDate_Time_S_Value()
        {
            // Seven bytes in the DATETIME_S layout: year high and low, month, day, hour, minute,
            // second.
            DateTime time = DateTime.Now;
            return new byte[] { (byte)(time.Year / 256), (byte)(time.Year % 256), (byte)time.Month, (byte)time.Day, (byte)time.Hour, (byte)time.Minute, (byte)time.Second };
        }
        /// <summary>
        /// 获取当前时间yyyyMMddWHHmmssSSS格式
        /// </summary>
        /// <returns></returns>
        public static byte[] GetDate_Time_Value()
        {
            // Ten bytes in the DATETIME layout, with the DayOfWeek number (Sunday is 0) at index 4
            // and milliseconds split into high and low bytes. DateTime.Now is read once, so all
            // fields come from the same instant.
            DateTime time = DateTime.Now;
            return new byte[] { (byte)(time.Year / 256),(byte)(time.Year % 256),(byte)time.Month,(byte)time.Day,(byte)time.DayOfWeek,
                (byte)time.Hour,(byte)time.Minute,(byte)time.Second,(byte)(time.Millisecond/256),(byte)(time.Millisecond%256)};
        }
    }
}
