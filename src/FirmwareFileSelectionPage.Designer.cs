namespace FenteVel
{
    partial class FirmwareFileSelectionPage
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
            this.panel1 = new System.Windows.Forms.Panel();
            this.labelNewFirmwareVersionValue = new System.Windows.Forms.Label();
            this.labelNewFirmwareVersion = new System.Windows.Forms.Label();
            this.labelCurrentFirmwareVersionValue = new System.Windows.Forms.Label();
            this.labelBottomStatus = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.labelCurrentFirmwareVersion = new System.Windows.Forms.Label();
            this.buttonBrowse = new System.Windows.Forms.Button();
            this.textBoxFirmwareFile = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.labelNewFirmwareVersionValue);
            this.panel1.Controls.Add(this.labelNewFirmwareVersion);
            this.panel1.Controls.Add(this.labelCurrentFirmwareVersionValue);
            this.panel1.Controls.Add(this.labelBottomStatus);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.labelCurrentFirmwareVersion);
            this.panel1.Controls.Add(this.buttonBrowse);
            this.panel1.Controls.Add(this.textBoxFirmwareFile);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(463, 280);
            this.panel1.TabIndex = 0;
            // 
            // labelNewFirmwareVersionValue
            // 
            this.labelNewFirmwareVersionValue.AutoSize = true;
            this.labelNewFirmwareVersionValue.Location = new System.Drawing.Point(134, 36);
            this.labelNewFirmwareVersionValue.Name = "labelNewFirmwareVersionValue";
            this.labelNewFirmwareVersionValue.Size = new System.Drawing.Size(61, 13);
            this.labelNewFirmwareVersionValue.TabIndex = 32;
            this.labelNewFirmwareVersionValue.Text = "                  ";
            this.labelNewFirmwareVersionValue.Visible = false;
            // 
            // labelNewFirmwareVersion
            // 
            this.labelNewFirmwareVersion.AutoSize = true;
            this.labelNewFirmwareVersion.Location = new System.Drawing.Point(5, 36);
            this.labelNewFirmwareVersion.Name = "labelNewFirmwareVersion";
            this.labelNewFirmwareVersion.Size = new System.Drawing.Size(111, 13);
            this.labelNewFirmwareVersion.TabIndex = 31;
            this.labelNewFirmwareVersion.Text = "New firmware version:";
            this.labelNewFirmwareVersion.Visible = false;
            // 
            // labelCurrentFirmwareVersionValue
            // 
            this.labelCurrentFirmwareVersionValue.AutoSize = true;
            this.labelCurrentFirmwareVersionValue.Location = new System.Drawing.Point(134, 13);
            this.labelCurrentFirmwareVersionValue.Name = "labelCurrentFirmwareVersionValue";
            this.labelCurrentFirmwareVersionValue.Size = new System.Drawing.Size(46, 13);
            this.labelCurrentFirmwareVersionValue.TabIndex = 26;
            this.labelCurrentFirmwareVersionValue.Text = "             ";
            // 
            // labelBottomStatus
            // 
            this.labelBottomStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelBottomStatus.AutoSize = true;
            this.labelBottomStatus.Location = new System.Drawing.Point(5, 253);
            this.labelBottomStatus.Name = "labelBottomStatus";
            this.labelBottomStatus.Size = new System.Drawing.Size(186, 13);
            this.labelBottomStatus.TabIndex = 25;
            this.labelBottomStatus.Text = "Click Next to start the firmware update";
            this.labelBottomStatus.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(5, 70);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(299, 13);
            this.label2.TabIndex = 24;
            this.label2.Text = "Click the Browse button to select the firmware file to download";
            // 
            // labelCurrentFirmwareVersion
            // 
            this.labelCurrentFirmwareVersion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelCurrentFirmwareVersion.AutoSize = true;
            this.labelCurrentFirmwareVersion.Location = new System.Drawing.Point(5, 13);
            this.labelCurrentFirmwareVersion.Name = "labelCurrentFirmwareVersion";
            this.labelCurrentFirmwareVersion.Size = new System.Drawing.Size(123, 13);
            this.labelCurrentFirmwareVersion.TabIndex = 22;
            this.labelCurrentFirmwareVersion.Text = "Current firmware version:";
            // 
            // buttonBrowse
            // 
            this.buttonBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonBrowse.ImeMode = System.Windows.Forms.ImeMode.NoControl;
            this.buttonBrowse.Location = new System.Drawing.Point(369, 97);
            this.buttonBrowse.Name = "buttonBrowse";
            this.buttonBrowse.Size = new System.Drawing.Size(81, 23);
            this.buttonBrowse.TabIndex = 21;
            this.buttonBrowse.Text = "Browse...";
            this.buttonBrowse.UseVisualStyleBackColor = true;
            this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
            // 
            // textBoxFirmwareFile
            // 
            this.textBoxFirmwareFile.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.textBoxFirmwareFile.Location = new System.Drawing.Point(79, 99);
            this.textBoxFirmwareFile.Name = "textBoxFirmwareFile";
            this.textBoxFirmwareFile.ReadOnly = true;
            this.textBoxFirmwareFile.Size = new System.Drawing.Size(284, 20);
            this.textBoxFirmwareFile.TabIndex = 20;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(5, 102);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(68, 13);
            this.label1.TabIndex = 19;
            this.label1.Text = "Firmware file:";
            // 
            // FirmwareFileSelectionPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(487, 304);
            this.Controls.Add(this.panel1);
            this.Name = "FirmwareFileSelectionPage";
            this.Text = "FirmwareFileSelectionPage";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Button buttonBrowse;
        private System.Windows.Forms.TextBox textBoxFirmwareFile;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label labelCurrentFirmwareVersion;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label labelBottomStatus;
        private System.Windows.Forms.Label labelCurrentFirmwareVersionValue;
        private System.Windows.Forms.Label labelNewFirmwareVersionValue;
        private System.Windows.Forms.Label labelNewFirmwareVersion;
    }
}
