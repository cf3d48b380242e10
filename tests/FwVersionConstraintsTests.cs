/*
 * Tests FwVersionConstraints by writing XML into a temporary file and calling LoadConstraints and
 * IsFwVersionAllowed. Device builds a device element with one constraint, for hardware 1 and
 * configuration 2, and Load wraps device elements in the FirmwareVersionConstraints root. The
 * arguments after the version are the product id, an optional product type, then the two ids that
 * match hw_id and cfg_id.
 */
using System;
using System.IO;
using Xunit;

namespace FenteVel.Tests
{
    public class FwVersionConstraintsTests
    {
        /// <summary>
        /// The root element must be FirmwareVersionConstraints, since another root throws
        /// XmlException, as the last test shows.
        /// </summary>
        private static FwVersionConstraints Load(string devices)
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<FirmwareVersionConstraints>" + devices + "</FirmwareVersionConstraints>");
            var constraints = new FwVersionConstraints();
            constraints.LoadConstraints(file);
            return constraints;
        }

        private static string Device(string attributes, string min, string max)
        {
            return "<device " + attributes + "><constraint hw_id='1' cfg_id='2'><minFwVersion>" + min +
                   "</minFwVersion><maxFwVersion>" + max + "</maxFwVersion></constraint></device>";
        }

        [Fact]
        public void AVersionMustLieInTheRangeOfItsHardware()
        {
            var constraints = Load(Device("usbProductId='2456'", "1.4.0", "1.9.0"));

            // Both ends of the range are inclusive. Version(1, 4) has no build part, yet it passes
            // the 1.4.0 minimum.
            Assert.True(constraints.IsFwVersionAllowed(new Version(1, 4), 0x2456, null, 1, 2));
            Assert.True(constraints.IsFwVersionAllowed(new Version(1, 9, 0), 0x2456, null, 1, 2));
            Assert.False(constraints.IsFwVersionAllowed(new Version(1, 3, 9999), 0x2456, null, 1, 2));
            Assert.False(constraints.IsFwVersionAllowed(new Version(1, 9, 1), 0x2456, null, 1, 2));
        }

        [Fact]
        public void AProductTypeUsesItsOwnRangeElseTheOneWithoutType()
        {
            var constraints = Load(Device("usbProductId='2456' productTypeId='0007'", "2.0.0", "2.9.0") + Device("usbProductId='2456'", "1.0.0", "1.9.0"));

            // Product type 7 has its own 2.0.0 to 2.9.0 range, which replaces the untyped one:
            // 1.1.0 is refused for type 7. Type 8 has no entry of its own and falls back to the
            // untyped 1.0.0 to 1.9.0 range.
            Assert.True(constraints.IsFwVersionAllowed(new Version(2, 1, 0), 0x2456, 7, 1, 2));
            Assert.False(constraints.IsFwVersionAllowed(new Version(1, 1, 0), 0x2456, 7, 1, 2));
            Assert.True(constraints.IsFwVersionAllowed(new Version(1, 1, 0), 0x2456, 8, 1, 2));
        }

        [Fact]
        public void WithoutAConstraintOnlyHardwareZeroMayChange()
        {
            var constraints = Load(Device("usbProductId='2456'", "1.0.0", "1.9.0"));

            // Product 0x0422 has no constraint. With hardware id 0 the version is allowed, and
            // with hardware id 3 it is refused.
            Assert.True(constraints.IsFwVersionAllowed(new Version(0, 1, 0), 0x0422, null, 0, 0));
            Assert.False(constraints.IsFwVersionAllowed(new Version(0, 1, 0), 0x0422, null, 3, 0));
        }

        [Fact]
        public void AFileWithAnotherRootIsRefused()
        {
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "<Constraints/>");
            Assert.Throws<System.Xml.XmlException>(() => new FwVersionConstraints().LoadConstraints(file));
        }
    }
}
