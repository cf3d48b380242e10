// Stand-in for the vendor's Bluecore PS key API: changes the serial number of the one device in
// firmware update mode in the device file.
using System.Linq;
using UsbDeviceScanner;

namespace BluecorePsKeyApi
{
    public enum ReturnCode
    {
        ReturnCodeSuccess,
        ReturnCodeDeviceCountError
    }

    public class PsKeyApi
    {
        public ReturnCode UpdateSerialNumber(string appendix)
        {
            var devicesInUpdateMode = DeviceFile.AttachedDevices().Where(DeviceFile.InUpdateMode).ToList();
            if (devicesInUpdateMode.Count != 1)
            {
                return ReturnCode.ReturnCodeDeviceCountError;
            }
            DeviceFile.Change((string)devicesInUpdateMode[0].Attribute("path"),
                              record => record.SetAttributeValue("serialNumber", (string)record.Attribute("serialNumber") + appendix));
            return ReturnCode.ReturnCodeSuccess;
        }
    }
}
