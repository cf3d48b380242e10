/*
 * Decides whether a firmware version may be installed on a device by matching it against version
 * ranges in an XML constraints document. The document is loaded either by LoadConstraints or
 * lazily from FwVersionConstraints.xml on the first check, and is then kept for later calls.
 * IsFirmwareDowngradeAllowed reads the device's hardware and configuration ids over GN Protocol.
 * It passes them, with the USB product id and an optional product type, to IsFwVersionAllowed,
 * which selects the matching constraint elements and tests the version against each inclusive
 * min–max range.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using FirmwareUpdateApi;

namespace FenteVel
{
    public class FwVersionConstraints
    {
        private const string constraintsXmlFilename = "FwVersionConstraints.xml";
        private const string rootElementName = "FirmwareVersionConstraints";

        private XDocument constraintsXmlDoc;

        /// <summary>
        /// A null filename loads the default file name. A document whose root is missing or not
        /// named FirmwareVersionConstraints is dropped before the XmlException, so the next check
        /// reloads the default file.
        /// </summary>
        public void LoadConstraints(string filename)
        {
            constraintsXmlDoc = XDocument.Load(filename ?? constraintsXmlFilename);
            XElement elem = constraintsXmlDoc.Root;
            if (elem == null || !elem.Name.LocalName.Equals(rootElementName))
            {
                constraintsXmlDoc = null; // XDocument.Load succeeds even if root element name test fails above
                throw new XmlException("Invalid root element in FwVersionConstraints.xml");
            }
        }

        /// <summary>
        /// A productTypeId of 0 means no product type, which widens the lookup to every product
        /// type. Any exception, whether from the GNP read, loading the XML or parsing a version, is
        /// only logged and the method returns true; false comes only from a failed range check.
        /// </summary>
        public bool IsFirmwareDowngradeAllowed(FwuDevice device, Version newFwVersion, int usbProductId, int productTypeId)
        {
            try
            {
                int hwId = 0;
                int cfgId = 0;
                GnpIdentVersionReq.Read(device.GnProtocolHandler, (byte)device.PrimaryGnpAddress, out hwId, out cfgId);
                Trace.WriteLine(string.Format("GetHwAndCfgVersionRequirements returned HW ID: {0} and CFG ID: {1}", hwId, cfgId));

                int? ptId = null;
                if (productTypeId != 0) ptId = productTypeId;
                if (!IsFwVersionAllowed(newFwVersion, usbProductId, ptId, hwId, cfgId))
                {
                    Trace.WriteLine(string.Format("IsFirmwareDowngradeAllowed returns false for {0}, FW ver: {1}", device.Name, newFwVersion.ToString()));
                    return false;
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("IsFirmwareDowngradeAllowed: Exception reading GNP_IDENT_VERSION_REQ:" + e.Message);
            }

            Trace.WriteLine(string.Format("IsFirmwareDowngradeAllowed returns true for {0}, FW ver: {1}", device.Name, newFwVersion.ToString()));
            return true;
        }

        /// <summary>
        /// Loads the default constraints file on first use if nothing has been loaded yet.
        /// </summary>
        internal bool IsFwVersionAllowed(Version fwVersion, int usbProductId, int? productType, int hwId, int cfgId)
        {
            if (constraintsXmlDoc == null)
            {
                LoadConstraints(null);
            }

            Version tempFirmware;
            // Only Major, Minor and Build are compared: 1.4 becomes 1.4.0, and 1.4.3900.7 becomes
            // 1.4.3900 with the revision dropped.
            if (fwVersion.Build < 0)
            {
                // Version requirements are defined for xx.yy.aabb fw version (for example: 1.4.3900),
                // where as the GN Protocol returns xx.yy fw version only (for example: 1.4)
                // Make sure version comparison is still correct by comparing with 1.4.0 instead of 1.4.-1
                tempFirmware = new Version(fwVersion.Major, fwVersion.Minor, 0);
            }
            else
            {
                tempFirmware = new Version(fwVersion.Major, fwVersion.Minor, fwVersion.Build);
            }

            string hexProductTypeId = null;
            // Product ids are matched as four upper-case hex digits (255 becomes "00FF"), while
            // hw_id and cfg_id are matched as decimal strings.
            string hexUsbProductId = string.Format("{0:X04}", usbProductId);
            IEnumerable<FwConstraint> allowedFwVersions;

            if (productType.HasValue)
            {
                hexProductTypeId = string.Format("{0:X04}", productType.Value);

                // These queries are lazy: Count() runs the match and parses the versions, and the
                // loop below runs it again. A malformed minFwVersion or maxFwVersion throws from
                // there, and a missing one throws NullReferenceException.
                var versionConstraints = from constraint in constraintsXmlDoc.Descendants("constraint")
                                         where (string)constraint.Parent.Attribute("usbProductId") == hexUsbProductId
                                            && (string)constraint.Parent.Attribute("productTypeId") == hexProductTypeId
                                            && (string)constraint.Attribute("hw_id") == hwId.ToString()
                                            && (string)constraint.Attribute("cfg_id") == cfgId.ToString()
                                         select new FwConstraint
                                         {
                                             MinVersion = new Version(constraint.Element("minFwVersion").Value),
                                             MaxVersion = new Version(constraint.Element("maxFwVersion").Value)
                                         };

                // A constraint written for the exact product type takes precedence. Constraints
                // whose parent has no productTypeId attribute are considered only when none
                // matches.
                if (versionConstraints == null || versionConstraints.Count() == 0)
                { 
                    // look for constraint matching HW id and CFG id but with no product type (thus applicable for all product types with matching HW and CFG)
                    versionConstraints = from constraint in constraintsXmlDoc.Descendants("constraint")
                                         where (string)constraint.Parent.Attribute("usbProductId") == hexUsbProductId
                                            && constraint.Parent.Attribute("productTypeId") == null
                                            && (string)constraint.Attribute("hw_id") == hwId.ToString()
                                            && (string)constraint.Attribute("cfg_id") == cfgId.ToString()
                                         select new FwConstraint
                                         {
                                             MinVersion = new Version(constraint.Element("minFwVersion").Value),
                                             MaxVersion = new Version(constraint.Element("maxFwVersion").Value)
                                         };
                }
                allowedFwVersions = versionConstraints;
            }
            else
            {
                // Without a product type, the productTypeId attribute is ignored, so constraints
                // for every product type under this USB product id are candidates.
                allowedFwVersions = from constraint in constraintsXmlDoc.Descendants("constraint")
                                    where (string)constraint.Parent.Attribute("usbProductId") == hexUsbProductId
                                       && (string)constraint.Attribute("hw_id") == hwId.ToString()
                                       && (string)constraint.Attribute("cfg_id") == cfgId.ToString()
                                    select new FwConstraint
                                    {
                                        MinVersion = new Version(constraint.Element("minFwVersion").Value),
                                        MaxVersion = new Version(constraint.Element("maxFwVersion").Value)
                                    };
            }

            if(allowedFwVersions.Count() > 0)
            {
                foreach (var ver in allowedFwVersions)
                {
                    // Bounds are inclusive, and any one matching range is enough. A bound written
                    // as "1.4" has Build -1, so 1.4.0 compares above it.
                    if (tempFirmware.CompareTo(ver.MinVersion) >= 0 && tempFirmware.CompareTo(ver.MaxVersion) <= 0)
                    {
                        return true;
                    }
                }
                return false;
            }
            else
            {
                // With no matching constraint, a version is allowed only for hardware id 0 with
                // configuration id 0. For example, hwId 2 and cfgId 0 with no entry is refused.
                return hwId == 0 && cfgId == 0;
            }
        }

        /// <summary>
        /// One parsed range taken from a constraint element.
        /// </summary>
        private class FwConstraint
        {
            public Version MinVersion { get; set; }
            public Version MaxVersion { get; set; }
        }
    }
}
