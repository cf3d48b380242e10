// Stand-in for the vendor's HID device interface.
using System.Collections.Generic;
using UsbDeviceInfo;

namespace UsbHidDeviceInterface
{
    public interface IUsbHidDevice
    {
        string SerialNumber { get; }
        IEnumerable<UsbHidDeviceInterfaceInfo> TopLevelCollections { get; }
        bool HasGnProtocolSupport { get; }
    }
}
