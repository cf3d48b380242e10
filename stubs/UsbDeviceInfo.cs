// Stand-in for the vendor's USB device info types, as filled by the UsbDeviceScanner stand-in.
using System.Collections.Generic;

namespace UsbDeviceInfo
{
    public class UsbHidDeviceInfo
    {
        private readonly List<UsbHidDeviceInterfaceInfo> topLevelCollections = new List<UsbHidDeviceInterfaceInfo>();

        public UsbHidDeviceInfo(int vendorId, int productId, string name, string firmwareVersion, string serialNumber, string deviceInstanceId)
        {
            VendorId = vendorId;
            ProductId = productId;
            Name = name;
            FirmwareVersion = firmwareVersion;
            SerialNumber = serialNumber;
            DeviceInstanceId = deviceInstanceId;
        }

        public int VendorId { get; private set; }
        public int ProductId { get; private set; }
        public string Name { get; private set; }
        public string FirmwareVersion { get; private set; }
        public string SerialNumber { get; private set; }
        public string DeviceInstanceId { get; private set; }

        public IEnumerable<UsbHidDeviceInterfaceInfo> TopLevelCollections
        {
            get { return topLevelCollections; }
        }

        public void AddTopLevelCollection(UsbHidDeviceInterfaceInfo interfaceInfo)
        {
            topLevelCollections.Add(interfaceInfo);
        }
    }

    public class UsbHidDeviceInterfaceInfo
    {
        public UsbHidDeviceInterfaceInfo(string devicePath)
        {
            DevicePath = devicePath;
        }

        public string DevicePath { get; private set; }
    }
}
