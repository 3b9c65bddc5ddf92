namespace WaadMaker {
    partial class frmMain {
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
			this.fileDialog = new System.Windows.Forms.OpenFileDialog();
			this.folderDialog = new System.Windows.Forms.FolderBrowserDialog();
			this.lbApps = new System.Windows.Forms.ListBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.lbSharedApps = new System.Windows.Forms.ListBox();
			this.label3 = new System.Windows.Forms.Label();
			this.lbOther = new System.Windows.Forms.ListBox();
			this.btnPack = new System.Windows.Forms.Button();
			this.label4 = new System.Windows.Forms.Label();
			this.txtTMD = new System.Windows.Forms.TextBox();
			this.btnBrowse = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// fileDialog
			// 
			this.fileDialog.Filter = "TMD files|*.tmd";
			this.fileDialog.Title = "Select TMD file";
			// 
			// lbApps
			// 
			this.lbApps.DisplayMember = "key";
			this.lbApps.FormattingEnabled = true;
			this.lbApps.Location = new System.Drawing.Point(12, 68);
			this.lbApps.Name = "lbApps";
			this.lbApps.Size = new System.Drawing.Size(307, 160);
			this.lbApps.TabIndex = 0;
			this.lbApps.ValueMember = "value";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(9, 52);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(152, 13);
			this.label1.TabIndex = 1;
			this.label1.Text = "APP files in the same directory:";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(9, 241);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(89, 13);
			this.label2.TabIndex = 3;
			this.label2.Text = "Shared APP files:";
			// 
			// lbSharedApps
			// 
			this.lbSharedApps.DisplayMember = "key";
			this.lbSharedApps.FormattingEnabled = true;
			this.lbSharedApps.Location = new System.Drawing.Point(12, 257);
			this.lbSharedApps.Name = "lbSharedApps";
			this.lbSharedApps.Size = new System.Drawing.Size(307, 121);
			this.lbSharedApps.TabIndex = 2;
			this.lbSharedApps.ValueMember = "value";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(9, 393);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(96, 13);
			this.label3.TabIndex = 5;
			this.label3.Text = "Other needed files:";
			// 
			// lbOther
			// 
			this.lbOther.DisplayMember = "key";
			this.lbOther.FormattingEnabled = true;
			this.lbOther.Location = new System.Drawing.Point(12, 409);
			this.lbOther.Name = "lbOther";
			this.lbOther.Size = new System.Drawing.Size(307, 82);
			this.lbOther.TabIndex = 4;
			this.lbOther.ValueMember = "value";
			// 
			// btnPack
			// 
			this.btnPack.Location = new System.Drawing.Point(108, 508);
			this.btnPack.Name = "btnPack";
			this.btnPack.Size = new System.Drawing.Size(115, 23);
			this.btnPack.TabIndex = 6;
			this.btnPack.Text = "Create title.wad";
			this.btnPack.UseVisualStyleBackColor = true;
			this.btnPack.Click += new System.EventHandler(this.btnPack_Click);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(9, 16);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(34, 13);
			this.label4.TabIndex = 7;
			this.label4.Text = "TMD:";
			// 
			// txtTMD
			// 
			this.txtTMD.Location = new System.Drawing.Point(45, 11);
			this.txtTMD.Name = "txtTMD";
			this.txtTMD.ReadOnly = true;
			this.txtTMD.Size = new System.Drawing.Size(242, 20);
			this.txtTMD.TabIndex = 8;
			// 
			// btnBrowse
			// 
			this.btnBrowse.Location = new System.Drawing.Point(285, 9);
			this.btnBrowse.Name = "btnBrowse";
			this.btnBrowse.Size = new System.Drawing.Size(34, 23);
			this.btnBrowse.TabIndex = 9;
			this.btnBrowse.Text = "...";
			this.btnBrowse.UseVisualStyleBackColor = true;
			this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
			// 
			// frmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(331, 546);
			this.Controls.Add(this.btnBrowse);
			this.Controls.Add(this.txtTMD);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.btnPack);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.lbOther);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.lbSharedApps);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.lbApps);
			this.Name = "frmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "WaadMaker";
			this.Load += new System.EventHandler(this.frmMain_Load);
			this.ResumeLayout(false);
			this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.OpenFileDialog fileDialog;
        private System.Windows.Forms.FolderBrowserDialog folderDialog;
        private System.Windows.Forms.ListBox lbApps;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListBox lbSharedApps;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ListBox lbOther;
        private System.Windows.Forms.Button btnPack;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtTMD;
        private System.Windows.Forms.Button btnBrowse;
    }
}
