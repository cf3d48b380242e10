/*
 * Runs the window through one headset update behind a dongle, choosing firmware from local files
 * and then reading the device file back to see what was written.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FenteVel.Tests
{
    public class OtaUpdateTests
    {
        [Fact]
        public void AHeadsetIsUpdatedThroughTheDongle()
        {
            using (var wizard = new Wizard(Devices.Link370("0011223344AA"), "/sn:HS1"))
            {
                wizard.NextWithoutServer();
                Assert.Equal("1.2.0", wizard.Find<Label>("labelCurrentFirmwareVersionValue").Text);

                wizard.Choose(Hardware.Package("1.3.0", "24A2"));
                // GetTempFileName creates an empty file, which is not a zip package.
                var notAPackage = Path.GetTempFileName();
                wizard.Choose(notAPackage);
                wizard.Choose(Hardware.Package("1.3.0", "24A0"));
                // The three choices together yield exactly these two message boxes, in this order,
                // and the last package still leaves Next enabled.
                Assert.Equal(new[] { "The firmware file does not fit the selected device.", "No device that fits the firmware file is attached." }, wizard.Messages);
                Assert.True(wizard.Find<Button>("buttonNext").Enabled);

                wizard.Next();
                wizard.WaitForTheUpdate();

                var headset = Hardware.Device("link").Elements("Headset").First();
                Assert.Equal("1.3.0", (string)headset.Attribute("firmwareVersion"));
                Assert.StartsWith("The device must be connected and docked in its base", wizard.Find<Label>("labelWarning").Text);
                Assert.True(wizard.Find<Label>("labelWarning").Visible);
                // No further message box appeared during the update itself.
                Assert.Equal(2, wizard.Messages.Count);
                Assert.Equal("LNKSN", (string)Hardware.Device("link").Attribute("serialNumber"));
            }
        }
    }
}
