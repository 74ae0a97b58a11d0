/*
 * Connects an operator screen to one CDTUService. Start reads the port boxes into the service, and
 * the service's OnEvent and OnException handlers turn reports from socket threads into log lines
 * that are posted to the UI thread. Every refresh rebuilds both list views from lists the service
 * fills. m_run decides whether a refresh also asks the service to check connections. Each button
 * handler ends by calling timer1_Tick itself, so the lists and counts change at once instead of at
 * the next timer tick.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using BelnoRel;
using BelnoRel.Sockets;
using DTUSystem.Server;

namespace DTUSystem {
    /// <summary>
    /// Operator screen of the DTU server: start and stop it, see the registered DTUs and the
    /// connected clients, shut one down, and follow its events.
    /// </summary>
    public partial class FormDTUServer : Form {
        /// <summary>
        /// One service lives as long as the form, and Start and Stop reuse it, so the handlers
        /// attached in the constructor stay attached across restarts.
        /// </summary>
        private CDTUService m_service = new CDTUService();
        /// <summary>
        /// True only after Start returned without throwing, until Stop is pressed.
        /// </summary>
        private bool m_run;

        public FormDTUServer() {
            InitializeComponent();
            // The boxes show the service's current ports, so a Start with unedited boxes keeps
            // them.
            tbClientPort.Text = m_service.ClientPort.ToString();
            tbDevicePort.Text = m_service.DevicePort.ToString();
            m_service.OnEvent += onEvent;
            m_service.OnException += onException;
        }

        private void btnStart_Click(object sender, EventArgs e) {
            try {
                // Convert.ToInt32 throws on text such as "80a", which goes to the catch before
                // Start is reached.
                m_service.ClientPort = Convert.ToInt32(tbClientPort.Text);
                m_service.DevicePort = Convert.ToInt32(tbDevicePort.Text);
                m_service.Start();
            } catch (Exception ex) {
                // The service is stopped and the method returns before m_run and the buttons
                // change, so the form stays in its stopped state.
                m_service.Stop();
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            m_run = true;
            btnStart.Enabled = false;
            btnStop.Enabled = true;
            addLog(string.Format("Server started, client port {0}, device port {1}", m_service.ClientPort, m_service.DevicePort));
            // sender and e are only passed through; timer1_Tick does not read them.
            timer1_Tick(sender, e);
        }

        private void btnStop_Click(object sender, EventArgs e) {
            // Cleared before stopping, so the refresh below and later ticks skip the connection
            // check.
            m_run = false;
            m_service.Stop();
            btnStart.Enabled = true;
            btnStop.Enabled = false;
            addLog("Server stopped");
            timer1_Tick(sender, e);
        }

        /// <summary>
        /// Called by the main form every fifth second: closes idle DTUs and refreshes the lists.
        /// </summary>
        public void timer1_Tick(object sender, EventArgs e) {
            if (m_run)
                m_service.CheckConnection();

            // One list is reused: it is filled with devices and shown, then cleared, filled with
            // clients and shown.
            List<CSocketInfo> list = new List<CSocketInfo>();
            m_service.LoadDeviceList(list);
            fillList(lvDevice, list);
            list.Clear();
            m_service.LoadClientList(list);
            fillList(lvClient, list);

            // For each side the service's count comes first, then, in parentheses, its connection
            // count.
            lbCount.Text = string.Format("DTU: {0}  (connections {1})    Client: {2}  (connections {3})",
                m_service.GetDeviceCount(), m_service.GetDeviceServerCount(),
                m_service.GetClientCount(), m_service.GetClientServerCount());
        }

        /// <summary>
        /// Rebuilds the view between BeginUpdate and EndUpdate, so it repaints once; each row keeps
        /// its CSocketInfo in Tag for the shutdown buttons.
        /// </summary>
        private void fillList(ListView lv, List<CSocketInfo> list) {
            lv.BeginUpdate();
            lv.Items.Clear();
            foreach (var psi in list) {
                // The key is shown as hex without spaces, e.g. bytes 0x12, 0xAB give "12AB".
                ListViewItem item = lv.Items.Add(RSTools.ByteArrayToHexStr(psi.KeyInfo, false));
                item.SubItems.Add(Convert.ToString(psi.RemoteEndPoint));
                item.SubItems.Add(psi.LogTime.ToString("yyyy-MM-dd HH:mm:ss"));
                item.SubItems.Add(psi.SessionTime.ToString("yyyy-MM-dd HH:mm:ss"));
                item.Tag = psi;
            }
            lv.EndUpdate();
        }

        private void btnShutdownDTU_Click(object sender, EventArgs e) {
            // Each selected row's Tag is the CSocketInfo that fillList stored at the last refresh.
            foreach (ListViewItem item in lvDevice.SelectedItems)
                m_service.ShutdownDevice((CSocketInfo)item.Tag);
            timer1_Tick(sender, e);
        }

        private void btnShutdownClient_Click(object sender, EventArgs e) {
            foreach (ListViewItem item in lvClient.SelectedItems)
                m_service.ShutdownClient((CSocketInfo)item.Tag);
            timer1_Tick(sender, e);
        }

        /// <summary>
        /// Arrives on socket threads: the text is made here, the box is written on the form's.
        /// A closed socket has no remote end point left to read.
        /// </summary>
        private void onEvent(object sender, CEnumEvent flag, CSocketInfo psi, byte[] data, int offset, int dlen) {
            // The name comes from psi's key if given, otherwise from an open token's remote end
            // point, otherwise it stays empty.
            string who = "";
            if (psi != null)
                who = RSTools.ByteArrayToHexStr(psi.KeyInfo, false);
            else if (sender is RSSocketToken && !((RSSocketToken)sender).Closed)
                who = Convert.ToString(((RSSocketToken)sender).Socket.RemoteEndPoint);
            // Only dlen bytes from offset are shown, spaced, e.g. offset 2 and dlen 2 over 01 02
            // 03 04 give "03 04".
            string hex = data == null ? "" : RSTools.ByteArrayToHexStr(data, offset, dlen, true);
            postLog(string.Format("{0} {1}: {2}", flag, who, hex));
        }

        private void onException(object sender, string error) {
            postLog("Error " + error);
        }

        private void postLog(string text) {
            // Messages arriving before the window handle exists are dropped; BeginInvoke returns
            // at once, so socket threads do not wait for the UI.
            if (IsHandleCreated)
                BeginInvoke(new Action<string>(addLog), text);
        }

        private void addLog(string text) {
            // Runs on the UI thread only, either called directly by button handlers or posted by
            // postLog.
            tbLog.AppendText(DateTime.Now.ToString("[HH:mm:ss] ") + text + "\r\n");
        }
    }
}
