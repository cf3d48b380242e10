// Stand-in for the vendor's HID device: a record of the device file, known by its device path.
using System;
using System.Collections.Generic;
using System.Linq;
using UsbDeviceInfo;
using UsbDeviceScanner;
using UsbHidDeviceInterface;

namespace UsbHidDevice
{
    public class UsbHidDevice : IUsbHidDevice, IDisposable
    {
        private readonly UsbHidDeviceInfo info;

        public UsbHidDevice(UsbHidDeviceInfo info)
        {
            this.info = info;
        }

        internal string DevicePath
        {
            get { return info.TopLevelCollections.First().DevicePath; }
        }

        public string SerialNumber
        {
            get { return info.SerialNumber; }
        }

        public IEnumerable<UsbHidDeviceInterfaceInfo> TopLevelCollections
        {
            get { return info.TopLevelCollections; }
        }

        /// <summary>GN protocol answers only in normal mode.</summary>
        public bool HasGnProtocolSupport
        {
            get { return DeviceFile.AnsweringGnProtocol(DevicePath) != null; }
        }

        public override bool Equals(object obj)
        {
            var other = obj as UsbHidDevice;
            return other != null && other.DevicePath == DevicePath;
        }

        public override int GetHashCode()
        {
            return DevicePath.GetHashCode();
        }

        public void Dispose()
        {
        }
    }
}
