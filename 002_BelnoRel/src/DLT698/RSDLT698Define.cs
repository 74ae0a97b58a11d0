/*
 * Defines the shared constants of the 698 protocol layer: enums for link, addressing,
 * control-field, security, data-type and verification choices, integer communication-state flags,
 * and the event delegate that carries those flags. Most enum members carry a Description attribute
 * with display text, which is why System.ComponentModel is imported. Each enum declares an
 * explicit int base, so stored integers cast straight to and from members. The delegate pairs an
 * int flag with a parsed frame and the raw received bytes.
 */
using System;
using System.ComponentModel;

namespace BelnoRel.DLT698
{
    /// <summary>
    /// A cast from an integer outside 0 to 2 succeeds without error but yields a value that matches
    /// no member name.
    /// </summary>
    public enum RSDLT698_CommInterface : int
    {
        [Description("本地串口")]
        Local_Serial = 0,
        [Description("远程前置机")]
        Remote_Net = 1,
        [Description("本地TCP服务")]
        Local_Server = 2,
    }

    /// <summary>
    /// flag is a plain int, so the RSDLT698_CommState constants below fit it without casting; frame
    /// and recv arrive together, giving the parsed and raw forms of the same event.
    /// </summary>
    public delegate void RSDLT698_CommEventHandler(object sender, int flag, RSDLT698Frame frame, Byte[] recv);

    /// <summary>
    /// A服务器地址  地址类型
    /// </summary>
    public enum RSDLT698_DeviceAddrType : int
    {
        /// <summary>
        /// The four values 0 to 3 fit in two bits, for example Broadcast_Addr 3 is binary 11.
        /// </summary>
        [Description("单地址")]
        Single_Addr = 0,        //单地址
        [Description("通配地址")]
        Wildcard_Addr = 1,      //通配地址
        [Description("组地址")]
        Group_Addr = 2,         //组地址
        [Description("广播地址")]
        Broadcast_Addr = 3,     //广播地址
    }

    /// <summary>
    /// C控制   DIR(0-C与R相反  1-相同)  PRM(1) 
    /// </summary>
    public enum RSDLT698_DIRPRM : int
    {
        /// <summary>
        /// The four values fit in two bits, read with DIR as the high bit and PRM as the low bit:
        /// Client_Request 1 is 01, Device_Report 2 is 10, Device_Response 3 is 11.
        /// </summary>
        [Description("客户机响应")]
        Client_Response = 0,         //客户机响应
        [Description("客户机请求")]
        Client_Request = 1,          //客户机请求
        [Description("设备上报")]
        Device_Report = 2,           //设备上报
        [Description("设备响应")]
        Device_Response = 3,         //设备响应
    }

    /// <summary>
    /// C控制  功能码 分帧S  保留R  启动帧标志位P  SC(1) RV(3) FunctionCode(4)
    /// </summary>
    public enum RSDLT698_Function : int
    {
        /// <summary>
        /// Only codes 1 and 3 are named, both within the four-bit function field of the layout
        /// above; default(RSDLT698_Function) is 0, which names no member.
        /// </summary>
        [Description("链路连接管理")]
        LinkConnect = 1,            //链路连接管理(1)
        [Description("用户数据")]
        UserData = 3,               //用户数据(3)
    }

    /// <summary>
    /// 服务优先级
    /// </summary>
    public enum RSDLT698_ServerPriority : int
    {
        /// <summary>
        /// Values 0 and 1 fit a single bit.
        /// </summary>
        [Description("普通优先级")]
        Normal_Priority = 0,        //普通优先级（0）
        [Description("高优先级")]
        High_Priority = 1,          //高优先级（1）
    }

    /// <summary>
    /// 安全认证方式
    /// </summary>
    public enum RSDLT698_SecurityText : int
    {
        /// <summary>
        /// Numbering starts at 1, so an uninitialised field of this type holds 0, which is neither
        /// PlainText nor CipherText.
        /// </summary>
        [Description("明文数据单元")]
        PlainText = 1,      //明文数据单元	
        [Description("密文数据单元")]
        CipherText = 2,     //密文数据单元
    }

    /// <summary>
    /// 数据类型： -1 None, 0 null, 1 array, 2 structure, 3 bool, 4 bit-string, 5 double-long,
    ///         6 double-long-unsigned, 9 octet-string, 10 visible-string， 12 utf8-string,
    ///         15 integer8, 16 long, 17 unsigned8, 18 long-unsigned, 20 long64, 21 long64-unsigned,
    /// 22 enum, 23 float32, 24 float64 25 datetime
    /// 差异化数据类型定义
    /// </summary>
    public enum RSDLT698_DataType : int
    {
        /// <summary>
        /// NONE is -1, outside the 0 to 255 range of a one-byte tag, so it marks an absent type
        /// apart from the real null tag 0; an uninitialised field of this type is 0, which is NULL,
        /// not NONE.
        /// </summary>
        [Description("none")]
        DLT698_DATA_TYPE_NONE = -1,
        [Description("null")]
        DLT698_DATA_TYPE_NULL = 0,
        [Description("array")]
        DLT698_DATA_TYPE_ARRAY = 1,
        [Description("structure")]
        DLT698_DATA_TYPE_STRUCTURE = 2,
        [Description("bool 1 byte")]
        DLT698_DATA_TYPE_BOOLEAN = 3,
        [Description("bit-string")]
        DLT698_DATA_TYPE_BIT_STRING = 4,
        [Description("signed 32 bit")]
        DLT698_DATA_TYPE_INT32 = 5,
        /// <summary>
        /// Tags are not contiguous: 7, 8, 11, 13, 14 and 19 have no member, so casting such a byte
        /// gives an unnamed value.
        /// </summary>
        [Description("unsigned 32 bit")]
        DLT698_DATA_TYPE_UINT32 = 6,
        [Description("octet-string HEX")]
        DLT698_DATA_TYPE_OCTET_STRING = 9,
        [Description("visible-string ASCII")]
        DLT698_DATA_TYPE_STRING = 10,
        [Description("utf8-string")]
        DLT698_DATA_TYPE_UTF8_STRING = 12,
        [Description("signed 8 bit")]
        DLT698_DATA_TYPE_INT8 = 15,
        [Description("signed 16 bit")]
        DLT698_DATA_TYPE_INT16 = 16,
        [Description("unsigned 8 bit")]
        DLT698_DATA_TYPE_UINT8 = 17,
        [Description("unsigned 16 bit")]
        DLT698_DATA_TYPE_UINT16 = 18,
        [Description("signed 64 bit")]
        DLT698_DATA_TYPE_INT64 = 20,
        [Description("unsigned 64 bit")]
        DLT698_DATA_TYPE_UINT64 = 21,
        [Description("enum 1 byte")]
        DLT698_DATA_TYPE_ENUM = 22,
        [Description("float 32 bit")]
        DLT698_DATA_TYPE_FLOAT32 = 23,
        [Description("float 64 bit")]
        DLT698_DATA_TYPE_FLOAT64 = 24,
        [Description("date_time 10 byte")]
        DLT698_DATA_TYPE_DATETIME = 25,
        [Description("date 5 byte")]
        DLT698_DATA_TYPE_DATE = 26,
        [Description("time 3 byte")]
        DLT698_DATA_TYPE_TIME = 27,
        [Description("date_time_s 7 byte")]
        DLT698_DATA_TYPE_DATETIME_S = 28,
        /// <summary>
        /// Tags 80 to 96 form one unbroken run; 101 and 102 follow after a gap of 97 to 100.
        /// </summary>
        [Description("object identify 2 byte")]
        DLT698_DATA_TYPE_OI = 80,              //对象标识：2　unsigned 
        [Description("object attribute descriptor 4 byte")]
        DLT698_DATA_TYPE_OAD = 81,             //对象属性描述符：4（OI+属性+特征）　unsigned + unlong16 +unsigned
        [Description("record object attribute descriptor 4 byte")]
        DLT698_DATA_TYPE_ROAD = 82,            //记录型对象属性描述符：＜OAD＞＋0个或多个＜OAD＞
        [Description("object method descriptor 4 byte")]
        DLT698_DATA_TYPE_OMD = 83,             //对象方法描述符：4（OI+方法类型+特征）
        [Description("time interval 3 byte")]
        DLT698_DATA_TYPE_TI = 84,              //时间间隔：3（时间间隔单位 enum+数值 unsigned）
        [Description("target Device address 2..17 byte")]
        DLT698_DATA_TYPE_TSA = 85,             //目标Device地址: 2至17
        [Description("message authentication code")]
        DLT698_DATA_TYPE_MAC = 86,             //消息认证码: 1+
        [Description("random number")]
        DLT698_DATA_TYPE_RN = 87,              //随机数：＜长度＞＋＜length＞
        [Description("message authentication code")]
        DLT698_DATA_TYPE_REGION = 88,          //极值：＜极值的数据类型＞＋＜极值1＞＋＜极值2＞
        [Description("scaler&unit 2 byte")]
        DLT698_DATA_TYPE_SCALER_UINT = 89,     //缩放系数和量纲：＜缩放系数＞＋＜量纲＞
        [Description("record selection descriptor")]
        DLT698_DATA_TYPE_RSD = 90,             //选择方法：＜选择方法＞＋＜选择器＞
        [Description("column selection descriptor")]
        DLT698_DATA_TYPE_CSD = 91,             //列选择: ＜OAD＞＋＜子属性名＞
        [Description("message authentication code")]
        DLT698_DATA_TYPE_MS = 92,              //MS 数据类型
        [Description("Security Identifier")]
        DLT698_DATA_TYPE_SID = 93,             //安全标识：32位 8位厂商代码+8位索引+16位流水号
        [Description("Security Identifier MAC")]
        DLT698_DATA_TYPE_SID_MAC = 94,         //带安全标识的MAC：8位错误信息+［5C］SID+MAC（4或8或16）
        [Description("串口控制块COMDCB的数据类型定")]
        DLT698_DATA_TYPE_COMDCB = 95,          //串口控制块COMDCB的数据类型定义
        [Description("record column selection descriptor")]
        DLT698_DATA_TYPE_RCSD = 96,            //＜CSD＞＋0个或多个＜CSD＞
        [Description("request record information")]
        DLT698_DATA_TYPE_REQUESTRECORD = 101,   //请求记录型：点击读请求一条记录报文
        [Description("result record information")]
        DLT698_DATA_TYPE_RESULTRECORD = 102,    //响应记录型：点击读响应一条记录报文
    }

    public enum RSDLT698_DataVerify : int
    {
        /// <summary>
        /// Only SID_MAC is numbered; the rest follow in order, so RN is 2, RN_MAC 3 and SID 4, and
        /// 0 names no member.
        /// </summary>
        [Description("SID_MAC")]
        SID_MAC = 1,
        [Description("RN")]
        RN,
        [Description("RN_MAC")]
        RN_MAC,
        [Description("SID")]
        SID,
    }

    /// <summary>
    /// The flag that OnComm carries: a frame was sent or received, or a device connected to,
    /// logged in to, reset or left the local server.
    /// </summary>
    public static class RSDLT698_CommState
    {
        /// <summary>
        /// The eight values run 0 to 7 without gaps or duplicates, so a switch on the flag can
        /// cover each one; being const, they are copied into calling code at compile time, so
        /// renumbering needs callers rebuilt.
        /// </summary>
        public const int StartSend = 0;
        public const int EndSend = 1;
        public const int EndRecv = 2;
        public const int OnReceive = 3;
        public const int ServerConnect = 4;
        public const int ServerPacket = 5;
        public const int ServerReset = 6;
        public const int ServerDisconnect = 7;
    }
}
