// Stand-in for the vendor's firmware update API: devices and the update engine work on the
// records of the device file (see UsbDeviceScanner) and on firmware packages (see FwBuildVectorReader).
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using FwBuildVectorReader;
using GnProtocol;
using UsbDeviceInfo;
using UsbDeviceScanner;
using UsbHidDeviceInterface;

namespace FirmwareUpdateApi
{
    public enum PreconditionStatusCode
    {
        Success = 0,
        Ok = 0,
        NoError = 0,
        WrongFile,
        InvalidFile,
        WrongDevice,
        WrongRegion,
        WrongLanguage,
        NoAttachedDevice,
        NoAttachedHeadsetValid,
        RequiredSubTargets,
        UpdatedPrimaryNotFound,
        CannotUpgradeDeviceIs65
    }

    public enum FirmwareUpdateProgressStatus
    {
        InProgress,
        Success,
        Failed
    }

    public delegate void FirmwareUpdateProgressHandler(int percentCompleted, FirmwareUpdateProgressStatus status, bool updateEnded, string message);

    public static class FirmwareUpdateProtocolId
    {
        public const int Dfu = 1;
    }

    public static class Region
    {
        public const int Unknown = 0;
    }

    public static class LanguageCode
    {
        public const int Unknown = 0;
    }

    /// <summary>A USB device as the scan found it; GN protocol reads (Get...) ask the device afresh.</summary>
    public abstract class FirmwareDevice
    {
        protected readonly XElement Record;

        protected FirmwareDevice(UsbHidDeviceInfo info)
        {
            DevicePath = info.TopLevelCollections.First().DevicePath;
            Record = DeviceFile.Device(DevicePath);
            if (Record == null)
            {
                throw new InvalidOperationException("Device not attached: " + DevicePath);
            }
        }

        internal string DevicePath { get; private set; }

        public string FirmwareInfoUrl
        {
            get { return (string)Record.Attribute("firmwareInfoUrl"); }
        }

        public int FirmwareUpdateProtocolId
        {
            get { return int.Parse(DeviceFile.Text(Record, "fwuProtocols").Split(' ')[0]); }
        }

        public bool MustBePowerCycledAfterFirmwareUpdate
        {
            get { return DeviceFile.Flag(Record, "powerCycle"); }
        }

        public bool IsSelfPowered
        {
            get { return DeviceFile.Flag(Record, "selfPowered"); }
        }

        public bool HasDockableHeadset
        {
            get { return DeviceFile.Flag(Record, "dockableHeadset"); }
        }

        public override string ToString()
        {
            return (string)Record.Attribute("name");
        }
    }

    public class FwuDevice : FirmwareDevice, IDisposable
    {
        private IGnProtocol gnProtocolHandler;

        public FwuDevice(UsbHidDeviceInfo info) : base(info)
        {
            HidDevice = new UsbHidDevice.UsbHidDevice(info);
            NormalModeProductId = info.ProductId;
        }

        public IUsbHidDevice HidDevice { get; private set; }
        public int NormalModeProductId { get; private set; }
        public int PrimaryGnpAddress { get { return 1; } }

        public string Name
        {
            get { return ToString(); }
        }

        public int FirmwareUpdateModeProductId
        {
            get { return DeviceFile.Hex(Record, "dfuProductId"); }
        }

        public Version FirmwareVersion
        {
            get { return new Version(DeviceFile.Text(Record, "firmwareVersion")); }
        }

        public bool HasGnProtocolSupport
        {
            get { return HidDevice.HasGnProtocolSupport; }
        }

        public bool SupportsLanguageCode
        {
            get { return DeviceFile.Flag(Record, "supportsLanguage"); }
        }

        public bool SupportsLanguagePackRegion
        {
            get { return DeviceFile.Flag(Record, "supportsRegion"); }
        }

        public IGnProtocol GnProtocolHandler
        {
            get { return gnProtocolHandler ?? (gnProtocolHandler = new GnProtocolOverUsbHid.GnProtocolOverUsbHid(HidDevice)); }
        }

        public string GetValueAndServicePackString(int gnpAddress)
        {
            return DeviceFile.Text(Record, "valueAndServicePack");
        }

        public void GetDeviceType(ref int hwId, ref int cfgId, int gnpAddress)
        {
            hwId = DeviceFile.Number(Record, "hwId");
            cfgId = DeviceFile.Number(Record, "cfgId");
        }

        /// <summary>Address 4 is the headset a dongle is connected to; any other the device itself.</summary>
        public int GetLanguageCode(int gnpAddress)
        {
            return DeviceFile.Number(Answering(gnpAddress), "language");
        }

        public int GetLanguagePackRegion(int gnpAddress)
        {
            return DeviceFile.Number(Answering(gnpAddress), "region");
        }

        public void EnterFwUpdateMode()
        {
            DeviceFile.Change(DevicePath, record => record.SetAttributeValue("mode", "update"));
        }

        public void Dispose()
        {
            gnProtocolHandler = null;
        }

        private XElement Answering(int gnpAddress)
        {
            var device = DeviceFile.AnsweringGnProtocol(DevicePath);
            if (device == null)
            {
                throw new InvalidOperationException("No GN protocol answer from " + Name);
            }
            return gnpAddress == 4 ? DeviceFile.ConnectedHeadset(device) : device;
        }
    }

    /// <summary>A device found in firmware update mode.</summary>
    public class RecoverableDevice : FirmwareDevice
    {
        public RecoverableDevice(UsbHidDeviceInfo info) : base(info)
        {
            VendorId = info.VendorId;
            ProductId = info.ProductId;
        }

        public int VendorId { get; private set; }
        public int ProductId { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as RecoverableDevice;
            return other != null && other.DevicePath == DevicePath;
        }

        public override int GetHashCode()
        {
            return DevicePath.GetHashCode();
        }

        public override string ToString()
        {
            return "Restore " + base.ToString() + " (firmware update mode)";
        }
    }

    /// <summary>
    /// Updates one device, or the headset a dongle is connected to, with a firmware package. The
    /// update runs on a worker thread and writes the new firmware into the device file.
    /// </summary>
    public class FirmwareUpdateEngine
    {
        private readonly string devicePath;
        private readonly string headsetAddress;

        public FirmwareUpdateEngine(FwuDevice device, string firmwareFile) : this(device.DevicePath, null, firmwareFile)
        {
        }

        public FirmwareUpdateEngine(RecoverableDevice device, string firmwareFile) : this(device.DevicePath, null, firmwareFile)
        {
        }

        public FirmwareUpdateEngine(FwuDevice dongle, byte[] headsetBluetoothAddress, string firmwareFile)
            : this(dongle.DevicePath, string.Concat(headsetBluetoothAddress.Select(b => b.ToString("X2"))), firmwareFile)
        {
        }

        private FirmwareUpdateEngine(string devicePath, string headsetAddress, string firmwareFile)
        {
            this.devicePath = devicePath;
            this.headsetAddress = headsetAddress;
            BuildVectorInfo = FirmwareBuildVector.Read(firmwareFile);
            var target = Target();
            if (target != null)
            {
                DeviceFirmwareVersion = new Version(DeviceFile.Text(target, "firmwareVersion"));
                HeadsetMustBeUndockedBeforeRecovery = DeviceFile.Flag(target, "dockableHeadset");
            }
        }

        public event FirmwareUpdateProgressHandler ProgressChanged;

        public FirmwareBuildVector BuildVectorInfo { get; private set; }
        public Version DeviceFirmwareVersion { get; private set; }
        public bool HeadsetMustBeUndockedBeforeRecovery { get; private set; }
        public bool AllowNoDockedHeadset { get; set; }
        public bool CreateLogFile { get; set; }
        public bool SkipSubtargetUpdateIfUpToDate { get; set; }
        public int LanguagePackRegion { get; set; }
        public int LanguageCode { get; set; }

        public Version FirmwareFileVersion
        {
            get { return BuildVectorInfo.MainVersion; }
        }

        public PreconditionStatusCode PreconditionStatus
        {
            get
            {
                var target = Target();
                if (target == null)
                {
                    return PreconditionStatusCode.NoAttachedDevice;
                }
                var productIds = new[] { "productId", "realProductId", "dfuProductId" }
                    .Where(name => target.Attribute(name) != null).Select(name => DeviceFile.Hex(target, name));
                if (!BuildVectorInfo.ProductIds.Intersect(productIds).Any())
                {
                    return PreconditionStatusCode.WrongDevice;
                }
                if (LanguagePackRegion != Region.Unknown && !BuildVectorInfo.RegionCollections.Any(c => c.Regions.ContainsKey(LanguagePackRegion)))
                {
                    return PreconditionStatusCode.WrongRegion;
                }
                if (LanguageCode != 0 && !BuildVectorInfo.FirmwareFiles.Any(f => f.LanguageId == LanguageCode))
                {
                    return PreconditionStatusCode.WrongLanguage;
                }
                return PreconditionStatusCode.Success;
            }
        }

        public bool StartUpdate()
        {
            if (PreconditionStatus != PreconditionStatusCode.Success)
            {
                return false;
            }
            new Thread(RunUpdate) { IsBackground = true }.Start();
            return true;
        }

        private void RunUpdate()
        {
            try
            {
                if (headsetAddress == null)
                {
                    DeviceFile.Change(devicePath, record => record.SetAttributeValue("mode", "update"));
                }
                for (int percent = 0; percent < 100; percent += 5)
                {
                    if (Target() == null)
                    {
                        Report(percent, FirmwareUpdateProgressStatus.Failed, true, "The device was disconnected during the update");
                        return;
                    }
                    Report(percent, FirmwareUpdateProgressStatus.InProgress, false, string.Format("Updating firmware ({0}%)", percent));
                    Thread.Sleep(150);
                }
                DeviceFile.Change(devicePath, record =>
                {
                    var target = headsetAddress == null ? record : DeviceFile.Headset(record, headsetAddress);
                    target.SetAttributeValue("firmwareVersion", FirmwareFileVersion.ToString());
                    if (LanguagePackRegion != Region.Unknown)
                    {
                        target.SetAttributeValue("region", LanguagePackRegion);
                    }
                    if (LanguageCode != 0)
                    {
                        target.SetAttributeValue("language", LanguageCode);
                    }
                    record.SetAttributeValue("mode", null);
                });
                Report(100, FirmwareUpdateProgressStatus.Success, true, "Firmware update completed");
            }
            catch (Exception ex)
            {
                Report(0, FirmwareUpdateProgressStatus.Failed, true, "Firmware update failed: " + ex.Message);
            }
        }

        private void Report(int percent, FirmwareUpdateProgressStatus status, bool updateEnded, string message)
        {
            if (CreateLogFile)
            {
                File.AppendAllText(Path.Combine(Path.GetTempPath(), "FirmwareUpdate.log"),
                                   string.Format("{0:s} {1}% {2} {3}{4}", DateTime.Now, percent, status, message, Environment.NewLine));
            }
            var handler = ProgressChanged;
            if (handler != null)
            {
                handler(percent, status, updateEnded, message);
            }
        }

        private XElement Target()
        {
            var device = DeviceFile.Device(devicePath);
            if (device == null || headsetAddress == null)
            {
                return device;
            }
            return DeviceFile.Headset(device, headsetAddress);
        }
    }

    public static class Utilities
    {
        public static string GetEnglishPreconditionText(PreconditionStatusCode status)
        {
            switch (status)
            {
                case PreconditionStatusCode.Success:
                    return "The firmware update can start.";
                case PreconditionStatusCode.WrongFile:
                    return "The firmware file is not meant for this device.";
                case PreconditionStatusCode.InvalidFile:
                    return "The firmware file is invalid.";
                case PreconditionStatusCode.WrongDevice:
                    return "The firmware file does not fit the selected device.";
                case PreconditionStatusCode.WrongRegion:
                    return "The firmware file does not hold the selected language pack region.";
                case PreconditionStatusCode.WrongLanguage:
                    return "The firmware file does not hold the selected language.";
                case PreconditionStatusCode.NoAttachedDevice:
                    return "No device that fits the firmware file is attached.";
                case PreconditionStatusCode.NoAttachedHeadsetValid:
                    return "No headset is docked in the base.";
                case PreconditionStatusCode.RequiredSubTargets:
                    return "A part of the device that the firmware file needs is missing.";
                case PreconditionStatusCode.UpdatedPrimaryNotFound:
                    return "The updated device was not found.";
                case PreconditionStatusCode.CannotUpgradeDeviceIs65:
                    return "This device cannot be updated over the air.";
                default:
                    return "Unknown precondition status: " + status;
            }
        }

        /// <summary>Host call (keeps the computer awake); nothing to do here.</summary>
        public static void ResetSystemIdleTimerToPreventSleepMode()
        {
        }
    }

    public static class UsbUtilities
    {
        public static bool IsUsbDevicePresent(int vendorId, int productId)
        {
            return DeviceFile.AttachedDevices().Any(d => DeviceFile.Hex(d, "vendorId") == vendorId && DeviceFile.CurrentProductId(d) == productId);
        }

        /// <summary>Host call (Windows driver installation); never in progress here.</summary>
        public static bool IsDriverInstallationInProgress()
        {
            return false;
        }
    }
}
