using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ChildDeviceScannerInterface;
using FirmwareUpdateApi;

namespace FenteVel
{
    /// <summary>
    /// The state of the wizard: the command line, the chosen device, the firmware file and its
    /// update engine, and the chosen region and language (0 = not set).
    /// </summary>
    public class Model
    {
        /// <summary>
        /// Product ids of devices in firmware update mode; such a device is listed for recovery.
        /// </summary>
        private static readonly int[] DfuModeProductIds =
        {
            Constants.APACHE_DFU_MODE_PID, Constants.COPENHAGEN_ADVANCE_DFU_MODE_PID,
            Constants.LINK_220_DFU_USB_PRODUCT_ID, Constants.LINK_280_DFU_USB_PRODUCT_ID,
            Constants.SPEAK_410_DFU_USB_PRODUCT_ID, Constants.SPEAK_450_DFU_USB_PRODUCT_ID,
            Constants.SPEAK_510_DFU_USB_PRODUCT_ID, Constants.BIZ_2400_MONO_DFU_USB_PRODUCT_ID,
            Constants.BIZ_2400_DUO_DFU_USB_PRODUCT_ID, Constants.BIZ_2400_II_MONO_DFU_USB_PRODUCT_ID,
            Constants.BIZ_2400_II_DUO_DFU_USB_PRODUCT_ID, Constants.EVOLVE_65_MONO_DFU_USB_PRODUCT_ID,
            Constants.EVOLVE_65_DUO_DFU_USB_PRODUCT_ID
        };

        public event EventHandler DevicesAddedOrRemoved;

        public FwuDevice DeviceToUpdate { get; private set; }
        public RecoverableDevice DeviceToRecover { get; private set; }
        public OtaDeviceInfo DeviceToOtaUpdate { get; private set; }
        public int FirmwareUpdateModeUsbProductId { get; private set; }
        public int FirmwareUpdateModeUsbVendorId { get; private set; }

        public int TargetDeviceNormalModeUsbProductId { get; set; }
        public string TargetDeviceSerialNumber { get; set; }
        public string TargetDeviceUsbPath { get; set; }
        public bool AllowNoHeadset { get; set; }
        public bool EnableLogging { get; set; }
        public bool NoVersionCheck { get; set; }
        public bool IsSDKInvoked { get; set; }
        public bool UsbOta { get; set; }
        public int PreferredLanguagePackRegion { get; set; }
        public int PreferredLanguageCode { get; set; }

        public bool DownloadFirmwareFromFenlario { get; set; }
        public bool SkipFileSelection { get; set; }
        public string FirmwareFilename { get; set; }
        public int LanguagePackRegion { get; set; }
        public int LanguageCode { get; set; }
        public FirmwareUpdateEngine FirmwareUpdateApi { get; private set; }

        public string FirmwareDownloadFolder
        {
            // Creates the folder on every read if it is missing. The path is always the same
            // folder under the user's temp path.
            get { return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "FenteVel")).FullName; }
        }

        /// <summary>
        /// The three lists are appended to, never cleared, so the caller passes empty ones. A
        /// device found under the recovery vendor id, or with a product id from DfuModeProductIds,
        /// is recoverable. Any other device goes to fwuDevices.
        /// </summary>
        public void GetAvailableDevices(List<FwuDevice> fwuDevices, List<RecoverableDevice> recoverableDevices, List<ChildDeviceInfo> childDevices)
        {
            foreach (var vendorId in new[] { Constants.GN_OBROLIN_USB_VENDOR_ID, Constants.TRIDENT_RECOVERY_VENDOR_ID })
            {
                foreach (var deviceInfo in UsbDeviceScanner.UsbDeviceScanner.GetAttachedUsbDevices(vendorId))
                {
                    if (vendorId == Constants.TRIDENT_RECOVERY_VENDOR_ID || DfuModeProductIds.Contains(deviceInfo.ProductId))
                    {
                        recoverableDevices.Add(new RecoverableDevice(deviceInfo));
                        continue;
                    }
                    var device = new FwuDevice(Helpers.GetDeviceInfoWithRealUsbProductId(deviceInfo));
                    fwuDevices.Add(device);
                    // Only Link 370 UC and MS dongles are asked for their paired headsets.
                    if (device.NormalModeProductId == Constants.LINK_370_UC_USB_PRODUCT_ID ||
                        device.NormalModeProductId == Constants.LINK_370_MS_USB_PRODUCT_ID)
                    {
                        childDevices.AddRange(ChildDeviceScanner.GetChildDevices(device.HidDevice));
                    }
                }
            }
        }

        public void OnDevicesAddedOrRemoved()
        {
            // A copy of the delegate, so a handler removed between the null check and the call
            // cannot make the call fail.
            var handler = DevicesAddedOrRemoved;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        public void SetDeviceToUpdate(FwuDevice device)
        {
            // An update always uses the GN vendor id with the device's own update-mode product id.
            SetDevice(device, null, null, Constants.GN_OBROLIN_USB_VENDOR_ID, device.FirmwareUpdateModeProductId);
        }

        public void SetDeviceToRecover(RecoverableDevice device)
        {
            // A recoverable device is already in update mode, so its current vendor and product
            // ids are the update-mode ids.
            SetDevice(null, device, null, device.VendorId, device.ProductId);
        }

        /// <summary>Connects the dongle to the chosen headset, so that GN protocol address 4 reaches it.</summary>
        public void SetDeviceToOtaUpdate(OtaDeviceInfo device)
        {
            // SetDevice runs first, so the old engine is gone before the dongle is connected.
            SetDevice(null, null, device, Constants.GN_OBROLIN_USB_VENDOR_ID, device.DfuProductId);
            GnpDeviceConnectAddr.Write(device.DongleDevice.GnProtocolHandler, (byte)device.DongleDevice.PrimaryGnpAddress, device.DeviceInfo.BluetoothAddress, 0);
        }

        /// <summary>Leaves FirmwareUpdateApi null when the file does not suit the chosen device.</summary>
        public void CreateFirmwareUpdateEngine(string firmwareFile)
        {
            // The old engine is dropped first, so a failure below leaves FirmwareUpdateApi null,
            // never an engine for the previous file.
            DisposeFirmwareUpdateEngine();
            try
            {
                // SetDevice leaves at most one of the three devices set. With none set,
                // FirmwareUpdateApi stays null.
                if (DeviceToUpdate != null)
                {
                    FirmwareUpdateApi = new FirmwareUpdateEngine(DeviceToUpdate, firmwareFile);
                }
                else if (DeviceToRecover != null)
                {
                    FirmwareUpdateApi = new FirmwareUpdateEngine(DeviceToRecover, firmwareFile);
                }
                else if (DeviceToOtaUpdate != null)
                {
                    FirmwareUpdateApi = new FirmwareUpdateEngine(DeviceToOtaUpdate.DongleDevice, DeviceToOtaUpdate.DeviceInfo.BluetoothAddress, firmwareFile);
                }
            }
            catch (Exception ex)
            {
                // The exception is only traced. Callers learn of the failure from
                // FirmwareUpdateApi being null.
                Trace.WriteLine("Unable to load firmware file '" + firmwareFile + "': " + ex.Message);
            }
        }

        public void DisposeFirmwareUpdateEngine()
        {
            FirmwareUpdateApi = null;
        }

        private void SetDevice(FwuDevice deviceToUpdate, RecoverableDevice deviceToRecover, OtaDeviceInfo deviceToOtaUpdate, int vendorId, int productId)
        {
            DeviceToUpdate = deviceToUpdate;
            DeviceToRecover = deviceToRecover;
            DeviceToOtaUpdate = deviceToOtaUpdate;
            FirmwareUpdateModeUsbVendorId = vendorId;
            FirmwareUpdateModeUsbProductId = productId;
            // An engine belongs to the device it was built for, so choosing any device drops it.
            DisposeFirmwareUpdateEngine();
        }
    }
}
