using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using FenteVel.Properties;

namespace FenteVel
{
    /// <summary>
    /// The wizard window: a header, the current page's panel and the Back, Next and Cancel buttons.
    /// The pages run in the order of the sequence; a page is left out when the model says so.
    /// </summary>
    public class MainForm : Form, IWizardController
    {
        /// <summary>
        /// Not read by this class.
        /// </summary>
        public static FwVersionConstraints fwVersionConstraints = new FwVersionConstraints();

        private readonly Model model;
        private readonly List<IWizardPage> pages = new List<IWizardPage>();
        private IWizardPage currentPage;
        /// <summary>
        /// IntPtr.Zero while no device notification registration is held.
        /// </summary>
        private IntPtr deviceNotificationHandle;
        /// <summary>
        /// Set only by ExitApplication, so that closing from the last page does not ask the page's
        /// OnCancel.
        /// </summary>
        private bool exiting;

        private PictureBox pictureBoxHeader;
        private PictureBox pictureBoxLogo;
        private Panel panelContent;
        private Button buttonBack;
        private Button buttonNext;
        private Button buttonCancel;

        public MainForm(Model model)
        {
            this.model = model;
            InitializeComponent();
            // Runs once, after the controls exist; calling InitializeSequence again would append a
            // second set of pages.
            InitializeSequence();
        }

        #region IWizardController members

        public Form ContainerForm
        {
            get { return this; }
        }

        public bool NextButtonEnabled
        {
            set { buttonNext.Enabled = value; }
        }

        public bool BackButtonEnabled
        {
            set { buttonBack.Enabled = value; }
        }

        public bool CancelButtonEnabled
        {
            set { buttonCancel.Enabled = value; }
        }

        public bool ShowWaitCursor
        {
            set { Cursor = value ? Cursors.WaitCursor : Cursors.Default; }
        }

        public void InitializeSequence()
        {
            // The order of the list is the wizard order: index 0 is the start page, with Back
            // shown as Refresh, and the last page is the one whose Next exits.
            pages.Add(new DeviceSelectionPage(model, this));
            pages.Add(new CheckForUpdatesPage(model, this));
            pages.Add(new FirmwareFileSelectionPage(model, this));
            pages.Add(new LanguageRegionSelectionPage(model, this));
            pages.Add(new GenericDownloadPage(model, this));
        }

        public void GotoStartPage()
        {
            ShowPage(0);
        }

        public void GotoNextPage()
        {
            // The loop has no bounds check. It stops because the last page always answers true in
            // IsInSequence.
            var index = pages.IndexOf(currentPage) + 1;
            while (!IsInSequence(pages[index]))
            {
                index++;
            }
            ShowPage(index);
        }

        public void GotoPreviousPage()
        {
            // The loop stops because the first page always answers true in IsInSequence.
            var index = pages.IndexOf(currentPage) - 1;
            while (!IsInSequence(pages[index]))
            {
                index--;
            }
            ShowPage(index);
        }

        public bool IsCurrentPage(IWizardPage page)
        {
            return page == currentPage;
        }

        public void ExitApplication()
        {
            exiting = true;
            Close();
        }

        #endregion

        /// <summary>
        /// The check for updates page comes only when a download was asked for, the file page is
        /// skipped after a download, and the region and language page comes only for a package
        /// with region- or language-specific files.
        /// </summary>
        private bool IsInSequence(IWizardPage page)
        {
            if (page is CheckForUpdatesPage)
            {
                return model.DownloadFirmwareFromFenlario;
            }
            if (page is FirmwareFileSelectionPage)
            {
                return !model.SkipFileSelection;
            }
            if (page is LanguageRegionSelectionPage)
            {
                // With no engine, because no file is loaded yet or the file did not suit the
                // device, the page is left out.
                var buildVector = model.FirmwareUpdateApi == null ? null : model.FirmwareUpdateApi.BuildVectorInfo;
                return buildVector != null && (buildVector.HasRegionSpecificFirmwareFiles || buildVector.HasLanguageSpecificFirmwareFiles);
            }
            return true;
        }

        private void ShowPage(int index)
        {
            // Back at the start, the file page is put back in the sequence until a download sets
            // SkipFileSelection again.
            if (index == 0)
            {
                model.SkipFileSelection = false;
            }
            currentPage = pages[index];
            // Only one page's panel is in the content panel at a time.
            panelContent.Controls.Clear();
            panelContent.Controls.Add(currentPage.MainPanel);
            buttonBack.Text = index == 0 ? Resources.ButtonLabelRefresh : Resources.ButtonLabelBack;
            buttonNext.Text = index == pages.Count - 1 ? Resources.ButtonLabelFinish : Resources.ButtonLabelNext;
            // The buttons are re-enabled before OnVisible, so a page can disable any of them there
            // without being overridden.
            BackButtonEnabled = true;
            NextButtonEnabled = true;
            CancelButtonEnabled = true;
            currentPage.OnVisible();
        }

        private void buttonBack_Click(object sender, EventArgs e)
        {
            // The first page's OnBack refreshes it and stays.
            if (currentPage.OnBack())
            {
                GotoPreviousPage();
            }
        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
            if (currentPage.OnNext())
            {
                // Finish ends the wizard only when the last page's OnNext agrees.
                if (currentPage == pages[pages.Count - 1])
                {
                    ExitApplication();
                }
                else
                {
                    GotoNextPage();
                }
            }
        }

        private void buttonCancel_Click(object sender, EventArgs e)
        {
            // The close goes through OnFormClosing, where the current page's OnCancel can veto it.
            Close();
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            GotoStartPage();
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            // currentPage is null until OnLoad shows the start page, so an early close is never
            // vetoed.
            if (!exiting && currentPage != null && !currentPage.OnCancel())
            {
                e.Cancel = true;
            }
            base.OnFormClosing(e);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // A failed registration is only traced. The window then gets no device arrival or
            // removal messages, and the device list is not refreshed by them.
            try
            {
                deviceNotificationHandle = NativeMethods.RegisterForDeviceNotifications(Handle);
            }
            catch (Exception ex)
            {
                Trace.WriteLine("Unable to register for device notifications: " + ex.Message);
            }
        }

        protected override void OnHandleDestroyed(EventArgs e)
        {
            // Reset after unregistering, so a recreated handle registers afresh and a later
            // destroy does not unregister twice.
            if (deviceNotificationHandle != IntPtr.Zero)
            {
                NativeMethods.UnregisterDeviceNotification(deviceNotificationHandle);
                deviceNotificationHandle = IntPtr.Zero;
            }
            base.OnHandleDestroyed(e);
        }

        protected override void WndProc(ref Message m)
        {
            // Only arrival and remove-complete are passed on. Every message, these included, still
            // goes to base.WndProc.
            if (m.Msg == NativeMethods.WM_DEVICECHANGE &&
                (m.WParam.ToInt32() == NativeMethods.DBT_DEVICEARRIVAL || m.WParam.ToInt32() == NativeMethods.DBT_DEVICEREMOVECOMPLETE))
            {
                // Raised on the UI thread, as WndProc runs there.
                model.OnDevicesAddedOrRemoved();
            }
            base.WndProc(ref m);
        }

        private void InitializeComponent()
        {
            this.pictureBoxHeader = new PictureBox();
            this.pictureBoxLogo = new PictureBox();
            this.panelContent = new Panel();
            this.buttonBack = new Button();
            this.buttonNext = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // pictureBoxHeader
            // 
            this.pictureBoxHeader.Controls.Add(this.pictureBoxLogo);
            this.pictureBoxHeader.Image = Resources.HeaderDirect;
            this.pictureBoxHeader.Location = new Point(0, 0);
            this.pictureBoxHeader.Name = "pictureBoxHeader";
            this.pictureBoxHeader.Size = new Size(490, 60);
            this.pictureBoxHeader.SizeMode = PictureBoxSizeMode.StretchImage;
            // 
            // pictureBoxLogo
            // 
            this.pictureBoxLogo.Image = Resources.FenlarioLogo;
            this.pictureBoxLogo.Location = new Point(380, 10);
            this.pictureBoxLogo.Name = "pictureBoxLogo";
            this.pictureBoxLogo.Size = new Size(100, 40);
            this.pictureBoxLogo.SizeMode = PictureBoxSizeMode.Zoom;
            // 
            // panelContent
            // 
            this.panelContent.Location = new Point(0, 60);
            this.panelContent.Name = "panelContent";
            this.panelContent.Size = new Size(490, 330);
            // 
            // buttonBack
            // 
            this.buttonBack.Location = new Point(237, 400);
            this.buttonBack.Name = "buttonBack";
            this.buttonBack.Size = new Size(75, 23);
            this.buttonBack.Click += new EventHandler(this.buttonBack_Click);
            // 
            // buttonNext
            // 
            this.buttonNext.Location = new Point(318, 400);
            this.buttonNext.Name = "buttonNext";
            this.buttonNext.Size = new Size(75, 23);
            this.buttonNext.Click += new EventHandler(this.buttonNext_Click);
            // 
            // buttonCancel
            // 
            this.buttonCancel.Location = new Point(403, 400);
            this.buttonCancel.Name = "buttonCancel";
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.Click += new EventHandler(this.buttonCancel_Click);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(490, 435);
            this.Controls.Add(this.pictureBoxHeader);
            this.Controls.Add(this.panelContent);
            this.Controls.Add(this.buttonBack);
            this.Controls.Add(this.buttonNext);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = Resources.AppTitle;
            this.ResumeLayout(false);
        }
    }
}
