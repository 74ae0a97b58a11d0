namespace DTUSystem {
    partial class FormDTUServer {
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
            this.panel1 = new System.Windows.Forms.Panel();
            this.lbCount = new System.Windows.Forms.Label();
            this.btnShutdownClient = new System.Windows.Forms.Button();
            this.btnShutdownDTU = new System.Windows.Forms.Button();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnStart = new System.Windows.Forms.Button();
            this.tbDevicePort = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbClientPort = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.lvDevice = new System.Windows.Forms.ListView();
            this.chDTU = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.chDTUEndPoint = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.chDTULogin = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.chDTUSession = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.lvClient = new System.Windows.Forms.ListView();
            this.chClientDTU = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.chClientEndPoint = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.chClientLogin = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.chClientSession = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.tbLog = new System.Windows.Forms.TextBox();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).BeginInit();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lbCount);
            this.panel1.Controls.Add(this.btnShutdownClient);
            this.panel1.Controls.Add(this.btnShutdownDTU);
            this.panel1.Controls.Add(this.btnStop);
            this.panel1.Controls.Add(this.btnStart);
            this.panel1.Controls.Add(this.tbDevicePort);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.tbClientPort);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1146, 80);
            this.panel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(8, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(80, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "Client Port";
            // 
            // tbClientPort
            // 
            this.tbClientPort.Location = new System.Drawing.Point(88, 10);
            this.tbClientPort.Name = "tbClientPort";
            this.tbClientPort.Size = new System.Drawing.Size(60, 25);
            this.tbClientPort.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(158, 14);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(88, 18);
            this.label2.TabIndex = 2;
            this.label2.Text = "Device Port";
            // 
            // tbDevicePort
            // 
            this.tbDevicePort.Location = new System.Drawing.Point(246, 10);
            this.tbDevicePort.Name = "tbDevicePort";
            this.tbDevicePort.Size = new System.Drawing.Size(60, 25);
            this.tbDevicePort.TabIndex = 3;
            // 
            // btnStart
            // 
            this.btnStart.Location = new System.Drawing.Point(316, 8);
            this.btnStart.Name = "btnStart";
            this.btnStart.Size = new System.Drawing.Size(80, 30);
            this.btnStart.TabIndex = 4;
            this.btnStart.Text = "Start";
            this.btnStart.UseVisualStyleBackColor = true;
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Enabled = false;
            this.btnStop.Location = new System.Drawing.Point(400, 8);
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(80, 30);
            this.btnStop.TabIndex = 5;
            this.btnStop.Text = "Stop";
            this.btnStop.UseVisualStyleBackColor = true;
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnShutdownDTU
            // 
            this.btnShutdownDTU.Location = new System.Drawing.Point(490, 8);
            this.btnShutdownDTU.Name = "btnShutdownDTU";
            this.btnShutdownDTU.Size = new System.Drawing.Size(125, 30);
            this.btnShutdownDTU.TabIndex = 6;
            this.btnShutdownDTU.Text = "Shutdown DTU";
            this.btnShutdownDTU.UseVisualStyleBackColor = true;
            this.btnShutdownDTU.Click += new System.EventHandler(this.btnShutdownDTU_Click);
            // 
            // btnShutdownClient
            // 
            this.btnShutdownClient.Location = new System.Drawing.Point(620, 8);
            this.btnShutdownClient.Name = "btnShutdownClient";
            this.btnShutdownClient.Size = new System.Drawing.Size(125, 30);
            this.btnShutdownClient.TabIndex = 7;
            this.btnShutdownClient.Text = "Shutdown Client";
            this.btnShutdownClient.UseVisualStyleBackColor = true;
            this.btnShutdownClient.Click += new System.EventHandler(this.btnShutdownClient_Click);
            // 
            // lbCount
            // 
            this.lbCount.AutoSize = true;
            this.lbCount.Location = new System.Drawing.Point(12, 50);
            this.lbCount.Name = "lbCount";
            this.lbCount.Size = new System.Drawing.Size(0, 18);
            this.lbCount.TabIndex = 8;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer1.Location = new System.Drawing.Point(0, 80);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.splitContainer2);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.tbLog);
            this.splitContainer1.Size = new System.Drawing.Size(1146, 727);
            this.splitContainer1.SplitterDistance = 400;
            this.splitContainer1.TabIndex = 1;
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.lvDevice);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.lvClient);
            this.splitContainer2.Size = new System.Drawing.Size(1146, 400);
            this.splitContainer2.SplitterDistance = 573;
            this.splitContainer2.TabIndex = 0;
            // 
            // lvDevice
            // 
            this.lvDevice.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chDTU,
            this.chDTUEndPoint,
            this.chDTULogin,
            this.chDTUSession});
            this.lvDevice.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvDevice.FullRowSelect = true;
            this.lvDevice.HideSelection = false;
            this.lvDevice.Location = new System.Drawing.Point(0, 0);
            this.lvDevice.Name = "lvDevice";
            this.lvDevice.Size = new System.Drawing.Size(573, 400);
            this.lvDevice.TabIndex = 0;
            this.lvDevice.UseCompatibleStateImageBehavior = false;
            this.lvDevice.View = System.Windows.Forms.View.Details;
            // 
            // chDTU
            // 
            this.chDTU.Text = "DTU ID";
            this.chDTU.Width = 220;
            // 
            // chDTUEndPoint
            // 
            this.chDTUEndPoint.Text = "Remote End Point";
            this.chDTUEndPoint.Width = 160;
            // 
            // chDTULogin
            // 
            this.chDTULogin.Text = "Login Time";
            this.chDTULogin.Width = 160;
            // 
            // chDTUSession
            // 
            this.chDTUSession.Text = "Session Time";
            this.chDTUSession.Width = 160;
            // 
            // lvClient
            // 
            this.lvClient.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.chClientDTU,
            this.chClientEndPoint,
            this.chClientLogin,
            this.chClientSession});
            this.lvClient.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvClient.FullRowSelect = true;
            this.lvClient.HideSelection = false;
            this.lvClient.Location = new System.Drawing.Point(0, 0);
            this.lvClient.Name = "lvClient";
            this.lvClient.Size = new System.Drawing.Size(569, 400);
            this.lvClient.TabIndex = 0;
            this.lvClient.UseCompatibleStateImageBehavior = false;
            this.lvClient.View = System.Windows.Forms.View.Details;
            // 
            // chClientDTU
            // 
            this.chClientDTU.Text = "Client DTU ID";
            this.chClientDTU.Width = 220;
            // 
            // chClientEndPoint
            // 
            this.chClientEndPoint.Text = "Remote End Point";
            this.chClientEndPoint.Width = 160;
            // 
            // chClientLogin
            // 
            this.chClientLogin.Text = "Login Time";
            this.chClientLogin.Width = 160;
            // 
            // chClientSession
            // 
            this.chClientSession.Text = "Session Time";
            this.chClientSession.Width = 160;
            // 
            // tbLog
            // 
            this.tbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbLog.Location = new System.Drawing.Point(0, 0);
            this.tbLog.Multiline = true;
            this.tbLog.Name = "tbLog";
            this.tbLog.ReadOnly = true;
            this.tbLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbLog.Size = new System.Drawing.Size(1146, 323);
            this.tbLog.TabIndex = 0;
            this.tbLog.WordWrap = false;
            // 
            // FormDTUServer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1146, 807);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.panel1);
            this.Name = "FormDTUServer";
            this.Text = "DTU Server";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.splitContainer2)).EndInit();
            this.splitContainer2.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox tbClientPort;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbDevicePort;
        private System.Windows.Forms.Button btnStart;
        private System.Windows.Forms.Button btnStop;
        private System.Windows.Forms.Button btnShutdownDTU;
        private System.Windows.Forms.Button btnShutdownClient;
        private System.Windows.Forms.Label lbCount;
        private System.Windows.Forms.SplitContainer splitContainer1;
        private System.Windows.Forms.SplitContainer splitContainer2;
        private System.Windows.Forms.ListView lvDevice;
        private System.Windows.Forms.ColumnHeader chDTU;
        private System.Windows.Forms.ColumnHeader chDTUEndPoint;
        private System.Windows.Forms.ColumnHeader chDTULogin;
        private System.Windows.Forms.ColumnHeader chDTUSession;
        private System.Windows.Forms.ListView lvClient;
        private System.Windows.Forms.ColumnHeader chClientDTU;
        private System.Windows.Forms.ColumnHeader chClientEndPoint;
        private System.Windows.Forms.ColumnHeader chClientLogin;
        private System.Windows.Forms.ColumnHeader chClientSession;
        private System.Windows.Forms.TextBox tbLog;
    }
}
