/*
 * Static helpers used around firmware updates. They normalise a version to three components,
 * replace a HID device's product id with the one it reports over GN Protocol, and check version
 * constraints through the shared MainForm.fwVersionConstraints instance.
 */
using System;
using FirmwareUpdateApi;
using UsbDeviceInfo;
using GnProtocolOverUsbHid;
using UsbHidDevice;

namespace FenteVel
{
    static class Helpers
    {

        /// <summary>
        /// A version that already has a Build is returned as the same instance, with any revision
        /// kept.
        /// </summary>
        public static Version GetVersionWithThreeComponents(Version originalVersion)
        {
            if (originalVersion.Build < 0)
            {
                // Version constraints to change firmware version is defined for xx.yy.aabb fw version (for example: 1.4.3900),
                // where as the GN Protocol returns xx.yy fw version only (for example: 1.4)
                return new Version(originalVersion.Major, originalVersion.Minor, 0);
            }
            return originalVersion;
        }

        /// <summary>
        /// If the device supports GN Protocol, the product id read from GNP address 1 replaces the
        /// USB-reported one. The handler and the device are disposed in finally blocks, so a read
        /// failure propagates only after both are released.
        /// </summary>
        public static UsbHidDeviceInfo GetDeviceInfoWithRealUsbProductId(UsbHidDeviceInfo deviceInfo)
        {
            int realProductId = deviceInfo.ProductId;
            UsbHidDevice.UsbHidDevice device = new UsbHidDevice.UsbHidDevice(deviceInfo);
            try
            {
                if (device.HasGnProtocolSupport)
                {
                    GnProtocolOverUsbHid.GnProtocolOverUsbHid gnProtocolHandler = new GnProtocolOverUsbHid.GnProtocolOverUsbHid(device);
                    try
                    {
                        realProductId = GnpIdentPid.Read(gnProtocolHandler, 1);
                    }
                    finally
                    {
                        ((IDisposable)gnProtocolHandler).Dispose();
                    }
                }
            }
            finally
            {
                device.Dispose();
            }
            // A differing id yields a new info object with the same fields and top-level
            // collections; otherwise the original instance is returned.
            if (realProductId != deviceInfo.ProductId)
            {
                var updatedDeviceInfo = new UsbHidDeviceInfo(deviceInfo.VendorId, realProductId, deviceInfo.Name, deviceInfo.FirmwareVersion, deviceInfo.SerialNumber, deviceInfo.DeviceInstanceId);
                foreach (UsbHidDeviceInterfaceInfo interfaceInfo in deviceInfo.TopLevelCollections)
                {
                    updatedDeviceInfo.AddTopLevelCollection(interfaceInfo);
                }
                return updatedDeviceInfo;
            }

            return deviceInfo;
        }

        public static bool IsFirmwareDowngradeAllowed(FwuDevice device, Version newFwVersion)
        {
            int hwId = 0;
            int cfgId = 0;
            // cfgId filled by GetDeviceType is passed as the productTypeId argument, where a value
            // of 0 makes the constraint lookup ignore product type.
            device.GetDeviceType(ref hwId, ref cfgId, device.PrimaryGnpAddress);

            return MainForm.fwVersionConstraints.IsFirmwareDowngradeAllowed(device, newFwVersion, device.NormalModeProductId, cfgId);
        }
    }
}
