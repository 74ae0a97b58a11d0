/*
 * Drives FormDTUSystem through TestUtil, which reads private controls by name and calls private
 * handlers with hand-built event arguments. Most tests seed a fresh database, disconnect it, open
 * the main form on that directory, and hide the form in finally. Dialogs opened by the handlers
 * are answered through TestUtil.Answer or AnswerDialogs, so pickers and confirmations return a
 * chosen result and path. The tests cover the trees and task grid, option save and load, history
 * grouping, export and delete, adding DTUs and meters, a firmware image sent over a serial pair,
 * and the closing prompt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DTUSystem.Common;
using NPOI.XSSF.UserModel;
using Xunit;

namespace DTUSystem.Tests
{
    public class MainFormTests
    {
        /// <summary>
        /// Searches only the children of each root and their children, returning the first node
        /// whose Text matches, or null; deeper levels are not looked at.
        /// </summary>
        private static TreeNode leaf(TreeView tv, string text)
        {
            foreach (TreeNode root in tv.Nodes)
                foreach (TreeNode n in root.Nodes)
                {
                    if (n.Text == text)
                        return n;
                    foreach (TreeNode c in n.Nodes)
                        if (c.Text == text)
                            return c;
                }
            return null;
        }

        /// <summary>
        /// The handler is called directly after setting Checked, with TreeViewAction.ByMouse as a
        /// user click would give.
        /// </summary>
        private static void check(FormDTUSystem form, TreeView tv, TreeNode node, string handler)
        {
            node.Checked = true;
            TestUtil.Call(form, handler, tv, new TreeViewEventArgs(node, TreeViewAction.ByMouse));
        }

        [Fact]
        public void Start_LoadsTreesOptionsAndServerTab_AndSelectionFillsTheTaskGrid()
        {
            string dir = TestUtil.NewDatabase();
            // IDs are stored short; the assertions below expect the trees to pad DTU IDs to 24
            // digits and meter IDs to 12.
            Database.AddDTU(new CDTU { DID = "1" });
            Database.AddDTUMeter(new CDTUMeter { MID = "11", DID = "1" });
            // Meter 22 is under DTU 7, which is never added, yet tvMeter still lists both meters.
            Database.AddDTUMeter(new CDTUMeter { MID = "22", DID = "7" });
            CDTUSystemOption saved = new CDTUSystemOption { ReadMode = CDTUSystem_ReadMode.DTU_Remote_Read, RemoteHost = "127.0.0.1:6020" };
            // SaveConfig takes a directory ending in a slash; the form reads this configuration on
            // opening, giving the status text checked below.
            saved.SaveConfig(dir + "/");
            Database.DBDisconnect();

            FormDTUSystem form = TestUtil.OpenMainForm(dir);
            try
            {
                TreeView tvDTU = (TreeView)TestUtil.Get(form, "tvDTU");
                TreeView tvMeter = (TreeView)TestUtil.Get(form, "tvMeter");
                TreeView tvItem = (TreeView)TestUtil.Get(form, "tvItem");
                TabControl tabs = (TabControl)TestUtil.Get(form, "tabControl1");
                Assert.Equal("000000000000000000000001", tvDTU.Nodes[0].Nodes[0].Text);
                Assert.Equal("000000000011", tvDTU.Nodes[0].Nodes[0].Nodes[0].Text);
                Assert.Equal(2, tvMeter.Nodes[0].Nodes.Count);
                Assert.Equal(2, tvItem.Nodes[0].Nodes.Count);
                Assert.Equal("Remote DTU reading meter--127.0.0.1:6020", ((ToolStripStatusLabel)TestUtil.Get(form, "sbComm")).Text);
                // The third tab hosts the embedded server form as its first control.
                Assert.IsType<FormDTUServer>(tabs.TabPages[2].Controls[0]);

                DataGridView dgv = (DataGridView)TestUtil.Get(form, "dgv");
                // Checking DTU 1 and then the Ua item fills dgv with one row per meter under that
                // DTU, only meter 11, and Ua as the third column.
                check(form, tvDTU, tvDTU.Nodes[0].Nodes[0], "tv_AfterCheck");
                check(form, tvItem, leaf(tvItem, "Ua"), "tvItem_AfterCheck");
                Assert.Equal("000000000011", dgv.Rows.Cast<DataGridViewRow>().Single().Cells[0].Value);
                Assert.Equal("Ua", dgv.Columns[2].HeaderText);

                tvDTU.SelectedNode = tvDTU.Nodes[0];
                // Selecting the root node refreshes the DTU and meter totals in sbData.
                TestUtil.Call(form, "tv_AfterSelect", tvDTU, new TreeViewEventArgs(tvDTU.Nodes[0]));
                Assert.Equal(" DTU toal is 1,  DTU meter total is 1 ", ((ToolStripStatusLabel)TestUtil.Get(form, "sbData")).Text);

                // a scheme saved with Ua, then the selection changed, comes back on load
                string scheme = Path.Combine(dir, "scheme.xml");
                // saveSchem and loadSchem are private methods taking a file path, called the same
                // way as the handlers.
                TestUtil.Call(form, "saveSchem", scheme);
                check(form, tvItem, leaf(tvItem, "EP+"), "tvItem_AfterCheck");
                // Two fixed columns plus Ua and EP+ give four.
                Assert.Equal(4, dgv.Columns.Count);
                // Loading the scheme replaces the checked items with the saved set, so EP+ goes
                // again.
                TestUtil.Call(form, "loadSchem", scheme);
                Assert.Equal(new[] { "Ua" }, dgv.Columns.Cast<DataGridViewColumn>().Skip(2).Select(c => c.HeaderText));
            }
            finally
            {
                form.Hide();
            }
        }

        [Fact]
        public void Options_SaveAndLoadWithHostList()
        {
            string dir = TestUtil.NewDatabase() + "/";
            CDTUSystemOption o = new CDTUSystemOption { Loops = 3, Attempts = 4, RemoteHost = "127.0.0.1:7000", WaitTimeOut_Local = 1500 };
            o.SerialMeter.BaudRate = 2400;
            o.HostList.Add("127.0.0.1:6020");
            o.SaveConfig(dir);
            // SaveConfig writes the host list to Data/Host.txt, with RemoteHost after the entry
            // already in the list.
            Assert.Equal(new[] { "127.0.0.1:6020", "127.0.0.1:7000" }, File.ReadAllLines(dir + "Data/Host.txt"));

            // A fresh instance shows each value is read back from the files rather than taken from
            // defaults.
            CDTUSystemOption back = new CDTUSystemOption();
            back.LoadConfig(dir);
            Assert.Equal(3, back.Loops);
            Assert.Equal(4, back.Attempts);
            Assert.Equal(1500, back.WaitTimeOut_Local);
            Assert.Equal("127.0.0.1:7000", back.RemoteHost);
            Assert.Equal(2400, back.SerialMeter.BaudRate);
            // SerialConfig is text built from the serial settings: port, then baud rate, parity,
            // data bits and stop bits.
            Assert.StartsWith("COM1: 2400,None,8,One;", back.SerialConfig);
            // Loading also fills the static RSStringConverter.PropertyStringList with the hosts.
            Assert.Equal(new[] { "127.0.0.1:6020", "127.0.0.1:7000" }, BelnoRel.RSStringConverter.PropertyStringList);
        }

        [Fact]
        public void History_GroupsByMeter_ExportsAndDeletesByReadTime()
        {
            string dir = TestUtil.NewDatabase();
            string t = "2026-02-01 08:00:00";
            foreach (string mid in new[] { "000000000001", "000000000002" })
            {
                // Both meters share one read time; EP+ is 10.50 or 20.50 from the MID's last
                // digit, so the rows can be told apart.
                Database.AddDTUMeterData(new CDTUMeterData { MID = mid, ReadDateTime = t, ItemName = "EP+", DataValue = mid.Substring(11) + "0.50" });
                Database.AddDTUMeterData(new CDTUMeterData { MID = mid, ReadDateTime = t, ItemName = "Ua", DataValue = "220" });
            }
            Database.DBDisconnect();
            FormDTUSystem form = TestUtil.OpenMainForm(dir);
            try
            {
                DataGridView h = (DataGridView)TestUtil.Get(form, "dgvHistory");
                ToolStripComboBox times = (ToolStripComboBox)TestUtil.Get(form, "tcbxDateTime");
                // Refresh loads the stored read times into the combo box, whose text becomes the
                // only one.
                TestUtil.Call(form, "tbRefresh_Click", null, EventArgs.Empty);
                Assert.Equal(t, times.Text);
                // Selecting the time fills dgvHistory with one row per meter, each item in a
                // column found by its header text.
                TestUtil.Call(form, "tcbxDateTime_SelectedIndexChanged", null, EventArgs.Empty);
                Assert.Equal(2, h.Rows.Count);
                int ep = BelnoRel.RSTools.FindColWithText(h.Columns, "EP+");
                Assert.Equal("20.50", h.Rows[1].Cells[ep].Value);
                Assert.Equal("220", h.Rows[1].Cells[BelnoRel.RSTools.FindColWithText(h.Columns, "Ua")].Value);

                string xlsx = Path.Combine(dir, "out.xlsx");
                // The save dialog is answered OK with the xlsx path.
                using (TestUtil.Answer(DialogResult.OK, xlsx))
                    TestUtil.Call(form, "tbExport_Click", null, EventArgs.Empty);
                using (FileStream fs = File.OpenRead(xlsx))
                {
                    var sheet = new XSSFWorkbook(fs).GetSheetAt(0);
                    // Sheet row 0 holds the grid headers, so grid row 1 is sheet row 2.
                    Assert.Equal(h.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText), sheet.GetRow(0).Cells.Select(c => c.StringCellValue));
                    Assert.Equal("20.50", sheet.GetRow(2).GetCell(ep).StringCellValue);
                }

                // deleting a meter's row removes every item read from it then
                h.ClearSelection();
                h.Rows[0].Selected = true;
                using (TestUtil.Answer(DialogResult.OK))
                    TestUtil.Call(form, "miDeleteSelect_Click", null, EventArgs.Empty);
                Assert.Equal(1, h.Rows.Count);
                // Both records left, EP+ and Ua, belong to meter 2.
                Assert.Equal(new[] { "000000000002", "000000000002" }, Database.GetDTUMeterDataList(t).Select(d => d.MID));

                // Deleting by read time removes every record at the selected time, leaving no
                // history times at all.
                using (TestUtil.Answer(DialogResult.OK))
                    TestUtil.Call(form, "miDeleteDateTime_Click", null, EventArgs.Empty);
                Assert.Equal(0, h.Rows.Count);
                Assert.Empty(Database.GetHistoryDateTime());
            }
            finally
            {
                form.Hide();
            }
        }

        [Fact]
        public void NewAndUpdate_AddsDTUAndMeterThatTheTreesShow()
        {
            string dir = TestUtil.NewDatabase();
            Database.DBDisconnect();
            FormDTUSystem form = TestUtil.OpenMainForm(dir);
            try
            {
                // The callback runs for each dialog that tbNew_Click opens; only the meter info
                // dialog is filled in.
                using (TestUtil.AnswerDialogs(f =>
                {
                    if (!(f is FormDTUMeterInfo))
                        return;
                    ((ComboBox)TestUtil.Get(f, "cbxDTU")).Text = "5";
                    // Adding DTU 5 first gives cbxMeterDTU an entry at index 0 for the new meter.
                    TestUtil.Call(f, "btnAddDTU_Click", null, EventArgs.Empty);
                    ((ComboBox)TestUtil.Get(f, "cbxMeter")).Text = "99";
                    ((ComboBox)TestUtil.Get(f, "cbxMeterDTU")).SelectedIndex = 0;
                    ((ComboBox)TestUtil.Get(f, "cbxProtocol")).SelectedIndex = 2;
                    TestUtil.Call(f, "btnAddMeter_Click", null, EventArgs.Empty);
                    // Closing the dialog returns to tbNew_Click, which reloads the trees.
                    f.Close();
                }))
                    TestUtil.Call(form, "tbNew_Click", null, EventArgs.Empty);

                TreeView tvDTU = (TreeView)TestUtil.Get(form, "tvDTU");
                // Single fails if the reload lists the DTU more than once.
                TreeNode dtu = tvDTU.Nodes[0].Nodes.Cast<TreeNode>().Single();
                Assert.Equal("000000000000000000000005", dtu.Text);
                CDTUMeter meter = (CDTUMeter)dtu.Nodes[0].Tag;
                Assert.Equal("000000000099", meter.MID);
                Assert.Equal(2, meter.ProtocolType);
                // the reload after the dialog keeps the one server form
                Assert.Single(((TabControl)TestUtil.Get(form, "tabControl1")).TabPages[2].Controls);
            }
            finally
            {
                form.Hide();
            }
        }

        [Fact]
        public void UpdateFirmware_SendsTheChosenImagePageByPageToTheBootLoader()
        {
            string dir = TestUtil.NewDatabase();
            Database.DBDisconnect();
            List<byte[]> pages = new List<byte[]>();
            bool closed = false;
            // the boot loader: each 1050-byte page is answered with a 23-byte reply whose byte 21 is 1
            SerialPair loader = new SerialPair(rx =>
            {
                // A buffer of at least 21 bytes with byte 17 zero is taken as the closing frame:
                // the flag is set and the buffer dropped without a reply.
                if (rx.Count >= 21 && rx[17] == 0)
                {
                    closed = true;
                    rx.Clear();
                    return null;
                }
                if (rx.Count < 1050)
                    return null;
                byte[] page = rx.Take(1050).ToArray();
                rx.RemoveRange(0, 1050);
                lock (pages)
                    pages.Add(page);
                byte[] reply = new byte[23];
                // The reply echoes the page's first 21 bytes, then sets byte 21 to 1 and ends with
                // 7E.
                Array.Copy(page, reply, 21);
                reply[21] = 1;
                reply[22] = 0x7E;
                return reply;
            });
            FormDTUSystem form = TestUtil.OpenMainForm(dir);
            try
            {
                ((CDTUSystemOption)TestUtil.Get(form, "m_option")).SerialMeter.PortName = loader.End;
                // a short last page is padded; an image of whole pages sends no extra page
                foreach (int size in new[] { 2500, 2048 })
                {
                    byte[] image = new byte[size];
                    // Seeding Random with the size makes each image repeatable.
                    new Random(size).NextBytes(image);
                    string file = Path.Combine(dir, size + ".bin");
                    File.WriteAllBytes(file, image);
                    // closed and pages are reset per image because the loader callback keeps them
                    // across both runs.
                    closed = false;
                    lock (pages)
                        pages.Clear();
                    using (TestUtil.Answer(DialogResult.OK, file))
                        TestUtil.Call(form, "toolStripButton1_Click", null, EventArgs.Empty);
                    Assert.Equal("Update Firmware Successful!\r\n", ((ToolStripStatusLabel)TestUtil.Get(form, "sbComm")).Text);
                    Assert.True(TestUtil.WaitFor(() => closed));
                    // Each page carries 1024 image bytes: 2500 bytes gives (2500+1023)/1024 = 3
                    // pages, 2048 gives exactly 2.
                    int count = (size + 1023) / 1024;
                    lock (pages)
                    {
                        // Bytes 19–20 of each page hold the page count and bytes 21–22 the page
                        // number, both big-endian, so 2500 bytes gives 3/1, 3/2, 3/3.
                        Assert.Equal(Enumerable.Range(1, count).Select(i => count + "/" + i), pages.Select(p => (p[19] * 256 + p[20]) + "/" + (p[21] * 256 + p[22])));
                        byte[] padded = new byte[count * 1024];
                        image.CopyTo(padded, 0);
                        // Image data starts at byte 25 of each page; for 2500 bytes the last page
                        // holds 452 image bytes and 572 zeros.
                        Assert.Equal(padded, pages.SelectMany(p => p.Skip(25).Take(1024)));
                    }
                }
            }
            finally
            {
                form.Hide();
                loader.Dispose();
            }
        }

        [Fact]
        public void Quit_CancelKeepsTheWindow_OKEndsTheProcess()
        {
            // An uninitialized form skips the constructor, so no window or controls exist and only
            // the closing handler runs.
            object form = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(FormDTUSystem));
            FormClosingEventArgs e = new FormClosingEventArgs(CloseReason.UserClosing, false);
            using (TestUtil.Answer(DialogResult.Cancel))
                TestUtil.Call(form, "FormMain_FormClosing", form, e);
            Assert.True(e.Cancel);

            // answered with OK the process ends at once, so another process plays the window
            string script = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".csx");
            // The script builds the same uninitialized form and a timer that sets OK on every open
            // form each 100 ms to answer the prompt; its last line prints only if the handler
            // returns.
            File.WriteAllText(script, @"
var f = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(typeof(DTUSystem.FormDTUSystem));
var t = new System.Windows.Forms.Timer { Interval = 100 };
t.Tick += (s, e) => { foreach (var m in System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<System.Windows.Forms.Form>(System.Windows.Forms.Application.OpenForms))) m.DialogResult = System.Windows.Forms.DialogResult.OK; };
t.Start();
typeof(DTUSystem.FormDTUSystem).GetMethod(""FormMain_FormClosing"", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(f, new object[] { f, new System.Windows.Forms.FormClosingEventArgs(System.Windows.Forms.CloseReason.UserClosing, false) });
System.Console.WriteLine(""still running"");
");
            // The csharp runner gets the program and library assemblies plus Windows Forms as
            // references.
            var psi = new System.Diagnostics.ProcessStartInfo("csharp", "-r:" + typeof(FormDTUSystem).Assembly.Location + " -r:" + typeof(BelnoRel.RSTools).Assembly.Location + " -r:System.Windows.Forms.dll " + script)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            using (var p = System.Diagnostics.Process.Start(psi))
            {
                // Reading all output before WaitForExit keeps a full redirected pipe from stalling
                // the child.
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000));
                Assert.False(output.Contains("still running"), output);
                // A nonzero exit code with the line missing shows the process ended inside the
                // handler.
                Assert.NotEqual(0, p.ExitCode);
            }
        }
    }
}
