/*
 * Holds the settings for talking to a DL/T 698 device: addresses, the transport, frame and APDU
 * limits, request options, security fields, and read-only device information. The category,
 * display-name and browsable attributes lay the settings out in a property grid. Setters and
 * getters of the transport, time-stamp and security properties call RSTools.SetPropertyVisibility,
 * so only the fields that apply to the current choice are shown. Callers building frames take a
 * PIID from GetPIID and a time tag from GetTimeStamp, wrap an outgoing APDU with AddMAC, and
 * unwrap a reply with PeelMAC. SaveConfig and LoadConfig write the browsable, writable settings to
 * an XML file and read them back.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Xml.Linq;
using BelnoRel.Serial;

namespace BelnoRel.DLT698
{
    /// <summary>
    ///     期望的与设备进行的通讯类型
    /// </summary>
    public class RSDLT698Option
    {
        /// <summary>
        /// Serial port object shared with RSSerialEditor through the constructor. LoadConfig writes
        /// the parsed SerialConfig text back into it, so the editor and this object see the same
        /// port settings.
        /// </summary>
        public RSSerial Serial;


        /// <summary>
        /// Backing value for DeviceLogicalAddr; the setter keeps anything above 3 out of it.
        /// </summary>
        private int m_logicAddr;


        /// <summary>
        /// Backing value for ClientAddr; the setter keeps anything above 255 out of it.
        /// </summary>
        private int m_clientAddr;
        /// <summary>
        /// Backing value for CommInterface. Both accessors use it to pick which connection fields
        /// stay visible.
        /// </summary>
        private RSDLT698_CommInterface m_media;

        /// <summary>
        /// Backing value for UserTimeStamp. GetTimeStamp reads it through the property, so the
        /// time-tag fields' visibility is refreshed on each call.
        /// </summary>
        private bool m_timeStamp; // 时间标签允许

        /// <summary>
        /// Low part of every PIID that GetPIID builds. Each call advances it by one through the
        /// ServerFirstSeq setter.
        /// </summary>
        private int m_serverFirstSeq;

        /// <summary>
        /// The constructor never assigns this, so it starts at the field default of 0.
        /// </summary>
        private int m_splitFrameFirstSeq;


        /// <summary>
        /// The constructor goes through the property setters rather than the backing fields.
        /// Because of that, the transport, time-stamp and security setters run once here and set
        /// the initial field visibility to match their values.
        /// </summary>
        public RSDLT698Option()
        {
            DeviceAddr = "123456789012";
            DeviceAddrType = RSDLT698_DeviceAddrType.Single_Addr;
            DeviceLogicalAddr = 0;
            ClientAddr = 11;
            CommInterface = RSDLT698_CommInterface.Local_Serial;
            Host = "203.0.113.10";
            Port = 5020;
            // Takes the first IPv4 address that RSTools.GetLocalIp returns, so the local server
            // address starts as this machine's own.
            LocalHost = RSTools.GetLocalIp(AddressFamily.InterNetwork)[0];
            LocalPort = 4030;
            WaitTimeout = 8000;
            Attempt = 2;
            ClientRecvFrameMax = 2048;
            ClientSendFrameMax = 2048;
            ClientRecvFrameMaxWindow = 1;
            ClientAPDUMax = 2048;
            UserTimeStamp = false;
            TimeDelayUnit = 0;
            TimeDelayInterval = 0;
            // Starts the PIID sequence at 1. The first GetPIID call uses 1 and leaves 2 behind.
            ServerFirstSeq = 1;
            ServerPriority = RSDLT698_ServerPriority.Normal_Priority;
            Blocking = false;
            ListSize = 5;
            UserSecurityRequest = false;
            SecurityTextType = RSDLT698_SecurityText.PlainText;
            Security_DataVerify = RSDLT698_DataVerify.SID_MAC;
            DIRPRM = RSDLT698_DIRPRM.Client_Request;
            FunctionCode = RSDLT698_Function.UserData;
            SC = false;
            SecurityTextType = RSDLT698_SecurityText.PlainText;
            Security_CipherText = " ";
            Security_MAC = " ";
            Security_RN = " ";
            Security_SID_Data = " ";
            Security_SID_ID = " ";
            // The serial object is created before SerialConfig is filled, because SerialConfig is
            // its ToString text. It is handed to the editor last, so the editor edits this
            // instance's port. Each new option object replaces the editor's reference.
            Serial = new RSSerial();
            SerialConfig = Serial.ToString();
            RSSerialEditor.Serial = Serial;
        }

        [Category("1.地址信息")]
        [Description("与设备通讯使用的地址,一般为设备编号的有效数字")]
        [Browsable(true)]
        [DisplayName("设备地址")]
        [DefaultValue("123456789012")]
        public string DeviceAddr { get; set; }
        //3.1.7.7  与设备通讯使用的地址类型

        [Category("1.地址信息")]
        [Description("与设备通讯使用的地址类型")]
        [TypeConverter(typeof(CustomEnumConverter))]
        [Browsable(true)]
        [DisplayName("设备地址类型")]
        [DefaultValue(RSDLT698_DeviceAddrType.Single_Addr)]
        public RSDLT698_DeviceAddrType DeviceAddrType { get; set; }

        /// <summary>
        /// Values from 0 to 3 are stored as given. Anything larger is replaced by 0, not clamped to
        /// 3. For example, 5 is stored as 0.
        /// </summary>
        [Category("1.地址信息")]
        [Description("设备内部的逻辑地址,默认位0")]
        [Browsable(true)]
        [DisplayName("逻辑地址(0-3)")]
        [DefaultValue(0)]

        // 3.1.7.10  设备内部的逻辑地址

        public int DeviceLogicalAddr
        {
            set
            {
                if (value > 3)
                {
                    m_logicAddr = 0;
                    return;
                }
                m_logicAddr = value;
            }
            get { return m_logicAddr; }
        }

        /// <summary>
        /// Values up to 255 are stored as given. A larger value is replaced by 0, so 300 becomes 0,
        /// not 255.
        /// </summary>
        [Category("1.地址信息")]
        [Description("连接设备的客户机地址,10进制表示")]
        [Browsable(true)]
        [DisplayName("客户机地址(0-255)")]
        [DefaultValue(11)]
        public int ClientAddr

        {
            //3.1.7.11  连接设备的客户机地址
            set
            {
                if (value > 255)
                {
                    m_clientAddr = 0;
                    return;
                }
                m_clientAddr = value;
            }
            get { return m_clientAddr; }
        }

        /// <summary>
        /// Picks the transport. Serial shows only SerialConfig. Local server shows LocalHost and
        /// LocalPort. Remote network shows Host and Port. The other fields stay stored but hidden.
        /// </summary>
        [Category("2.连接")]
        [Description("连接设备使用的传输媒介")]
        [TypeConverter(typeof(CustomEnumConverter))]
        [Browsable(true)]
        [DisplayName("连接方式")]
        [DefaultValue(RSDLT698_CommInterface.Local_Serial)]
        public RSDLT698_CommInterface CommInterface
        {
            set
            {
                m_media = value;
                switch (m_media)
                {
                    case RSDLT698_CommInterface.Local_Serial:
                        RSTools.SetPropertyVisibility(this, "SerialConfig", true);
                        RSTools.SetPropertyVisibility(this, "Host", false);
                        RSTools.SetPropertyVisibility(this, "Port", false);
                        RSTools.SetPropertyVisibility(this, "LocalHost", false);
                        RSTools.SetPropertyVisibility(this, "LocalPort", false);
                        break;
                    case RSDLT698_CommInterface.Local_Server:
                        RSTools.SetPropertyVisibility(this, "SerialConfig", false);
                        RSTools.SetPropertyVisibility(this, "Host", false);
                        RSTools.SetPropertyVisibility(this, "Port", false);
                        RSTools.SetPropertyVisibility(this, "LocalHost", true);
                        RSTools.SetPropertyVisibility(this, "LocalPort", true);

                        break;
                    case RSDLT698_CommInterface.Remote_Net:
                        RSTools.SetPropertyVisibility(this, "SerialConfig", false);
                        RSTools.SetPropertyVisibility(this, "Host", true);
                        RSTools.SetPropertyVisibility(this, "Port", true);
                        RSTools.SetPropertyVisibility(this, "LocalHost", false);
                        RSTools.SetPropertyVisibility(this, "LocalPort", false);
                        break;
                }
            }
            get
            {
                // The getter re-applies the same visibility as the setter. Every read, including
                // reflection reads in SaveConfig, brings the grid back in line with the stored
                // value.
                switch (m_media)
                {
                    case RSDLT698_CommInterface.Local_Serial:
                        RSTools.SetPropertyVisibility(this, "SerialConfig", true);
                        RSTools.SetPropertyVisibility(this, "Host", false);
                        RSTools.SetPropertyVisibility(this, "Port", false);
                        RSTools.SetPropertyVisibility(this, "LocalHost", false);
                        RSTools.SetPropertyVisibility(this, "LocalPort", false);
                        break;
                    case RSDLT698_CommInterface.Local_Server:
                        RSTools.SetPropertyVisibility(this, "SerialConfig", false);
                        RSTools.SetPropertyVisibility(this, "Host", false);
                        RSTools.SetPropertyVisibility(this, "Port", false);
                        RSTools.SetPropertyVisibility(this, "LocalHost", true);
                        RSTools.SetPropertyVisibility(this, "LocalPort", true);

                        break;
                    case RSDLT698_CommInterface.Remote_Net:
                        RSTools.SetPropertyVisibility(this, "SerialConfig", false);
                        RSTools.SetPropertyVisibility(this, "Host", true);
                        RSTools.SetPropertyVisibility(this, "Port", true);
                        RSTools.SetPropertyVisibility(this, "LocalHost", false);
                        RSTools.SetPropertyVisibility(this, "LocalPort", false);
                        break;
                }
                return m_media;
            }
        }


        [Category("2.连接")]
        [Description("网络介质使用的远程主机地址")]
        [Browsable(true)]
        [DisplayName("远程主机")]
        [DefaultValue("203.0.113.10")]
        public string Host { get; set; }

        [Category("2.连接")]
        [Description("网络介质使用的远程主机端口")]
        [Browsable(true)]
        [DisplayName("远程端口")]
        [DefaultValue(5020)]
        public int Port { get; set; }

        [Category("2.连接")]
        [Description("本地TCP服务主机地址")]
        [Browsable(true)]
        [DisplayName("本地服务地址")]
        [DefaultValue("127.0.0.1")]
        public string LocalHost { get; set; }

        [Category("2.连接")]
        [Description("本地TCP服务主机端口")]
        [Browsable(true)]
        [DisplayName("本地服务端口")]
        [DefaultValue(4030)]
        public int LocalPort { get; set; }
        // 3.1.7.14  本地TCP服务端口号

        [Category("2.连接")]
        [Description("本地连接串口参数设置")]
        [Browsable(true)]
        [DisplayName("本地串口")]
        [Editor(typeof (RSSerialEditor), typeof (UITypeEditor))]
        public string SerialConfig { get; set; }

        [Category("2.连接")]
        [Description("客户机发送帧最大字节数量")]
        [Browsable(true)]
        [DisplayName("客户机发送帧最大尺寸")]
        [DefaultValue(2048)]
        public int ClientSendFrameMax { get; set; }

        [Category("2.连接")]
        [Description("客户机可以处理的接收帧最大字节数量")]
        [Browsable(true)]
        [DisplayName("客户机接收帧最大尺寸")]
        [DefaultValue(2048)]
        public int ClientRecvFrameMax { get; set; }

        [Category("2.连接")]
        [Description("客户机可以处理的接收帧窗口数量")]
        [Browsable(true)]
        [DisplayName("客户机接收帧最大窗口尺寸")]
        [DefaultValue(1)]
        public int ClientRecvFrameMaxWindow { get; set; }

        [Category("2.连接")]
        [Description("客户机可以处理的APDU最大字节数量")]
        [Browsable(true)]
        [DisplayName("客户机最大APDU尺寸")]
        [DefaultValue(2048)]
        public int ClientAPDUMax { get; set; }

        //
        // 通讯参数
        //
        [Category("3.通讯参数")]
        [Description("传输方向位及启动标志位定义")]
        [TypeConverter(typeof(CustomEnumConverter))]
        [Browsable(true)]
        [DisplayName("传输方向及启动标志")]
        [DefaultValue(RSDLT698_DIRPRM.Client_Request)]
        public RSDLT698_DIRPRM DIRPRM { get; set; }

        [Category("3.通讯参数")]
        [Description("传输数据的分类")]
        [TypeConverter(typeof(CustomEnumConverter))]
        [Browsable(true)]
        [DisplayName("功能码")]
        [DefaultValue(RSDLT698_Function.UserData)]
        public RSDLT698_Function FunctionCode { get; set; }

        [Category("3.通讯参数")]
        [Description("是否发送时链路用户数据按字节加33H")]
        [Browsable(true)]
        [DisplayName("扰乱码标志")]
        [DefaultValue(false)]
        public bool SC { get; set; }

        [Category("3.通讯参数")]
        [Description("设备处理客户机请求的优先级")]
        [TypeConverter(typeof(CustomEnumConverter))]
        [Browsable(true)]
        [DisplayName("服务优先级")]
        [DefaultValue(RSDLT698_ServerPriority.Normal_Priority)]
        public RSDLT698_ServerPriority ServerPriority { get; set; }

        /// <summary>
        /// When true, TimeDelayUnit and TimeDelayInterval are shown and GetTimeStamp builds a full
        /// time tag. When false, both fields are hidden and the tag shrinks to one byte. The getter
        /// repeats the visibility step as well.
        /// </summary>
        [Category("3.通讯参数")]
        [Description("通讯过程中是否包含时间标签")]
        [Browsable(true)]
        [DisplayName("使用时间标签")]
        [DefaultValue(false)]
        public bool UserTimeStamp
        {
            get
            {
                if (m_timeStamp)
                {
                    RSTools.SetPropertyVisibility(this, "TimeDelayUnit", true);
                    RSTools.SetPropertyVisibility(this, "TimeDelayInterval", true);
                }
                else
                {
                    RSTools.SetPropertyVisibility(this, "TimeDelayUnit", false);
                    RSTools.SetPropertyVisibility(this, "TimeDelayInterval", false);
                }
                return m_timeStamp;
            }
            set
            {
                m_timeStamp = value;
                if (value)
                {
                    RSTools.SetPropertyVisibility(this, "TimeDelayUnit", true);
                    RSTools.SetPropertyVisibility(this, "TimeDelayInterval", true);
                }
                else
                {
                    RSTools.SetPropertyVisibility(this, "TimeDelayUnit", false);
                    RSTools.SetPropertyVisibility(this, "TimeDelayInterval", false);
                }
            }
        }

        /// <summary>
        /// GetTimeStamp writes this as a single byte, so only its low 8 bits reach the frame.
        /// </summary>
        [Category("3.通讯参数")]
        [Description("允许传输延时单位0-5(秒,分,时,日,月,年)")]
        [Browsable(true)]
        [DisplayName("延时单位(0-5)")]
        [DefaultValue(0)]
        public int TimeDelayUnit { get; set; }

        /// <summary>
        /// GetTimeStamp writes this as two bytes, high byte first. For 300 it writes 1 then 44. For
        /// 70000 the quotient 273 is cut to a byte, giving 17 then 112.
        /// </summary>
        [Category("3.通讯参数")]
        [Description("允许传输延时时间间隔(为0表示无间隔)")]
        [Browsable(true)]
        [DisplayName("延时间隔")]
        [DefaultValue(0)]
        public int TimeDelayInterval { get; set; }

        /// <summary>
        /// Values from 0 to 63 are stored; anything larger becomes 0. GetPIID relies on this to
        /// wrap: after a PIID built from 63, the increment tries to store 64 and the setter stores
        /// 0.
        /// </summary>
        [Category("3.通讯参数")]
        [Description("请求服务的起始序号")]
        [Browsable(true)]
        [DisplayName("起始序号(0-63)")]
        [DefaultValue(1)]
        public int ServerFirstSeq
        {
            get { return m_serverFirstSeq; }
            set
            {
                if (value > 63)
                {
                    m_serverFirstSeq = 0;
                    return;
                }
                m_serverFirstSeq = value;
            }
        }

        /// <summary>
        /// Only 0 and 1 are kept; any larger value is stored as 0.
        /// </summary>
        [Category("3.通讯参数")]
        [Description("应用层分帧请求服务的起始序号")]
        [Browsable(true)]
        [DisplayName("分帧起始序号(0-1)")]
        [DefaultValue(0)]
        public int SplitFrameFirstSeq
        {
            get { return m_splitFrameFirstSeq; }
            set
            {
                if (value > 1)
                {
                    m_splitFrameFirstSeq = 0;
                    return;
                }
                m_splitFrameFirstSeq = value;
            }
        }

        [Category("3.通讯参数")]
        [Description("通讯中等待的超时时间,以毫秒为单位")]
        [Browsable(true)]
        [DisplayName("等待超时(毫秒)")]
        [DefaultValue(8000)]
        public int WaitTimeout { get; set; }

        [Category("3.通讯参数")]
        [Description("通讯过程中尝试的次数")]
        [Browsable(true)]
        [DisplayName("尝试次数")]
        [DefaultValue(2)]
        public int Attempt { get; set; }

        [Category("3.通讯参数")]
        [Description("列表方式操作每个列表中属性的数量")]
        [Browsable(true)]
        [DisplayName("列表尺寸")]
        [DefaultValue(5)]
        public int ListSize { get; set; }

        [Category("3.通讯参数")]
        [Description("通讯过程中是否阻塞窗口消息")]
        [Browsable(true)]
        [DisplayName("阻塞窗口消息")]
        [DefaultValue(false)]
        public bool Blocking { get; set; }

        [Category("3.通讯参数")]
        [Description("通讯过程中是否使用DTU来桥接抄读电表")]
        [Browsable(true)]
        [DisplayName("DTU桥接抄读")]
        [DefaultValue(false)]
        public bool DTUBirdge { get; set; }

        [Category("3.通讯参数")]
        [Description("桥接使用的DTU出长编号")]
        [Browsable(true)]
        [DisplayName("DTU ID")]
        public string DTUID { get; set; }

        //
        // 安全
        //

        [Category("4.安全")]
        [Description("是否使用安全请求方式进行所有应用数据请求")]
        [Browsable(true)]
        [DisplayName("使用安全请求方式")]
        [DefaultValue(false)]
        public bool UserSecurityRequest { get; set; }

        /// <summary>
        /// Starts as plain text, matching the value the constructor also assigns.
        /// </summary>
        private RSDLT698_SecurityText m_security = RSDLT698_SecurityText.PlainText;

        /// <summary>
        /// Shows Security_CipherText only when the text type is not plain text. The getter
        /// re-applies the same rule on every read. AddMAC uses this value to decide whether to keep
        /// the caller's APDU or replace it with the cipher text.
        /// </summary>
        [Category("4.安全")]
        [Description("安全请求使用的数据单元文本类型")]
        [TypeConverter(typeof(CustomEnumConverter))]
        [Browsable(true)]
        [DisplayName("数据单元文本类型")]
        [DefaultValue(RSDLT698_SecurityText.PlainText)]

        public RSDLT698_SecurityText SecurityTextType
        {
            set
            {
                m_security = value;
                if (value == RSDLT698_SecurityText.PlainText)
                {
                    RSTools.SetPropertyVisibility(this, "Security_CipherText", false);
                }
                else
                {
                    RSTools.SetPropertyVisibility(this, "Security_CipherText", true);
                }
            }
            get
            {
                if (m_security == RSDLT698_SecurityText.PlainText)
                {
                    RSTools.SetPropertyVisibility(this, "Security_CipherText", false);
                }
                else
                {
                    RSTools.SetPropertyVisibility(this, "Security_CipherText", true);
                }
                return m_security;
            }
        }

        [Category("4.安全")]
        [Description("加密的数据单元内容,16进制格式")]
        [Browsable(true)]
        [DisplayName("密文数据单元")]
        public string Security_CipherText { get; set; }

        /// <summary>
        /// Starts as SID_MAC, which is also the value the constructor assigns.
        /// </summary>
        private RSDLT698_DataVerify m_verify = RSDLT698_DataVerify.SID_MAC;

        /// <summary>
        /// Controls which verification fields are shown. SID_MAC shows SID_ID, SID_Data and MAC. RN
        /// shows only RN. RN_MAC shows RN and MAC. SID shows SID_ID and SID_Data. AddMAC appends
        /// the same groups in the same combinations.
        /// </summary>
        [Category("4.安全")]
        [Description("安全请求使用的数据验证信息")]
        [TypeConverter(typeof(CustomEnumConverter))]
        [Browsable(true)]
        [DisplayName("数据验证信息方式")]
        [DefaultValue(RSDLT698_DataVerify.SID_MAC)]
        public RSDLT698_DataVerify Security_DataVerify
        {
            set
            {
                m_verify = value;
                switch (m_verify)
                {
                    case RSDLT698_DataVerify.SID_MAC:
                        RSTools.SetPropertyVisibility(this, "Security_SID_ID", true);
                        RSTools.SetPropertyVisibility(this, "Security_SID_Data", true);
                        RSTools.SetPropertyVisibility(this, "Security_MAC", true);
                        RSTools.SetPropertyVisibility(this, "Security_RN", false);
                        break;
                    case RSDLT698_DataVerify.RN:
                        RSTools.SetPropertyVisibility(this, "Security_SID_ID", false);
                        RSTools.SetPropertyVisibility(this, "Security_SID_Data", false);
                        RSTools.SetPropertyVisibility(this, "Security_MAC", false);
                        RSTools.SetPropertyVisibility(this, "Security_RN", true);
                        break;
                    case RSDLT698_DataVerify.RN_MAC:
                        RSTools.SetPropertyVisibility(this, "Security_SID_ID", false);
                        RSTools.SetPropertyVisibility(this, "Security_SID_Data", false);
                        RSTools.SetPropertyVisibility(this, "Security_MAC", true);
                        RSTools.SetPropertyVisibility(this, "Security_RN", true);
                        break;
                    case RSDLT698_DataVerify.SID:
                        RSTools.SetPropertyVisibility(this, "Security_SID_ID", true);
                        RSTools.SetPropertyVisibility(this, "Security_SID_Data", true);
                        RSTools.SetPropertyVisibility(this, "Security_MAC", false);
                        RSTools.SetPropertyVisibility(this, "Security_RN", false);
                        break;
                }
            }
            get
            {
                switch (m_verify)
                {
                    case RSDLT698_DataVerify.SID_MAC:
                        RSTools.SetPropertyVisibility(this, "Security_SID_ID", true);
                        RSTools.SetPropertyVisibility(this, "Security_SID_Data", true);
                        RSTools.SetPropertyVisibility(this, "Security_MAC", true);
                        RSTools.SetPropertyVisibility(this, "Security_RN", false);
                        break;
                    case RSDLT698_DataVerify.RN:
                        RSTools.SetPropertyVisibility(this, "Security_SID_ID", false);
                        RSTools.SetPropertyVisibility(this, "Security_SID_Data", false);
                        RSTools.SetPropertyVisibility(this, "Security_MAC", false);
                        RSTools.SetPropertyVisibility(this, "Security_RN", true);
                        break;
                    case RSDLT698_DataVerify.RN_MAC:
                        RSTools.SetPropertyVisibility(this, "Security_SID_ID", false);
                        RSTools.SetPropertyVisibility(this, "Security_SID_Data", false);
                        RSTools.SetPropertyVisibility(this, "Security_MAC", true);
                        RSTools.SetPropertyVisibility(this, "Security_RN", true);
                        break;
                    case RSDLT698_DataVerify.SID:
                        RSTools.SetPropertyVisibility(this, "Security_SID_ID", true);
                        RSTools.SetPropertyVisibility(this, "Security_SID_Data", true);
                        RSTools.SetPropertyVisibility(this, "Security_MAC", false);
                        RSTools.SetPropertyVisibility(this, "Security_RN", false);
                        break;
                }
                return m_verify;
            }
        }

        /// <summary>
        /// AddMAC removes spaces from this text and left-pads it with zeros to 8 hex digits. For
        /// example, "12 34" becomes "00001234", which is four bytes. Longer text is not cut.
        /// </summary>
        [Category("4.安全")]
        [Description("安全标识SID_ID标识部分, 4字节 16进制格式")]
        [Browsable(true)]
        [DisplayName("SID_ID")]
        public string Security_SID_ID { get; set; }

        /// <summary>
        /// AddMAC writes this after a length prefix from RSOetetString.GetOctetLenInfo, so it can
        /// be any length.
        /// </summary>
        [Category("4.安全")]
        [Description("安全标识SID_ID附加数据部分, 16进制格式")]
        [Browsable(true)]
        [DisplayName("SID_DATA")]
        public string Security_SID_Data { get; set; }

        /// <summary>
        /// Used in the RN and RN_MAC verification groups, each time preceded by its length prefix.
        /// </summary>
        [Category("4.安全")]
        [Description("随机数 16进制格式")]
        [Browsable(true)]
        [DisplayName("RN")]
        public string Security_RN { get; set; }

        /// <summary>
        /// Used in the SID_MAC and RN_MAC verification groups, each time preceded by its length
        /// prefix.
        /// </summary>
        [Category("4.安全")]
        [Description("消息鉴别码 16进制格式")]
        [Browsable(true)]
        [DisplayName("MAC")]
        public string Security_MAC { get; set; }


        //
        // 设备信息
        //
        [Category("设备信息")]
        [Description("厂商代码")]
        [Browsable(true)]
        [DisplayName("厂商代码)")]
        [ReadOnly(true)]
        public string FactoryCode { get; set; }

        /// <summary>
        /// This and the other device-information fields carry ReadOnly(true). SaveConfig therefore
        /// skips them, and LoadConfig does not restore them.
        /// </summary>
        [Category("设备信息")]
        [Description("软件版本号")]
        [Browsable(true)]
        [DisplayName("软件版本号)")]
        [ReadOnly(true)]
        public string SoftWareVer { get; set; }

        [Category("设备信息")]
        [Description("软件版本日期")]
        [Browsable(true)]
        [DisplayName("软件版本日期)")]
        [ReadOnly(true)]
        public string SoftWareVerDate { get; set; }

        [Category("设备信息")]
        [Description("硬件版本号")]
        [Browsable(true)]
        [DisplayName("硬件版本号)")]
        [ReadOnly(true)]
        public string HardWareVer { get; set; }

        [Category("设备信息")]
        [Description("硬件版本日期")]
        [Browsable(true)]
        [DisplayName("硬件版本日期)")]
        [ReadOnly(true)]
        public string HardWareVerDate { get; set; }

        [Category("设备信息")]
        [Description("厂商拓展信息")]
        [Browsable(true)]
        [DisplayName("厂商拓展信息)")]
        [ReadOnly(true)]
        public string FactoryInfo { get; set; }

        [Category("设备信息")]
        [Description("商定的协议版本信息")]
        [Browsable(true)]
        [DisplayName("协议版本号)")]
        [ReadOnly(true)]
        public string ProtocolVer { get; set; }

        [Category("设备信息")]
        [Description("商定的协议一致性块")]
        [Browsable(true)]
        [DisplayName("协议一致性块)")]
        [ReadOnly(true)]
        public string ProtocolBlock { get; set; }
        [Category("设备信息")]
        [Description("商定的功能一致性块")]
        [Browsable(true)]
        [DisplayName("功能一致性块)")]
        [ReadOnly(true)]
        public string FunctionBlock { get; set; }
        /// <summary>
        /// Read-only in the grid. The class only stores this value; the client-side limits above
        /// are separate properties.
        /// </summary>
        [Category("设备信息")]
        [Description("设备发送帧最大字节数量")]
        [Browsable(true)]
        [DisplayName("设备发送帧最大尺寸")]
        [ReadOnly(true)]
        public int DeviceSendFrameMax { get; set; }

        [Category("设备信息")]
        [Description("设备可以处理的接收帧最大字节数量")]
        [Browsable(true)]
        [DisplayName("设备接收帧最大尺寸")]
        [ReadOnly(true)]
        public int DeviceRecvFrameMax { get; set; }

        [Category("设备信息")]
        [Description("设备可以处理的接收帧窗口数量")]
        [Browsable(true)]
        [DisplayName("设备接收帧最大窗口尺寸")]
        [ReadOnly(true)]
        public int DeviceRecvFrameMaxWindow { get; set; }

        [Category("设备信息")]
        [Description("设备可以处理的APDU最大字节数量")]
        [Browsable(true)]
        [DisplayName("设备最大APDU尺寸")]
        [ReadOnly(true)]
        public int DeviceAPDUMax { get; set; }

        [Category("设备信息")]
        [Description("期望的连接超时时间")]
        [Browsable(true)]
        [DisplayName("期望的连接超时时间")]
        [ReadOnly(true)]
        public string DeviceConnectTimeOut { get; set; }


        //  外部使用的函数接口

        // 准备请求帧
        public byte GetPIID()
        {
            //自动管理 PIID 初始值由强制属性提供
            byte piid = (byte) ((ServerFirstSeq)|((byte) ServerPriority << 7));
            // Assigns through the property, so the range check in the ServerFirstSeq setter
            // handles the wrap after 63. For example, with sequence 5 and a priority whose value
            // is 1, the result is 5 | 128 = 133, and the sequence moves to 6.
            ServerFirstSeq++;
            // 修改属性中序号信息
            return piid;
        }

        // 准备时间标签
        public byte[] GetTimeStamp()
        {
            // With time tags off, the result is a single zero byte.
            if (UserTimeStamp == false)
            {
                return new byte[1];
            }
            // The full tag has 11 bytes. Byte 0 is a flag set to 1, bytes 1 to 7 hold the current
            // date-time value, byte 8 holds the delay unit, and bytes 9 and 10 hold the delay
            // interval.
            byte[] TimeStamp = new byte[11];
            TimeStamp[0] = 1;
            // Copies exactly the first 7 bytes of the value from RSDLT698Data.GetDate_Time_S_Value
            // into bytes 1 to 7.
            Buffer.BlockCopy(RSDLT698Data.GetDate_Time_S_Value(), 0, TimeStamp, 1, 7);
            TimeStamp[8] = (byte) TimeDelayUnit;
            // High byte of the interval: 300 / 256 = 1. The next line writes the low byte: 300 %
            // 256 = 44.
            TimeStamp[9] = (byte) (TimeDelayInterval/256);
            TimeStamp[10] = (byte) (TimeDelayInterval%256);
            return TimeStamp;
        }

        /// <summary>
        /// Writes one element per public property under DLT698Option/General, named after the
        /// property. Enum values are written as their names, which Enum.Parse in LoadConfig reads
        /// back. The public Serial field is not a property and is not written. The port settings
        /// travel through SerialConfig instead.
        /// </summary>
        public void SaveConfig(string fileName)
        {
            var docRoot = new XElement("DLT698Option");
            var generalEle = new XElement("General");
            var type = GetType();
            var ps = type.GetProperties();
            foreach (var p in ps)
            {
                // Attributes are matched by their printed form. Only a static Browsable(false) or
                // ReadOnly(true) excludes a property. Visibility changed at run time through
                // SetPropertyVisibility does not affect the attribute metadata read here, so
                // hidden fields are still saved.
                bool Browsable = true;
                foreach (CustomAttributeData item in p.CustomAttributes)
                {
                    string s = item.ToString();
                    if ((s == "[System.ComponentModel.BrowsableAttribute((Boolean)False)]")
                        || (s == "[System.ComponentModel.ReadOnlyAttribute((Boolean)True)]"))
                    {
                        Browsable = false;
                        break;
                    }
                }
                if (Browsable == false)
                {
                    continue;
                }
                // Reading through reflection runs the getters, so properties with visibility logic
                // refresh the grid as they are saved. A null value, such as an unset DTUID, makes
                // SetElementValue leave no element for that property.
                var value = p.GetValue(this, null);
                generalEle.SetElementValue(p.Name, value);
            }
            docRoot.Add(generalEle);
            docRoot.Save(fileName);
        }

        /// <summary>
        /// Restores settings written by SaveConfig. If the file does not exist, all current values
        /// stay as they are.
        /// </summary>
        public void LoadConfig(string fileName)
        {
            if (!File.Exists(fileName))
            {
                return;
            }
            // XDocument.Load throws on malformed XML, and the exception reaches the caller.
            var doc = XDocument.Load(fileName);
            var root = doc.Root;
            // Every element read below must exist, but DTUID's. Element returns null for an absent
            // name, and reading its Value then throws. A file saved while one of the other
            // properties was null cannot be loaded back.
            var ele = root.Element("General");
            // Every property that SaveConfig writes is restored.
            DeviceAddr = ele.Element("DeviceAddr").Value;
            // Enum names are parsed as written by SaveConfig. An unknown name makes Enum.Parse
            // throw, and any properties later in the list are not loaded.
            DeviceAddrType =
                (RSDLT698_DeviceAddrType)
                    Enum.Parse(typeof (RSDLT698_DeviceAddrType), ele.Element("DeviceAddrType").Value);
            // The value goes through the range-checking setter, so a stored 7 is loaded as 0.
            DeviceLogicalAddr = Convert.ToInt32(ele.Element("DeviceLogicalAddr").Value);
            ClientAddr = Convert.ToInt32(ele.Element("ClientAddr").Value);
            // Assigning through the setter also restores the transport fields' visibility. The
            // same holds for UserTimeStamp and the two security choices below.
            CommInterface =
                (RSDLT698_CommInterface) Enum.Parse(typeof (RSDLT698_CommInterface), ele.Element("CommInterface").Value);
            Host = ele.Element("Host").Value;
            Port = Convert.ToInt32(ele.Element("Port").Value);
            LocalHost = ele.Element("LocalHost").Value;
            LocalPort = Convert.ToInt32(ele.Element("LocalPort").Value);
            ServerPriority = (RSDLT698_ServerPriority)Enum.Parse(typeof (RSDLT698_ServerPriority), ele.Element("ServerPriority").Value);
            UserTimeStamp = Convert.ToBoolean(ele.Element("UserTimeStamp").Value);
            // Restores the next sequence number, so the PIID sequence continues from where it was
            // saved.
            ServerFirstSeq = Convert.ToInt32(ele.Element("ServerFirstSeq").Value);
            ClientRecvFrameMax = Convert.ToInt32(ele.Element("ClientRecvFrameMax").Value);
            ClientSendFrameMax = Convert.ToInt32(ele.Element("ClientSendFrameMax").Value);
            ClientRecvFrameMaxWindow = Convert.ToInt32(ele.Element("ClientRecvFrameMaxWindow").Value);
            ClientAPDUMax = Convert.ToInt32(ele.Element("ClientAPDUMax").Value);
            WaitTimeout = Convert.ToInt32(ele.Element("WaitTimeout").Value);
            Attempt = Convert.ToInt32(ele.Element("Attempt").Value);
            Blocking = Convert.ToBoolean(ele.Element("Blocking").Value);
            ListSize = Convert.ToInt32(ele.Element("ListSize").Value);
            // SecurityTextType is set before Security_CipherText is read. Both the value and its
            // field visibility are restored whatever order the grid later reads them in.
            SecurityTextType =
                (RSDLT698_SecurityText) Enum.Parse(typeof (RSDLT698_SecurityText), ele.Element("SecurityTextType").Value);
            Security_DataVerify =
                (RSDLT698_DataVerify)
                    Enum.Parse(typeof (RSDLT698_DataVerify), ele.Element("Security_DataVerify").Value);
            Security_SID_ID = ele.Element("Security_SID_ID").Value;
            Security_SID_Data = ele.Element("Security_SID_Data").Value;
            Security_RN = ele.Element("Security_RN").Value;
            Security_MAC = ele.Element("Security_MAC").Value;
            Security_CipherText = ele.Element("Security_CipherText").Value;
            UserSecurityRequest = Convert.ToBoolean(ele.Element("UserSecurityRequest").Value);
            DIRPRM = (RSDLT698_DIRPRM) Enum.Parse(typeof (RSDLT698_DIRPRM), ele.Element("DIRPRM").Value);
            FunctionCode = (RSDLT698_Function) Enum.Parse(typeof (RSDLT698_Function), ele.Element("FunctionCode").Value);
            SC = Convert.ToBoolean(ele.Element("SC").Value);
            TimeDelayUnit = Convert.ToInt32(ele.Element("TimeDelayUnit").Value);
            TimeDelayInterval = Convert.ToInt32(ele.Element("TimeDelayInterval").Value);
            SplitFrameFirstSeq = Convert.ToInt32(ele.Element("SplitFrameFirstSeq").Value);
            DTUBirdge = Convert.ToBoolean(ele.Element("DTUBirdge").Value);
            // DTUID has no default, so a file saved before it was set has no element for it.
            DTUID = (string) ele.Element("DTUID");
            // The serial settings come back from their saved text, as RSSerial.ToString writes it:
            // "COM1: 9600,None,8,One;  Rts=False,Dtr=False;".
            SerialConfig = ele.Element("SerialConfig").Value;
            // The longer separators come before "," and ";" in the array, so Split takes them
            // where they overlap at the same position. The saved text splits into port name, baud
            // rate, parity, data bits, stop bits, RTS and DTR, followed by an empty trailing
            // entry.
            string[] serial = SerialConfig.Split(new[] { ";  Rts=", ",Dtr=", ": ", ",", ";" }, StringSplitOptions.None);
            // Indexes 0 to 6 must all be present. Text with fewer parts throws an index exception,
            // and text with a non-numeric or unknown field throws during conversion.
            Serial.PortName = serial[0];
            Serial.BaudRate = Convert.ToInt32(serial[1]);
            Serial.Parity = (Parity) Enum.Parse(typeof (Parity), serial[2]);
            Serial.DataBits = Convert.ToInt32(serial[3]);
            Serial.StopBits = (StopBits) Enum.Parse(typeof (StopBits), serial[4]);
            Serial.RtsEnable = Convert.ToBoolean(serial[5]);
            Serial.DtrEnable = Convert.ToBoolean(serial[6]);
        }

        /// <summary>
        /// Turns the caller's APDU into a secured request in place. The caller's list is both the
        /// input and the output. The list gets a leading byte of 16, a text-type byte, and a
        /// length-prefixed data unit, followed by the verification group chosen by
        /// Security_DataVerify.
        /// </summary>
        public void AddMAC(List<byte> txAPDU)
        {
            List<byte> APDU_Add = new List<byte>();
            APDU_Add.Add(16);
            // Plain text keeps the caller's APDU. The header (16, 0, length) is inserted in front
            // of it, so a 5-byte APDU gains three bytes when the length prefix takes one byte.
            if (SecurityTextType == RSDLT698_SecurityText.PlainText)
            {
                APDU_Add.Add(0);
                APDU_Add.AddRange(RSOetetString.GetOctetLenInfo(txAPDU.ToArray()));
                txAPDU.InsertRange(0, APDU_Add);
            }
            else
            {
                // For cipher text, the caller's APDU is discarded. The list becomes 16, 1, the
                // length of the cipher bytes, and the bytes decoded from Security_CipherText.
                APDU_Add.Add(1);
                byte[] tmp = RSTools.HexStrToByteArray(Security_CipherText);
                APDU_Add.AddRange(RSOetetString.GetOctetLenInfo(tmp));
                txAPDU.Clear();
                txAPDU.AddRange(APDU_Add);
                txAPDU.AddRange(tmp);
            }
            // 安全标识
            if (Security_DataVerify == RSDLT698_DataVerify.SID_MAC)
            {
                // SID part: the tag byte 0, then the identifier padded to 8 hex digits (four
                // bytes), then the length-prefixed additional data.
                string tmp = Security_SID_ID;
                tmp = tmp.Replace(" ", "");
                tmp = tmp.PadLeft(8, '0');
                txAPDU.Add(0);
                txAPDU.AddRange(RSTools.HexStrToByteArray(tmp));
                byte[] sidData = RSTools.HexStrToByteArray(Security_SID_Data);
                txAPDU.AddRange(RSOetetString.GetOctetLenInfo(sidData));
                txAPDU.AddRange(sidData);
                // The MAC is written with its own length prefix and comes after the SID data.
                byte[] mac = RSTools.HexStrToByteArray(Security_MAC);
                txAPDU.AddRange(RSOetetString.GetOctetLenInfo(mac));
                txAPDU.AddRange(mac);
            }
            // Random number only: the tag byte 1 and a length-prefixed RN.
            if (Security_DataVerify == RSDLT698_DataVerify.RN)
            {
                byte[] tmp = RSTools.HexStrToByteArray(Security_RN);
                txAPDU.Add(1);
                txAPDU.AddRange(RSOetetString.GetOctetLenInfo(tmp));
                txAPDU.AddRange(tmp);
            }
            // The tag byte 2, then the length-prefixed RN and then the length-prefixed MAC, in
            // that order.
            if (Security_DataVerify == RSDLT698_DataVerify.RN_MAC)
            {
                byte[] rn = RSTools.HexStrToByteArray(Security_RN);
                txAPDU.Add(2);
                txAPDU.AddRange(RSOetetString.GetOctetLenInfo(rn));
                txAPDU.AddRange(rn);
                byte[] mac = RSTools.HexStrToByteArray(Security_MAC);
                txAPDU.AddRange(RSOetetString.GetOctetLenInfo(mac));
                txAPDU.AddRange(mac);
            }
            // Same SID layout as the SID_MAC branch, but with no MAC after it.
            if (Security_DataVerify == RSDLT698_DataVerify.SID)
            {
                string tmp = Security_SID_ID;
                tmp = tmp.Replace(" ", "");
                tmp = tmp.PadLeft(8, '0');
                txAPDU.Add(0);
                txAPDU.AddRange(RSTools.HexStrToByteArray(tmp));
                byte[] sidData = RSTools.HexStrToByteArray(Security_SID_Data);
                txAPDU.AddRange(RSOetetString.GetOctetLenInfo(sidData));
                txAPDU.AddRange(sidData);
            }
        }

        /// <summary>
        /// Unwraps a received APDU in place. Lists that do not start with 144 are left untouched,
        /// so non-secured replies pass through as they are.
        /// </summary>
        public void PeelMAC(List<byte> rxAPDU)
        {
            // Reads index 0 and then index 1 without a length check. An empty list, or a list with
            // only one element, throws here.
            if (rxAPDU[0] != 144)
            {
                return;
            }
            // Data-unit types 0 and 1 are treated alike. The octet string after the first two
            // bytes replaces the whole list, and any verification bytes after it are dropped. Any
            // other type removes only the first three bytes and keeps the rest.
            if ((rxAPDU[1] == 0) || (rxAPDU[1] == 1))
            {
                // 明文或者密文
                var oct = RSOetetString.PickOetetString(rxAPDU.Skip(2).ToArray());
                // Cleared only after the octet string has been picked from a copy of the list, so
                // clearing does not disturb the value being read.
                rxAPDU.Clear();
                rxAPDU.AddRange(oct.ValueBuffer);
            }
            else
            {
                // 随机数,消息验证码,随机数+消息验证码 ,SID
                rxAPDU.RemoveRange(0, 3);
            }
        }
    }
}
