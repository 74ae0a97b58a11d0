/*
 * Fills the protocol, DTU and meter combo boxes on load and then adds or updates DTUs and meters
 * through Database calls. DTUList and DTUMeterList must be set before the form loads, because the
 * Load handler reads both. An add changes the shared lists and combo boxes only after its database
 * call succeeds, then raises OnAddDTU or OnAddDTUMeter with the new object as sender. m_dtu holds
 * the DTU last picked in cbxDTU.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using DTUSystem.Common;

namespace DTUSystem {
    /// <summary>
    /// New &amp; Update: adds and updates DTUs and meters in the database.
    /// </summary>
    public partial class FormDTUMeterInfo : Form {
        /// <summary>
        /// The same object is in DTUList and in cbxDTU's items, so edits made through it change
        /// those entries in place.
        /// </summary>
        private CDTU m_dtu;

        public List<CDTU> DTUList { get; set; }
        public List<CDTUMeter> DTUMeterList { get; set; }

        /// <summary>
        /// Raised after a DTU is added; the sender is the new CDTU.
        /// </summary>
        public event EventHandler OnAddDTU;
        /// <summary>
        /// Raised after a meter is added; the sender is the new CDTUMeter.
        /// </summary>
        public event EventHandler OnAddDTUMeter;

        public FormDTUMeterInfo() {
            InitializeComponent();
        }

        private void FormDTUMeterInfo_Load(object sender, EventArgs e) {
            List<string> types = new List<string>();
            Database.loadDTUMeterTypeList(types);
            cbxProtocol.Items.AddRange(types.ToArray());
            // Needs at least one protocol type, because setting index 0 on an empty list throws.
            cbxProtocol.SelectedIndex = 0;
            cbxDTU.Items.AddRange(DTUList.ToArray());
            cbxMeterDTU.Items.AddRange(DTUList.ToArray());
            cbxMeter.Items.AddRange(DTUMeterList.ToArray());
            cbxMeter.Text = Database.getMaxDTUMeterID();
        }

        private void cbxDTU_SelectedIndexChanged(object sender, EventArgs e) {
            m_dtu = (CDTU)cbxDTU.SelectedItem;
            tbComment.Text = m_dtu.Comment;
        }

        private void cbxMeter_SelectedIndexChanged(object sender, EventArgs e) {
            CDTUMeter meter = (CDTUMeter)cbxMeter.SelectedItem;
            // ProtocolType is used as a position in cbxProtocol, and meterFromInput stores
            // SelectedIndex back the same way, so stored values depend on the order of the loaded
            // type list.
            cbxProtocol.SelectedIndex = meter.ProtocolType;
            // This works because cbxMeterDTU and DTUList get the same items in the same order.
            // FindIndex returns -1 when no DID matches, which clears the selection.
            cbxMeterDTU.SelectedIndex = DTUList.FindIndex(d => d.DID == meter.DID);
        }

        private void btnAddDTU_Click(object sender, EventArgs e) {
            CDTU dtu = new CDTU();
            dtu.DID = cbxDTU.Text;
            dtu.Comment = tbComment.Text;
            try {
                Database.AddDTU(dtu);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Returning here leaves the lists and combo boxes unchanged and raises no event.
                return;
            }
            DTUList.Add(dtu);
            cbxDTU.Items.Add(dtu);
            cbxMeterDTU.Items.Add(dtu);
            OnAddDTU?.Invoke(dtu, EventArgs.Empty);
        }

        private void btnUpdateDTU_Click(object sender, EventArgs e) {
            if (m_dtu == null)
                return;
            // Fields are set on the shared object before the database call, so DTUList keeps the
            // new values however updateDTU ends.
            m_dtu.DID = cbxDTU.Text;
            m_dtu.Comment = tbComment.Text;
            try {
                Database.updateDTU(m_dtu);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private CDTUMeter meterFromInput() {
            CDTUMeter meter = new CDTUMeter();
            meter.MID = cbxMeter.Text.Trim();
            // If no DTU is selected, the meter gets an empty DID.
            meter.DID = cbxMeterDTU.SelectedItem == null ? "" : ((CDTU)cbxMeterDTU.SelectedItem).DID;
            meter.ProtocolType = cbxProtocol.SelectedIndex;
            return meter;
        }

        private void btnAddMeter_Click(object sender, EventArgs e) {
            CDTUMeter meter = meterFromInput();
            try {
                Database.AddDTUMeter(meter);
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            DTUMeterList.Add(meter);
            cbxMeter.Items.Add(meter);
            OnAddDTUMeter?.Invoke(meter, EventArgs.Empty);
        }

        private void btnUpdateMeter_Click(object sender, EventArgs e) {
            try {
                // A fresh meter is built from the inputs, so the entry in DTUMeterList is not
                // changed.
                Database.UpdateDTUMeter(meterFromInput());
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
