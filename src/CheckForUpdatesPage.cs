/*
 * Drives the wizard step that looks up the newest published firmware for the device held in the
 * model, downloads it and vets it before the wizard moves on. OnVisible resets the page, builds
 * the info URL from the device, optionally rebased on a base URL read from the registry, and hands
 * it to a background worker. The worker's completion handler fills in the version details and may
 * start the download on its own. A WebClient's callbacks report progress and enable Next once the
 * file named in model.FirmwareFilename is complete. OnNext then compares versions, builds the
 * update engine from that file and sets model.SkipFileSelection for the steps that follow.
 */
using FirmwareInfoReader;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Net;
using System.Reflection;
using System.Windows.Forms;

namespace FenteVel
{
    public class CheckForUpdatesPage : Form, IWizardPage
    {
        private const string FENLARIO_DIRECT_REGISTRY_KEY = @"HKEY_LOCAL_MACHINE\SOFTWARE\Fenlario\Direct";

        /// <summary>
        /// Shared with the rest of the wizard: this page reads the device to handle from it and
        /// writes FirmwareFilename and SkipFileSelection back for later pages.
        /// </summary>
        private readonly Model model;
        private readonly IWizardController controller;
        /// <summary>
        /// Set only for a device being updated; it stays null for recovery and over-the-air
        /// devices, which turns off every comparison against the installed version below.
        /// </summary>
        private Version currentFwVersion;
        /// <summary>
        /// Stays null unless the server lookup reports a published version; OnNext treats null as
        /// nothing to download.
        /// </summary>
        private Version newFwVersion;
        /// <summary>
        /// Written by the background worker thread and read on the UI thread only after the worker
        /// has completed.
        /// </summary>
        private FirmwareInfo webFwInfo;
        private WebClient webClient;
        /// <summary>
        /// Set when the device is already current; OnNext asks a Yes/No question with it and goes
        /// on only on Yes.
        /// </summary>
        private string warningMessageOnNext;
        /// <summary>
        /// True only for the over-the-air branch; OnNext uses it when no update engine could be
        /// built.
        /// </summary>
        private bool isOtaUpdate;

        public CheckForUpdatesPage(Model model, IWizardController controller)
        {
            this.model = model;
            this.controller = controller;
            InitializeComponent();
            // Builds a bold copy of the label's designer font, keeping its family and size.
            labelUpdateAdvise.Font = new System.Drawing.Font(labelUpdateAdvise.Font, System.Drawing.FontStyle.Bold);
        }

        /// <summary>
        /// Exposes the panel that holds every visible control on this page.
        /// </summary>
        public Panel MainPanel
        {
            get { return panel1; }
        }

        /// <summary>
        /// Runs each time the page is shown, so every field and control it touches is put back to
        /// its starting state before a new lookup begins.
        /// </summary>
        public void OnVisible()
        {
            // A lookup still running from an earlier visit is only asked to stop here; its
            // completion handler then calls this method again.
            if (backgroundWorker1.IsBusy)
            {
                backgroundWorker1.CancelAsync();
            }

            isOtaUpdate = false;
            controller.NextButtonEnabled = false;
            panelInner.Visible = false;
            labelBottomStatusLine.Visible = false;
            this.buttonDownloadOrAbort.Text = "Download";
            this.buttonDownloadOrAbort.Enabled = true;
            this.labelDownloadStatus.Text = "Click Download button to download the firmware file from Fenlario...";
            this.progressBar1.Value = 0;
            warningMessageOnNext = null;
            currentFwVersion = null;
            newFwVersion = null;
            // Cleared so that a file from an earlier visit can't reach OnNext before a new
            // download completes.
            model.FirmwareFilename = null;

            bool isConnected = false;
            // GetValue returns the default "" when the value is missing and null when the key
            // itself is absent; IsNullOrEmpty below covers both, and the device's own URL is then
            // kept.
            string urlDomain = (string)Microsoft.Win32.Registry.GetValue(FENLARIO_DIRECT_REGISTRY_KEY, "FirmwareUpdateCheckBaseUrl", "");

            labelFirmwareStatus.Text = "Retrieving firmware info from Fenlario server...";

            try
            {
                string webPath = null;

                // The three device kinds are tried in this order, so an update device wins over a
                // recovery device, which wins over an over-the-air device.
                if (model.DeviceToUpdate != null)
                {
                    var device = model.DeviceToUpdate;
                    isConnected = true;
                    currentFwVersion = Helpers.GetVersionWithThreeComponents(device.FirmwareVersion);
                    // If the extra version text can't be produced, the label falls back to the
                    // three-part version alone.
                    try
                    {
                        labelCurrentFirmwareVersion.Text = string.Format("{0}  {1}", currentFwVersion.ToString(3), device.GetValueAndServicePackString(device.PrimaryGnpAddress));
                    }
                    catch (Exception)
                    {
                        labelCurrentFirmwareVersion.Text = currentFwVersion.ToString(3);
                    }
                    webPath = device.FirmwareInfoUrl;
                    if (!string.IsNullOrEmpty(urlDomain))
                    {
                        webPath = FirmwareInfoDownloader.ReplaceUrlPath(webPath, urlDomain);
                    }
                }
                else if (model.DeviceToRecover != null)
                {
                    isConnected = true;
                    labelCurrentFirmwareVersion.Text = "Not available";
                    var device = model.DeviceToRecover;
                    webPath = device.FirmwareInfoUrl;
                    if (!string.IsNullOrEmpty(urlDomain))
                    {
                        webPath = FirmwareInfoDownloader.ReplaceUrlPath(webPath, urlDomain);
                    }
                }
                else
                {
                    var device = model.DeviceToOtaUpdate;
                    if (device != null)
                    {
                        isConnected = true;
                        isOtaUpdate = true;
                        labelCurrentFirmwareVersion.Text = device.FirmwareVersion;
                        // The product id is printed as at least four upper-case hex digits, e.g.
                        // 26 becomes "001A".
                        webPath = string.Format("https://www.vendor.example/firmwareinfo_{0:X04}.xml", device.DfuProductId);

                        if (!string.IsNullOrEmpty(urlDomain))
                        {
                            webPath = FirmwareInfoDownloader.ReplaceUrlPath(webPath, urlDomain);
                        }
                    }
                }
                // Reached when the model holds none of the three devices; the user is told and
                // sent back to the start page.
                if (!isConnected)
                {
                    MessageBox.Show(controller.ContainerForm, Properties.Resources.HeadsetConnectionNeeded,
                        Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    controller.GotoStartPage();
                    return;
                }

                // Turned off again by the worker's completion handler or by OnBack.
                controller.ShowWaitCursor = true;
                // A cancelled lookup that is still running shows this page again when it ends.
                if (!backgroundWorker1.IsBusy)
                {
                    backgroundWorker1.RunWorkerAsync(webPath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(controller.ContainerForm, ex.Message,
                    Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                controller.GotoStartPage();
            }
        }

        /// <summary>
        /// Leaving backwards drops the chosen file and asks a running lookup to stop; the page
        /// always allows it.
        /// </summary>
        public bool OnBack()
        {
            model.FirmwareFilename = null;
            controller.ShowWaitCursor = false;
            if (backgroundWorker1.IsBusy)
            {
                backgroundWorker1.CancelAsync();
            }
            return true;
        }

        /// <summary>
        /// Next is enabled only after a completed download or when nothing is published yet, so
        /// newFwVersion is null exactly in the second case.
        /// </summary>
        public bool OnNext()
        {
            if (newFwVersion == null)
            {
                // Nothing published to download: the firmware file is chosen by hand.
                model.SkipFileSelection = false;
                return true;
            }

            bool isVersionAccepted = true;
            var fwUpdateDevice = model.DeviceToUpdate;
            if (fwUpdateDevice != null)
            {
                // Re-read from the device so the comparison uses its present version rather than
                // the one read when the page was shown.
                currentFwVersion = Helpers.GetVersionWithThreeComponents(fwUpdateDevice.FirmwareVersion);
            }

            // Example: server 1.2.0 against installed 1.3.0 on a device with GnProtocol support
            // asks the helper whether that downgrade is allowed; without that support
            // isVersionAccepted stays true and this step never blocks.
            if (newFwVersion < currentFwVersion && fwUpdateDevice != null && fwUpdateDevice.HasGnProtocolSupport)
            {
                isVersionAccepted = Helpers.IsFirmwareDowngradeAllowed(fwUpdateDevice, newFwVersion);
            }

            // A downgrade is refused only when the model's NoVersionCheck is off, the helper
            // rejected it and both versions are known; returning false keeps the wizard on this
            // page.
            if (!model.NoVersionCheck && !isVersionAccepted && currentFwVersion != null && newFwVersion != null &&
                newFwVersion.CompareTo(currentFwVersion) < 0)
            {
                MessageBox.Show(controller.ContainerForm, Properties.Resources.VersionDowngradeNotAllowed, Properties.Resources.MessageBoxTitle);
                return false;
            }

            // Builds the engine from the file downloaded on this page, so this must run after the
            // download has completed.
            model.CreateFirmwareUpdateEngine(model.FirmwareFilename);

            if (model.FirmwareUpdateApi != null)
            {
                // Any precondition error is shown as English text, the engine is disposed and the
                // wizard stays here.
                if (model.FirmwareUpdateApi.PreconditionStatus != FirmwareUpdateApi.PreconditionStatusCode.NoError)
                {
                    MessageBox.Show(controller.ContainerForm,
                        FirmwareUpdateApi.Utilities.GetEnglishPreconditionText(model.FirmwareUpdateApi.PreconditionStatus),
                        Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                    model.DisposeFirmwareUpdateEngine();
                    return false;
                }
                // The updater's own version check is skipped when the model says the SDK invoked
                // it.
                if (!model.IsSDKInvoked)
                {
                    if (model.FirmwareUpdateApi.BuildVectorInfo != null &&
                        model.FirmwareUpdateApi.BuildVectorInfo.MinFirmwareUpdaterVersion != null &&
                        Assembly.GetExecutingAssembly().GetName().Version.CompareTo(model.FirmwareUpdateApi.BuildVectorInfo.MinFirmwareUpdaterVersion) < 0)
                    {
                        MessageBox.Show(controller.ContainerForm,
                            string.Format("You need to upgrade your Fenlario Firmware Updater\nto version {0} or later in order to load this\nfirmware file.",
                            model.FirmwareUpdateApi.BuildVectorInfo.MinFirmwareUpdaterVersion),
                            Properties.Resources.AppMessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                        return false;
                    }
                }
            }
            else if (isOtaUpdate)
            {
                MessageBox.Show(controller.ContainerForm, FirmwareUpdateApi.Utilities.GetEnglishPreconditionText(FirmwareUpdateApi.PreconditionStatusCode.CannotUpgradeDeviceIs65),
                        Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);

                model.DisposeFirmwareUpdateEngine();
                return false;
            }

            if (warningMessageOnNext != null)
            {
                if (MessageBox.Show(controller.ContainerForm, warningMessageOnNext,
                    Properties.Resources.MessageBoxTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes)
                {
                    return false;
                }
            }
            // A downloaded file has been accepted, so later steps skip choosing a file by hand.
            model.SkipFileSelection = true;
            return true;
        }

        /// <summary>
        /// Cancelling the wizard only asks a running lookup to stop and never blocks it.
        /// </summary>
        public bool OnCancel()
        {
            if (backgroundWorker1.IsBusy)
            {
                backgroundWorker1.CancelAsync();
            }

            return true;
        }

        /// <summary>
        /// Serves as both Download and Abort: while a download runs, a click only cancels it and
        /// DownloadCompletedCallback does the cleanup. The worker's completion handler also calls
        /// it directly to start a download by itself.
        /// </summary>
        private void buttonDownloadOrAbort_Click(object sender, EventArgs e)
        {
            labelBottomStatusLine.Visible = false;
            if (webClient != null && webClient.IsBusy)
            {
                webClient.CancelAsync();
                return;
            }

            string filename;
            // The last path segment names the local file, e.g. a URL path "/fw/dev/file.bin" has
            // segments "/", "fw/", "dev/", "file.bin" and gives "file.bin".
            var segments = webFwInfo.FirmwareFileUrl.Segments;
            if (segments.Length > 0)
            {
                filename = segments[segments.Length - 1];
            }
            else
            {
                this.labelDownloadStatus.Text = "Invalid download URL";
                return;
            }

            filename = System.IO.Path.Combine(model.FirmwareDownloadFolder, filename);
            // Recorded before the download starts; every failure and abort path sets it back to
            // null.
            model.FirmwareFilename = filename;
            this.progressBar1.Value = 0;
            try
            {
                // A finished client from an earlier download is disposed before a new one is made.
                if (webClient != null)
                {
                    webClient.Dispose();
                    webClient = null;
                }

                webClient = new WebClient();
                webClient.DownloadFileCompleted += DownloadCompletedCallback;
                webClient.DownloadProgressChanged += DownloadProgressCallback;
                webClient.DownloadFileAsync(webFwInfo.FirmwareFileUrl, filename);
                this.buttonDownloadOrAbort.Text = "Abort";
                this.labelDownloadStatus.Text = "Download started";
                // Back stays disabled while the transfer runs and is enabled again in the
                // completion callback.
                controller.BackButtonEnabled = false;
            }
            catch (Exception dlEx)
            {
                model.FirmwareFilename = null;
                this.labelDownloadStatus.Text = "Download failed";
                webClient.Dispose();
                webClient = null;
                MessageBox.Show(controller.ContainerForm, dlEx.Message, Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// ProgressPercentage is in the range 0 to 100, which matches the progress bar's default
        /// range.
        /// </summary>
        void DownloadProgressCallback(object sender, DownloadProgressChangedEventArgs e)
        {
            this.labelDownloadStatus.Text = string.Format("{0} of {1} bytes downloaded",
                e.BytesReceived, e.TotalBytesToReceive);
            this.progressBar1.Value = e.ProgressPercentage;
        }

        /// <summary>
        /// Runs once per download, whether it finished, failed or was aborted, and always releases
        /// the client and re-enables Back first.
        /// </summary>
        void DownloadCompletedCallback(object sender, AsyncCompletedEventArgs e)
        {
            webClient.Dispose();
            webClient = null;
            controller.BackButtonEnabled = true;
            if (e.Cancelled)
            {
                this.labelDownloadStatus.Text = "Download aborted";
                this.buttonDownloadOrAbort.Text = "Download";
                this.buttonDownloadOrAbort.Enabled = true;
                model.FirmwareFilename = null;
            }
            else if (e.Error != null)
            {
                Trace.WriteLine("Download from Fenlario failed with error: " + e.Error);
                // The button stays enabled with the text Retry, so a click starts a new download.
                this.buttonDownloadOrAbort.Text = "Retry";
                model.FirmwareFilename = null;
                if (e.Error is WebException)
                {
                    // An HTTP 404 response gets its own message and returns early; any other error
                    // falls through to the generic text.
                    HttpWebResponse response = (HttpWebResponse)((WebException)e.Error).Response;
                    if (response != null && response.StatusCode != HttpStatusCode.OK)
                    {
                        if (response.StatusCode == HttpStatusCode.NotFound)
                        {
                            this.labelDownloadStatus.Text = "File not found on Fenlario server";
                            return;
                        }
                    }
                }
                this.labelDownloadStatus.Text = "Download failed";
            }
            else
            {
                // Only this branch enables Next, so OnNext never sees a missing or partial file.
                this.labelDownloadStatus.Text = "Download complete";
                this.progressBar1.Value = 100;
                this.buttonDownloadOrAbort.Enabled = false;
                labelBottomStatusLine.Visible = true;
                controller.NextButtonEnabled = true;
            }
        }

        /// <summary>
        /// Runs off the UI thread; an exception is passed to the completion handler through
        /// e.Result rather than thrown.
        /// </summary>
        private void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            string webPath = (string)e.Argument;

            try
            {
                webFwInfo = FirmwareInfoDownloader.GetFirmwareInfo(new Uri(webPath));
            }
            catch (Exception ex)
            {
                e.Result = ex;
            }
            // Reporting the pending cancel makes e.Cancelled true in the completion handler.
            e.Cancel = backgroundWorker1.CancellationPending;
        }

        /// <summary>
        /// Runs on the UI thread after DoWork returns; cancellation is checked first because
        /// reading e.Result of a cancelled run throws.
        /// </summary>
        private void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            controller.ShowWaitCursor = false;
            if (backgroundWorker1.CancellationPending || e.Cancelled)
            {
                // A cancelled lookup restarts only if this page is still shown; by now the worker
                // is no longer busy, so OnVisible can start a new run.
                if (controller.IsCurrentPage(this))
                {
                    OnVisible();
                }
                return;
            }

            // A failed lookup leaves Next disabled, as set in OnVisible, and the server's own
            // error text is shown only when an info object came back.
            if (webFwInfo == null || webFwInfo.ErrorMessage != null || e.Result != null)
            {
                Trace.WriteLine("Unable to retrieve firmware info from Fenlario server");
                labelUpdateAdvise.Visible = false;
                labelFirmwareStatus.Text = "Unable to retrieve firmware info from Fenlario server";
                if (webFwInfo != null)
                {
                    Trace.WriteLine("Error: " + webFwInfo.ErrorMessage);
                    MessageBox.Show(controller.ContainerForm, webFwInfo.ErrorMessage,
                        Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            else
            {
                warningMessageOnNext = null;

                // Example: installed 1.2.0 with an announcement minimum of 1.3.0 compares below
                // zero, so no update is offered and Next stays off.
                if (currentFwVersion != null && webFwInfo.MinimumFirmwareForAnnouncement != null &&
                    currentFwVersion.CompareTo(webFwInfo.MinimumFirmwareForAnnouncement) < 0)
                {
                    labelFirmwareStatus.Text = "There are no firmware updates for your device.";
                    controller.NextButtonEnabled = false;
                }
                else if (webFwInfo.LatestVersion.Major == 0 && webFwInfo.LatestVersion.Minor == 0 && webFwInfo.LatestVersion.Build == 0)
                {
                    labelFirmwareStatus.Text = "Firmware for your product is not yet published";
                    controller.NextButtonEnabled = true;
                }
                else
                {
                    panelInner.Visible = true;
                    labelFirmwareStatus.Text = "Latest firmware version available on Fenlario server:";

                    newFwVersion = webFwInfo.LatestVersion;
                    labelFirmwareVersion.Text = webFwInfo.LatestVersion.ToString();
                    labelReleaseDate.Text = webFwInfo.ReleaseDate;
                    linkLabelReleaseNote.Visible = webFwInfo.ReleaseNotesUrl != null;


                    // If the app is older than the server's minimum, the user is warned and the
                    // whole application exits instead of only this page.
                    if (!model.IsSDKInvoked)
                    {
                        if (webFwInfo.MinimumFirmwareUpdaterAppVersion != null &&
                            Assembly.GetExecutingAssembly().GetName().Version.CompareTo(webFwInfo.MinimumFirmwareUpdaterAppVersion) < 0)
                        {
                            MessageBox.Show(controller.ContainerForm,
                                "You need to update your Fenlario Direct to version " + webFwInfo.MinimumFirmwareUpdaterAppVersion
                                + "\nor later in order to update firmware in your device.", Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            controller.ExitApplication();
                            return;
                        }
                    }

                    // Current firmware gets a Yes/No warning on Next; older firmware starts the
                    // download at once without a click.
                    if (currentFwVersion != null)
                    {
                        if (currentFwVersion.CompareTo(webFwInfo.LatestVersion) >= 0)
                        {
                            labelUpdateAdvise.Text = "Your device firmware is up-to-date. You should not upgrade.";
                            warningMessageOnNext = "Your device firmware is up-to-date.\nDo you want to continue anyway?";
                        }
                        else
                        {
                            labelUpdateAdvise.Text = "Your device firmware is not up-to-date.";
                            buttonDownloadOrAbort_Click(this, new EventArgs());
                        }
                    }
                    else
                    {
                        // With no installed version to compare, as for recovery and over-the-air
                        // devices, no advice is shown and the user starts the download.
                        labelUpdateAdvise.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Only an absolute http or https address is handed to the shell to open; anything else, or
        /// any failure while opening, ends in a warning box.
        /// </summary>
        private void linkLabelReleaseNote_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                Uri releaseNotesUrl = webFwInfo.ReleaseNotesUrl;
                if (releaseNotesUrl.IsAbsoluteUri &&
                    (releaseNotesUrl.Scheme == Uri.UriSchemeHttp || releaseNotesUrl.Scheme == Uri.UriSchemeHttps))
                {
                    Process.Start(releaseNotesUrl.AbsoluteUri);
                }
                else
                {
                    MessageBox.Show(controller.ContainerForm, "Invalid release notes URL",
                        Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(controller.ContainerForm, ex.Message,
                    Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Designer-managed controls; the code above reads and changes them at run time.
        /// </summary>
        private IContainer components;
        private Panel panel1;
        private Label labelFirmwareStatus;
        private LinkLabel linkLabelReleaseNote;
        private Label labelDownloadStatus;
        private Button buttonDownloadOrAbort;
        private ProgressBar progressBar1;
        private Label labelFirmwareVersion;
        private Label label1;
        private Label labelReleaseDate;
        private Label label3;
        private BackgroundWorker backgroundWorker1;
        private Label labelCurrentFirmwareVersion;
        private Label label10;
        private Panel panelInner;
        private Label labelUpdateAdvise;
        private Label labelBottomStatusLine;

        /// <summary>
        /// Releases the designer's component container along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the control tree. panelInner starts hidden until a published version is found,
        /// and the worker allows cancellation, which the CancelAsync calls above need to avoid an
        /// InvalidOperationException.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.panelInner = new System.Windows.Forms.Panel();
            this.labelBottomStatusLine = new System.Windows.Forms.Label();
            this.labelUpdateAdvise = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.linkLabelReleaseNote = new System.Windows.Forms.LinkLabel();
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.labelReleaseDate = new System.Windows.Forms.Label();
            this.buttonDownloadOrAbort = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.labelDownloadStatus = new System.Windows.Forms.Label();
            this.labelFirmwareVersion = new System.Windows.Forms.Label();
            this.labelCurrentFirmwareVersion = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.labelFirmwareStatus = new System.Windows.Forms.Label();
            this.backgroundWorker1 = new System.ComponentModel.BackgroundWorker();
            this.panel1.SuspendLayout();
            this.panelInner.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.Controls.Add(this.panelInner);
            this.panel1.Controls.Add(this.labelCurrentFirmwareVersion);
            this.panel1.Controls.Add(this.label10);
            this.panel1.Controls.Add(this.labelFirmwareStatus);
            this.panel1.Location = new System.Drawing.Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(463, 302);
            this.panel1.TabIndex = 0;
            // 
            // panelInner
            // 
            this.panelInner.Controls.Add(this.labelBottomStatusLine);
            this.panelInner.Controls.Add(this.labelUpdateAdvise);
            this.panelInner.Controls.Add(this.label1);
            this.panelInner.Controls.Add(this.linkLabelReleaseNote);
            this.panelInner.Controls.Add(this.progressBar1);
            this.panelInner.Controls.Add(this.labelReleaseDate);
            this.panelInner.Controls.Add(this.buttonDownloadOrAbort);
            this.panelInner.Controls.Add(this.label3);
            this.panelInner.Controls.Add(this.labelDownloadStatus);
            this.panelInner.Controls.Add(this.labelFirmwareVersion);
            this.panelInner.Location = new System.Drawing.Point(3, 49);
            this.panelInner.Name = "panelInner";
            this.panelInner.Size = new System.Drawing.Size(457, 250);
            this.panelInner.TabIndex = 14;
            this.panelInner.Visible = false;
            // 
            // labelBottomStatusLine
            // 
            this.labelBottomStatusLine.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelBottomStatusLine.AutoSize = true;
            this.labelBottomStatusLine.Location = new System.Drawing.Point(3, 228);
            this.labelBottomStatusLine.Name = "labelBottomStatusLine";
            this.labelBottomStatusLine.Size = new System.Drawing.Size(120, 13);
            this.labelBottomStatusLine.TabIndex = 11;
            this.labelBottomStatusLine.Text = "Click Next to continue...";
            this.labelBottomStatusLine.Visible = false;
            // 
            // labelUpdateAdvise
            // 
            this.labelUpdateAdvise.Location = new System.Drawing.Point(3, 62);
            this.labelUpdateAdvise.Name = "labelUpdateAdvise";
            this.labelUpdateAdvise.Size = new System.Drawing.Size(445, 27);
            this.labelUpdateAdvise.TabIndex = 10;
            this.labelUpdateAdvise.Text = "Your device firmware is up to date";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(2, 7);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(45, 13);
            this.label1.TabIndex = 6;
            this.label1.Text = "Version:";
            // 
            // linkLabelReleaseNote
            // 
            this.linkLabelReleaseNote.AutoSize = true;
            this.linkLabelReleaseNote.Location = new System.Drawing.Point(342, 7);
            this.linkLabelReleaseNote.Name = "linkLabelReleaseNote";
            this.linkLabelReleaseNote.Size = new System.Drawing.Size(96, 13);
            this.linkLabelReleaseNote.TabIndex = 1;
            this.linkLabelReleaseNote.TabStop = true;
            this.linkLabelReleaseNote.Text = "View release notes";
            this.linkLabelReleaseNote.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelReleaseNote_LinkClicked);
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(5, 126);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(362, 23);
            this.progressBar1.TabIndex = 4;
            // 
            // labelReleaseDate
            // 
            this.labelReleaseDate.Location = new System.Drawing.Point(161, 32);
            this.labelReleaseDate.Name = "labelReleaseDate";
            this.labelReleaseDate.Size = new System.Drawing.Size(101, 15);
            this.labelReleaseDate.TabIndex = 9;
            // 
            // buttonDownloadOrAbort
            // 
            this.buttonDownloadOrAbort.Location = new System.Drawing.Point(373, 126);
            this.buttonDownloadOrAbort.Name = "buttonDownloadOrAbort";
            this.buttonDownloadOrAbort.Size = new System.Drawing.Size(75, 23);
            this.buttonDownloadOrAbort.TabIndex = 5;
            this.buttonDownloadOrAbort.Text = "Download";
            this.buttonDownloadOrAbort.UseVisualStyleBackColor = true;
            this.buttonDownloadOrAbort.Click += new System.EventHandler(this.buttonDownloadOrAbort_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(3, 32);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(150, 13);
            this.label3.TabIndex = 8;
            this.label3.Text = "Release date (YYYY-MM-DD):";
            // 
            // labelDownloadStatus
            // 
            this.labelDownloadStatus.AutoSize = true;
            this.labelDownloadStatus.Location = new System.Drawing.Point(4, 106);
            this.labelDownloadStatus.Name = "labelDownloadStatus";
            this.labelDownloadStatus.Size = new System.Drawing.Size(312, 13);
            this.labelDownloadStatus.TabIndex = 3;
            this.labelDownloadStatus.Text = "Click Download button to download the firmware file from Fenlario...";
            // 
            // labelFirmwareVersion
            // 
            this.labelFirmwareVersion.Location = new System.Drawing.Point(53, 7);
            this.labelFirmwareVersion.Name = "labelFirmwareVersion";
            this.labelFirmwareVersion.Size = new System.Drawing.Size(116, 15);
            this.labelFirmwareVersion.TabIndex = 7;
            // 
            // labelCurrentFirmwareVersion
            // 
            this.labelCurrentFirmwareVersion.Location = new System.Drawing.Point(134, 7);
            this.labelCurrentFirmwareVersion.Name = "labelCurrentFirmwareVersion";
            this.labelCurrentFirmwareVersion.Size = new System.Drawing.Size(307, 15);
            this.labelCurrentFirmwareVersion.TabIndex = 13;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(5, 8);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(123, 13);
            this.label10.TabIndex = 12;
            this.label10.Text = "Current firmware version:";
            // 
            // labelFirmwareStatus
            // 
            this.labelFirmwareStatus.AutoSize = true;
            this.labelFirmwareStatus.Location = new System.Drawing.Point(5, 33);
            this.labelFirmwareStatus.Name = "labelFirmwareStatus";
            this.labelFirmwareStatus.Size = new System.Drawing.Size(239, 13);
            this.labelFirmwareStatus.TabIndex = 0;
            this.labelFirmwareStatus.Text = "Latest firmware version available on Fenlario server:";
            // 
            // backgroundWorker1
            // 
            this.backgroundWorker1.WorkerSupportsCancellation = true;
            this.backgroundWorker1.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            // 
            // CheckForUpdatesPage
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(487, 326);
            this.Controls.Add(this.panel1);
            this.Name = "CheckForUpdatesPage";
            this.Text = "CheckForUpdatesPage";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panelInner.ResumeLayout(false);
            this.panelInner.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
