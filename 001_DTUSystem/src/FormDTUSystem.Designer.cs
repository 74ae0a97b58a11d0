namespace DTUSystem {
    partial class FormDTUSystem {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TabControl tabControl2;
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Data management", 1, 2);
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("Read Meter", 1, 2);
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("Site Information", 1, 2, new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2});
            System.Windows.Forms.TreeNode treeNode4 = new System.Windows.Forms.TreeNode("3G Meter System", 1, 2);
            System.Windows.Forms.TreeNode treeNode5 = new System.Windows.Forms.TreeNode("Tools", 1, 2);
            System.Windows.Forms.TreeNode treeNode6 = new System.Windows.Forms.TreeNode("Automatic Meter Reading System 2020", 0, 0, new System.Windows.Forms.TreeNode[] {
            treeNode3,
            treeNode4,
            treeNode5});
            System.Windows.Forms.ToolStripLabel toolStripLabel5;
            System.Windows.Forms.TabControl tabControl3;
            System.Windows.Forms.TreeNode treeNode7 = new System.Windows.Forms.TreeNode("DTU Meter Reading System");
            System.Windows.Forms.TreeNode treeNode8 = new System.Windows.Forms.TreeNode("DTU Meter Reading System");
            System.Windows.Forms.ToolStripDropDownButton tbOperate;
            System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormDTUSystem));
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.tabPage4 = new System.Windows.Forms.TabPage();
            this.tvItem = new System.Windows.Forms.TreeView();
            this.tabPage5 = new System.Windows.Forms.TabPage();
            this.tvDTU = new System.Windows.Forms.TreeView();
            this.tabPage6 = new System.Windows.Forms.TabPage();
            this.tvMeter = new System.Windows.Forms.TreeView();
            this.mnuNew = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuDeleteMeter = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuDeleteDTU = new System.Windows.Forms.ToolStripMenuItem();
            this.miLoadSchem = new System.Windows.Forms.ToolStripMenuItem();
            this.miSaveSchem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.miAutoColumnSize = new System.Windows.Forms.ToolStripMenuItem();
            this.miRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.miAbout = new System.Windows.Forms.ToolStripMenuItem();
            this.imageList3 = new System.Windows.Forms.ImageList(this.components);
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.sbInfo = new System.Windows.Forms.ToolStripStatusLabel();
            this.sbComm = new System.Windows.Forms.ToolStripStatusLabel();
            this.sbData = new System.Windows.Forms.ToolStripStatusLabel();
            this.sbTime = new System.Windows.Forms.ToolStripStatusLabel();
            this.timer1 = new System.Windows.Forms.Timer(this.components);
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.tbStart = new System.Windows.Forms.ToolStripDropDownButton();
            this.miReadMeter = new System.Windows.Forms.ToolStripMenuItem();
            this.miSave = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.miPowerOn = new System.Windows.Forms.ToolStripMenuItem();
            this.miPowerOff = new System.Windows.Forms.ToolStripMenuItem();
            this.miPowerState = new System.Windows.Forms.ToolStripMenuItem();
            this.tbStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.tbOption = new System.Windows.Forms.ToolStripButton();
            this.toolStripButton1 = new System.Windows.Forms.ToolStripButton();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.dgv = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dataGridViewTextBoxColumn2 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.dgvHistory = new System.Windows.Forms.DataGridView();
            this.dataGridViewTextBoxColumn3 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.tcbxDateTime = new System.Windows.Forms.ToolStripComboBox();
            this.tbRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.tbDelete = new System.Windows.Forms.ToolStripDropDownButton();
            this.miDeleteSelect = new System.Windows.Forms.ToolStripMenuItem();
            this.miDeleteDateTime = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.miDeleteAll = new System.Windows.Forms.ToolStripMenuItem();
            this.tbSelectAll = new System.Windows.Forms.ToolStripButton();
            this.tbExport = new System.Windows.Forms.ToolStripButton();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            tabControl2 = new System.Windows.Forms.TabControl();
            toolStripLabel5 = new System.Windows.Forms.ToolStripLabel();
            tabControl3 = new System.Windows.Forms.TabControl();
            tbOperate = new System.Windows.Forms.ToolStripDropDownButton();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            tabControl2.SuspendLayout();
            this.tabPage4.SuspendLayout();
            tabControl3.SuspendLayout();
            this.tabPage5.SuspendLayout();
            this.tabPage6.SuspendLayout();
            this.statusStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgv)).BeginInit();
            this.tabPage3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvHistory)).BeginInit();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl2
            // 
            tabControl2.Controls.Add(this.tabPage4);
            tabControl2.Dock = System.Windows.Forms.DockStyle.Bottom;
            tabControl2.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            tabControl2.ItemSize = new System.Drawing.Size(120, 35);
            tabControl2.Location = new System.Drawing.Point(0, 398);
            tabControl2.Name = "tabControl2";
            tabControl2.Padding = new System.Drawing.Point(20, 5);
            tabControl2.SelectedIndex = 0;
            tabControl2.Size = new System.Drawing.Size(398, 486);
            tabControl2.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            tabControl2.TabIndex = 14;
            // 
            // tabPage4
            // 
            this.tabPage4.Controls.Add(this.tvItem);
            this.tabPage4.Location = new System.Drawing.Point(4, 39);
            this.tabPage4.Name = "tabPage4";
            this.tabPage4.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage4.Size = new System.Drawing.Size(390, 443);
            this.tabPage4.TabIndex = 1;
            this.tabPage4.Text = "Read Item";
            this.tabPage4.UseVisualStyleBackColor = true;
            // 
            // tvItem
            // 
            this.tvItem.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tvItem.CheckBoxes = true;
            this.tvItem.Cursor = System.Windows.Forms.Cursors.Default;
            this.tvItem.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvItem.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tvItem.FullRowSelect = true;
            this.tvItem.Indent = 20;
            this.tvItem.ItemHeight = 30;
            this.tvItem.Location = new System.Drawing.Point(3, 3);
            this.tvItem.Name = "tvItem";
            treeNode1.ImageIndex = 1;
            treeNode1.Name = "节点2";
            treeNode1.SelectedImageIndex = 2;
            treeNode1.Tag = "1000";
            treeNode1.Text = "Data management";
            treeNode2.ImageIndex = 1;
            treeNode2.Name = "节点3";
            treeNode2.SelectedImageIndex = 2;
            treeNode2.Tag = "2000";
            treeNode2.Text = "Read Meter";
            treeNode3.ImageIndex = 1;
            treeNode3.Name = "节点1";
            treeNode3.SelectedImageIndex = 2;
            treeNode3.Tag = "0";
            treeNode3.Text = "Site Information";
            treeNode4.ImageIndex = 1;
            treeNode4.Name = "节点5";
            treeNode4.SelectedImageIndex = 2;
            treeNode4.Tag = "3000";
            treeNode4.Text = "3G Meter System";
            treeNode5.ImageIndex = 1;
            treeNode5.Name = "节点6";
            treeNode5.SelectedImageIndex = 2;
            treeNode5.Tag = "4000";
            treeNode5.Text = "Tools";
            treeNode6.ImageIndex = 0;
            treeNode6.Name = "节点0";
            treeNode6.SelectedImageIndex = 0;
            treeNode6.Text = "Automatic Meter Reading System 2020";
            this.tvItem.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode6});
            this.tvItem.ShowLines = false;
            this.tvItem.Size = new System.Drawing.Size(384, 437);
            this.tvItem.TabIndex = 9;
            this.tvItem.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tvItem_AfterCheck);
            // 
            // toolStripLabel5
            // 
            toolStripLabel5.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            toolStripLabel5.ForeColor = System.Drawing.SystemColors.Highlight;
            toolStripLabel5.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            toolStripLabel5.Name = "toolStripLabel5";
            toolStripLabel5.Size = new System.Drawing.Size(152, 36);
            toolStripLabel5.Text = "Read DateTime:";
            // 
            // tabControl3
            // 
            tabControl3.Controls.Add(this.tabPage5);
            tabControl3.Controls.Add(this.tabPage6);
            tabControl3.Dock = System.Windows.Forms.DockStyle.Fill;
            tabControl3.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            tabControl3.ItemSize = new System.Drawing.Size(120, 35);
            tabControl3.Location = new System.Drawing.Point(0, 0);
            tabControl3.Name = "tabControl3";
            tabControl3.Padding = new System.Drawing.Point(20, 5);
            tabControl3.SelectedIndex = 0;
            tabControl3.Size = new System.Drawing.Size(398, 392);
            tabControl3.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            tabControl3.TabIndex = 18;
            // 
            // tabPage5
            // 
            this.tabPage5.Controls.Add(this.tvDTU);
            this.tabPage5.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tabPage5.ForeColor = System.Drawing.SystemColors.Highlight;
            this.tabPage5.Location = new System.Drawing.Point(4, 39);
            this.tabPage5.Name = "tabPage5";
            this.tabPage5.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage5.Size = new System.Drawing.Size(390, 349);
            this.tabPage5.TabIndex = 1;
            this.tabPage5.Text = "DTU";
            this.tabPage5.UseVisualStyleBackColor = true;
            // 
            // tvDTU
            // 
            this.tvDTU.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tvDTU.CheckBoxes = true;
            this.tvDTU.Cursor = System.Windows.Forms.Cursors.Default;
            this.tvDTU.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvDTU.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tvDTU.FullRowSelect = true;
            this.tvDTU.HideSelection = false;
            this.tvDTU.Indent = 20;
            this.tvDTU.ItemHeight = 30;
            this.tvDTU.Location = new System.Drawing.Point(3, 3);
            this.tvDTU.Name = "tvDTU";
            treeNode7.Name = "节点0";
            treeNode7.Text = "DTU Meter Reading System";
            this.tvDTU.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode7});
            this.tvDTU.ShowLines = false;
            this.tvDTU.Size = new System.Drawing.Size(384, 343);
            this.tvDTU.TabIndex = 18;
            this.tvDTU.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tv_AfterCheck);
            this.tvDTU.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tv_AfterSelect);
            // 
            // tabPage6
            // 
            this.tabPage6.Controls.Add(this.tvMeter);
            this.tabPage6.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tabPage6.Location = new System.Drawing.Point(4, 39);
            this.tabPage6.Name = "tabPage6";
            this.tabPage6.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage6.Size = new System.Drawing.Size(589, 315);
            this.tabPage6.TabIndex = 2;
            this.tabPage6.Text = "Meter";
            this.tabPage6.UseVisualStyleBackColor = true;
            // 
            // tvMeter
            // 
            this.tvMeter.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.tvMeter.CheckBoxes = true;
            this.tvMeter.Cursor = System.Windows.Forms.Cursors.Default;
            this.tvMeter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvMeter.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tvMeter.FullRowSelect = true;
            this.tvMeter.HideSelection = false;
            this.tvMeter.Indent = 20;
            this.tvMeter.ItemHeight = 30;
            this.tvMeter.Location = new System.Drawing.Point(3, 3);
            this.tvMeter.Name = "tvMeter";
            treeNode8.Name = "节点0";
            treeNode8.Text = "DTU Meter Reading System";
            this.tvMeter.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode8});
            this.tvMeter.ShowLines = false;
            this.tvMeter.Size = new System.Drawing.Size(583, 309);
            this.tvMeter.TabIndex = 19;
            this.tvMeter.AfterCheck += new System.Windows.Forms.TreeViewEventHandler(this.tv_AfterCheck);
            this.tvMeter.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tv_AfterSelect);
            // 
            // tbOperate
            // 
            tbOperate.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            tbOperate.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuNew,
            this.mnuDeleteMeter,
            this.mnuDeleteDTU,
            toolStripSeparator2,
            this.miLoadSchem,
            this.miSaveSchem,
            this.toolStripSeparator5,
            this.miAutoColumnSize,
            this.miRefresh,
            this.miAbout});
            tbOperate.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            tbOperate.ForeColor = System.Drawing.SystemColors.Highlight;
            tbOperate.Image = global::DTUSystem.Properties.Resources.TreeGroup_32x;
            tbOperate.ImageTransparentColor = System.Drawing.Color.Magenta;
            tbOperate.Name = "tbOperate";
            tbOperate.Size = new System.Drawing.Size(50, 36);
            tbOperate.Text = "Operate";
            tbOperate.ToolTipText = "Operate other funciton";
            tbOperate.MouseHover += new System.EventHandler(this.tbStart_MouseHover);
            // 
            // mnuNew
            // 
            this.mnuNew.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mnuNew.Image = global::DTUSystem.Properties.Resources.AddNestedTable_32x1;
            this.mnuNew.Name = "mnuNew";
            this.mnuNew.Size = new System.Drawing.Size(307, 34);
            this.mnuNew.Text = "New&&Update";
            this.mnuNew.Click += new System.EventHandler(this.tbNew_Click);
            // 
            // mnuDeleteMeter
            // 
            this.mnuDeleteMeter.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mnuDeleteMeter.Image = global::DTUSystem.Properties.Resources.DeleteListItem_32x;
            this.mnuDeleteMeter.Name = "mnuDeleteMeter";
            this.mnuDeleteMeter.Size = new System.Drawing.Size(307, 34);
            this.mnuDeleteMeter.Text = "Delete Meter";
            this.mnuDeleteMeter.Click += new System.EventHandler(this.mnuDeleteMeter_Click);
            // 
            // mnuDeleteDTU
            // 
            this.mnuDeleteDTU.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.mnuDeleteDTU.Name = "mnuDeleteDTU";
            this.mnuDeleteDTU.Size = new System.Drawing.Size(307, 34);
            this.mnuDeleteDTU.Text = "Delete DTU";
            this.mnuDeleteDTU.Click += new System.EventHandler(this.mnuDeleteDTU_Click);
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(304, 6);
            // 
            // miLoadSchem
            // 
            this.miLoadSchem.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.miLoadSchem.Name = "miLoadSchem";
            this.miLoadSchem.Size = new System.Drawing.Size(307, 34);
            this.miLoadSchem.Text = "Load Read Item Schem";
            this.miLoadSchem.Click += new System.EventHandler(this.miLoadSchem_Click);
            // 
            // miSaveSchem
            // 
            this.miSaveSchem.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.miSaveSchem.Name = "miSaveSchem";
            this.miSaveSchem.Size = new System.Drawing.Size(307, 34);
            this.miSaveSchem.Text = "Save Read Item Schem";
            this.miSaveSchem.Click += new System.EventHandler(this.miSaveSchem_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(304, 6);
            // 
            // miAutoColumnSize
            // 
            this.miAutoColumnSize.CheckOnClick = true;
            this.miAutoColumnSize.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.miAutoColumnSize.Name = "miAutoColumnSize";
            this.miAutoColumnSize.Size = new System.Drawing.Size(307, 34);
            this.miAutoColumnSize.Text = "Auto Column Size";
            this.miAutoColumnSize.Click += new System.EventHandler(this.miAutoColumnSize_Click);
            // 
            // miRefresh
            // 
            this.miRefresh.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.miRefresh.Name = "miRefresh";
            this.miRefresh.ShortcutKeys = System.Windows.Forms.Keys.F5;
            this.miRefresh.Size = new System.Drawing.Size(307, 34);
            this.miRefresh.Text = "Refresh";
            this.miRefresh.Click += new System.EventHandler(this.miRefresh_Click);
            // 
            // miAbout
            // 
            this.miAbout.Name = "miAbout";
            this.miAbout.Size = new System.Drawing.Size(307, 34);
            this.miAbout.Text = "About";
            this.miAbout.Click += new System.EventHandler(this.miAbout_Click);
            // 
            // imageList3
            // 
            this.imageList3.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList3.ImageStream")));
            this.imageList3.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList3.Images.SetKeyName(0, "AddNestedTable_32x.png");
            this.imageList3.Images.SetKeyName(1, "AppFlyout_32x.png");
            this.imageList3.Images.SetKeyName(2, "ConfigurationEditor_32x.png");
            this.imageList3.Images.SetKeyName(3, "Control_32x.png");
            this.imageList3.Images.SetKeyName(4, "ControlFlow_32x.png");
            this.imageList3.Images.SetKeyName(5, "DataGridArrowRightWithAsterisk_32x.png");
            this.imageList3.Images.SetKeyName(6, "Datalist_32x.png");
            this.imageList3.Images.SetKeyName(7, "DataMiningPrediction_32x.png");
            this.imageList3.Images.SetKeyName(8, "DataServer_32x.png");
            this.imageList3.Images.SetKeyName(9, "DeleteListItem_32x.png");
            this.imageList3.Images.SetKeyName(10, "DetailPageItemTemplate_32x.png");
            this.imageList3.Images.SetKeyName(11, "EventLog_32x.png");
            this.imageList3.Images.SetKeyName(12, "HistoryTable_32x.png");
            this.imageList3.Images.SetKeyName(13, "ImportPackage_32x.png");
            this.imageList3.Images.SetKeyName(14, "LinkedServer_32x.png");
            this.imageList3.Images.SetKeyName(15, "Login_32x.png");
            this.imageList3.Images.SetKeyName(16, "MultiFlatFileConnection_32x.png");
            this.imageList3.Images.SetKeyName(17, "PowerSupply_32x.png");
            this.imageList3.Images.SetKeyName(18, "ProcessComplete_32x.png");
            this.imageList3.Images.SetKeyName(19, "QueryView_32x.png");
            this.imageList3.Images.SetKeyName(20, "Refresh_32x.png");
            this.imageList3.Images.SetKeyName(21, "StatusInformation_cyan_32x.png");
            this.imageList3.Images.SetKeyName(22, "TableGroup_32x.png");
            this.imageList3.Images.SetKeyName(23, "TestSuiteRequirement_32x.png");
            this.imageList3.Images.SetKeyName(24, "Time_32x.png");
            this.imageList3.Images.SetKeyName(25, "TreeGroup_32x.png");
            this.imageList3.Images.SetKeyName(26, "VSO_Folder_hoverblue_32x.png");
            this.imageList3.Images.SetKeyName(27, "TypeDefinition_32x.png");
            this.imageList3.Images.SetKeyName(28, "TranslationsView_32x.png");
            this.imageList3.Images.SetKeyName(29, "ComputerSystem_32x.png");
            this.imageList3.Images.SetKeyName(30, "CheckOutItem_32x.png");
            this.imageList3.Images.SetKeyName(31, "Folder_32x.png");
            this.imageList3.Images.SetKeyName(32, "CloudRun_32x.png");
            this.imageList3.Images.SetKeyName(33, "CloudStagingOK_32x.png");
            this.imageList3.Images.SetKeyName(34, "TreeGroup_32x.png");
            this.imageList3.Images.SetKeyName(35, "Processor_32x.png");
            this.imageList3.Images.SetKeyName(36, "Control2_32x.png");
            // 
            // statusStrip1
            // 
            this.statusStrip1.BackColor = System.Drawing.SystemColors.Control;
            this.statusStrip1.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.statusStrip1.ImageScalingSize = new System.Drawing.Size(24, 24);
            this.statusStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.sbInfo,
            this.sbComm,
            this.sbData,
            this.sbTime});
            this.statusStrip1.Location = new System.Drawing.Point(0, 935);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Padding = new System.Windows.Forms.Padding(2, 0, 14, 0);
            this.statusStrip1.Size = new System.Drawing.Size(1762, 35);
            this.statusStrip1.TabIndex = 2;
            this.statusStrip1.Text = "statusStrip1";
            // 
            // sbInfo
            // 
            this.sbInfo.BackColor = System.Drawing.SystemColors.Control;
            this.sbInfo.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F);
            this.sbInfo.ForeColor = System.Drawing.SystemColors.WindowText;
            this.sbInfo.Image = global::DTUSystem.Properties.Resources.Comment_24x;
            this.sbInfo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.sbInfo.Name = "sbInfo";
            this.sbInfo.Size = new System.Drawing.Size(1338, 28);
            this.sbInfo.Spring = true;
            this.sbInfo.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // sbComm
            // 
            this.sbComm.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.sbComm.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.sbComm.ForeColor = System.Drawing.Color.Green;
            this.sbComm.Name = "sbComm";
            this.sbComm.Size = new System.Drawing.Size(64, 28);
            this.sbComm.Text = "          ";
            // 
            // sbData
            // 
            this.sbData.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.sbData.ForeColor = System.Drawing.Color.Purple;
            this.sbData.Name = "sbData";
            this.sbData.Size = new System.Drawing.Size(64, 28);
            this.sbData.Text = "          ";
            // 
            // sbTime
            // 
            this.sbTime.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.Left;
            this.sbTime.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.sbTime.Image = global::DTUSystem.Properties.Resources.Time_32x;
            this.sbTime.Name = "sbTime";
            this.sbTime.Size = new System.Drawing.Size(280, 28);
            this.sbTime.Text = "2018-12-28 星期六 15:59:00";
            // 
            // timer1
            // 
            this.timer1.Enabled = true;
            this.timer1.Interval = 1000;
            this.timer1.Tick += new System.EventHandler(this.timer1_Tick);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.toolStrip1.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStrip1.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tbStart,
            this.tbStop,
            this.toolStripSeparator3,
            tbOperate,
            this.tbOption,
            this.toolStripButton1});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.toolStrip1.ShowItemToolTips = false;
            this.toolStrip1.Size = new System.Drawing.Size(1762, 49);
            this.toolStrip1.TabIndex = 6;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // tbStart
            // 
            this.tbStart.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbStart.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miReadMeter,
            this.miSave,
            this.toolStripMenuItem1,
            this.miPowerOn,
            this.miPowerOff,
            this.miPowerState});
            this.tbStart.Image = global::DTUSystem.Properties.Resources.Run_32x;
            this.tbStart.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbStart.Name = "tbStart";
            this.tbStart.Size = new System.Drawing.Size(50, 36);
            this.tbStart.Text = "Start Task";
            this.tbStart.ToolTipText = "Startup Reading&&Power Meter";
            this.tbStart.MouseHover += new System.EventHandler(this.tbStart_MouseHover);
            // 
            // miReadMeter
            // 
            this.miReadMeter.Image = global::DTUSystem.Properties.Resources.DatabaseSource_32x;
            this.miReadMeter.Name = "miReadMeter";
            this.miReadMeter.Size = new System.Drawing.Size(278, 42);
            this.miReadMeter.Text = "Read Meter Data";
            this.miReadMeter.Click += new System.EventHandler(this.miRead_Click);
            // 
            // miSave
            // 
            this.miSave.Image = global::DTUSystem.Properties.Resources.Save_32x;
            this.miSave.Name = "miSave";
            this.miSave.Size = new System.Drawing.Size(278, 42);
            this.miSave.Text = "Save";
            this.miSave.Click += new System.EventHandler(this.miSave_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(275, 6);
            // 
            // miPowerOn
            // 
            this.miPowerOn.Image = global::DTUSystem.Properties.Resources.ProcessComplete_32x;
            this.miPowerOn.Name = "miPowerOn";
            this.miPowerOn.Size = new System.Drawing.Size(278, 42);
            this.miPowerOn.Tag = "1";
            this.miPowerOn.Text = "Power On";
            this.miPowerOn.Click += new System.EventHandler(this.miPowerOff_Click);
            // 
            // miPowerOff
            // 
            this.miPowerOff.Image = global::DTUSystem.Properties.Resources.ProcessError_32x;
            this.miPowerOff.Name = "miPowerOff";
            this.miPowerOff.Size = new System.Drawing.Size(278, 42);
            this.miPowerOff.Tag = "2";
            this.miPowerOff.Text = "Power Off";
            this.miPowerOff.Click += new System.EventHandler(this.miPowerOff_Click);
            // 
            // miPowerState
            // 
            this.miPowerState.Name = "miPowerState";
            this.miPowerState.Size = new System.Drawing.Size(278, 42);
            this.miPowerState.Tag = "3";
            this.miPowerState.Text = "Read Power State";
            this.miPowerState.Click += new System.EventHandler(this.miPowerOff_Click);
            // 
            // tbStop
            // 
            this.tbStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.tbStop.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tbStop.ForeColor = System.Drawing.SystemColors.Highlight;
            this.tbStop.Image = global::DTUSystem.Properties.Resources.Stop_32x;
            this.tbStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbStop.Name = "tbStop";
            this.tbStop.Size = new System.Drawing.Size(36, 36);
            this.tbStop.Text = "Stop";
            this.tbStop.ToolTipText = "Stop Task";
            this.tbStop.Click += new System.EventHandler(this.tbStop_Click);
            this.tbStop.MouseHover += new System.EventHandler(this.tbStart_MouseHover);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 41);
            // 
            // tbOption
            // 
            this.tbOption.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbOption.Image = global::DTUSystem.Properties.Resources.Settings_32xMD;
            this.tbOption.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbOption.Name = "tbOption";
            this.tbOption.Size = new System.Drawing.Size(107, 36);
            this.tbOption.Text = "Option";
            this.tbOption.Click += new System.EventHandler(this.tbOption_Click);
            // 
            // toolStripButton1
            // 
            this.toolStripButton1.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripButton1.Name = "toolStripButton1";
            this.toolStripButton1.Size = new System.Drawing.Size(160, 36);
            this.toolStripButton1.Text = "Update Firmware";
            this.toolStripButton1.ToolTipText = "Update Data Collector Firmware";
            this.toolStripButton1.Click += new System.EventHandler(this.toolStripButton1_Click);
            // 
            // splitContainer2
            // 
            this.splitContainer2.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.splitContainer2.Location = new System.Drawing.Point(0, 49);
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(tabControl3);
            this.splitContainer2.Panel1.Controls.Add(this.splitter2);
            this.splitContainer2.Panel1.Controls.Add(tabControl2);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.tabControl1);
            this.splitContainer2.Size = new System.Drawing.Size(1762, 886);
            this.splitContainer2.SplitterDistance = 400;
            this.splitContainer2.SplitterWidth = 6;
            this.splitContainer2.TabIndex = 12;
            // 
            // splitter2
            // 
            this.splitter2.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.splitter2.Location = new System.Drawing.Point(0, 392);
            this.splitter2.Name = "splitter2";
            this.splitter2.Size = new System.Drawing.Size(398, 6);
            this.splitter2.TabIndex = 15;
            this.splitter2.TabStop = false;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.ItemSize = new System.Drawing.Size(200, 35);
            this.tabControl1.Location = new System.Drawing.Point(0, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Padding = new System.Drawing.Point(0, 0);
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1354, 884);
            this.tabControl1.SizeMode = System.Windows.Forms.TabSizeMode.Fixed;
            this.tabControl1.TabIndex = 27;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.dgv);
            this.tabPage1.Location = new System.Drawing.Point(4, 39);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(1346, 841);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "DTU Task";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // dgv
            // 
            this.dgv.AllowUserToAddRows = false;
            this.dgv.AllowUserToDeleteRows = false;
            this.dgv.AllowUserToOrderColumns = true;
            this.dgv.AllowUserToResizeRows = false;
            this.dgv.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgv.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgv.CausesValidation = false;
            this.dgv.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.None;
            this.dgv.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgv.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn1,
            this.dataGridViewTextBoxColumn2});
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dgv.DefaultCellStyle = dataGridViewCellStyle1;
            this.dgv.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgv.EnableHeadersVisualStyles = false;
            this.dgv.Location = new System.Drawing.Point(3, 3);
            this.dgv.MultiSelect = false;
            this.dgv.Name = "dgv";
            this.dgv.ReadOnly = true;
            this.dgv.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgv.RowHeadersVisible = false;
            this.dgv.RowHeadersWidth = 62;
            this.dgv.RowTemplate.Height = 27;
            this.dgv.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgv.Size = new System.Drawing.Size(1340, 835);
            this.dgv.TabIndex = 27;
            // 
            // dataGridViewTextBoxColumn1
            // 
            this.dataGridViewTextBoxColumn1.FillWeight = 50F;
            this.dataGridViewTextBoxColumn1.HeaderText = "Meter Factory ID";
            this.dataGridViewTextBoxColumn1.MinimumWidth = 8;
            this.dataGridViewTextBoxColumn1.Name = "dataGridViewTextBoxColumn1";
            this.dataGridViewTextBoxColumn1.ReadOnly = true;
            this.dataGridViewTextBoxColumn1.Width = 150;
            // 
            // dataGridViewTextBoxColumn2
            // 
            this.dataGridViewTextBoxColumn2.HeaderText = "State Info";
            this.dataGridViewTextBoxColumn2.MinimumWidth = 8;
            this.dataGridViewTextBoxColumn2.Name = "dataGridViewTextBoxColumn2";
            this.dataGridViewTextBoxColumn2.ReadOnly = true;
            this.dataGridViewTextBoxColumn2.Width = 250;
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.dgvHistory);
            this.tabPage3.Controls.Add(this.toolStrip2);
            this.tabPage3.Location = new System.Drawing.Point(4, 39);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(1146, 807);
            this.tabPage3.TabIndex = 1;
            this.tabPage3.Text = "History Data";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // dgvHistory
            // 
            this.dgvHistory.AllowUserToAddRows = false;
            this.dgvHistory.AllowUserToDeleteRows = false;
            this.dgvHistory.AllowUserToOrderColumns = true;
            this.dgvHistory.AllowUserToResizeRows = false;
            this.dgvHistory.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.dgvHistory.BackgroundColor = System.Drawing.SystemColors.Window;
            this.dgvHistory.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.dgvHistory.CausesValidation = false;
            this.dgvHistory.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvHistory.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.dataGridViewTextBoxColumn3});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dgvHistory.DefaultCellStyle = dataGridViewCellStyle2;
            this.dgvHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvHistory.EnableHeadersVisualStyles = false;
            this.dgvHistory.Location = new System.Drawing.Point(3, 52);
            this.dgvHistory.Name = "dgvHistory";
            this.dgvHistory.ReadOnly = true;
            this.dgvHistory.RowHeadersBorderStyle = System.Windows.Forms.DataGridViewHeaderBorderStyle.None;
            this.dgvHistory.RowHeadersVisible = false;
            this.dgvHistory.RowHeadersWidth = 62;
            this.dgvHistory.RowTemplate.Height = 35;
            this.dgvHistory.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvHistory.Size = new System.Drawing.Size(1140, 752);
            this.dgvHistory.TabIndex = 30;
            // 
            // dataGridViewTextBoxColumn3
            // 
            this.dataGridViewTextBoxColumn3.FillWeight = 50F;
            this.dataGridViewTextBoxColumn3.Frozen = true;
            this.dataGridViewTextBoxColumn3.HeaderText = "Meter ID";
            this.dataGridViewTextBoxColumn3.MinimumWidth = 8;
            this.dataGridViewTextBoxColumn3.Name = "dataGridViewTextBoxColumn3";
            this.dataGridViewTextBoxColumn3.ReadOnly = true;
            this.dataGridViewTextBoxColumn3.Width = 122;
            // 
            // toolStrip2
            // 
            this.toolStrip2.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.toolStrip2.GripMargin = new System.Windows.Forms.Padding(0);
            this.toolStrip2.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(32, 32);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            toolStripLabel5,
            this.tcbxDateTime,
            this.tbRefresh,
            this.toolStripSeparator1,
            this.tbDelete,
            this.tbSelectAll,
            this.tbExport});
            this.toolStrip2.Location = new System.Drawing.Point(3, 3);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Padding = new System.Windows.Forms.Padding(4, 4, 4, 4);
            this.toolStrip2.ShowItemToolTips = false;
            this.toolStrip2.Size = new System.Drawing.Size(1140, 49);
            this.toolStrip2.TabIndex = 29;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // tcbxDateTime
            // 
            this.tcbxDateTime.AutoSize = false;
            this.tcbxDateTime.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.tcbxDateTime.DropDownWidth = 250;
            this.tcbxDateTime.FlatStyle = System.Windows.Forms.FlatStyle.Standard;
            this.tcbxDateTime.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.tcbxDateTime.Name = "tcbxDateTime";
            this.tcbxDateTime.Size = new System.Drawing.Size(230, 32);
            this.tcbxDateTime.SelectedIndexChanged += new System.EventHandler(this.tcbxDateTime_SelectedIndexChanged);
            // 
            // tbRefresh
            // 
            this.tbRefresh.Image = global::DTUSystem.Properties.Resources.Refresh_32x;
            this.tbRefresh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbRefresh.Name = "tbRefresh";
            this.tbRefresh.Size = new System.Drawing.Size(110, 36);
            this.tbRefresh.Text = "Refresh";
            this.tbRefresh.ToolTipText = "Refresh History Data";
            this.tbRefresh.Click += new System.EventHandler(this.tbRefresh_Click);
            this.tbRefresh.MouseHover += new System.EventHandler(this.tbStart_MouseHover);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 41);
            // 
            // tbDelete
            // 
            this.tbDelete.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbDelete.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.miDeleteSelect,
            this.miDeleteDateTime,
            this.toolStripSeparator4,
            this.miDeleteAll});
            this.tbDelete.Image = global::DTUSystem.Properties.Resources.DeleteQuery_32x;
            this.tbDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbDelete.Name = "tbDelete";
            this.tbDelete.Size = new System.Drawing.Size(115, 36);
            this.tbDelete.Text = "Delect";
            this.tbDelete.ToolTipText = "Delete Histroy Data By ReadDateTime";
            // 
            // miDeleteSelect
            // 
            this.miDeleteSelect.Name = "miDeleteSelect";
            this.miDeleteSelect.Size = new System.Drawing.Size(487, 42);
            this.miDeleteSelect.Text = "Delete Select Meter Data";
            this.miDeleteSelect.Click += new System.EventHandler(this.miDeleteSelect_Click);
            // 
            // miDeleteDateTime
            // 
            this.miDeleteDateTime.Name = "miDeleteDateTime";
            this.miDeleteDateTime.Size = new System.Drawing.Size(487, 42);
            this.miDeleteDateTime.Text = "Delete Current Read_DateTime Meter Data";
            this.miDeleteDateTime.Click += new System.EventHandler(this.miDeleteDateTime_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(484, 6);
            // 
            // miDeleteAll
            // 
            this.miDeleteAll.Image = global::DTUSystem.Properties.Resources.DeleteListItem_32x;
            this.miDeleteAll.Name = "miDeleteAll";
            this.miDeleteAll.Size = new System.Drawing.Size(487, 42);
            this.miDeleteAll.Text = "Delete All History Meter Data";
            this.miDeleteAll.Click += new System.EventHandler(this.miDeleteAll_Click);
            // 
            // tbSelectAll
            // 
            this.tbSelectAll.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.tbSelectAll.Image = global::DTUSystem.Properties.Resources.SelectAll_32x;
            this.tbSelectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbSelectAll.Name = "tbSelectAll";
            this.tbSelectAll.Size = new System.Drawing.Size(125, 36);
            this.tbSelectAll.Text = "Select All";
            this.tbSelectAll.Click += new System.EventHandler(this.tbSelectAll_Click);
            // 
            // tbExport
            // 
            this.tbExport.Image = global::DTUSystem.Properties.Resources.ExportToExcel_32x1;
            this.tbExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tbExport.Name = "tbExport";
            this.tbExport.Size = new System.Drawing.Size(176, 36);
            this.tbExport.Text = "Export To Excel";
            this.tbExport.Click += new System.EventHandler(this.tbExport_Click);
            // 
            // tabPage2
            // 
            this.tabPage2.Location = new System.Drawing.Point(4, 39);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Size = new System.Drawing.Size(1146, 807);
            this.tabPage2.TabIndex = 2;
            this.tabPage2.Text = "DTU Server";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // FormDTUSystem
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(144F, 144F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.BackColor = System.Drawing.SystemColors.Window;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Zoom;
            this.ClientSize = new System.Drawing.Size(1762, 970);
            this.Controls.Add(this.splitContainer2);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.statusStrip1);
            this.Font = new System.Drawing.Font("微软雅黑", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
            this.ForeColor = System.Drawing.SystemColors.WindowText;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(2, 4, 2, 4);
            this.Name = "FormDTUSystem";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "DTU Meter Reading System";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormMain_FormClosing);
            this.Load += new System.EventHandler(this.FormMain_Load);
            tabControl2.ResumeLayout(false);
            this.tabPage4.ResumeLayout(false);
            tabControl3.ResumeLayout(false);
            this.tabPage5.ResumeLayout(false);
            this.tabPage6.ResumeLayout(false);
            this.statusStrip1.ResumeLayout(false);
            this.statusStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgv)).EndInit();
            this.tabPage3.ResumeLayout(false);
            this.tabPage3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvHistory)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripStatusLabel sbTime;
        public System.Windows.Forms.Timer timer1;
        public System.Windows.Forms.ToolStripStatusLabel sbInfo;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.ToolStripMenuItem mnuDeleteMeter;
        private System.Windows.Forms.ToolStripButton tbStop;
        private System.Windows.Forms.Splitter splitter2;
        private System.Windows.Forms.TabPage tabPage4;
        private System.Windows.Forms.TreeView tvItem;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem mnuNew;
        private System.Windows.Forms.ImageList imageList3;
        private System.Windows.Forms.ToolStripMenuItem mnuDeleteDTU;
        private System.Windows.Forms.DataGridView dgv;
        private System.Windows.Forms.DataGridView dgvHistory;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripComboBox tcbxDateTime;
        private System.Windows.Forms.ToolStripButton tbRefresh;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn3;
        private System.Windows.Forms.ToolStripMenuItem miRefresh;
        private System.Windows.Forms.ToolStripButton tbOption;
        private System.Windows.Forms.ToolStripStatusLabel sbData;
        private System.Windows.Forms.ToolStripMenuItem miLoadSchem;
        private System.Windows.Forms.ToolStripMenuItem miSaveSchem;
        private System.Windows.Forms.ToolStripStatusLabel sbComm;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn1;
        private System.Windows.Forms.DataGridViewTextBoxColumn dataGridViewTextBoxColumn2;
        private System.Windows.Forms.ToolStripMenuItem miAutoColumnSize;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.ToolStripDropDownButton tbStart;
        private System.Windows.Forms.ToolStripMenuItem miReadMeter;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.ToolStripMenuItem miPowerOn;
        private System.Windows.Forms.ToolStripMenuItem miPowerOff;
        private System.Windows.Forms.ToolStripMenuItem miPowerState;
        private System.Windows.Forms.ToolStripMenuItem miSave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripDropDownButton tbDelete;
        private System.Windows.Forms.ToolStripMenuItem miDeleteSelect;
        private System.Windows.Forms.ToolStripMenuItem miDeleteDateTime;
        private System.Windows.Forms.ToolStripMenuItem miDeleteAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton tbSelectAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.TabPage tabPage5;
        private System.Windows.Forms.TreeView tvDTU;
        private System.Windows.Forms.TabPage tabPage6;
        private System.Windows.Forms.TreeView tvMeter;
        private System.Windows.Forms.ToolStripMenuItem miAbout;
        private System.Windows.Forms.ToolStripButton tbExport;
        private System.Windows.Forms.ToolStripButton toolStripButton1;
    }
}
