/*
 * Lets the user pick a firmware file as one page of the update wizard, checks that file against
 * the device the model holds, and enables the wizard's Next button only while the check has
 * passed. OnVisible resets the labels and reads the current version from whichever device is
 * present (update, recovery or over-the-air). It may also pick and check a configured recovery
 * file without showing messages. buttonBrowse_Click passes the chosen path to IsValidFirmwareFile,
 * which asks the model to build an update engine for it and applies precondition and downgrade
 * rules. The isValidFwFile flag and the two version fields carry results between these handlers;
 * OnBack clears them, and OnNext checks preconditions and the minimum updater version once more
 * before the wizard moves on.
 */
using System;
using System.Windows.Forms;
using System.IO;
using FirmwareUpdateApi;
using BluecorePsKeyApi;

namespace FenteVel
{
    /// <summary>
    /// A wizard page for selecting a firmware file.
    /// </summary>
    public partial class FirmwareFileSelectionPage : Form, IWizardPage
    {
        /// <summary>
        /// Shared update state. FirmwareFilename and FirmwareUpdateApi are written here and by
        /// CreateFirmwareUpdateEngine, and are read by later wizard pages.
        /// </summary>
        private readonly Model model;
        private readonly IWizardController controller;
        /// <summary>
        /// newVersion comes from the selected file and currentVersion from the device. The browse
        /// handler compares them to warn about a downgrade or the same version. If either is null,
        /// those warnings are skipped.
        /// </summary>
        private Version newVersion, currentVersion;
        /// <summary>
        /// Result of the last validation. It survives leaving the page, so a valid file stays
        /// selected on return. Only OnBack, a failed validation or an updater that is too old in
        /// OnNext set it back to false.
        /// </summary>
        private bool isValidFwFile;
        /// <summary>
        /// Set again on each OnVisible. It is true only when the model has neither an update device
        /// nor a recovery device but has an over-the-air device.
        /// </summary>
        private bool isOtaUpdate;

        /// <summary>
        /// Initializes a new instance of the firmware file selection page.
        /// </summary>
        /// <param name="model">The model holding the state of the update.</param>
        /// <param name="controller">The wizard controller hosting this page.</param>
        public FirmwareFileSelectionPage(Model model, IWizardController controller)
        {
            this.model = model;
            this.controller = controller;

            InitializeComponent();
        }

        /// <summary>
        /// Gets the main panel containing the GUI elements on this page.
        /// </summary>
        public Panel MainPanel
        {
            // Exposes panel1, which holds every control on this page, to the wizard controller.
            get { return panel1; }
        }

        /// <summary>
        /// Invoked when this page becomes visible.
        /// </summary>
        public void OnVisible()
        {
            this.isOtaUpdate = false;

            // Reset current status.
            this.labelCurrentFirmwareVersionValue.Text = "Not available";

            // A previous choice is kept only if it validated and its path is still shown.
            // Otherwise the new-version labels are hidden and the path is cleared; OnBack relies
            // on this to reset the page.
            if (!this.isValidFwFile || string.IsNullOrEmpty(textBoxFirmwareFile.Text))
            {
                this.labelNewFirmwareVersion.Visible = false;
                this.labelNewFirmwareVersionValue.Visible = false;
                this.textBoxFirmwareFile.Text = string.Empty;
            }

            // Only one source of the current version is used, in this order: update device, then
            // recovery device, then over-the-air device.
            FwuDevice fwuDev = this.model.DeviceToUpdate;     // Can be null if this is a recovery device.
            if (fwuDev != null)
            {
                // The version is shown with ToString(3) below, and that call throws if the version
                // has fewer than three components.
                this.currentVersion = Helpers.GetVersionWithThreeComponents(fwuDev.FirmwareVersion);

                try
                {
                    this.labelCurrentFirmwareVersionValue.Text =
                        string.Format("{0}  {1}",
                            this.currentVersion.ToString(3),
                            fwuDev.GetValueAndServicePackString(fwuDev.PrimaryGnpAddress));
                }
                catch (Exception)
                {
                    this.labelCurrentFirmwareVersionValue.Text = this.currentVersion.ToString(3);
                };
            }
            else if (this.model.DeviceToRecover != null)
            {
                System.Diagnostics.Trace.WriteLine("Recovery FW filename: " + Properties.Settings.Default.RecoveryFirmwareFilename);
                System.Diagnostics.Trace.WriteLine("Recovery PID: " + Properties.Settings.Default.RecoveryProductId);

                // A recovery file is chosen automatically only if no file is shown yet, the device
                // in update mode reports the configured recovery product ID, and a recovery
                // filename is configured. It is checked without messages so that opening the page
                // never pops up a dialog.
                if (String.IsNullOrEmpty(this.textBoxFirmwareFile.Text) && this.model.FirmwareUpdateModeUsbProductId == Properties.Settings.Default.RecoveryProductId 
                    && !String.IsNullOrEmpty(Properties.Settings.Default.RecoveryFirmwareFilename))
                {
                    this.isValidFwFile = this.IsValidFirmwareFile(Properties.Settings.Default.RecoveryFirmwareFilename, /* showMessage: */false);
                    if (this.isValidFwFile == true)
                    {
                        this.textBoxFirmwareFile.Text = Properties.Settings.Default.RecoveryFirmwareFilename;
                        // The model gets the filename only after the file passed validation.
                        this.model.FirmwareFilename = Properties.Settings.Default.RecoveryFirmwareFilename;
                    }
                }
            }
            else
            {
                var deviceToOtaUpdate = this.model.DeviceToOtaUpdate;
                if (deviceToOtaUpdate != null)
                {
                    try
                    {
                        // new Version throws on text it cannot parse, for example "1.2a". The
                        // exception is swallowed, so currentVersion keeps whatever value it had
                        // before, while the label still shows the raw string.
                        this.currentVersion = new Version(deviceToOtaUpdate.FirmwareVersion);
                    }
                    catch (Exception) {};
                    this.labelCurrentFirmwareVersionValue.Text = deviceToOtaUpdate.FirmwareVersion;
                    this.isOtaUpdate = true;
                }
            }

            // The hint to press Next is shown only for a valid file whose build vector, if it has
            // one, has neither region- nor language-specific firmware files.
            this.labelBottomStatus.Visible = isValidFwFile && (this.model.FirmwareUpdateApi.BuildVectorInfo == null || (!this.model.FirmwareUpdateApi.BuildVectorInfo.HasRegionSpecificFirmwareFiles && !this.model.FirmwareUpdateApi.BuildVectorInfo.HasLanguageSpecificFirmwareFiles));
            // Next is enabled exactly when the flag is set, both here and after browsing.
            this.controller.NextButtonEnabled = this.isValidFwFile;
        }

        /// <summary>
        /// Invoked when the user clicks the Back button.
        /// </summary>
        /// <returns>True if the program can continue.</returns>
        public bool OnBack()
        {
            // Clearing the flag makes the next OnVisible empty the path box and hide the
            // new-version labels.
            isValidFwFile = false;
            this.model.FirmwareFilename = null;
            return true;
        }

        /// <summary>
        /// Invoked when the user clicks the Next button.
        /// </summary>
        /// <returns>True if the program can continue.</returns>
        public bool OnNext()
        {
            // Without a validated file the wizard does not advance.
            if (!this.isValidFwFile)
            {
                return false;
            }

            if (this.model.FirmwareUpdateApi != null)
            {
                // The file passes if the precondition is Success, or if it is
                // NoAttachedHeadsetValid and the model allows no headset. Any other status shows
                // its English text and blocks the step.
                if (this.model.FirmwareUpdateApi.PreconditionStatus != FirmwareUpdateApi.PreconditionStatusCode.Success &&
                    !(this.model.FirmwareUpdateApi.PreconditionStatus == FirmwareUpdateApi.PreconditionStatusCode.NoAttachedHeadsetValid && this.model.AllowNoHeadset))
                {
                    MessageBox.Show(this.controller.ContainerForm,
                                    FirmwareUpdateApi.Utilities.GetEnglishPreconditionText(this.model.FirmwareUpdateApi.PreconditionStatus),
                                    Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    return false;
                }

                // The minimum-updater-version check is skipped when the SDK invoked the program.
                if (!this.model.IsSDKInvoked)
                { 
                    // check for minimum Firmware Updater version specified in the Firmware and DFU files
                    if (this.model.FirmwareUpdateApi.BuildVectorInfo != null && this.model.FirmwareUpdateApi.BuildVectorInfo.MinFirmwareUpdaterVersion != null)
                    {
                        // This local shadows the field: it is the running assembly's version, not
                        // the device's firmware version.
                        var currentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                        if (currentVersion.CompareTo(this.model.FirmwareUpdateApi.BuildVectorInfo.MinFirmwareUpdaterVersion) < 0)
                        {
                            string msg = string.Format("You need to upgrade your Fenlario Firmware Updater\nto version {0} or later in order to load this\nfirmware file.", this.model.FirmwareUpdateApi.BuildVectorInfo.MinFirmwareUpdaterVersion);
                            MessageBox.Show(this.controller.ContainerForm, msg, Properties.Resources.AppMessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            // The flag stays false until another file validates, so this call
                            // returns false and the user has to browse again.
                            this.isValidFwFile = false;
                        }
                    }
                }
            }
            // If no update engine exists, the flag is returned unchanged.
            return this.isValidFwFile;
        }

        /// <summary>
        /// Invoked when the user clicks the Cancel button.
        /// </summary>
        /// <returns>True if the program can continue.</returns>
        public bool OnCancel()
        {
            // Cancelling is never refused by this page.
            return true;
        }
        
        /// <summary>
        /// Invoked when the user clicks the Browse button.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">Event agruments.</param>
        private void buttonBrowse_Click(object sender, EventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            // The dialog rejects names of files that do not exist, so validation always gets an
            // existing path.
            openFileDialog.CheckFileExists = true;
            openFileDialog.Title = "Open Firmware File";
            openFileDialog.Filter = this.GetFirmwareFileExtensionFilter();
            // Only recovery starts browsing in the model's firmware download folder; otherwise the
            // dialog's default folder is used.
            if (this.model.DeviceToRecover != null)
            {
                openFileDialog.InitialDirectory = this.model.FirmwareDownloadFolder;
            }

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Checked with message boxes enabled, so the user learns why a file was rejected.
                this.isValidFwFile = this.IsValidFirmwareFile(openFileDialog.FileName, /* showMessage: */ true);
                if (this.isValidFwFile == true)
                {
                    this.textBoxFirmwareFile.Text = openFileDialog.FileName;
                    this.model.FirmwareFilename = openFileDialog.FileName;

                    // Check for possible version mismatch.
                    if (this.currentVersion != null && this.newVersion != null)
                    {
                        int versionCompareResult = this.newVersion.CompareTo(this.currentVersion);

                        if (versionCompareResult < 0)       // Downgrade.
                        {
                            // The resource texts use '|' to mark line breaks.
                            MessageBox.Show(Properties.Resources.FirmwareDowngradeWarning.Replace('|', '\n'),
                                            Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                        else if (versionCompareResult == 0)     // Same version.
                        {
                            MessageBox.Show(Properties.Resources.SameFirmwareVersion.Replace('|', '\n'),
                                            Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        }
                    }
                }
            }

            // The dialog is disposed only after its FileName has been read.
            openFileDialog.Dispose();

            // Uses the same visibility rule for the hint as OnVisible.
            this.labelBottomStatus.Visible = isValidFwFile && (this.model.FirmwareUpdateApi.BuildVectorInfo == null || (!this.model.FirmwareUpdateApi.BuildVectorInfo.HasRegionSpecificFirmwareFiles && !this.model.FirmwareUpdateApi.BuildVectorInfo.HasLanguageSpecificFirmwareFiles));
            this.controller.NextButtonEnabled = this.isValidFwFile;
        }

        /// <summary>
        /// Checks if a firmware file is valid for a specific device.  If the file is not valid, and showMessageBox is true
        /// then this function can display a message.  This can be used to validate a file without displaying messages to the user.
        /// </summary>
        /// <param name="firmwareFile">Full pathname of the firmware file.</param>
        /// <param name="showMessageBox">True if this function should display a message box to inform the user 
        ///                              if the file is not valid.</param>
        /// <returns>True if the firmware file is valid for this device.</returns>
        private bool IsValidFirmwareFile(string firmwareFile, bool showMessageBox)
        {
            // Stays false unless an update engine was created for the file.
            bool ret = false;
            // Stays true unless the helper is asked below and refuses.
            bool allowDowngrade = true;

            this.model.CreateFirmwareUpdateEngine(firmwareFile);

            // If model.firmwareUpdateApi is not null the file is valid for this device.
            if (this.model.FirmwareUpdateApi != null)
            {
                // Check for possible precondition failures manually since the SetFile() option of the
                // FirmwareUpdateBusyHelper don't perform the precondition checks for us automatically.
                var precondition = this.model.FirmwareUpdateApi.PreconditionStatus;
                // Precondition failures are handled here because no automatic check is made for
                // this path (see the comment above).
                if (precondition != PreconditionStatusCode.Success)
                {
                    if (showMessageBox == true)
                    {
                        // Only these six statuses reject the file, and only when messages are
                        // enabled. Any other non-success status, or any status at all during
                        // silent validation, falls through and the file is treated as valid.
                        if (precondition == PreconditionStatusCode.WrongFile ||
                            precondition == PreconditionStatusCode.WrongDevice ||
                            precondition == PreconditionStatusCode.WrongRegion ||
                            precondition == PreconditionStatusCode.WrongLanguage ||
                            precondition == PreconditionStatusCode.NoAttachedDevice ||
                            precondition == PreconditionStatusCode.InvalidFile)
                        {
                            MessageBox.Show(this.controller.ContainerForm,
                                            FirmwareUpdateApi.Utilities.GetEnglishPreconditionText(precondition),
                                            Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                            // The engine is released before rejecting, so the model does not keep
                            // an engine for a refused file.
                            this.model.DisposeFirmwareUpdateEngine();
                            return false;
                        }
                    }

                    // Also note that we end up here if we have mismatching regions although we currently
                    // got a valid device set.  This is intentional.
                }

                ret = true;
                // The file's version may be null. In that case no downgrade check runs and the
                // labels are left as they are, but the file still counts as valid.
                this.newVersion = this.model.FirmwareUpdateApi.FirmwareFileVersion;
                if (this.newVersion != null && this.model.DeviceToUpdate != null)
                {
                    FwuDevice primaryFwuDevice = this.model.DeviceToUpdate;
                    // The device version is read again here, so the browse handler compares
                    // against the device's value at the moment the file was chosen.
                    this.currentVersion = Helpers.GetVersionWithThreeComponents(primaryFwuDevice.FirmwareVersion);

                    // The helper is asked about a downgrade only when the file is older than the
                    // device firmware and the device supports the GN protocol.
                    if (this.newVersion < this.currentVersion && primaryFwuDevice != null && primaryFwuDevice.HasGnProtocolSupport)
                    {
                        allowDowngrade = Helpers.IsFirmwareDowngradeAllowed(primaryFwuDevice, this.newVersion);
                    }

                    // Rejected only if version checks are on, a downgrade is disallowed and the
                    // file is older. Example: device 1.5.0, file 1.4.2, helper refuses, so the
                    // message is shown and false is returned.
                    if (this.model.NoVersionCheck == false && allowDowngrade == false && this.currentVersion != null && this.newVersion.CompareTo(this.currentVersion) < 0)
                    {
                        MessageBox.Show(this.controller.ContainerForm,
                                        Properties.Resources.VersionDowngradeNotAllowed,
                                        Properties.Resources.MessageBoxTitle);
                        ret = false;
                    }
                    else
                    {
                        // Extended version information from the build vector is added only when
                        // its main version matches the file's version.
                        if (this.model.FirmwareUpdateApi.BuildVectorInfo != null && this.model.FirmwareUpdateApi.BuildVectorInfo.MainVersion.Equals(this.newVersion))
                        {
                            this.labelNewFirmwareVersionValue.Text = string.Format("{0}  {1}", 
                                this.model.FirmwareUpdateApi.BuildVectorInfo.MainVersion.ToString(3), 
                                this.model.FirmwareUpdateApi.BuildVectorInfo.ExtendedVersionInfo);
                        }
                        else
                        {
                            this.labelNewFirmwareVersionValue.Text = this.newVersion.ToString(3);
                        }
                        this.labelNewFirmwareVersion.Visible = true;
                        this.labelNewFirmwareVersionValue.Visible = true;
                    }
                }
            }
            else
            {
                // In over-the-air mode, a missing engine is reported as "no attached device" and
                // the file is refused.
                if (isOtaUpdate == true)
                {
                    MessageBox.Show(this.controller.ContainerForm,
                    FirmwareUpdateApi.Utilities.GetEnglishPreconditionText(PreconditionStatusCode.NoAttachedDevice),
                    Properties.Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop);
                    this.model.DisposeFirmwareUpdateEngine();
                    return false;
                }

                // Otherwise the page and the model forget the file, and the method returns false.
                this.textBoxFirmwareFile.Text = string.Empty;

                this.labelNewFirmwareVersion.Visible = false;
                this.labelNewFirmwareVersionValue.Visible = false;
                this.labelNewFirmwareVersionValue.Text = string.Empty;
                this.model.FirmwareFilename = null;
            }

            return ret;
        }

        /// <summary>
        /// Gets the firmware file extension filter to use for the Open File dialog.
        /// </summary>
        /// <returns>A firmware file extension filter string.</returns>
        private string GetFirmwareFileExtensionFilter()
        {
            // Stays 0 when no device is present, which leaves the zip-first filter unchanged.
            int firmwareProtocolId = 0;
            // Each pair is a description and a pattern separated by '|'. The dialog selects the
            // first pair by default, so the order decides which extension is shown first.
            string filter = String.Format("{0} (*.zip)|*.zip|{1} (*.*)|*.*", 
                Properties.Resources.ZipFiles, 
                Properties.Resources.AllFiles);

            FirmwareUpdateApi.FwuDevice fwuDev = this.model.DeviceToUpdate;
            if (fwuDev != null)            // Device not connected in ROM BOOT Mode.
            {
                // Devices that support a language code or a language-pack region always get the
                // zip-first filter, whatever their protocol.
                if (fwuDev.SupportsLanguageCode || fwuDev.SupportsLanguagePackRegion)
                {
                    return filter;
                }

                firmwareProtocolId = fwuDev.FirmwareUpdateProtocolId;
            }
            else
            {
                FirmwareUpdateApi.RecoverableDevice recoveryDev = this.model.DeviceToRecover;
                if (recoveryDev != null)
                {
                    firmwareProtocolId = recoveryDev.FirmwareUpdateProtocolId;
                }
            }

            // Only protocols 1 and 2 change the filter; any other value keeps zip first.
            switch (firmwareProtocolId)
            {
                case 1: // bluecore
                    {
                        switch (this.model.FirmwareUpdateModeUsbProductId)
                        {
                            // These eleven update-mode product IDs list .dfu first, then .zip.
                            case Constants.SPEAK_410_DFU_USB_PRODUCT_ID:
                            case Constants.SPEAK_510_DFU_USB_PRODUCT_ID:
                            case Constants.LINK_220_DFU_USB_PRODUCT_ID:
                            case Constants.LINK_280_DFU_USB_PRODUCT_ID:
                            case Constants.BIZ_2400_DUO_DFU_USB_PRODUCT_ID:
                            case Constants.SPEAK_450_DFU_USB_PRODUCT_ID:
                            case Constants.EVOLVE_65_DUO_DFU_USB_PRODUCT_ID:
                            case Constants.EVOLVE_65_MONO_DFU_USB_PRODUCT_ID:
                            case Constants.BIZ_2400_II_MONO_DFU_USB_PRODUCT_ID:
                            case Constants.BIZ_2400_II_DUO_DFU_USB_PRODUCT_ID:
                            case Constants.BIZ_2400_MONO_DFU_USB_PRODUCT_ID:
                                {
                                    filter = 
                                        String.Format("{0} (*.dfu)|*.dfu|{1} (*.zip)|*.zip|{2} (*.*)|*.*", 
                                                      Properties.Resources.DfuFiles, 
                                                      Properties.Resources.ZipFiles,
                                                      Properties.Resources.AllFiles);
                                }
                                break;

                            // Other product IDs on protocol 1 keep .zip first but also offer .dfu.
                            default:
                                {
                                    filter = 
                                        String.Format("{0} (*.zip)|*.zip|{1} (*.dfu)|*.dfu|{2} (*.*)|*.*", 
                                                      Properties.Resources.ZipFiles, 
                                                      Properties.Resources.DfuFiles,
                                                      Properties.Resources.AllFiles);
                                }
                                break;
                        }
                    }
                    break;

                // Protocol 2 always lists .dfu first.
                case 2: // xap
                    {
                        filter = 
                            String.Format("{0} (*.dfu)|*.dfu|{1} (*.zip)|*.zip|{2} (*.*)|*.*", 
                                          Properties.Resources.DfuFiles, 
                                          Properties.Resources.ZipFiles,
                                          Properties.Resources.AllFiles);
                    }
                    break;
            }
            return filter;
        }
    }
}
