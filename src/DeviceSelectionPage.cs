/*
 * Shows a wizard page that lists connected devices in one combo box and hands the chosen one to
 * the model. It lists normal-mode update devices, recoverable devices and over-the-air headsets
 * reached through a dongle. UpdatePanel rebuilds the list on OnVisible, on OnBack and whenever the
 * model reports devices added or removed. A rebuild tries to keep the previous selection or to
 * match a target given on the command line. OnNext reads the multipleDevicesInUpdateMode flag that
 * UpdatePanel sets and refuses to continue when it is true. OnNext also refuses when no usable
 * selection exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using FirmwareUpdateApi;
using UsbHidDeviceInterface;
using FenteVel.Properties;
using System.Windows.Forms;

namespace FenteVel
{
    public class DeviceSelectionPage : Form, IWizardPage
    {
        private readonly Model model;
        private readonly IWizardController controller;
        /// <summary>
        /// Set by each UpdatePanel run; for example, two recoverable devices give true and make
        /// OnNext refuse.
        /// </summary>
        private bool multipleDevicesInUpdateMode;

        private IContainer components;
        private Panel panel1;
        private Label label2;
        private Label labelInfo;
        private ComboBox comboBoxDevices;
        private Label label3;
        private GroupBox groupBoxWarning;
        private PictureBox pictureBox1;
        private Label label1;
        private CheckBox checkBoxCheckForLatestFirmware;

        /// <summary>
        /// InitializeComponent runs before the subscription, so comboBoxDevices exists by the time
        /// any refresh can reach UpdatePanel.
        /// </summary>
        public DeviceSelectionPage(Model model, IWizardController controller)
        {
            this.model = model;
            this.controller = controller;
            InitializeComponent();
            model.DevicesAddedOrRemoved += OnAvailableDevicesChanged;
        }

        #region IWizardPage members

        public Panel MainPanel
        {
            // panel1 is the panel InitializeComponent fills with every control of this page.
            get { return panel1; }
        }

        public void OnVisible()
        {
            // Zero, null or empty values mean no target was given, so nothing is logged for them.
            if (model.TargetDeviceNormalModeUsbProductId != 0)
            {
                Trace.WriteLine(string.Format("Command line PID: 0x{0:X04}",
                                              model.TargetDeviceNormalModeUsbProductId));
            }
            if (!string.IsNullOrEmpty(model.TargetDeviceSerialNumber))
            {
                Trace.WriteLine(string.Format("Command line SN: {0}", model.TargetDeviceSerialNumber));
            }
            if (!string.IsNullOrEmpty(model.TargetDeviceUsbPath))
            {
                Trace.WriteLine(string.Format("Command line USB device path: '{0}'",
                                              model.TargetDeviceUsbPath));
            }
            UpdatePanel();
        }

        public bool OnBack()
        {
            // Rebuilds the list exactly as when the page is first shown.
            OnVisible();
            return false;
        }

        public bool OnNext()
        {
            // All devices removed?
            if (comboBoxDevices.Items.Count == 0)
            {
                return false;
            }
            var selection = comboBoxDevices.SelectedItem;
            if (selection == null)
            {
                return false;
            }

            if (multipleDevicesInUpdateMode)
            {
                MessageBox.Show(controller.ContainerForm, "There are multiple Fenlario devices connected.\nPlease unplug all Fenlario devices except the device to update.",
                                Resources.MessageBoxTitle,
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                return false;
            }

            // A hidden checkbox counts as unchecked, even though the designer starts it checked.
            model.DownloadFirmwareFromFenlario = checkBoxCheckForLatestFirmware.Visible &&
                                              checkBoxCheckForLatestFirmware.Checked;

            // Type order matters: each branch hands the model a different kind of device, and any
            // other item type makes OnNext return false.
            if (selection is FwuDevice)
            {
                model.SetDeviceToUpdate((FwuDevice) selection);
            }
            else if (selection is RecoverableDevice)
            {
                model.SetDeviceToRecover((RecoverableDevice) selection);
            }
            else if (selection is OtaDeviceInfo)
            {
                model.SetDeviceToOtaUpdate((OtaDeviceInfo) selection);
            }
            else
            {
                return false;
            }
            return true;
        }

        public bool OnCancel()
        {
            return true;
        }

        #endregion

        private void UpdatePanel()
        {
            // If previous device list has been populated and the panel is shown again,
            // then attempt to reselect the previously selected device.
            bool selectionHasBeenMade = false;

            // Only an FwuDevice selection is remembered through its HidDevice, because the old
            // items are disposed and replaced. Recoverable and over-the-air entries are matched
            // later by Equals against the old selection object.
            IUsbHidDevice previouslySelectedDevice = null;
            var selection = comboBoxDevices.SelectedItem;
            var fwuDevice = selection as FwuDevice;
            if (fwuDevice != null)
            {
                previouslySelectedDevice = fwuDevice.HidDevice;
            }

            // First LINK 370 dongle; OTA headsets are queried through it, so without
            // one no OTA entries are listed.
            FwuDevice dongleDevice = null;

            // In rare cases the comboBoxDevices.Item array has ended up containing nulls,
            // so check for that before calling dispose.
            foreach (var item in comboBoxDevices.Items)
            {
                var oldFwuDevice = item as FwuDevice;
                if (oldFwuDevice != null)
                {
                    // Old FwuDevice items are disposed before Clear, because every refresh adds
                    // new objects from GetAvailableDevices.
                    oldFwuDevice.Dispose();
                }
            }
            comboBoxDevices.Items.Clear();

            var fwuDevices = new List<FwuDevice>();
            var recoverableDevices = new List<RecoverableDevice>();
            var deviceInfoList = new List<ChildDeviceScannerInterface.ChildDeviceInfo>();

            model.GetAvailableDevices(fwuDevices, recoverableDevices, deviceInfoList);
            multipleDevicesInUpdateMode = recoverableDevices.Count > 1;

            foreach (var availableDevice in fwuDevices)
            {
                comboBoxDevices.Items.Add(availableDevice);
                // A match with the previous selection wins. Command-line targets are tried only
                // when nothing was selected before the refresh, in order: USB path
                // (case-insensitive, on any top-level collection), then serial number, then
                // product ID. Once a command-line match sets selection, later devices no longer
                // qualify.
                if (previouslySelectedDevice != null &&
                    availableDevice.HidDevice.Equals(previouslySelectedDevice))
                {
                    selection = availableDevice;
                    selectionHasBeenMade = true;
                }
                else if (selection == null)
                {
                    // Check if this is the FWU device with a COMMAND_PATH destination
                    // specified at the command line.
                    if (model.TargetDeviceUsbPath != null &&
                        availableDevice.HidDevice.TopLevelCollections.Any(
                            x => x.DevicePath.Equals(model.TargetDeviceUsbPath, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        selection = availableDevice;
                        selectionHasBeenMade = true;
                    }
                    // Check if this is the FWU device with a serial number 
                    // specified at the command line.
                    else if (model.TargetDeviceSerialNumber != null &&
                        model.TargetDeviceSerialNumber.Equals(availableDevice.HidDevice.SerialNumber))
                    {
                        selection = availableDevice;
                        selectionHasBeenMade = true;
                    }
                    // Check if this is the FWU device with a specific USB PID
                    // specified at the command line.
                    else if (availableDevice.NormalModeProductId == model.TargetDeviceNormalModeUsbProductId)
                    {
                        selection = availableDevice;
                        selectionHasBeenMade = true;
                    }
                }
                // Only the first device with either LINK_370 product ID is kept as the dongle.
                if (dongleDevice == null)
                {
                    if (availableDevice.NormalModeProductId == Constants.LINK_370_UC_USB_PRODUCT_ID ||
                        availableDevice.NormalModeProductId == Constants.LINK_370_MS_USB_PRODUCT_ID)
                    {
                        dongleDevice = availableDevice;
                    }
                }
            }

            foreach (var recoverableDevice in recoverableDevices)
            {
                comboBoxDevices.Items.Add(recoverableDevice);
                if (recoverableDevice.Equals(selection))
                {
                    selection = recoverableDevice;
                    selectionHasBeenMade = true;
                }
            }

            if (dongleDevice != null)
            {
                foreach (var deviceInfo in deviceInfoList)
                {
                    var otaDevice = new OtaDeviceInfo(deviceInfo, dongleDevice);

                    // Ignore device unless it supports being updated over the air.
                    try
                    {
                        // The dongle is queried again for each child entry. A failed query, or a
                        // protocol list without CSR_OTA, drops that entry from the list.
                        var protocols = GnpIdentFwuProtocol.Read(dongleDevice.GnProtocolHandler, 4);

                        if (!protocols.Contains((byte) Constants.GNP_FWU_PROTOCOL_CSR_OTA))
                        {
                            continue;
                        }
                    }
                    catch (Exception)
                    {
                        continue;
                    }

                    // Attempt to get headset properties.
                    // If that fails, continue anyway but lack of information will be
                    // indicated in the device selection list.
                    try
                    {
                        // These reads run in order, so if the name read throws, the version and
                        // DFU product ID stay unset.
                        otaDevice.ProductName = GnpIdentName.Read(dongleDevice.GnProtocolHandler, 4);
                        otaDevice.FirmwareVersion = GnpIdentVersion.Read(dongleDevice.GnProtocolHandler, 4);
                        otaDevice.DfuProductId = GnpIdentDfuPid.Read(dongleDevice.GnProtocolHandler, 4);
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLine("Exception reading headset properties:" + ex.Message);
                    }

                    try
                    {
                        // A failed language read is ignored and leaves CurrentLanguage unset.
                        otaDevice.CurrentLanguage = dongleDevice.GetLanguageCode(4);
                    }
                    catch (Exception)
                    {
                    }

                    comboBoxDevices.Items.Add(otaDevice);
                    if (otaDevice.Equals(selection))
                    {
                        selection = otaDevice;
                        selectionHasBeenMade = true;
                    }

                    // If OTA device was not selected, try to match by serial number.
                    if (selection == null || (!string.IsNullOrEmpty(model.TargetDeviceSerialNumber)))
                    {
                        if (model.TargetDeviceSerialNumber != null &&
                            model.TargetDeviceSerialNumber.Equals(deviceInfo.ChildDeviceSerialNumber))
                        {
                            selection = otaDevice;
                            selectionHasBeenMade = true;
                        }
                    }
                }
            }

            if (comboBoxDevices.Items.Count > 0)
            {
                // Index 0 is chosen for a single item, when nothing matched, or when selection is
                // null; otherwise the matched object is restored. Either assignment raises
                // SelectedIndexChanged, which sets the checkbox visibility.
                if (comboBoxDevices.Items.Count == 1 || !selectionHasBeenMade || selection == null)
                {
                    // If there is only one device, select it.
                    comboBoxDevices.SelectedIndex = 0;
                }
                else
                {
                    // If previous device list was refreshed, restore previous selection
                    comboBoxDevices.SelectedItem = selection;
                }
            }
            if (comboBoxDevices.SelectedItem == null)
            {
                // With an empty list no selection event sets the checkbox, so it is hidden here.
                checkBoxCheckForLatestFirmware.Visible = false;
            }
            controller.NextButtonEnabled = comboBoxDevices.SelectedItem != null;
        }

        private void comboBoxDevices_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The checkbox is hidden for recoverable devices. It is shown for an FwuDevice only
            // when it has a FirmwareInfoUrl, and always for over-the-air entries.
            checkBoxCheckForLatestFirmware.Visible = false;
            var selection = comboBoxDevices.SelectedItem;
            if (selection != null)
            {
                if (selection is FwuDevice)
                {
                    var device = (FwuDevice) selection;
                    checkBoxCheckForLatestFirmware.Visible = !string.IsNullOrEmpty(device.FirmwareInfoUrl);
                }
                else if (selection is OtaDeviceInfo)
                {
                    checkBoxCheckForLatestFirmware.Visible = true;
                }
            }
            controller.NextButtonEnabled = comboBoxDevices.SelectedItem != null;
        }

        private void OnAvailableDevicesChanged(object sender, EventArgs e)
        {
            // The event may arrive while another page is shown; OnVisible rebuilds the list when
            // this page appears again.
            if (controller.IsCurrentPage(this))
            {
                var updateDelegate = new UpdateOnAvailableDevicesChanged(UpdatePanel);
                // Invoke runs UpdatePanel on the thread that owns ContainerForm, as WinForms
                // controls require.
                controller.ContainerForm.Invoke(updateDelegate);
            }
        }

        /// <summary>
        ///     Clean up any resources being used.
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
        /// Designer layout: the checkbox starts checked but hidden until a selection makes it
        /// visible.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(DeviceSelectionPage));
            this.panel1 = new Panel();
            this.checkBoxCheckForLatestFirmware = new CheckBox();
            this.groupBoxWarning = new GroupBox();
            this.pictureBox1 = new PictureBox();
            this.label1 = new Label();
            this.comboBoxDevices = new ComboBox();
            this.label3 = new Label();
            this.label2 = new Label();
            this.labelInfo = new Label();
            this.panel1.SuspendLayout();
            this.groupBoxWarning.SuspendLayout();
            ((ISupportInitialize) (this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.panel1.Controls.Add(this.checkBoxCheckForLatestFirmware);
            this.panel1.Controls.Add(this.groupBoxWarning);
            this.panel1.Controls.Add(this.comboBoxDevices);
            this.panel1.Controls.Add(this.label3);
            this.panel1.Controls.Add(this.label2);
            this.panel1.Controls.Add(this.labelInfo);
            this.panel1.Location = new Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(460, 283);
            this.panel1.TabIndex = 14;
            // 
            // checkBoxCheckForLatestFirmware
            // 
            this.checkBoxCheckForLatestFirmware.AutoSize = true;
            this.checkBoxCheckForLatestFirmware.Checked = true;
            this.checkBoxCheckForLatestFirmware.CheckState = CheckState.Checked;
            this.checkBoxCheckForLatestFirmware.Location = new Point(6, 121);
            this.checkBoxCheckForLatestFirmware.Name = "checkBoxCheckForLatestFirmware";
            this.checkBoxCheckForLatestFirmware.Size = new Size(321, 17);
            this.checkBoxCheckForLatestFirmware.TabIndex = 15;
            this.checkBoxCheckForLatestFirmware.Text = "Use latest firmware from Fenlario server (requires Internet access)";
            this.checkBoxCheckForLatestFirmware.UseVisualStyleBackColor = true;
            this.checkBoxCheckForLatestFirmware.Visible = false;
            // 
            // groupBoxWarning
            // 
            this.groupBoxWarning.Controls.Add(this.pictureBox1);
            this.groupBoxWarning.Controls.Add(this.label1);
            this.groupBoxWarning.Location = new Point(6, 197);
            this.groupBoxWarning.Name = "groupBoxWarning";
            this.groupBoxWarning.Size = new Size(448, 79);
            this.groupBoxWarning.TabIndex = 14;
            this.groupBoxWarning.TabStop = false;
            this.groupBoxWarning.Text = "Warning";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = Resources.Warning;
            this.pictureBox1.Location = new Point(7, 20);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new Size(36, 39);
            this.pictureBox1.TabIndex = 15;
            this.pictureBox1.TabStop = false;
            // 
            // label1
            // 
            this.label1.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label1.Location = new Point(47, 16);
            this.label1.Name = "label1";
            this.label1.Size = new Size(395, 60);
            this.label1.TabIndex = 14;
            this.label1.Text = "A firmware update is a critical operation that should not be interrupted. If you are using a laptop computer running on battery make sure the battery is fully charged before you proceed.";
            // 
            // comboBoxDevices
            // 
            this.comboBoxDevices.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxDevices.FormattingEnabled = true;
            this.comboBoxDevices.Location = new Point(132, 80);
            this.comboBoxDevices.Name = "comboBoxDevices";
            this.comboBoxDevices.Size = new Size(287, 21);
            this.comboBoxDevices.TabIndex = 11;
            this.comboBoxDevices.SelectedIndexChanged += new EventHandler(this.comboBoxDevices_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(3, 83);
            this.label3.Name = "label3";
            this.label3.Size = new Size(123, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Select device to update:";
            // 
            // label2
            // 
            this.label2.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.label2.ImeMode = ImeMode.NoControl;
            this.label2.Location = new Point(3, 24);
            this.label2.Name = "label2";
            this.label2.Size = new Size(454, 50);
            this.label2.TabIndex = 1;
            this.label2.Text = resources.GetString("label2.Text");
            // 
            // labelInfo
            // 
            this.labelInfo.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.labelInfo.ImeMode = ImeMode.NoControl;
            this.labelInfo.Location = new Point(3, 2);
            this.labelInfo.Name = "labelInfo";
            this.labelInfo.Size = new Size(454, 30);
            this.labelInfo.TabIndex = 0;
            this.labelInfo.Text = "This wizard will guide you through an update of the firmware in your Fenlario device.";
            // 
            // DeviceSelectionPage
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(484, 307);
            this.Controls.Add(this.panel1);
            this.Name = "DeviceSelectionPage";
            this.Text = "StartPage";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.groupBoxWarning.ResumeLayout(false);
            ((ISupportInitialize) (this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
        }

        #region Nested types

        /// <summary>
        /// Parameterless delegate type that lets UpdatePanel be passed to Control.Invoke.
        /// </summary>
        private delegate void UpdateOnAvailableDevicesChanged();

        #endregion
    }
}
