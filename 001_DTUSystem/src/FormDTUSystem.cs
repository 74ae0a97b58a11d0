/*
 * Drives the main window of a meter-reading tool. It loads DTUs, meters and read items from an
 * Access database through Database and shows them as check trees. Checked meters become rows of
 * the task grid and checked read items become its columns. Read and power tasks walk those rows,
 * calling m_system for each meter and item and writing results into the cells, while m_run lets
 * tbStop_Click end the loops. Saved results come back, pivoted by meter, in the history grid,
 * where they can be deleted or exported to a workbook. FormMain_Load is also the reload path after
 * most edits, so trees, m_readList and grid columns are rebuilt from the database and the default
 * schem.
 */
using System;
using System.Windows.Forms;

using BelnoRel;
using BelnoRel.Serial;
using System.Collections.Generic;
using DTUSystem.Common;
using NPOI.SS.UserModel;
using NPOI.XSSF.UserModel;
using NPOI.HSSF.UserModel;
using System.IO;
using System.IO.Ports;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using System.Xml;
using System.Xml.Linq;

namespace DTUSystem {
	public partial class FormDTUSystem : Form {
        /// <summary>
        /// Path of the Jet database under the program's Data folder; FormMain_Load builds the
        /// connection string from it.
        /// </summary>
        private string fnMDB = Application.StartupPath + @"\Data\DTUSystem.mdb";
        /// <summary>
        /// Folder passed to the option object for loading and saving its configuration.
        /// </summary>
        private string fnPath = AppDomain.CurrentDomain.BaseDirectory;
        /// <summary>
        /// Read-item hierarchy from the database; fillReadItemTree mirrors it as nodes of tvItem,
        /// whose Tags point back at these objects.
        /// </summary>
        List<CReadItem> m_readItemList = new List<CReadItem>();
        List<CDTU> m_dtuList = new List<CDTU>();
        List<CDTUMeter> m_meterList = new List<CDTUMeter>();
        CDTUSystemOption m_option = new CDTUSystemOption();
        CDTUSystem m_system = new CDTUSystem();
        /// <summary>
        /// Read items whose leaf node is checked in tvItem, in check order. The order is the order
        /// in which taskRead reads them, and the order in which saveSchem writes them.
        /// </summary>
        List<CReadItem> m_readList = new List<CReadItem>();
        /// <summary>
        /// Set while a read or power pass runs; clearing it makes the loops stop at their next
        /// check and ends the outer loop count.
        /// </summary>
        private bool m_run;

        /// <summary>
        /// Server form embedded once in the third tab; timer1_Tick forwards every fifth tick to it.
        /// </summary>
        private FormDTUServer frmDTUServer;
        public FormDTUSystem() {
			InitializeComponent();
		}
		/// <summary>
		/// Runs for the Load event and as the full reload after edits. The order matters: the
		/// connection string must be set before any Database call; tvItem must be filled before
		/// loadSchem checks its nodes; and options must be loaded before DefautSchem is read.
		/// </summary>
		public void FormMain_Load(object sender, EventArgs e) {
            tvDTU.Nodes.Clear();
            tvItem.Nodes.Clear();
            dgv.Rows.Clear();
            dgvHistory.Rows.Clear();
            m_readList.Clear();
            RSTools.SetWindowTheme(tvDTU.Handle, "explorer", null);
            RSTools.SetWindowTheme(tvMeter.Handle, "explorer", null);
            RSTools.SetWindowTheme(tvItem.Handle, "explorer", null);

            // Jet OLEDB connection string; every later Database call in this form depends on it.
            Database.DBParam = "Provider=Microsoft.Jet.OLEDB.4.0;" + "Password=;Persist Security Info=True;" + "Data Source=" + fnMDB;

            m_readItemList = Database.GetReadItemList();
            tvItem.Nodes.Clear();
            // Only the real Load event has the form as sender; reloads come from menu items, so
            // history columns, which are never cleared, are added just once.
            if(sender is FormDTUSystem)
                fillReadItemTree(m_readItemList, null,true);
            else
                fillReadItemTree(m_readItemList, null, false);
            // Meters must be linked to their DTUs before fillDTUTree walks each DTU's MeterList.
            loadData();
            fillDTUTree();

            m_option.LoadConfig(fnPath);


            m_system.Option = m_option;
            setCommInfo();

            // Rebuilds m_readList and the task grid's item columns from the default schem file, if
            // it exists.
            loadSchem(m_option.DefautSchem);

            m_system.Option = m_option;//重新加载系统配置信息

            // A reload keeps the server form that is already embedded, and its running server.
            if (frmDTUServer != null) return;
            frmDTUServer = new FormDTUServer();
            frmDTUServer.FormBorderStyle = FormBorderStyle.None;
            frmDTUServer.TopLevel = false;
            frmDTUServer.Dock = DockStyle.Fill;
            this.tabControl1.TabPages[2].Controls.Add(frmDTUServer);
            frmDTUServer.Show();
        }


        /// <summary>
        /// Cancel keeps the window open; OK ends the whole process at once through
        /// RSTools.TerminateProcess with exit code 0, which also stops the embedded server form.
        /// </summary>
        private void FormMain_FormClosing(object sender, FormClosingEventArgs e) {
            if (MessageBox.Show("Ary you sure quit DTU Meter Reading System? ", "Warning",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
                e.Cancel = true;
            else
                RSTools.TerminateProcess(RSTools.GetCurrentProcess(), 0);
        }
		/// <summary>
		/// Puts the read mode's description, then "--", then the serial settings in the comm status
		/// label, or the remote host when the mode is remote DTU reading.
		/// </summary>
		private void setCommInfo() {
            string str = RSTools.GetEnumDescription<CDTUSystem_ReadMode>(m_option.ReadMode);
            if (m_option.ReadMode != CDTUSystem_ReadMode.DTU_Remote_Read)
                str += "--" + m_option.SerialConfig;
            else
                str+= "--" + m_option.RemoteHost;


            sbComm.Text = str;
        }

        /// <summary>
        /// Joins meters to DTUs by equal DID, filling each DTU's MeterList and each meter's DTU
        /// back-link. A meter whose DID matches no DTU keeps a null DTU, which tv_AfterSelect
        /// relies on when counting DTU meters.
        /// </summary>
        private void loadData() {
            m_dtuList = Database.GetDTUList();
            m_meterList = Database.GetDTUMeterList();

            foreach (var dtu in m_dtuList) {
                foreach (var m in m_meterList) {
                    if (dtu.DID == m.DID) {
                        dtu.MeterList.Add(m);
                        m.DTU = dtu;
                    }
                }
            }

        }

        /// <summary>
        /// 填充读取项目TREEVIW
        /// </summary>
        private void fillReadItemTree(List<CReadItem> list, TreeNode node,bool addcol=true) {

            // Recurses depth first, so the tree has the same shape as the item hierarchy.
            foreach (var item in list) {
                TreeNode n;
                if (node == null) {
                    n = tvItem.Nodes.Add(item.enname);
                }
                else {
                    n = node.Nodes.Add(item.enname);
                }
                n.Tag = item;
                // Only items with a non-empty di0 get a history column, named and headed by
                // enname; tcbxDateTime_SelectedIndexChanged finds it by that header text.
                if (item.di0 != "") {

                    if (addcol) {
                        dgvHistory.Columns.Add(item.enname, item.enname);
                    }
                }
                fillReadItemTree(item.Childs, n,addcol);
            }



        }
        /// <summary>
        /// 填充DTU树形菜单
        /// </summary>
        private void fillDTUTree() {
            //DTU
            tvDTU.Nodes.Clear();
            // The root Tag strings are what tv_AfterSelect compares against. The delete handlers
            // take DTU and meter nodes as the children of Nodes[0].
            TreeNode node = tvDTU.Nodes.Add("DTU Information      ");
            node.NodeFont = new Font(tvDTU.Font.Name, tvDTU.Font.Size + 1, FontStyle.Bold);
            node.ForeColor = SystemColors.Highlight;
            node.Tag = "DTU root";
            foreach (var dtu in m_dtuList) {
                TreeNode n = node.Nodes.Add(dtu.DID);
                n.Tag = dtu;

                foreach (var m in dtu.MeterList) {
                    TreeNode n2 = n.Nodes.Add(m.MID);
                    n2.Tag = m;
                }


            }
            //Meter
            tvMeter.Nodes.Clear();
            node = tvMeter.Nodes.Add("Meter Information      ");
            node.NodeFont = new Font(tvMeter.Font.Name, tvMeter.Font.Size + 1, FontStyle.Bold);
            node.ForeColor = SystemColors.Highlight;
            node.Tag = "Meter root";
            foreach (var m in m_meterList) {
                TreeNode n = node.Nodes.Add(m.MID);
                n.Tag = m;
            }
        }

        private void miRefresh_Click(object sender, EventArgs e) {
            
            // Reload with the menu item as sender, so history columns are not added again.
            FormMain_Load(sender, e);
        }

        private int m_timer;
        /// <summary>
        /// Ticks every 1000 ms. The clock refreshes on each tick, while the server tick and the
        /// thread/memory line run on every fifth, so roughly every 5 s.
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e) {
            sbTime.Text = DateTime.Now.ToString("yyyy-MM-dd dddd HH:mm:ss");
            m_timer++;
            if (m_timer == 5) {

                frmDTUServer.timer1_Tick(sender, e);

                m_timer = 0;
                sbInfo.Text = string.Format(" Thread: {0}  Memory: {1} KB",
                    Process.GetCurrentProcess().Threads.Count,
                    Process.GetCurrentProcess().PrivateMemorySize64/1024);
            }
        }

        /// <summary>
        /// Setting Checked in code raises AfterCheck with an Unknown action, which returns at once.
        /// The handler therefore recurses itself with fake ByMouse arguments to push a state down
        /// to the children, while the parent checks set at the end do not cascade back down.
        /// </summary>
        private void tvItem_AfterCheck(object sender, TreeViewEventArgs e) {

            if (e.Action != TreeViewAction.ByMouse) return;

            if (e.Node.Nodes.Count > 0) {
                foreach (TreeNode node in e.Node.Nodes) {
                    node.Checked = e.Node.Checked;
                    TreeViewEventArgs e2 = new TreeViewEventArgs(node, TreeViewAction.ByMouse);
                    tvItem_AfterCheck(sender, e2);
                }
            }

            if (e.Node.Nodes.Count == 0) {

                CReadItem item = (CReadItem)e.Node.Tag;

                // Removing first keeps m_readList free of duplicates when a leaf is checked again.
                m_readList.Remove(item);

                if (e.Node.Checked) {
                    m_readList.Add(item);
                }

                // A checked leaf adds a task-grid column named after the item; unchecking removes
                // the first column whose header matches, if any.
                if (e.Node.Checked) {
                    dgv.Columns.Add(item.enname, item.enname);
                } else {//Remove
                    int col = RSTools.FindColWithText(dgv.Columns, item.enname);
                    if (col != -1)
                        dgv.Columns.RemoveAt(col);
                }

            }

            // Checking marks the parent and grandparent checked. Unchecking leaves them as they
            // are.
            if (e.Node.Checked && e.Node.Parent != null) {
                e.Node.Parent.Checked = true;
                if (e.Node.Parent.Parent != null)
                    e.Node.Parent.Parent.Checked = true;
            }

        }
		/// <summary>
		/// Shared by tvDTU and tvMeter; it cascades checks like tvItem_AfterCheck, but its leaves
		/// add or remove rows of the task grid.
		/// </summary>
		private void tv_AfterCheck(object sender, TreeViewEventArgs e) {

			if (e.Action != TreeViewAction.ByMouse) return;

			if (e.Node.Nodes.Count > 0) {
				foreach (TreeNode node in e.Node.Nodes) {
					node.Checked = e.Node.Checked;
                    TreeViewEventArgs e2 = new TreeViewEventArgs(node, TreeViewAction.ByMouse);
                    tv_AfterCheck(sender, e2);
				}
			}

			if (e.Node.Nodes.Count == 0) {
                int index;
				// Root nodes and DTUs without meters can be leaves; only meter leaves touch the
				// grid.
				if (e.Node.Parent == null)
					return;
                if (e.Node.Tag is CDTU)
                    return;

                CDTUMeter meter = (CDTUMeter)e.Node.Tag;

                // The row's Tag holds the meter object, which the read, power and save code cast
                // back. Column 0 holds the MID, which is also the key for removal.
                if (e.Node.Checked) {//Add

                    index = dgv.Rows.Add();
                    dgv.Rows[index].Tag = meter;
                    dgv.Rows[index].Cells[0].Value = meter.MID;

                } else {//Remove
                    index = RSTools.FindRowWithText(dgv.Rows, 0, meter.MID);
                    if (index != -1)
                        dgv.Rows.RemoveAt(index);
                }
            }
			if (e.Node.Checked && e.Node.Parent != null) {
				e.Node.Parent.Checked = true;
				if (e.Node.Parent.Parent != null)
					e.Node.Parent.Parent.Checked = true;
			}

        }
        /// <summary>
        /// Status text depends on what the node's Tag is: one of the two root strings, a CDTU or a
        /// CDTUMeter.
        /// </summary>
        private void tv_AfterSelect(object sender, TreeViewEventArgs e) {
            TreeNode node = e.Node;

            sbData.Text = "";

            if (node == null) return;

            if (node.Tag.ToString() == "DTU root") {
                int d = 0;
                // Counts meters linked to a DTU by loadData, not the meters shown under DTU nodes.
                foreach (var m in m_meterList) {
                    if (m.DTU != null) d++;
                }
                sbData.Text = string.Format(" DTU toal is {0},  DTU meter total is {1} ", m_dtuList.Count, d);
            }
            if (node.Tag.ToString() == "Meter root") {
                sbData.Text = string.Format(" Meter total is {0} ", node.Nodes.Count);
            }

            if (node.Tag is CDTU) {
                sbData.Text = string.Format(" Meter count = {0} ", node.Nodes.Count);
            }
            if (node.Tag is CDTUMeter) {
                sbData.Text = string.Format(" DTU ID = {0} ", ((CDTUMeter)node.Tag).DID);
            }
        }
        private void tbStart_MouseHover(object sender, EventArgs e) {
            sbInfo.Text = ((ToolStripItem)sender).ToolTipText;
        }

        /// <summary>
        /// Deletes each checked DTU under the root by DID, then reloads everything from the
        /// database; nothing happens without a checked DTU.
        /// </summary>
        private void mnuDeleteDTU_Click(object sender, EventArgs e) {
            if (MessageBox.Show("Are you sure delete selected DTU? The electricity meters mounted on the DTU are also deleted together!", "Warning",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
                return;

            List<CDTU> list = new List<CDTU>();
            foreach (TreeNode node in tvDTU.Nodes[0].Nodes) {
                if (node.Checked) {
                    list.Add((CDTU)node.Tag);
                }
            }
            if (list.Count <= 0)
                return;

            foreach (var dtu in list) {
                Database.DelDTU(dtu.DID);
            }

            FormMain_Load(sender, e);
        }

        /// <summary>
        /// Writes every data record with ReadResult equal to 1 from each meter row of the task
        /// grid. The first exception stops the remaining writes and is shown.
        /// </summary>
        private void miSave_Click(object sender, EventArgs e) {

            try {
                foreach (DataGridViewRow row in dgv.Rows) {
                    CDTUMeter m = (CDTUMeter)row.Tag;
                    foreach (var data in m.DataList) {
                        if (data.ReadResult == 1) {
                            Database.AddDTUMeterData(data);
                        }
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Lists stored read times. Setting Text on the drop-down list selects the first one, which
        /// fires SelectedIndexChanged and fills the history grid.
        /// </summary>
        private void tbRefresh_Click(object sender, EventArgs e) {
            List<string> list = Database.GetHistoryDateTime();
            tcbxDateTime.Items.Clear();

            foreach (var d in list) {
                tcbxDateTime.Items.Add(d);
            }
            if (list.Count > 0)
                tcbxDateTime.Text = list[0];
        }

        /// <summary>
        /// Pivots records into one row per meter and one column per item. A new row starts when the
        /// MID differs from the current row's. For example, A/volt, A/current, B/volt gives two
        /// rows. This assumes the records arrive grouped by meter.
        /// </summary>
        private void tcbxDateTime_SelectedIndexChanged(object sender, EventArgs e) {
            List<CDTUMeterData> list = Database.GetDTUMeterDataList(tcbxDateTime.Text);

            int index = 0;
            dgvHistory.Rows.Clear();
            foreach (var d in list) {
                if (dgvHistory.Rows.Count == 0) {
                    index = dgvHistory.Rows.Add();
                } else {
                    if (dgvHistory.Rows[index].Cells[0].Value.ToString() != d.MID)
                        index = dgvHistory.Rows.Add();
                }
                dgvHistory.Rows[index].Cells[0].Value = d.MID;
                // The row keeps the last record for its meter. Deleting the selection removes,
                // by this record's meter and read time, every item of the meter read then.
                dgvHistory.Rows[index].Tag = d;

                // Records whose item has no history column are skipped.
                int col = RSTools.FindColWithText(dgvHistory.Columns, d.ItemName);
                if (col != -1) {
                    dgvHistory.Rows[index].Cells[col].Value = d.DataValue;
                }
            }

        }

        private void miDeleteSelect_Click(object sender, EventArgs e) {
            if (dgvHistory.SelectedRows.Count == 0)
                return;
            if (MessageBox.Show("Are you sure delete selected histroy data?", "Warning",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
                return;

            // Deletes in the database by each row's Tag record, then drops the row from the grid.
            foreach (DataGridViewRow row in dgvHistory.SelectedRows) {
                Database.DeleteDTUMeterData((CDTUMeterData)row.Tag);
                dgvHistory.Rows.Remove(row);
            }
        }

        /// <summary>
        /// Deletes every record of the shown read time, then reloads the list of read times.
        /// </summary>
        private void miDeleteDateTime_Click(object sender, EventArgs e) {
            if (tcbxDateTime.Text.Length == 0)
                return;
            if (MessageBox.Show(string.Format( "Are you sure delete read date time is \"{0}\"  histroy data?",tcbxDateTime.Text), "Warning",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
                return;

            Database.DeleteDTUMeterData(tcbxDateTime.Text);
            dgvHistory.Rows.Clear();

            tbRefresh_Click(sender, e);
        }

        /// <summary>
        /// Returns without asking when no read time is shown; otherwise the call without arguments
        /// clears all history.
        /// </summary>
        private void miDeleteAll_Click(object sender, EventArgs e) {
            if (tcbxDateTime.Text.Length == 0)
                return;
            if (MessageBox.Show(string.Format("Are you sure delete all history data? "), "Warning",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Warning,
                MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
                return;

            Database.DeleteDTUMeterData();
            dgvHistory.Rows.Clear();

            tbRefresh_Click(sender, e);
        }

        /// <summary>
        /// Options are saved and the comm label refreshed after the dialog closes, whatever button
        /// closed it.
        /// </summary>
        private void tbOption_Click(object sender, EventArgs e) {
            FormOption frm = new FormOption();
            frm.DTUOption = m_option;
            frm.ShowDialog();
            m_option.SaveConfig(fnPath);

            setCommInfo();
        }
        /// <summary>
        /// Writes one General element with children item1, item2, and so on, holding the enname of
        /// each m_readList entry in order. For example, two checked items become item1 and item2.
        /// </summary>
        private void saveSchem(string fileName) {
            XElement root = new XElement("DTUSytemSchem");
            XElement node = new XElement("General");
            int i = 0;
            foreach (var item in m_readList) {
                i++;
                node.SetElementValue("item" + i.ToString(), item.enname);
            }
            root.Add(node);
            root.Save(fileName);

        }
        private void miSaveSchem_Click(object sender, EventArgs e) {


            SaveFileDialog sfd = new SaveFileDialog();

            sfd.Filter = "Xml files (*.xml)|*.XML";
            sfd.FilterIndex = 0;
            sfd.RestoreDirectory = true;
            sfd.Title = "Save Read Item Schem";

            if (sfd.ShowDialog() != DialogResult.OK)
                return;
            if (sfd.FileName.Trim() == "")
                return;
            saveSchem(sfd.FileName);

        }
        /// <summary>
        /// Does nothing when the file is missing. Otherwise it reads the text of each child of the
        /// first General element as an item name.
        /// </summary>
        private void loadSchem(string fileName) {
            if (!File.Exists(fileName)) return;

            XmlDocument doc = new XmlDocument();
            // With no resolver, loading fetches no external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(fileName);
            List<string> list = new List<string>();
            //遍历所有子节点  
            XmlNodeList xnl = doc.DocumentElement.GetElementsByTagName("General");
            foreach(XmlNode node in xnl[0].ChildNodes) {
                list.Add(node.ChildNodes[0].Value);
            }

            // Unchecking each root through the handler clears m_readList and removes the task-grid
            // columns of any matching leaves before the schem's items are checked.
            foreach (TreeNode node in tvItem.Nodes) {
                node.Checked = false;
                tvItem_AfterCheck(tvItem, new TreeViewEventArgs(node, TreeViewAction.ByMouse));
            }

            fillNode(tvItem.Nodes);
            
            // Checks each leaf whose text equals a listed name. Text is enname, the same value
            // saveSchem writes.
            void fillNode(TreeNodeCollection nodes) {
                foreach (TreeNode node in nodes) {
                    if (node.Nodes.Count > 0) {
                        fillNode(node.Nodes);
                    }
                    else {
                        if (list.IndexOf(node.Text)>=0) {
                            node.Checked = true;
                            tvItem_AfterCheck(tvItem, new TreeViewEventArgs(node, TreeViewAction.ByMouse));
                        }
                    }
                    

                }
            }

        }
        private void miLoadSchem_Click(object sender, EventArgs e) {

            OpenFileDialog ofd = new OpenFileDialog();

            ofd.Filter = "Xml files (*.xml)|*.XML";
            ofd.FilterIndex = 0;
            ofd.RestoreDirectory = true;
            ofd.Title = "Open Read Item Schem";

            if (ofd.ShowDialog() != DialogResult.OK)
                return;
            if (ofd.FileName.Trim() == "")
                return;

            loadSchem(ofd.FileName);
        }

        /// <summary>
        /// Stops m_system and clears m_run, so the running pass and the loop count in miRead_Click
        /// or miPowerOff_Click end at their next check.
        /// </summary>
        private void tbStop_Click(object sender, EventArgs e) {
            m_system.Stop();
            m_run = false;
        }

        /// <summary>
        /// The dialog works on the live DTU and meter lists and raises the two add events while
        /// open. The reload afterwards rebuilds both trees from the database anyway.
        /// </summary>
        private void tbNew_Click(object sender, EventArgs e) {
            FormDTUMeterInfo frm = new FormDTUMeterInfo();
            frm.DTUList = m_dtuList;
            frm.DTUMeterList = m_meterList;
            frm.OnAddDTU += new EventHandler(this.OnAddDTU);
            frm.OnAddDTUMeter += new EventHandler(this.OnAddDTUMeter);
            frm.ShowDialog();

            FormMain_Load(sender, e);
        }

        /// <summary>
        /// The sender is the new meter. It is attached to the first DTU node with the same DID,
        /// selected, and added to that DTU's MeterList; with no match nothing changes.
        /// </summary>
        private void OnAddDTUMeter(object sender, EventArgs e) {
            CDTUMeter meter = (CDTUMeter)sender;

            for (int i=0;i< tvDTU.Nodes[0].Nodes.Count; i++) {
                TreeNode node = tvDTU.Nodes[0].Nodes[i];
                CDTU dtu = (CDTU)node.Tag;
                if (dtu.DID == meter.DID) {
                    TreeNode m = node.Nodes.Add(meter.MID);
                    m.ImageIndex = 35;
                    m.SelectedImageIndex = 35;
                    m.Tag = meter;
                    tvDTU.SelectedNode = m;

                    dtu.MeterList.Add(meter);
                    break;
                }
            }
        }
        private void OnAddDTU(object sender, EventArgs e) {
            CDTU dtu = (CDTU)sender;
            // The node text is the DID from index 12 on, unlike fillDTUTree, which shows the whole
            // DID; the reload after the dialog replaces it.
            TreeNode node = tvDTU.Nodes[0].Nodes.Add(dtu.DID.Substring(12));
            node.ImageIndex = 36;
            node.SelectedImageIndex = 36;
            node.Tag = dtu;
        }
        /// <summary>
        /// One pass over every task-grid row, run on the UI thread. The trees and the start button
        /// are disabled for its length. Disconnect and the re-enabling run after the catch, so they
        /// happen on success and on an exception.
        /// </summary>
        private void taskRead() {
            m_run = true;
            tbStart.Enabled = false;
            tvDTU.Enabled = false;
            tvItem.Enabled = false;
            try {
                m_system.Connect();

                // One timestamp shared by all records of the pass, so the history groups them
                // under a single read time.
                DateTime dt = DateTime.Now;
                // Clears each meter's earlier records and every cell except the MID in column 0.
                foreach (DataGridViewRow row in dgv.Rows) {
                    ((CDTUMeter)row.Tag).DataList.Clear();
                    for (int i = 1; i < row.Cells.Count; i++) {
                        row.Cells[i].Value = "";
                    }
                }
                foreach (DataGridViewRow row in dgv.Rows) {
                    CDTUMeter meter = (CDTUMeter)row.Tag;
                    int i = 0;
                    if (!m_run)
                        break;
                    bool error = false;
                    string info;
                    foreach (CReadItem item in m_readList) {
                        if (!m_run)
                            break;
                        error = false;
                        info = string.Format("wait......{0}/{1}", ++i, m_readList.Count);
                        row.Cells[1].Value = info;

                        CDTUMeterData data = new CDTUMeterData();
                        data.MID = meter.MID;
                        data.ReadItem = item;
                        data.ItemName = item.enname;
                        data.ReadDateTime = dt.ToString("yyyy-MM-dd HH:mm:ss");
                        meter.DataList.Add(data);
                        // The column was added when the item was checked, so it is found by the
                        // item's enname.
                        int col = RSTools.FindColWithText(dgv.Columns, data.ReadItem.enname);
                        if(m_system.ReadItem(meter,data)) {
                            
                            row.Cells[col].Style.Font = new Font(dgv.Font.Name, dgv.Font.Size, FontStyle.Bold);
                            row.Cells[col].Value = data.DataValue;
                            row.Cells[col].Style.ForeColor = Color.Green;
                            
                        } else {
                            // On the first failed item the meter's status shows the item's error
                            // and the remaining items of that meter are skipped.
                            row.Cells[col].Value = data.Error;
                            row.Cells[col].Style.ForeColor = Color.Red;
                            row.Cells[1].Value = item.error;
                            error = true;
                            break;
                        }

                        // Written after each successful item and overwritten by the next "wait"
                        // text, so it remains only when the last item succeeds.
                        if (!error) {
                            row.Cells[1].Value = "finished!";
                        }
                    }

                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            m_system.Disconnect();

            tbStart.Enabled = true;

            tvDTU.Enabled = true;
            tvItem.Enabled = true;
        }
        /// <summary>
        /// Same shape as taskRead, with one Power call per meter. The flag is passed through as 1,
        /// 2 or 3 from the menu Tags.
        /// </summary>
        private void taskPower(int flag) {
            m_run = true;
            tbStart.Enabled = false;
            tvDTU.Enabled = false;
            tvItem.Enabled = false;
            try {

                m_system.Connect();
                foreach (DataGridViewRow row in dgv.Rows) {
                    CDTUMeter meter = (CDTUMeter)row.Tag;
                    if (!m_run)
                        break;

                    row.Cells[1].Value = "wait......";
                    if (m_system.Power(meter,flag)) {

                        int col = 1;
                        row.Cells[col].Style.Font = new Font(dgv.Font.Name, dgv.Font.Size, FontStyle.Bold);
                        row.Cells[col].Style.ForeColor = Color.Green;

                        // Status codes: 0 off, 1 on, 2 unknown, and any other value is shown as an
                        // unsupported command.
                        switch (meter.PowerStatus) {
                            case 0:
                                row.Cells[col].Value = "Power Off";
                                break;
                            case 1:
                                row.Cells[col].Value = "Power On";
                                break;
                            case 2:
                                row.Cells[col].Value = "Unknown";
                                break;
                            default:
                                row.Cells[col].Value = "No Support Command";
                                break;
                        }
                    } else {
                        row.Cells[1].Value = meter.Error;
                        row.Cells[1].Style.ForeColor = Color.Red;
                    }
                }
            } catch (Exception ex) {
                MessageBox.Show(ex.Message, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            m_system.Disconnect();
           
            tbStart.Enabled = true;
            tvDTU.Enabled = true;
            tvItem.Enabled = true;
        }

        /// <summary>
        /// Needs at least one meter row and one checked item. It repeats taskRead Option.Loops
        /// times and stops early once a pass ends with m_run cleared.
        /// </summary>
        private void miRead_Click(object sender, EventArgs e) {

            if (dgv.Rows.Count == 0) {
                MessageBox.Show("Please select meter!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (m_readList.Count == 0) {
                MessageBox.Show("Please select read item!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            for (int i = 0; i < m_system.Option.Loops; i++) {
                sbInfo.Text = string.Format("Read loop = {0}/{1}", i + 1, m_system.Option.Loops);
                taskRead();
                if (!m_run)
                    break;
            }
            m_run = false;
            MessageBox.Show("Read finished！", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        private void miPowerOff_Click(object sender, EventArgs e) {

            if (dgv.Rows.Count == 0) {
                MessageBox.Show("Please select meter!", "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // The Tag decides the action: "1" Power On, "2" Power Off, "3" Read Power State. Only
            // 1 and 2 ask for confirmation.
            int flag = Convert.ToInt32(((ToolStripMenuItem)sender).Tag);

            if (flag == 1 || flag == 2) {
                if (MessageBox.Show("Are you sure Power On&Power Off to meter? ", "Warning",
                            MessageBoxButtons.OKCancel, MessageBoxIcon.Warning,
                            MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
                    return;
            }

            for (int i = 0; i < m_system.Option.Loops; i++) {
                sbInfo.Text = string.Format("Power operate loop = {0}/{1}", i + 1, m_system.Option.Loops);
                taskPower(flag);
                if (!m_run)
                    break;
            }
            m_run = false;

            MessageBox.Show("Operate finished！", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Deletes each checked meter under the Meter root, then reloads; nothing happens without a
        /// checked meter.
        /// </summary>
        private void mnuDeleteMeter_Click(object sender, EventArgs e) {
            if (MessageBox.Show("Are you sure delete selected meter? ", "Warning",
                    MessageBoxButtons.OKCancel, MessageBoxIcon.Warning,
                    MessageBoxDefaultButton.Button2) == DialogResult.Cancel)
                return;

            List<CDTUMeter> list = new List<CDTUMeter>();
            foreach (TreeNode node in tvMeter.Nodes[0].Nodes) {
                if (node.Checked) {
                    list.Add((CDTUMeter)node.Tag);
                }
            }
            if (list.Count == 0)
                return;

            foreach (var m in list) {
                Database.DelDTUMeter(m);
            }

            FormMain_Load(sender, e);
        }

        private void miAutoColumnSize_Click(object sender, EventArgs e) {
            if (miAutoColumnSize.Checked)
                dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            else
                dgv.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
            // Switching header sizing off and back to AutoSize makes the grid measure the header
            // height again after the column mode changes.
            dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            dgv.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        }

        private void tbSelectAll_Click(object sender, EventArgs e) {
            dgvHistory.SelectAll();
        }

        private void miAbout_Click(object sender, EventArgs e) {
            MessageBox.Show("DTU Meter Reading System\r\nVersion：1.1\r\nBuild: 202308011500", "Info" ,MessageBoxButtons.OK,MessageBoxIcon.Information);
        }

        /// <summary>
        /// Copies the history grid into one sheet: headers in row 0, grid rows from row 1, each
        /// cell's value trimmed, and no cell for null values.
        /// </summary>
        private void tbExport_Click(object sender, EventArgs e) {
            SaveFileDialog sfd = new SaveFileDialog();
            sfd.FileName = "MeterData_" + DateTime.Now.ToString("yyyyMMddHHmmss");
            sfd.Filter = "Execl files (*.xlsx)|*.xlsx";
            sfd.FilterIndex = 0;
            sfd.RestoreDirectory = true;
            sfd.Title = "Export Excel File";

            if (sfd.ShowDialog() != DialogResult.OK)
                return;
            if (sfd.FileName.Trim() == "")
                return;

            string fileName = sfd.FileName;
            IWorkbook w = new XSSFWorkbook();

            // A name typed with .xls gets the older binary format; anything else stays .xlsx.
            if (fileName.ToLower().EndsWith(".xls")) {
                w = new HSSFWorkbook();
            }

            ISheet ws = w.CreateSheet("sheet1");
            IRow row = ws.CreateRow(0);
            for (int i = 0; i < dgvHistory.Columns.Count; i++) {
                row.CreateCell(i).SetCellValue(dgvHistory.Columns[i].HeaderText);

                // Column width is in 1/256 of a character, so 5000 is about 19.5 characters.
                ws.SetColumnWidth(i, 5000);
            }

            for (int i = 0; i < dgvHistory.Rows.Count; i++) {
                IRow r = ws.CreateRow(i + 1);
                for (int j = 0; j < dgvHistory.Columns.Count; j++) {
                    object value = dgvHistory.Rows[i].Cells[j].Value;
                    if (value != null)
                        r.CreateCell(j).SetCellValue(value.ToString().Trim());
                }
                // Row height is in twips, 1/20 of a point, so 20 * 20 gives 20-point rows and 30 *
                // 20 below gives a 30-point header.
                r.Height = 20 * 20;
            }


            ICellStyle cs2 = w.CreateCellStyle();
            cs2.Alignment = NPOI.SS.UserModel.HorizontalAlignment.Center;
            cs2.VerticalAlignment = VerticalAlignment.Center;

            row.Height = 30 * 20;
            ws.SetColumnWidth(0, 5000);
            // Only header cell 2 gets the centred style.
            row.GetCell(2).CellStyle = cs2;
            // The file is opened only to write the finished workbook, and closed also on an error.
            using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite))
                w.Write(fs);
            
            MessageBox.Show("Export to excel successful! file name is \"" + sfd.FileName + "\"", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Sends a firmware image over the meter serial port at 9600 baud, in 1024-byte pages. Each
        /// page goes out as a 1050-byte frame and must get a 23-byte reply; after the last page a
        /// closing frame is sent. Any early return or exception leaves success false, so finally
        /// reports failure.
        /// </summary>
        private void toolStripButton1_Click(object sender, EventArgs e) {
            RSSerial com = m_option.SerialMeter;
            byte[] dataframe = new byte[2000];
            byte[] buf = new byte[50];
            // The image is chosen by the user; the dialog starts at the usual one.
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.FileName = "d:\\RTX5_STM32F10.bin";
            ofd.Filter = "Firmware files (*.bin)|*.bin";
            ofd.Title = "Open Firmware File";
            if (ofd.ShowDialog() != DialogResult.OK)
                return;
            FileStream fs = new FileStream(ofd.FileName, FileMode.Open, FileAccess.Read);

            UInt32 pagenext = 0;
            UInt32 pagecount = 0;
            bool success = false;
            try {
                com.BaudRate = 9600;
                com.Open();
                // A short last page counts as a page. For example, a 2048-byte file gives 2 pages
                // and a 2500-byte file gives 3.
                pagecount = (uint)((fs.Length + 1023) / 1024);
                for (int i = 1; i <= pagecount; i++) {
                    Array.Clear(dataframe, 0, 2000);
                    // Frame layout: 0x7E at 0, a fixed 24-byte header at 1 to 24, data at 25 to
                    // 1048, and 0x7E at 1049. Bytes 19 to 22 are overwritten with the page count
                    // and the page number, high byte first.
                    dataframe[0] = 0x7E;
                    Buffer.BlockCopy(RSTools.HexStrToByteArray("01 02 00 00 00 00 00 00 00 00 00 00 00 01 53 07 04 06 00 05 00 01 04 00"), 0, dataframe, 1, 24);

                    // For example, 3 pages at page 2 gives bytes 19 to 22 as 0, 3, 0, 2.
                    dataframe[19] = (byte)(pagecount / 256);
                    dataframe[20] = (byte)(pagecount % 256);
                    dataframe[21] = (byte)(i / 256);
                    dataframe[22] = (byte)(i % 256);

                    if (pagenext >= fs.Length)
                        break;
                    fs.Position = pagenext;
                    // The last page reads only what remains, and the cleared frame leaves its tail
                    // zero. For a 2500-byte file, page 3 carries 452 bytes.
                    if (fs.Length - pagenext > 1024)
                        fs.Read(dataframe, 25, 1024);
                    else
                        fs.Read(dataframe, 25, (int)(fs.Length - pagenext));

                    dataframe[1049] = 0x7E;
                    sbComm.Text = "Downloading page  " + i.ToString() + " Size 1.00(Kb)  [OK]\r\n";
                    pagenext += 0x400;

                    com.Write(dataframe, 0, 1050);
                    // Waits for 23 reply bytes while pumping UI messages through
                    // Application.DoEvents; no data means a timeout, which returns and reports
                    // failure.
                    if (com.WaitForData(50000, Application.DoEvents, 23) <= 0)
                    {
                        return; //接收超时
                    }
                    ((SerialPort)com).Read(buf, 0, 23);
                    // Byte 21 of the reply must be 1 for the page to count as accepted.
                    if (buf[21] != 1)
                        return;
                }

                // A 21-byte closing frame after all pages, then a two-second pause before the port
                // closes.
                Array.Clear(dataframe, 0, 2000);
                Buffer.BlockCopy(RSTools.HexStrToByteArray("7E 01 02 00 00 00 00 00 00 00 00 00 00 00 01 53 07 00 01 01 7E"), 0, dataframe, 0, 21);

                com.Write(dataframe, 0, 21);

                Thread.Sleep(2000);

                com.Close();

                sbComm.Text = "Update Firmware Successful!\r\n";
                success = true;
            } finally {
                // Runs on every exit path, including the early returns, so the port and the file
                // are closed and exactly one result box is shown.
                com.Close();
                fs.Dispose();
                fs.Close();
                if (success == false) {
                    MessageBox.Show("Update Data Collector Firmware Failed! please check Port or Line","Error",MessageBoxButtons.OK,MessageBoxIcon.Error);
                }
                else {
                    MessageBox.Show("Update Data Collector Firmware Successful!", "Info", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }

        }
    }
}
