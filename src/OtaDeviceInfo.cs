/*
 * Pairs a child device's ChildDeviceInfo with the FwuDevice of the dongle it was found through. It
 * also holds a settable product name, firmware version, DFU product id and language.
 */
using ChildDeviceScannerInterface;
using FirmwareUpdateApi;

namespace FenteVel
{
    public class OtaDeviceInfo
    {
        public string ProductName { get; set; }
        public string FirmwareVersion { get; set; }
        public int DfuProductId { get; set; }
        public int CurrentLanguage { get; set; }

        public FwuDevice DongleDevice { get; private set; }

        public ChildDeviceInfo DeviceInfo { get; private set; }
        public OtaDeviceInfo(ChildDeviceInfo childDeviceInfo, FwuDevice dongleDevice)
        {
            DeviceInfo = childDeviceInfo;
            DongleDevice = dongleDevice;
        }
        /// <summary>
        /// Produces a list entry such as "-  Name (ChildName)", with a dash and two spaces in
        /// front.
        /// </summary>
        public override string ToString()
        {
            return "-  " + ProductName + " (" + DeviceInfo.ChildDeviceName + ")";
        }

        /// <summary>
        /// Identity rests only on DeviceInfo, so two instances for the same child device are equal
        /// whatever their dongle or other properties. GetHashCode follows the same rule, so such
        /// instances also collide in hash-based collections.
        /// </summary>
        public override bool Equals(object obj)
        {
            var otherOtaDeviceInfo = obj as OtaDeviceInfo;
            if (otherOtaDeviceInfo == null)
            {
                return false;
            }

            return DeviceInfo.Equals(otherOtaDeviceInfo.DeviceInfo);
        }

        public override int GetHashCode()
        {
            return DeviceInfo.GetHashCode();
        }

    }
}
