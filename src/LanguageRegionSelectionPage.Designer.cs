namespace FenteVel
{
    partial class LanguageRegionSelectionPage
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
            this.panelRegionSelection = new System.Windows.Forms.Panel();
            this.labelAvailableLanguagesNew = new System.Windows.Forms.Label();
            this.labelLanguagesInRegion = new System.Windows.Forms.Label();
            this.comboBoxRegion = new System.Windows.Forms.ComboBox();
            this.labelNewRegionStatic = new System.Windows.Forms.Label();
            this.comboBoxHeadsetLanguage = new System.Windows.Forms.ComboBox();
            this.labelHeadsetLanguage = new System.Windows.Forms.Label();
            this.labelBottomStatus = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panelRegionSelection.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.panelRegionSelection);
            this.panel1.Controls.Add(this.comboBoxHeadsetLanguage);
            this.panel1.Controls.Add(this.labelHeadsetLanguage);
            this.panel1.Controls.Add(this.labelBottomStatus);
            this.panel1.Location = new System.Drawing.Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(463, 312);
            this.panel1.TabIndex = 0;
            // 
            // panelRegionSelection
            // 
            this.panelRegionSelection.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelRegionSelection.Controls.Add(this.labelAvailableLanguagesNew);
            this.panelRegionSelection.Controls.Add(this.labelLanguagesInRegion);
            this.panelRegionSelection.Controls.Add(this.comboBoxRegion);
            this.panelRegionSelection.Controls.Add(this.labelNewRegionStatic);
            this.panelRegionSelection.Location = new System.Drawing.Point(0, 42);
            this.panelRegionSelection.Name = "panelRegionSelection";
            this.panelRegionSelection.Size = new System.Drawing.Size(460, 103);
            this.panelRegionSelection.TabIndex = 39;
            this.panelRegionSelection.Visible = false;
            // 
            // labelAvailableLanguagesNew
            // 
            this.labelAvailableLanguagesNew.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelAvailableLanguagesNew.AutoSize = true;
            this.labelAvailableLanguagesNew.Location = new System.Drawing.Point(3, 31);
            this.labelAvailableLanguagesNew.Name = "labelAvailableLanguagesNew";
            this.labelAvailableLanguagesNew.Size = new System.Drawing.Size(106, 13);
            this.labelAvailableLanguagesNew.TabIndex = 3;
            this.labelAvailableLanguagesNew.Text = "Languages in region:";
            // 
            // labelLanguagesInRegion
            // 
            this.labelLanguagesInRegion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelLanguagesInRegion.Location = new System.Drawing.Point(123, 31);
            this.labelLanguagesInRegion.Name = "labelLanguagesInRegion";
            this.labelLanguagesInRegion.Size = new System.Drawing.Size(334, 58);
            this.labelLanguagesInRegion.TabIndex = 38;
            this.labelLanguagesInRegion.Text = "English, German, Spanish";
            // 
            // comboBoxRegion
            // 
            this.comboBoxRegion.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.comboBoxRegion.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxRegion.FormattingEnabled = true;
            this.comboBoxRegion.Location = new System.Drawing.Point(126, 3);
            this.comboBoxRegion.Name = "comboBoxRegion";
            this.comboBoxRegion.Size = new System.Drawing.Size(148, 21);
            this.comboBoxRegion.Sorted = true;
            this.comboBoxRegion.TabIndex = 2;
            this.comboBoxRegion.SelectedIndexChanged += new System.EventHandler(this.comboBoxNewRegion_SelectedIndexChanged);
            // 
            // labelNewRegionStatic
            // 
            this.labelNewRegionStatic.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelNewRegionStatic.AutoSize = true;
            this.labelNewRegionStatic.Location = new System.Drawing.Point(3, 6);
            this.labelNewRegionStatic.Name = "labelNewRegionStatic";
            this.labelNewRegionStatic.Size = new System.Drawing.Size(117, 13);
            this.labelNewRegionStatic.TabIndex = 1;
            this.labelNewRegionStatic.Text = "Language pack region:";
            // 
            // comboBoxHeadsetLanguage
            // 
            this.comboBoxHeadsetLanguage.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.comboBoxHeadsetLanguage.FormattingEnabled = true;
            this.comboBoxHeadsetLanguage.Items.AddRange(new object[] {
            "Deutsch",
            "Français",
            "US English"});
            this.comboBoxHeadsetLanguage.Location = new System.Drawing.Point(126, 6);
            this.comboBoxHeadsetLanguage.Name = "comboBoxHeadsetLanguage";
            this.comboBoxHeadsetLanguage.Size = new System.Drawing.Size(148, 21);
            this.comboBoxHeadsetLanguage.TabIndex = 37;
            this.comboBoxHeadsetLanguage.Visible = false;
            // 
            // labelHeadsetLanguage
            // 
            this.labelHeadsetLanguage.AutoSize = true;
            this.labelHeadsetLanguage.Location = new System.Drawing.Point(3, 9);
            this.labelHeadsetLanguage.Name = "labelHeadsetLanguage";
            this.labelHeadsetLanguage.Size = new System.Drawing.Size(119, 13);
            this.labelHeadsetLanguage.TabIndex = 36;
            this.labelHeadsetLanguage.Text = "Voice prompt language:";
            this.labelHeadsetLanguage.Visible = false;
            // 
            // labelBottomStatus
            // 
            this.labelBottomStatus.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelBottomStatus.AutoSize = true;
            this.labelBottomStatus.Location = new System.Drawing.Point(14, 294);
            this.labelBottomStatus.Name = "labelBottomStatus";
            this.labelBottomStatus.Size = new System.Drawing.Size(195, 13);
            this.labelBottomStatus.TabIndex = 2;
            this.labelBottomStatus.Text = "Click Next to start the firmware update...";
            // 
            // LanguageRegionSelectionPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(487, 336);
            this.Controls.Add(this.panel1);
            this.Name = "LanguageRegionSelectionPage";
            this.Text = "LanguageRegionSelectionPage";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panelRegionSelection.ResumeLayout(false);
            this.panelRegionSelection.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label labelNewRegionStatic;
        private System.Windows.Forms.Label labelAvailableLanguagesNew;
        private System.Windows.Forms.ComboBox comboBoxRegion;
        private System.Windows.Forms.Label labelBottomStatus;
        private System.Windows.Forms.ComboBox comboBoxHeadsetLanguage;
        private System.Windows.Forms.Label labelHeadsetLanguage;
        private System.Windows.Forms.Label labelLanguagesInRegion;
        private System.Windows.Forms.Panel panelRegionSelection;

    }
}
