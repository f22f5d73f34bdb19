namespace cyreVex.ServerDataAddIn
{
    partial class AddInSettings
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.fbBrowseFolder = new System.Windows.Forms.FolderBrowserDialog();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtRefreshInterval = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.txtErrorLogPath = new System.Windows.Forms.TextBox();
            this.lblErrorLogPath = new System.Windows.Forms.Label();
            this.lblDataRefershInterval = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.txtRefreshInterval);
            this.groupBox1.Controls.Add(this.btnBrowse);
            this.groupBox1.Controls.Add(this.txtErrorLogPath);
            this.groupBox1.Controls.Add(this.lblErrorLogPath);
            this.groupBox1.Controls.Add(this.lblDataRefershInterval);
            this.groupBox1.Location = new System.Drawing.Point(8, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(391, 139);
            this.groupBox1.TabIndex = 12;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Add-In Properties";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(230, 44);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 13);
            this.label1.TabIndex = 21;
            this.label1.Text = "minutes";
            // 
            // txtRefreshInterval
            // 
            this.txtRefreshInterval.Location = new System.Drawing.Point(137, 37);
            this.txtRefreshInterval.Name = "txtRefreshInterval";
            this.txtRefreshInterval.Size = new System.Drawing.Size(80, 20);
            this.txtRefreshInterval.TabIndex = 20;
            this.txtRefreshInterval.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtRefreshInterval_KeyPress_1);
            this.txtRefreshInterval.Enter += new System.EventHandler(this.txtRefreshInterval_Enter);
            // 
            // btnBrowse
            // 
            this.btnBrowse.Enabled = false;
            this.btnBrowse.Location = new System.Drawing.Point(309, 87);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(66, 23);
            this.btnBrowse.TabIndex = 17;
            this.btnBrowse.Text = "Browse..";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // txtErrorLogPath
            // 
            this.txtErrorLogPath.Enabled = false;
            this.txtErrorLogPath.Location = new System.Drawing.Point(137, 89);
            this.txtErrorLogPath.Name = "txtErrorLogPath";
            this.txtErrorLogPath.Size = new System.Drawing.Size(166, 20);
            this.txtErrorLogPath.TabIndex = 12;
            // 
            // lblErrorLogPath
            // 
            this.lblErrorLogPath.AutoSize = true;
            this.lblErrorLogPath.Location = new System.Drawing.Point(12, 92);
            this.lblErrorLogPath.Name = "lblErrorLogPath";
            this.lblErrorLogPath.Size = new System.Drawing.Size(75, 13);
            this.lblErrorLogPath.TabIndex = 15;
            this.lblErrorLogPath.Text = "Error Log Path";
            // 
            // lblDataRefershInterval
            // 
            this.lblDataRefershInterval.AutoSize = true;
            this.lblDataRefershInterval.Location = new System.Drawing.Point(12, 40);
            this.lblDataRefershInterval.Name = "lblDataRefershInterval";
            this.lblDataRefershInterval.Size = new System.Drawing.Size(108, 13);
            this.lblDataRefershInterval.TabIndex = 14;
            this.lblDataRefershInterval.Text = "Data Refresh Interval";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(332, 159);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(67, 23);
            this.btnCancel.TabIndex = 22;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(241, 159);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(70, 23);
            this.btnOk.TabIndex = 21;
            this.btnOk.Text = "OK";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // AddInSettings
            // 
            this.AcceptButton = this.btnOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(419, 203);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.btnOk);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(427, 230);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(427, 230);
            this.Name = "AddInSettings";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.Load += new System.EventHandler(this.AddInSettings_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.FolderBrowserDialog fbBrowseFolder;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtRefreshInterval;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.TextBox txtErrorLogPath;
        private System.Windows.Forms.Label lblErrorLogPath;
        private System.Windows.Forms.Label lblDataRefershInterval;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Label label1;
    }
}
