namespace DTUSystem {
    partial class FormDTUMeterInfo {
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
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cbxDTU = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.tbComment = new System.Windows.Forms.TextBox();
            this.btnAddDTU = new System.Windows.Forms.Button();
            this.btnUpdateDTU = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cbxMeter = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.cbxMeterDTU = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cbxProtocol = new System.Windows.Forms.ComboBox();
            this.btnAddMeter = new System.Windows.Forms.Button();
            this.btnUpdateMeter = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnUpdateDTU);
            this.groupBox1.Controls.Add(this.btnAddDTU);
            this.groupBox1.Controls.Add(this.tbComment);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.cbxDTU);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(460, 170);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "DTU";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 36);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 18);
            this.label1.TabIndex = 0;
            this.label1.Text = "DTU ID";
            // 
            // cbxDTU
            // 
            this.cbxDTU.FormattingEnabled = true;
            this.cbxDTU.Location = new System.Drawing.Point(130, 32);
            this.cbxDTU.Name = "cbxDTU";
            this.cbxDTU.Size = new System.Drawing.Size(310, 26);
            this.cbxDTU.TabIndex = 1;
            this.cbxDTU.SelectedIndexChanged += new System.EventHandler(this.cbxDTU_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 76);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(100, 18);
            this.label2.TabIndex = 2;
            this.label2.Text = "Comment";
            // 
            // tbComment
            // 
            this.tbComment.Location = new System.Drawing.Point(130, 72);
            this.tbComment.Name = "tbComment";
            this.tbComment.Size = new System.Drawing.Size(310, 26);
            this.tbComment.TabIndex = 3;
            // 
            // btnAddDTU
            // 
            this.btnAddDTU.Location = new System.Drawing.Point(190, 118);
            this.btnAddDTU.Name = "btnAddDTU";
            this.btnAddDTU.Size = new System.Drawing.Size(120, 34);
            this.btnAddDTU.TabIndex = 4;
            this.btnAddDTU.Text = "Add DTU";
            this.btnAddDTU.UseVisualStyleBackColor = true;
            this.btnAddDTU.Click += new System.EventHandler(this.btnAddDTU_Click);
            // 
            // btnUpdateDTU
            // 
            this.btnUpdateDTU.Location = new System.Drawing.Point(320, 118);
            this.btnUpdateDTU.Name = "btnUpdateDTU";
            this.btnUpdateDTU.Size = new System.Drawing.Size(120, 34);
            this.btnUpdateDTU.TabIndex = 5;
            this.btnUpdateDTU.Text = "Update DTU";
            this.btnUpdateDTU.UseVisualStyleBackColor = true;
            this.btnUpdateDTU.Click += new System.EventHandler(this.btnUpdateDTU_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.btnUpdateMeter);
            this.groupBox2.Controls.Add(this.btnAddMeter);
            this.groupBox2.Controls.Add(this.cbxProtocol);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.cbxMeterDTU);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.cbxMeter);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Location = new System.Drawing.Point(12, 196);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(460, 210);
            this.groupBox2.TabIndex = 1;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Meter";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(16, 36);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(100, 18);
            this.label3.TabIndex = 0;
            this.label3.Text = "Meter ID";
            // 
            // cbxMeter
            // 
            this.cbxMeter.FormattingEnabled = true;
            this.cbxMeter.Location = new System.Drawing.Point(130, 32);
            this.cbxMeter.Name = "cbxMeter";
            this.cbxMeter.Size = new System.Drawing.Size(310, 26);
            this.cbxMeter.TabIndex = 1;
            this.cbxMeter.SelectedIndexChanged += new System.EventHandler(this.cbxMeter_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(16, 76);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(100, 18);
            this.label4.TabIndex = 2;
            this.label4.Text = "DTU";
            // 
            // cbxMeterDTU
            // 
            this.cbxMeterDTU.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxMeterDTU.FormattingEnabled = true;
            this.cbxMeterDTU.Location = new System.Drawing.Point(130, 72);
            this.cbxMeterDTU.Name = "cbxMeterDTU";
            this.cbxMeterDTU.Size = new System.Drawing.Size(310, 26);
            this.cbxMeterDTU.TabIndex = 3;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(16, 116);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(100, 18);
            this.label5.TabIndex = 4;
            this.label5.Text = "Protocol";
            // 
            // cbxProtocol
            // 
            this.cbxProtocol.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxProtocol.FormattingEnabled = true;
            this.cbxProtocol.Location = new System.Drawing.Point(130, 112);
            this.cbxProtocol.Name = "cbxProtocol";
            this.cbxProtocol.Size = new System.Drawing.Size(310, 26);
            this.cbxProtocol.TabIndex = 5;
            // 
            // btnAddMeter
            // 
            this.btnAddMeter.Location = new System.Drawing.Point(190, 158);
            this.btnAddMeter.Name = "btnAddMeter";
            this.btnAddMeter.Size = new System.Drawing.Size(120, 34);
            this.btnAddMeter.TabIndex = 6;
            this.btnAddMeter.Text = "Add Meter";
            this.btnAddMeter.UseVisualStyleBackColor = true;
            this.btnAddMeter.Click += new System.EventHandler(this.btnAddMeter_Click);
            // 
            // btnUpdateMeter
            // 
            this.btnUpdateMeter.Location = new System.Drawing.Point(320, 158);
            this.btnUpdateMeter.Name = "btnUpdateMeter";
            this.btnUpdateMeter.Size = new System.Drawing.Size(120, 34);
            this.btnUpdateMeter.TabIndex = 7;
            this.btnUpdateMeter.Text = "Update Meter";
            this.btnUpdateMeter.UseVisualStyleBackColor = true;
            this.btnUpdateMeter.Click += new System.EventHandler(this.btnUpdateMeter_Click);
            // 
            // FormDTUMeterInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 18F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(484, 420);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormDTUMeterInfo";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "New & Update";
            this.Load += new System.EventHandler(this.FormDTUMeterInfo_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cbxDTU;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox tbComment;
        private System.Windows.Forms.Button btnAddDTU;
        private System.Windows.Forms.Button btnUpdateDTU;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cbxMeter;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.ComboBox cbxMeterDTU;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cbxProtocol;
        private System.Windows.Forms.Button btnAddMeter;
        private System.Windows.Forms.Button btnUpdateMeter;
    }
}
