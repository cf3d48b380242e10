/*
 * Holds the device records the tests hand to Wizard and Hardware.Attach. Each record is an XML
 * element string with single-quoted attributes, and records are joined with + to describe several
 * attached devices at once.
 */
namespace FenteVel.Tests
{
    /// <summary>Device records for the tests' device files.</summary>
    static class Devices
    {
        /// <summary>
        /// Tests edit this string with Replace on exact text such as "serialNumber='EV65SN' " with
        /// its trailing space, "'ev65'" and "gnProtocol='true'". Reordering or respacing these
        /// attributes turns those edits into silent no-ops.
        /// </summary>
        public const string Evolve65 =
            "<Device path='ev65' vendorId='0B0E' productId='2456' dfuProductId='0954' name='Evolve 65' serialNumber='EV65SN' " +
            "firmwareVersion='1.4.3900' valueAndServicePack='Value 2' hwId='1' cfgId='2' gnProtocol='true' fwuProtocols='1' powerCycle='true' " +
            "firmwareInfoUrl='https://www.vendor.example/firmwareinfo_0954.xml'/>";

        /// <summary>
        /// productId 0420 and realProductId 0422 differ on purpose: the tests expect 0x0422 from
        /// GetAvailableDevices and expect /pid:0422 to select this record. Tests replace
        /// "selfPowered='true'" to make it dockable or power-cycled.
        /// </summary>
        public const string Speak510 =
            "<Device path='sp510' vendorId='0B0E' productId='0420' realProductId='0422' dfuProductId='0421' name='Speak 510' serialNumber='SP510SN' " +
            "firmwareVersion='2.1.100' hwId='0' cfgId='0' gnProtocol='true' fwuProtocols='4' selfPowered='true' " +
            "supportsLanguage='true' language='1031' supportsRegion='true' region='2'/>";

        /// <summary>
        /// mode='update' lists this record as a restore entry. A test rewrites "fwuProtocols='1'
        /// powerCycle='true'" as one string.
        /// </summary>
        public const string Biz2400InUpdateMode =
            "<Device path='biz' vendorId='0B0E' productId='0969' dfuProductId='096A' mode='update' name='Biz 2400' serialNumber='BIZSN' " +
            "firmwareVersion='1.0.0' fwuProtocols='1' powerCycle='true'/>";

        public const string RecoveryVendorDevice =
            "<Device path='trident' vendorId='074D' productId='3000' dfuProductId='3001' mode='update' name='Pro 9450' serialNumber='PROSN' " +
            "firmwareVersion='1.0.0' fwuProtocols='2'/>";

        /// <summary>
        /// The two headsets differ in btAddress, fwuProtocols, dfuProductId and language. The
        /// connected argument of Link370 names one of these btAddress values.
        /// </summary>
        public const string Link370Headsets =
            "<Headset name='Evolve2 65' serialNumber='HS1' btAddress='0011223344AA' firmwareVersion='1.2.0' dfuProductId='24A0' fwuProtocols='7 8' language='1033'/>" +
            "<Headset name='Evolve 75' serialNumber='HS2' btAddress='0011223344BB' firmwareVersion='2.0.5' dfuProductId='24A2' fwuProtocols='1' language='1031'/>";

        /// <summary>A LINK 370 dongle connected to the headset with the given Bluetooth address.</summary>
        public static string Link370(string connected)
        {
            // The connected attribute is read back after Next to see which headset the dongle was
            // switched to.
            return "<Device path='link' vendorId='0B0E' productId='245D' dfuProductId='245E' name='Link 370' serialNumber='LNKSN' " +
                   "firmwareVersion='3.0.200' hwId='0' cfgId='0' gnProtocol='true' fwuProtocols='6' connected='" + connected + "'>" +
                   Link370Headsets + "</Device>";
        }
    }
}
