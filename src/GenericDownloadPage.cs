/*
 * Runs one firmware update through the model's FirmwareUpdateApi as a wizard page, showing
 * progress and, on failure, numbered recovery steps. OnVisible resets the page, reads flags from
 * whichever device the model holds (device to update, OTA device, or device to recover), stores
 * recovery settings, configures the API, checks preconditions, subscribes OnProgressChanged and
 * calls StartUpdate. OnProgressChanged moves itself onto the UI thread and, once the update ends,
 * unsubscribes and either shows the recovery steps or clears the recovery settings. After a
 * successful DFU update it starts a serial-number change whose end is handled by
 * SerialNumberModifierOnProgressChanged, which then re-enables Next.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using FirmwareUpdateApi;
using FenteVel.Properties;

namespace FenteVel
{
    public partial class GenericDownloadPage : Form, IWizardPage
    {
        private readonly Model model;
        private readonly IWizardController controller;
        /// <summary>
        /// Zero means no normal-mode product ID is known; PromptForDeviceRemoval then checks only
        /// for the update-mode device.
        /// </summary>
        private int normalModeUsbProductId = 0;
        /// <summary>
        /// Returned by OnCancel; it stays false while an update is running and becomes true once
        /// the start fails or the update ends.
        /// </summary>
        private bool allowCancel;
        /// <summary>
        /// Set by OnProgressChanged so that OnVisible does not overwrite a status message that
        /// arrived while StartUpdate was still running.
        /// </summary>
        private bool firstProgressStatusReceived;

        /// <summary>
        /// These flags are filled in by OnVisible and read only when the update ends.
        /// </summary>
        private bool promptForDeviceRemovalAfterUpdate = false;
        private bool showWarningAfterOtaUpdate = false;
        private bool deviceIsSelfPowered = false;
        private bool changeSerialNumber = false;
        /// <summary>
        /// Created only after a successful DFU update and kept so the completion handler can
        /// unsubscribe from it.
        /// </summary>
        private CsrSerialNumberModifier snModifier;

        public GenericDownloadPage(Model model, IWizardController controller)
        {
            this.model = model;
            this.controller = controller;

            InitializeComponent();
        }

        /// <summary>
        /// Gives the wizard host the panel that holds all of this page's controls.
        /// </summary>
        public Panel MainPanel
        {
            get
            {
                return panel1;
            }
        }

        public void OnVisible()
        {
            // Every field is reset on each showing, so flags left over from an earlier device
            // cannot leak into this run.
            this.labelProgress.Text = "";
            this.progressBar1.Value = 0;
            this.controller.NextButtonEnabled = false;
            this.controller.BackButtonEnabled = false;
            this.allowCancel = false;
            this.pictureBoxWarning.Visible = false;
            this.labelWarning.Visible = false;

            this.promptForDeviceRemovalAfterUpdate = false;
            this.showWarningAfterOtaUpdate = false;
            this.deviceIsSelfPowered = false;
            this.changeSerialNumber = false;
            this.normalModeUsbProductId = 0;

            FwuDevice device = model.DeviceToUpdate;
            OtaDeviceInfo otaDevice = model.DeviceToOtaUpdate;

            // The device to update takes precedence, then the OTA device, then the device to
            // recover; the recovery path leaves normalModeUsbProductId at 0.
            if (device != null)
            {
                this.promptForDeviceRemovalAfterUpdate = device.MustBePowerCycledAfterFirmwareUpdate;
                this.deviceIsSelfPowered = device.IsSelfPowered;
                this.normalModeUsbProductId = device.NormalModeProductId;
                // Only the DFU protocol leads to the serial-number change after a successful
                // update.
                this.changeSerialNumber = device.FirmwareUpdateProtocolId == FirmwareUpdateProtocolId.Dfu;
            }
            else if (otaDevice != null)
            {
                this.showWarningAfterOtaUpdate = true;
            }
            else
            {
                RecoverableDevice deviceToRecover = model.DeviceToRecover;
                if (deviceToRecover != null)
                {
                    this.promptForDeviceRemovalAfterUpdate = deviceToRecover.MustBePowerCycledAfterFirmwareUpdate;
                    this.deviceIsSelfPowered = deviceToRecover.IsSelfPowered;
                    this.changeSerialNumber = deviceToRecover.FirmwareUpdateProtocolId == FirmwareUpdateProtocolId.Dfu;
                }
            }

            // Written before the update starts and cleared only on success, so after a failed or
            // interrupted update the file name and update-mode PID stay stored.
            Settings.Default.RecoveryFirmwareFilename = model.FirmwareFilename;
            Settings.Default.RecoveryProductId = model.FirmwareUpdateModeUsbProductId;
            Settings.Default.Save();
            
            this.model.FirmwareUpdateApi.AllowNoDockedHeadset = this.model.AllowNoHeadset;
            this.model.FirmwareUpdateApi.CreateLogFile = this.model.EnableLogging;
            // False makes the API update every subtarget even when it already matches the file.
            this.model.FirmwareUpdateApi.SkipSubtargetUpdateIfUpToDate = false;
            
            // An Unknown region or language code leaves the API's own setting unchanged.
            if(model.LanguagePackRegion != FirmwareUpdateApi.Region.Unknown)
            {
                System.Diagnostics.Trace.WriteLine("Setting LanguagePackRegion to: " + this.model.LanguagePackRegion);
                this.model.FirmwareUpdateApi.LanguagePackRegion = this.model.LanguagePackRegion;
            }
            
            if(model.LanguageCode != LanguageCode.Unknown)
            {
                System.Diagnostics.Trace.WriteLine("Setting LanguageCode to: " + this.model.LanguageCode);
                this.model.FirmwareUpdateApi.LanguageCode = this.model.LanguageCode;
            }

            PreconditionStatusCode preconditionStatus = this.model.FirmwareUpdateApi.PreconditionStatus;

            // The update proceeds on Ok, or on RequiredSubTargets when AllowNoHeadset is set; any
            // other status, such as RequiredSubTargets with AllowNoHeadset false, stops here.
            if (preconditionStatus != PreconditionStatusCode.Ok &&
                !(preconditionStatus == PreconditionStatusCode.RequiredSubTargets &&
                  this.model.AllowNoHeadset))
            {
                this.labelStatus.Text = "Unable to start update";

                MessageBox.Show(
                    controller.ContainerForm,
                    Utilities.GetEnglishPreconditionText(preconditionStatus),
                    Resources.MessageBoxTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);

                // Cancel and Next are released so the user can leave a page whose update never
                // started.
                this.allowCancel = true;
                this.controller.NextButtonEnabled = true;
                return;
            }

            // Subscribed before StartUpdate so that progress reported during the start is not
            // lost.
            this.model.FirmwareUpdateApi.ProgressChanged += OnProgressChanged;

            System.Diagnostics.Trace.WriteLine("Starting the firmware update");
            System.Diagnostics.Trace.WriteLine("Firmware file: " + this.model.FirmwareFilename);
            if(this.model.FirmwareUpdateApi.DeviceFirmwareVersion != null)
            {
                System.Diagnostics.Trace.WriteLine("Current firmware version: " + this.model.FirmwareUpdateApi.DeviceFirmwareVersion);
            }
            System.Diagnostics.Trace.WriteLine("New firmware version: " + this.model.FirmwareUpdateApi.FirmwareFileVersion);
            // X04 prints the PID as four upper-case hex digits, so 4660 appears as 0x1234.
            System.Diagnostics.Trace.WriteLine(string.Format("Firmware update mode PID: 0x{0:X04}",this.model.FirmwareUpdateModeUsbProductId));
            this.firstProgressStatusReceived = false;
            if (this.model.FirmwareUpdateApi.StartUpdate())
            {
                // If a progress callback has already set a message, that message is kept.
                if (!this.firstProgressStatusReceived)
                {
                    this.labelStatus.Text = "Download started";
                }
                this.labelWarning.Text = "Download in progress - DO NOT INTERRUPT";
                // The timer toggles the warning icon and text, which OnVisible hid, so they blink
                // every 800 ms until the update ends.
                this.timerAnimation.Start();
            }
            else
            {
                System.Diagnostics.Trace.WriteLine("StartUpdate() failed. Precondition: " + this.model.FirmwareUpdateApi.PreconditionStatus);
                this.labelStatus.Text = "Unable to start update";
                // Removing the handler here keeps a later showing of the page from adding a second
                // subscription.
                this.model.FirmwareUpdateApi.ProgressChanged -= this.OnProgressChanged;

                MessageBox.Show(
                    controller.ContainerForm,
                    "Unable to start update\n" +
                    Utilities.GetEnglishPreconditionText(
                        this.model.FirmwareUpdateApi.PreconditionStatus),
                    Resources.MessageBoxTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Error);
               this.allowCancel = true;
               this.controller.NextButtonEnabled = true;
            }
        }

        /// <summary>
        /// The API may call this from another thread; Invoke re-runs the same method with the same
        /// arguments on the UI thread and waits for it.
        /// </summary>
        private void OnProgressChanged(int percentCompleted, FirmwareUpdateProgressStatus status, bool updateEnded, string message)
        {
            if (controller.ContainerForm.InvokeRequired)
            {
                this.controller.ContainerForm.Invoke(new FirmwareUpdateProgressHandler(OnProgressChanged), percentCompleted, status, updateEnded, message);
            }
            else
            {
                System.Diagnostics.Trace.WriteLine(string.Format("Download status: {0}, {1}%, message: {2}",status,percentCompleted,message));

                this.firstProgressStatusReceived = true;
                // percentCompleted must lie within the bar's range, which the designer leaves at
                // the default 0 to 100.
                this.progressBar1.Value = percentCompleted;
                this.labelStatus.Text = message;
                // Called on every callback so the machine does not sleep during a long update.
                Utilities.ResetSystemIdleTimerToPreventSleepMode();

                if(updateEnded)
                {
                    // Stopping the timer before hiding the warning keeps a later tick from showing
                    // it again.
                    this.timerAnimation.Stop();
                    this.model.FirmwareUpdateApi.ProgressChanged -= this.OnProgressChanged;
                    allowCancel = true;
                    this.pictureBoxWarning.Visible = false;
                    this.labelWarning.Visible = false;

                    if (status != FirmwareUpdateProgressStatus.Success)
                    {
                        // Steps are numbered with post-increment and the last uses step as it
                        // stands; for a self-powered device with no other options the steps run 1
                        // Unplug, 2 Power off and on, 3 Plug in, 4 Finish, 5 Run again.
                        int step = 1;

                        System.Text.StringBuilder strBuilder = new StringBuilder("Update failed.");
                        strBuilder.AppendLine();
                        strBuilder.AppendLine();
                        strBuilder.AppendLine("To recover the device follow these steps:");
                        strBuilder.AppendLine();
                        strBuilder.AppendFormat("{0}. Unplug the device from USB.\n", step++);
                        if (this.model.FirmwareUpdateApi.HeadsetMustBeUndockedBeforeRecovery)
                        {
                            strBuilder.AppendFormat("{0}. Undock the headset from the base and keep it undocked during recovery.\n",step++);
                        }
                        if (deviceIsSelfPowered)
                        {
                            strBuilder.AppendFormat("{0}. Power the device off and on.\n", step++);
                        }

                        if ( (model.DeviceToUpdate != null && model.DeviceToUpdate.HasDockableHeadset) ||
                            (this.model.DeviceToRecover != null && this.model.DeviceToRecover.HasDockableHeadset))
                        {
                            strBuilder.AppendFormat("{0}. If applicable, power the dockable headset off and on.\n", step++);
                        }

                        if (this.model.FirmwareUpdateModeUsbProductId == Constants.APACHE_DFU_MODE_PID)
                        {
                            strBuilder.AppendFormat("{0}. Wait until the touchscreen on the base turns white or keeps showing a Fenlario logo.\n", step++);
                        }

                        strBuilder.AppendFormat("{0}. Plug the device into the USB port again.\n", step++);
                        strBuilder.AppendFormat("{0}. Click Finish to exit the Firmware Updater.\n", step++);
                        strBuilder.AppendFormat("{0}. Run the Firmware updater again.\n", step);

                        MessageBox.Show(
                            controller.ContainerForm,
                            strBuilder.ToString(),
                            Resources.MessageBoxTitle,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);

                    }
                    else
                    {
                        // A successful update removes the stored recovery file name and PID.
                        Settings.Default.RecoveryFirmwareFilename = string.Empty;
                        Settings.Default.RecoveryProductId = 0;
                        Settings.Default.Save();
                        if (showWarningAfterOtaUpdate)
                        {
                            this.labelWarning.Text = "The device must be connected and docked in its base, (if it has one). Earbuds must be in the charging case with the lid closed.";
                            this.pictureBoxWarning.Visible = true;
                            this.labelWarning.Visible = true;
                        }
                        // This branch returns before Next is enabled;
                        // SerialNumberModifierOnProgressChanged enables it and always prompts for
                        // removal, whatever promptForDeviceRemovalAfterUpdate says.
                        if(changeSerialNumber)
                        {
                            labelStatus.Text = "Changing device serial number";
                            // Marquee style is used because the modifier reports statuses, not
                            // percentages.
                            this.progressBar1.Style = ProgressBarStyle.Marquee;
                            this.snModifier = new CsrSerialNumberModifier(model);
                            // The handler is attached before AppendFirmwareVersionToSerialNumber
                            // so that no status is missed.
                            this.snModifier.ProgressChanged += SerialNumberModifierOnProgressChanged;
                            this.snModifier.AppendFirmwareVersionToSerialNumber(model.FirmwareUpdateModeUsbProductId);
                            return;
                        }

                        if (this.promptForDeviceRemovalAfterUpdate)
                        {
                            PromptForDeviceRemoval();
                        }
                    }

                    // Reached after a failed update and after a successful one that needs no
                    // serial-number change.
                    this.controller.NextButtonEnabled = true;
                }
            }
        }

        /// <summary>
        /// Only the listed end statuses finish the change, and failed and completed ones lead to
        /// the same UI steps; any other status is logged and otherwise ignored.
        /// </summary>
        private void SerialNumberModifierOnProgressChanged(CsrSerialNumberModifier.ProgressStatus status)
        {
            System.Diagnostics.Trace.WriteLine("SerialNumberModifierOnProgressChanged status: " + status);
            bool modifyingProcessCompleted = false;
            switch (status)
            {
                case CsrSerialNumberModifier.ProgressStatus.NormalModeDeviceDetectionTimeout:
                case CsrSerialNumberModifier.ProgressStatus.DeviceAlreadyInDfuMode:
                case CsrSerialNumberModifier.ProgressStatus.EnterDfuModeFailed:
                case CsrSerialNumberModifier.ProgressStatus.DfuModeDeviceDetectionTimeout:
                case CsrSerialNumberModifier.ProgressStatus.Failed:
                    modifyingProcessCompleted = true;
                    break;
                case CsrSerialNumberModifier.ProgressStatus.Completed:
                    modifyingProcessCompleted = true;
                    break;
            }

            if (modifyingProcessCompleted)
            {
                // Unsubscribing first ensures the completion steps run once even if the modifier
                // keeps reporting.
                this.snModifier.ProgressChanged -= SerialNumberModifierOnProgressChanged;

                // Invoke runs the UI work on the form's thread and blocks this caller until it
                // finishes.
                this.controller.ContainerForm.Invoke(new MethodInvoker(
                    () =>
                    {
                        // The style returns to Blocks so that setting Value to 100 shows a full
                        // bar instead of the marquee.
                        this.progressBar1.Style = ProgressBarStyle.Blocks;
                        this.progressBar1.Value = 100;
                        labelStatus.Text = "Update completed";

                        PromptForDeviceRemoval();
                        
                        this.controller.NextButtonEnabled = true;
                    })
                );
            }
        }

        /// <summary>
        /// Next always leaves the page; it is enabled only when the update has ended or failed to
        /// start.
        /// </summary>
        public bool OnNext()
        {
            return true;
        }

        /// <summary>
        /// Going back is never allowed from this page.
        /// </summary>
        public bool OnBack()
        {
            return false;
        }

        public bool OnCancel()
        {
            return allowCancel;
        }

        /// <summary>
        /// Shows the message again and again until neither the update-mode device nor, when its PID
        /// is known, the normal-mode device is found on USB, blocking the UI thread meanwhile.
        /// </summary>
        private void PromptForDeviceRemoval()
        {
            string msg;
            // A self-powered device must also be powered off, since unplugging USB alone may not
            // cut its power.
            if( deviceIsSelfPowered)
            {
                msg = "Please power off the device and unplug it\nfrom the computer to finalize the update.";
            }
            else
            {
                msg = "Please unplug the device from the\ncomputer to finalize the update.";
            }

            bool deviceIsPresent;
            do
            {
                MessageBox.Show(
                    controller.ContainerForm,
                    msg,
                    Resources.MessageBoxTitle,
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Information);

                deviceIsPresent =
                    UsbUtilities.IsUsbDevicePresent(
                        model.FirmwareUpdateModeUsbVendorId,
                        model.FirmwareUpdateModeUsbProductId)
                    ||
                    (normalModeUsbProductId != 0 &&
                     UsbUtilities.IsUsbDevicePresent(Constants.GN_OBROLIN_USB_VENDOR_ID, normalModeUsbProductId));
            } while (deviceIsPresent);
        }

        /// <summary>
        /// Both controls are toggled together, and since both start hidden they blink in step.
        /// </summary>
        private void timerAnimation_Tick(object sender, EventArgs e)
        {
            this.pictureBoxWarning.Visible = !this.pictureBoxWarning.Visible;
            this.labelWarning.Visible = !this.labelWarning.Visible;
        }
    }
}
