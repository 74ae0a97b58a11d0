/*
 * Wraps a serial port so its settings can be edited in a property grid, saved to and loaded from
 * an XML file, and waited on with a timeout. The shadowing properties pass straight through to the
 * base port and only add grid category, default and description attributes. The port-name dropdown
 * reads a static list that SetDefault refreshes. Received-data notifications from the base port
 * reach subscribers through this class's own DataReceived event, which WaitForData detaches while
 * it polls. On Mono, Open starts a background poller that raises that event itself, and Read
 * records each read so the poller can tell new bytes from old.
 */
using System;
using System.Windows.Forms;
using System.IO.Ports;
using System.ComponentModel;
using System.Xml.Linq;
using System.IO;
using System.Reflection;
using System.Drawing.Design;
using System.Threading;

namespace BelnoRel.Serial
{
    public class RSSerial : SerialPort
    {
        #region PortName
        /// <summary>
        /// Gives the port-name property a fixed dropdown. Its values come from the static PortList,
        /// which every instance shares, and because the list is exclusive the grid offers a pick
        /// list rather than free text.
        /// </summary>
        internal class RSPortNameList : StringConverter
        {
            /// <summary>
            /// Null until some instance runs SetDefault, which fills it from the ports present at
            /// that moment; ports added later appear only after another SetDefault call.
            /// </summary>
            public static string[] PortList = null;
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                return new StandardValuesCollection(PortList);
            }

            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return true;
            }
        }

        /// <summary>
        /// This DefaultValue and the ones below match what SetDefault assigns, so the grid shows
        /// only changed settings in bold and its reset returns each setting to these values.
        /// </summary>
        [Category("General"), Browsable(true)]
        [TypeConverter(typeof(RSPortNameList))]
        [DefaultValue("COM1")]
        [System.Diagnostics.MonitoringDescription(nameof(PortName))]
        public new string PortName { get => base.PortName; set => base.PortName = value; }
        #endregion

        #region RSSerial
        [Category("General"), Browsable(true)]
        [DefaultValue(9600)]
        [System.Diagnostics.MonitoringDescription(nameof(BaudRate))]
        public new int BaudRate { get => base.BaudRate; set => base.BaudRate = value; }

        [Category("General"), Browsable(true)]
        [DefaultValue(Parity.None)]
        [System.Diagnostics.MonitoringDescription(nameof(Parity))]
        public new Parity Parity { get => base.Parity; set => base.Parity = value; }

        [Category("General"), Browsable(true)]
        [DefaultValue(8)]
        [System.Diagnostics.MonitoringDescription(nameof(DataBits))]
        public new int DataBits { get => base.DataBits; set => base.DataBits = value; }

        [Category("General"), Browsable(true)]
        [DefaultValue(StopBits.One)]
        [System.Diagnostics.MonitoringDescription(nameof(StopBits))]
        public new StopBits StopBits { get => base.StopBits; set => base.StopBits = value; }

        [Category("Hardware Flow Control"), Browsable(true)]
        [DefaultValue(false)]
        [System.Diagnostics.MonitoringDescription(nameof(DtrEnable))]
        public new bool DtrEnable { get => base.DtrEnable; set => base.DtrEnable = value; }

        [Category("Hardware Flow Control"), Browsable(true)]
        [DefaultValue(false)]
        [System.Diagnostics.MonitoringDescription(nameof(RtsEnable))]
        public new bool RtsEnable { get => base.RtsEnable; set => base.RtsEnable = value; }

        [Category("Hardware Flow Control"), Browsable(true)]
        [DefaultValue(Handshake.None)]
        [System.Diagnostics.MonitoringDescription(nameof(Handshake))]
        public new Handshake Handshake { get => base.Handshake; set => base.Handshake = value; }
        #endregion

        #region EventHandlers
        /// <summary>
        /// Shadows the base event. The constructor subscribes ondata to the base event, so
        /// subscribers here are reached through that forwarder, and WaitForData can set this event
        /// to null to silence them.
        /// </summary>
        [System.Diagnostics.MonitoringDescription("SerialDataReceived")]
        public new event SerialDataReceivedEventHandler DataReceived;
        /// <summary>
        /// Passes sender and arguments on unchanged; the Mono poll calls it with null arguments, so
        /// handlers must not rely on e.
        /// </summary>
        private void ondata(object sender, SerialDataReceivedEventArgs e)
        {
            DataReceived?.Invoke(sender, e);
        }
        #endregion

        /// <summary>
        /// Set by Stop and cleared at the start of every WaitForData, so a Stop issued before a
        /// wait begins is lost.
        /// </summary>
        private bool m_stop = false;

        /// <summary>
        /// Reads the delegate held in the non-public DataReceived field of the runtime type's base
        /// type and unsubscribes each of its handlers from DataReceived. It returns those handlers,
        /// or null when there are none, so LoadEvent can add them back in the same order.
        /// </summary>
        private static Delegate[] UnloadEvent(RSSerial serial)
        {
            SerialDataReceivedEventHandler handler = (SerialDataReceivedEventHandler)serial.GetType().BaseType.GetField("DataReceived", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(serial);
            if (handler == null)
                return null;

            Delegate[] dl = handler.GetInvocationList();

            if (dl.Length == 0)
                return null;

            foreach (SerialDataReceivedEventHandler handle in dl)
                serial.DataReceived -= handle;

            return dl;
        }

        /// <summary>
        /// A null list, which UnloadEvent returns when nothing was subscribed, does nothing.
        /// </summary>
        private static void LoadEvent(RSSerial serial, Delegate[] dl)
        {

            if (dl == null)
                return;

            foreach (SerialDataReceivedEventHandler handle in dl)
                serial.DataReceived += handle;
        }

        /// <summary>
        /// Defaults are applied before the forwarder is attached; the loop then hides from the grid
        /// every public property that carries the Mono marker attribute.
        /// </summary>
        public RSSerial()
        {
            SetDefault();
            base.DataReceived += ondata;

            // Mono marks the settings it leaves unimplemented, whose getters throw in the grid.
            foreach (PropertyInfo p in GetType().GetProperties())
            {
                foreach (CustomAttributeData at in p.CustomAttributes)
                {
                    if (at.AttributeType.Name == "MonoTODOAttribute")
                        RSTools.SetPropertyVisibility(this, p.Name, false);
                }
            }
        }

        /// <summary>
        /// Resets the eight grid settings to their DefaultValue values, sets the buffer sizes and
        /// infinite (-1) timeouts, and refreshes the shared port-name list.
        /// </summary>
        public void SetDefault()
        {
            PortName = "COM1";
            BaudRate = 9600;
            DataBits = 8;
            Parity = Parity.None;
            StopBits = StopBits.One;
            RtsEnable = false;
            DtrEnable = false;
            Handshake = Handshake.None;
            // Mono leaves these two unimplemented; their defaults are these values already.
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                DiscardNull = false;
                ParityReplace = 63;
            }
            ReadBufferSize = 4096;
            WriteBufferSize = 2048;
            ReadTimeout = -1;
            WriteTimeout = -1;

            RSPortNameList.PortList = SerialPort.GetPortNames();
        }
        /// <summary>
        /// Only ends a WaitForData loop at its next 20 ms step; it does not touch the port itself.
        /// </summary>
        public void Stop()
        {
            m_stop = true;
        }
        /// <summary>
        /// The poll thread is a background thread, so it does not keep the process alive, and it
        /// ends on its own once IsOpen turns false.
        /// </summary>
        public new void Open()
        {
            base.Open();
            // Mono never raises DataReceived, so there a thread watches for arriving bytes.
            if (Type.GetType("Mono.Runtime") != null)
                new Thread(pollData) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Volatile because Read sets it on the caller's thread while pollData reads and clears it
        /// on the poll thread.
        /// </summary>
        private volatile bool m_read = false;

        /// <summary>
        /// Notes the read for the Mono poll, then reads as the base class does.
        /// </summary>
        public new int Read(byte[] buffer, int offset, int count)
        {
            m_read = true;
            return base.Read(buffer, offset, count);
        }

        private void pollData()
        {
            // Byte count seen at the previous poll. Example: 5 bytes arrive, and the poll sees 5
            // against 0 and raises the event. With no read and no new bytes, the next poll sees 5
            // again and stays quiet. If the handler reads 3 and 3 more arrive, the count is 5
            // again, but the read flag still raises the event.
            int last = 0;
            try
            {
                while (IsOpen)
                {
                    // Bytes are new when their count changed or a read took some since the last
                    // poll; bytes left as they were do not raise the event again.
                    bool read = m_read;
                    // The flag is taken and cleared before the count is read, so a read that lands
                    // after this point counts toward the next poll.
                    m_read = false;
                    int count = BytesToRead;
                    if (count > 0 && (count != last || read))
                        ondata(this, null);
                    last = count;
                    Thread.Sleep(20);
                }
            }
            catch (Exception)
            {
                // the port was closed while it was read
            }
        }

        /// <summary>
        /// Returns the number of bytes waiting once at least count have arrived, which may be more
        /// than count, or 0 on timeout or Stop. Data handlers are detached for the wait so they
        /// cannot consume the bytes, and they are restored on each return.
        /// </summary>
        public int WaitForData(int timeout, Action handleMessage = null, int count = 1)
        {
            // Elapsed time is counted in 20 ms sleeps, so the timeout is rounded to that step.
            // With timeout 100 the loop sleeps at 0, 20 … 100 and gives up at 120 ms; a negative
            // timeout skips the loop and returns 0 at once.
            int lasttime = 0;

            var handler = DataReceived;
            DataReceived = null;

            m_stop = false;
            while (lasttime <= timeout)
            {
                if (m_stop)
                    break;

                if (this.BytesToRead >= count)
                {
                    this.DataReceived = handler;
                    return BytesToRead;
                }
                else
                {
                    // Called once per 20 ms step while data is short, so the caller can run its
                    // own work between sleeps.
                    if (handleMessage != null)
                        handleMessage();

                    Thread.Sleep(20);
                    lasttime += 20;
                }

                // Checked again after the sleep so that bytes arriving during the last step are
                // seen before the loop condition ends the wait.
                if (this.BytesToRead >= count)
                {
                    this.DataReceived = handler;
                    return BytesToRead;
                }
            }

            this.DataReceived = handler;
            return 0;
        }
        /// <summary>
        /// Shows this instance in a modal dialog, so edits apply to the port directly, and disposes
        /// the form once the dialog closes.
        /// </summary>
        public void ShowConfig()
        {
            FormConfig config = new FormConfig();
            config.Text = "RSSerial Config";
            config.pg.SelectedObject = this;
            config.ShowDialog();
            config.Dispose();
        }
        /// <summary>
        /// Hides object.ToString only for calls made through an RSSerial reference. With the
        /// defaults it gives "COM1: 9600,None,8,One;  Rts=False,Dtr=False;".
        /// </summary>
        public new string ToString()
        {
            return String.Format("{0}: {1},{2},{3},{4};  Rts={5},Dtr={6};", this.PortName, BaudRate.ToString(), Parity.ToString(), DataBits.ToString(), StopBits.ToString(), RtsEnable.ToString(), DtrEnable.ToString());
        }

        /// <summary>
        /// Writes one element per public property under SerialConfig/General, named after the
        /// property and holding its value's text form; a null value leaves no element.
        /// </summary>
        public void SaveConfig(string fileName)
        {
            XElement root = new XElement("SerialConfig");
            XElement general = new XElement("General");
            // Inherited public properties are included too, while LoadConfig reads back only eight
            // of the elements.
            PropertyInfo[] pi = this.GetType().GetProperties();
            foreach (PropertyInfo p in pi)
            {
                bool check = true;
                foreach (CustomAttributeData at in p.CustomAttributes)
                {
                    // Matches on the attribute's text form, so only an explicit Browsable(false)
                    // attribute declared on the property is skipped.
                    // Mono marks the serial settings it does not implement, whose getters throw.
                    if (at.ToString() == "[System.ComponentModel.BrowsableAttribute((Boolean)False)]"
                        || at.AttributeType.Name == "MonoTODOAttribute")
                    {
                        check = false;
                        break;
                    }
                }

                if (check == true)
                {
                    object value = p.GetValue(this, null);
                    general.SetElementValue(p.Name, value);
                }
            }
            root.Add(general);
            root.Save(fileName);
        }

        /// <summary>
        /// Does nothing when the file is missing. Otherwise it applies eight settings by element
        /// name, and a missing element or unparsable value throws partway through, leaving the
        /// earlier settings already applied. Enum values are parsed from the names SaveConfig
        /// wrote.
        /// </summary>
        public void LoadConfig(string fileName)
        {
            if (!File.Exists(fileName))
                return;

            XElement root = XDocument.Load(fileName).Root;
            XElement general = root.Element("General");

            PortName = general.Element("PortName").Value;
            BaudRate = Convert.ToInt32(general.Element("BaudRate").Value);
            Parity = (Parity)Enum.Parse(typeof(Parity), general.Element("Parity").Value);
            DataBits = Convert.ToInt32(general.Element("DataBits").Value);
            StopBits = (StopBits)Enum.Parse(typeof(StopBits), general.Element("StopBits").Value);
            RtsEnable = Convert.ToBoolean(general.Element("RtsEnable").Value);
            DtrEnable = Convert.ToBoolean(general.Element("DtrEnable").Value);
            Handshake = (Handshake)Enum.Parse(typeof(Handshake), general.Element("Handshake").Value);
        }
    }
}
