/*
 * Holds the meter-reading settings that are edited in a property grid (grouped, named and given
 * editors by the attributes) and saves them to, and loads them from, a Data folder under a
 * caller-given prefix. The constructor sets defaults that match the DefaultValue attributes and
 * hands its serial object to RSSerialEditor. SaveConfig writes every public property into
 * Option.xml, has SerialMeter write SerialConfig.xml, and writes HostList to Host.txt. LoadConfig
 * reads the same three files back and then publishes HostList to
 * RSStringConverter.PropertyStringList.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BelnoRel;
using BelnoRel.Serial;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Xml.Linq;

namespace DTUSystem.Common
{
    //********************
    //电力载波系统设置
    //******************
    public class CDTUSystemOption
    {
        //******************
        //一、常规设置参数
        //*******************

        [Category("1.General")]
        [Description("Reading meter mode")]
        [TypeConverter(typeof(CustomEnumConverter))]
        [Browsable(true)]
        [DisplayName("Read Mode")]
        [DefaultValue(CDTUSystem_ReadMode.Local_Read)]
        public CDTUSystem_ReadMode ReadMode { get; set; }

        [Category("1.General")]
        [Description("Reading meter attempts")]
        [Browsable(true)]
        [DisplayName("Attempts")]
        [DefaultValue(2)]
        public int Attempts { get; set; }

        [Category("1.General")]
        [Description("Cyclic reading meter loops")]
        [Browsable(true)]
        [DisplayName("Loops")]
        [DefaultValue(1)]
        public int Loops { get; set; }

        /// <summary>
        /// LoadConfig reads each setting by an element name equal to the property name, because
        /// SaveConfig names elements after properties, so renaming a property stops older
        /// Option.xml files from loading.
        /// </summary>
        [Category("1.General")]
        [Description("Default read item schem file path")]
        [Browsable(true)]
        [DisplayName("Read item schem")]
        public string DefautSchem { get; set; }

        //*******************
        //二、本地串口设置参数
        //********************
        [Category("2.Serial Config")]
        [Description("Local serial config")]
        [Browsable(true)]
        [DisplayName("Local Serial")]
        [Editor(typeof(RSSerialEditor), typeof(UITypeEditor))]
        public string SerialConfig { get; set; }
        /// <summary>
        /// Hidden from the grid and edited through the SerialConfig text; SerialConfig is refreshed
        /// from SerialMeter.ToString() after construction and after loading.
        /// </summary>
        [Browsable(false)]
        public RSSerial SerialMeter { get; set; }

        [Category("2.Serial Config")]
        [Description("Local serial wait timeout(ms)")]
        [Browsable(true)]
        [DisplayName("Local Wait Timeout(ms)")]
        [DefaultValue(5000)]
        public int WaitTimeOut_Local { get; set; }

        //*****************************
        //二、远程DTU设置参数 
        //******************************
        [Category("3.DTU Config")]
        [Description("Remote DTU server host address")]
        [Browsable(true)]
        [DisplayName("DTU Server Host")]
        [DefaultValue("203.0.113.10:6020")]
        [TypeConverter(typeof(RSStringConverter))]
        public string RemoteHost
        {
            set;
            get;
        }

        [Category("3.DTU Config")]
        [Description("Remote reading DTU wait timeout(ms)")]
        [Browsable(true)]
        [DisplayName("Remote Wait Timeout(ms)")]
        [DefaultValue(10000)]
        public int WaitTimeOut_Remote
        {
            set;
            get;
        }

        /// <summary>
        /// A field, not a property, so the reflection loop in SaveConfig skips it; it is stored
        /// separately in Host.txt, one host per line.
        /// </summary>
        public List<String> HostList = new List<string>();


        //***********构造参数***********
        //*************************
        public CDTUSystemOption()
        {
            // These values repeat the DefaultValue attributes, so the grid treats a freshly built
            // object as holding its defaults; change both together.
            ReadMode = CDTUSystem_ReadMode.Local_Read;
            Attempts = 2;
            Loops = 1;
            DefautSchem = "";
            SerialMeter = new RSSerial();
            WaitTimeOut_Local = 5000;
            RemoteHost = "203.0.113.10:6020";
            WaitTimeOut_Remote = 10000;
            SerialConfig = SerialMeter.ToString();
            // The editor is given this instance's SerialMeter through a static member, so the most
            // recently constructed option object is the one the editor changes.
            RSSerialEditor.Serial = SerialMeter;
        }

        /// <summary>
        /// Paths are built by plain concatenation, so filePath must end with a separator: "base\\"
        /// gives "base\\Data\\Option.xml". The Data folder must already exist for the saves to
        /// succeed.
        /// </summary>
        public void SaveConfig(string filePath)
        {
            string path1 = filePath + "Data\\SerialConfig.xml";
            string path2 = filePath + "Data\\Option.xml";
            string path3 = filePath + "Data\\Host.txt";

            XElement root = new XElement("DTUSytemOption");
            XElement option = new XElement("General");
            //添加属性参数
            foreach (PropertyInfo item in this.GetType().GetProperties())
            {
                // Every public property is written, SerialMeter and SerialConfig included; each
                // value is stored as its text form.
                Object obj = item.GetValue(this, null);
                option.SetElementValue(item.Name, obj);
            }
            root.Add(option);
            root.Save(path2);//保存配置
            SerialMeter.SaveConfig(path1);
            string host = this.RemoteHost;
            // The current host joins the list only if it is not already in it, so saving twice
            // with the same host leaves a single entry.
            if (this.HostList.IndexOf(host) < 0)
            {
                this.HostList.Add(host);
            }
            // The old file is removed before the append, so Host.txt ends up holding exactly the
            // current list, each entry followed by CRLF.
            System.IO.File.Delete(path3);
            string str = "";
            foreach (String item in this.HostList)
            {
                str += item + "\r\n";
            }
            System.IO.File.AppendAllText(path3, str);
        }

        /// <summary>
        /// Returns at once, keeping the current values, when Option.xml is missing. Any exception,
        /// such as a missing element or a non-numeric value, is caught and ignored: fields assigned
        /// before the failure keep their new values, the rest keep their old ones, and HostList is
        /// not published.
        /// </summary>
        public void LoadConfig(string filePath)
        {
            try
            {
                string path1 = filePath + "Data\\SerialConfig.xml";
                string path2 = filePath + "Data\\Option.xml";
                string path3 = filePath + "Data\\Host.txt";
                if (!System.IO.File.Exists(path2)) return;
                XDocument xdoc = XDocument.Load(path2);
                XElement config = xdoc.Root.Element("General");
                // Enum.Parse expects the member name as text, which is the form SaveConfig writes.
                ReadMode = (CDTUSystem_ReadMode)Enum.Parse(typeof(CDTUSystem_ReadMode), config.Element("ReadMode").Value);
                Attempts = Convert.ToInt32(config.Element("Attempts").Value);
                Loops = Convert.ToInt32(config.Element("Loops").Value);
                DefautSchem = config.Element("DefautSchem").Value;
               WaitTimeOut_Local = Convert.ToInt32(config.Element("WaitTimeOut_Local").Value);
                RemoteHost = config.Element("RemoteHost").Value;
                WaitTimeOut_Remote = Convert.ToInt32(config.Element("WaitTimeOut_Remote").Value);
                SerialMeter.LoadConfig(path1);
                SerialConfig = SerialMeter.ToString();
                if (System.IO.File.Exists(path3))
                {
                    string[] str = System.IO.File.ReadAllLines(path3);
                    // Replaces the list entirely rather than merging it with the entries already
                    // held.
                    this.HostList = str.ToList<string>();
                }
                // Runs even when Host.txt is absent, so the converter then receives whatever
                // HostList already held.
                RSStringConverter.PropertyStringList = this.HostList.ToArray();
            }
            catch
            {
            }
        }
    }
}
