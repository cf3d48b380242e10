// Stand-in for the vendor's child device scanner: the headsets paired with a dongle are the
// Headset elements of the dongle's record in the device file.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UsbDeviceScanner;
using UsbHidDeviceInterface;

namespace ChildDeviceScannerInterface
{
    public class ChildDeviceInfo
    {
        public ChildDeviceInfo(string childDeviceName, string childDeviceSerialNumber, byte[] bluetoothAddress)
        {
            ChildDeviceName = childDeviceName;
            ChildDeviceSerialNumber = childDeviceSerialNumber;
            BluetoothAddress = bluetoothAddress;
        }

        public string ChildDeviceName { get; private set; }
        public string ChildDeviceSerialNumber { get; private set; }
        public byte[] BluetoothAddress { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as ChildDeviceInfo;
            return other != null && other.ChildDeviceSerialNumber == ChildDeviceSerialNumber &&
                   other.BluetoothAddress.SequenceEqual(BluetoothAddress);
        }

        public override int GetHashCode()
        {
            return (ChildDeviceSerialNumber ?? string.Empty).GetHashCode();
        }
    }

    public static class ChildDeviceScanner
    {
        public static List<ChildDeviceInfo> GetChildDevices(IUsbHidDevice dongle)
        {
            var record = DeviceFile.Device(dongle.TopLevelCollections.First().DevicePath);
            if (record == null)
            {
                return new List<ChildDeviceInfo>();
            }
            return record.Elements("Headset").Select(h =>
            {
                var address = (string)h.Attribute("btAddress");
                var bytes = Enumerable.Range(0, address.Length / 2).Select(i => byte.Parse(address.Substring(2 * i, 2), NumberStyles.HexNumber)).ToArray();
                return new ChildDeviceInfo((string)h.Attribute("name"), (string)h.Attribute("serialNumber"), bytes);
            }).ToList();
        }
    }
}
