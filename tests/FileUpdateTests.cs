/*
 * Tests the firmware-file, language/region and download pages. Each test starts the wizard on one
 * device record, reaches the file page with Next or NextWithoutServer, picks a package built by
 * Hardware.Package with Choose, and follows the messages, buttons and the simulated device
 * attributes through to the end of the update. Settings.Default keeps a recovery file name and
 * product id across runs, so the tests set or read them around an update. Expected texts come from
 * Resources with '|' turned into newlines. Where the program waits for the user, wizard.Answer
 * acts as the user and unplugs the device.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using FenteVel.Properties;
using Xunit;

namespace FenteVel.Tests
{
    public class FileUpdateTests
    {
        /// <summary>
        /// Two region collections: the second repeats Europe without languages, yet the region list
        /// must show Europe only once. The FirmwareFile entries give the package English and
        /// Spanish files but no German one.
        /// </summary>
        private const string Speak510Regions =
            "<RegionCollection type='Device' target='TargetIdBp'>" +
            "<Region id='1' name='Europe'><Language id='1033' name='English'/><Language id='1031' name='German'/></Region>" +
            "<Region id='2' name='Americas'><Language id='1033' name='English'/><Language id='3082' name='Spanish'/></Region></RegionCollection>" +
            "<RegionCollection type='Device' target='TargetIdBp'><Region id='1' name='Europe'/></RegionCollection>" +
            "<FirmwareFile name='en.bin' languageId='1033' languageName='English'/><FirmwareFile name='es.bin' languageId='3082' languageName='Spanish'/>";

        [Fact]
        public void BrowseValidatesThePackageForTheDevice()
        {
            using (var wizard = new Wizard(Devices.Evolve65))
            {
                wizard.NextWithoutServer();

                // 0AAA is a product id the device does not have, so the package is refused.
                wizard.Choose(Hardware.Package("1.6.0", "0AAA"));
                Assert.Equal("The firmware file does not fit the selected device.", wizard.Messages.Single());
                // A refused package clears the file box and keeps Next disabled.
                Assert.Equal("", wizard.Find<TextBox>("textBoxFirmwareFile").Text);
                Assert.False(wizard.Find<Button>("buttonNext").Enabled);
                Assert.Equal("DFU files (*.dfu)", wizard.OpenDialogFirstFileType);

                var package = Hardware.Package("1.5.4000", "2456", "", "extendedVersion='Value 3'");
                wizard.Choose(package);
                Assert.Equal(package, wizard.Find<TextBox>("textBoxFirmwareFile").Text);
                // extendedVersion supplies the text after the two spaces, as valueAndServicePack
                // does for the current version.
                Assert.Equal("1.5.4000  Value 3", wizard.Find<Label>("labelNewFirmwareVersionValue").Text);
                Assert.True(wizard.Find<Label>("labelBottomStatus").Visible);
                // A valid package adds no message, so the count stays at the single refusal.
                Assert.Single(wizard.Messages);

                wizard.Next();
                Assert.IsType<GenericDownloadPage>(wizard.CurrentPage);
            }
        }

        [Fact]
        public void OlderAndEqualVersionsWarnAndAForbiddenDowngradeIsRefused()
        {
            using (var wizard = new Wizard(Devices.Evolve65))
            {
                wizard.NextWithoutServer();

                // Traced against current version 1.4.3900: the same version warns, the older
                // 1.4.1000 warns of a downgrade, and 1.3.0 is refused outright. Only the refusal
                // leaves Next disabled.
                wizard.Choose(Hardware.Package("1.4.3900", "2456"));
                wizard.Choose(Hardware.Package("1.4.1000", "2456"));
                wizard.Choose(Hardware.Package("1.3.0", "2456"));

                Assert.Equal(new[] { Resources.SameFirmwareVersion.Replace('|', '\n'), Resources.FirmwareDowngradeWarning.Replace('|', '\n'), Resources.VersionDowngradeNotAllowed },
                             wizard.Messages);
                Assert.False(wizard.Find<Button>("buttonNext").Enabled);
            }
            // /noversioncheck turns the refusal of 1.3.0 into the plain downgrade warning and
            // enables Next.
            using (var wizard = new Wizard(Devices.Evolve65, "/noversioncheck"))
            {
                wizard.NextWithoutServer();
                wizard.Choose(Hardware.Package("1.3.0", "2456"));

                Assert.Equal(new[] { Resources.FirmwareDowngradeWarning.Replace('|', '\n') }, wizard.Messages);
                Assert.True(wizard.Find<Button>("buttonNext").Enabled);
            }
        }

        [Fact]
        public void APackageForANewerUpdaterIsRefusedOnNext()
        {
            using (var wizard = new Wizard(Devices.Speak510))
            {
                wizard.Next();
                // minUpdaterVersion='99.0' passes the file check and is refused only on Next.
                wizard.Choose(Hardware.Package("2.2.0", "0422", "", "minUpdaterVersion='99.0'"));
                Assert.Equal("Firmware packages (*.zip)", wizard.OpenDialogFirstFileType);
                wizard.Next();

                Assert.StartsWith("You need to upgrade your Fenlario Firmware Updater\nto version 99.0", wizard.Messages.Single());
                Assert.IsType<FirmwareFileSelectionPage>(wizard.CurrentPage);
            }
        }

        [Fact]
        public void AnUnpluggedDeviceIsCaughtOnTheFileAndRegionPages()
        {
            using (var wizard = new Wizard(Devices.Speak510))
            {
                wizard.Next();
                // The package has regions, so Next goes on to the region page when the device is
                // present. Each Next with the device unplugged gives the same message and stays on
                // the current page.
                wizard.Choose(Hardware.Package("2.2.0", "0422", Speak510Regions));
                Hardware.Change("sp510", "attached", "false");
                wizard.Next();
                Hardware.Change("sp510", "attached", "true");
                wizard.Next();
                Hardware.Change("sp510", "attached", "false");
                wizard.Next();

                Assert.Equal(new[] { "No device that fits the firmware file is attached.", "No device that fits the firmware file is attached." }, wizard.Messages);
                Assert.IsType<LanguageRegionSelectionPage>(wizard.CurrentPage);
            }
        }

        [Fact]
        public void RegionAndLanguageAreChosenAndReachTheDevice()
        {
            // Swapping selfPowered for dockableHeadset leaves the device's region='2' and
            // language='1031' in place.
            var dockable = Devices.Speak510.Replace("selfPowered='true'", "dockableHeadset='true'");
            using (var wizard = new Wizard(dockable, "/language:3082"))
            {
                wizard.Next();
                wizard.Choose(Hardware.Package("2.2.0", "0422", Speak510Regions));
                Assert.False(wizard.Find<Label>("labelBottomStatus").Visible);
                wizard.Next();

                Assert.IsType<LanguageRegionSelectionPage>(wizard.CurrentPage);
                var regions = wizard.Find<ComboBox>("comboBoxRegion");
                Assert.Equal(new[] { "Americas", "Europe" }, regions.Items.Cast<object>().Select(r => r.ToString()));
                // Americas is region 2, the device's stored region, and /language:3082 selects
                // Spanish within it.
                Assert.Equal("Americas", regions.SelectedItem.ToString());
                Assert.Equal("English, Spanish", wizard.Find<Label>("labelLanguagesInRegion").Text);
                Assert.Equal("Spanish", wizard.Find<ComboBox>("comboBoxHeadsetLanguage").SelectedItem.ToString());

                wizard.Next();
                // The device's language 1031 is German, which Americas lacks, so Next warns before
                // the update. The chosen region 2 reaches FirmwareUpdateApi.LanguagePackRegion.
                Assert.StartsWith("The current language in the device is\nnot present in the selected region.", wizard.Messages.Single());
                Assert.Equal(2, wizard.Model.FirmwareUpdateApi.LanguagePackRegion);
                wizard.WaitForTheUpdate();

                var device = Hardware.Device("sp510");
                // After the update the device reports the new version, the chosen region and the
                // command-line language.
                Assert.Equal(new[] { "2.2.0", "2", "3082" }, new[] { "firmwareVersion", "region", "language" }.Select(a => (string)device.Attribute(a)));
            }
        }

        [Fact]
        public void WithoutARegionToChooseTheBaseLanguageIsNotWarnedOf()
        {
            var dockable = Devices.Speak510.Replace("selfPowered='true'", "dockableHeadset='true'");
            using (var wizard = new Wizard(dockable))
            {
                wizard.Next();
                // The package has a language file but no region collection, so the region combo
                // stays hidden and Next continues without the language warning.
                wizard.Choose(Hardware.Package("2.2.0", "0422", "<FirmwareFile name='es.bin' languageId='3082' languageName='Spanish'/>"));
                wizard.Next();
                Assert.False(wizard.Find<ComboBox>("comboBoxRegion").Visible);

                wizard.Next();
                Assert.Empty(wizard.Messages);
                Assert.IsType<GenericDownloadPage>(wizard.CurrentPage);
            }
        }

        [Fact]
        public void APreferredRegionIsSelectedAndAPackageWithoutRegionsSkipsThePage()
        {
            using (var wizard = new Wizard(Devices.Speak510, "/region:1"))
            {
                wizard.Next();
                wizard.Choose(Hardware.Package("2.2.0", "0422", Speak510Regions));
                wizard.Next();
                // /region:1 overrides the device's stored region 2, so Europe is selected. The
                // headset language comes out English.
                Assert.Equal("Europe", wizard.Find<ComboBox>("comboBoxRegion").SelectedItem.ToString());
                Assert.Equal("English", wizard.Find<ComboBox>("comboBoxHeadsetLanguage").SelectedItem.ToString());

                // Two Back clicks return to device selection. The second package has no regions,
                // so Next skips the region page.
                wizard.Click("buttonBack");
                wizard.Click("buttonBack");
                wizard.Next();
                wizard.Choose(Hardware.Package("2.2.0", "0422"));
                wizard.Next();
                Assert.IsType<GenericDownloadPage>(wizard.CurrentPage);
                wizard.WaitForTheUpdate();
            }
        }

        [Fact]
        public void TheUpdateRunsToTheEndAndFinishCloses()
        {
            var package = Hardware.Package("2.2.0", "0422");
            // The log is deleted first so its text can only come from this run's /log output.
            var log = Path.Combine(Path.GetTempPath(), "FirmwareUpdate.log");
            File.Delete(log);
            using (var wizard = new Wizard(Devices.Speak510, "/log"))
            {
                wizard.Next();
                wizard.Choose(package);
                wizard.Next();

                // Starting the update stores the package path and the dfuProductId 0x0421 as
                // recovery settings. They are needed if the device stays in update mode.
                Assert.Equal(package, Settings.Default.RecoveryFirmwareFilename);
                Assert.Equal(0x0421, Settings.Default.RecoveryProductId);
                Assert.Equal("Finish", wizard.Find<Button>("buttonNext").Text);
                Assert.False(wizard.Find<Button>("buttonNext").Enabled);
                // Waiting for progress of 50 shows the update passing through a midpoint before it
                // completes at 100.
                wizard.WaitUntil(() => wizard.Find<ProgressBar>("progressBar1").Value >= 50);
                wizard.WaitForTheUpdate();

                Assert.Equal(100, wizard.Find<ProgressBar>("progressBar1").Value);
                Assert.Equal("Firmware update completed", wizard.Find<Label>("labelStatus").Text);
                Assert.Equal("2.2.0", (string)Hardware.Device("sp510").Attribute("firmwareVersion"));
                // A completed update clears the saved file name.
                Assert.Equal("", Settings.Default.RecoveryFirmwareFilename);
                Assert.Contains("Firmware update completed", File.ReadAllText(log));
                Assert.Empty(wizard.Messages);

                // After the update the Next button reads Finish, and pressing it closes the form.
                wizard.Next();
                Assert.True(wizard.Form.IsDisposed || !wizard.Form.Visible);
            }
        }

        [Fact]
        public void ADeviceUnpluggedDuringTheUpdateGetsTheRecoverySteps()
        {
            using (var wizard = new Wizard(Devices.Speak510))
            {
                wizard.Next();
                wizard.Choose(Hardware.Package("2.2.0", "0422"));
                wizard.Next();
                // The device is unplugged once progress reaches 20, partway into the update.
                wizard.WaitUntil(() => wizard.Find<ProgressBar>("progressBar1").Value >= 20);
                Hardware.Change("sp510", "attached", "false");
                wizard.WaitForTheUpdate();

                Assert.StartsWith("Update failed.", wizard.Messages.Single());
                Assert.Contains("1. Unplug the device from USB.\n2. Power the device off and on.\n3. Plug the device", wizard.Messages.Single());
                // The device is left in update mode, and the recovery product id stays saved for a
                // later restore.
                Assert.Equal("update", (string)Hardware.Device("sp510").Attribute("mode"));
                Assert.Equal(0x0421, Settings.Default.RecoveryProductId);
            }
        }

        [Fact]
        public void ADeviceLeftInUpdateModeIsRestoredWithTheSavedFile()
        {
            // The replacement drops powerCycle='true' and changes the protocol to 2.
            var device = Devices.Biz2400InUpdateMode.Replace("fwuProtocols='1' powerCycle='true'", "fwuProtocols='2'");
            var package = Hardware.Package("1.1.0", "0969");
            Settings.Default.RecoveryFirmwareFilename = package;
            // 0x096A equals this device's dfuProductId, so the saved file is offered for it.
            Settings.Default.RecoveryProductId = 0x096A;
            using (var wizard = new Wizard(device))
            {
                wizard.Next();
                Assert.Equal(package, wizard.Find<TextBox>("textBoxFirmwareFile").Text);
                wizard.Next();
                wizard.WaitForTheUpdate();

                // A successful restore removes the mode attribute and installs the saved package's
                // version.
                Assert.Null(Hardware.Device("biz").Attribute("mode"));
                Assert.Equal("1.1.0", (string)Hardware.Device("biz").Attribute("firmwareVersion"));
            }
        }

        [Fact]
        public void TheSavedFileIsNotOfferedForAnotherProduct()
        {
            Settings.Default.RecoveryFirmwareFilename = Hardware.Package("1.1.0", "0969");
            // 0x0954 does not match this device's dfuProductId 096A, so the saved file is not
            // offered.
            Settings.Default.RecoveryProductId = 0x0954;
            using (var wizard = new Wizard(Devices.Biz2400InUpdateMode))
            {
                wizard.Next();
                Assert.Equal("", wizard.Find<TextBox>("textBoxFirmwareFile").Text);
                Assert.False(wizard.Find<Button>("buttonNext").Enabled);
            }
        }

        [Fact]
        public void ADfuDeviceGetsTheVersionInItsSerialNumberAndIsAskedToBeUnplugged()
        {
            using (var wizard = new Wizard(Devices.Evolve65))
            {
                wizard.Answer = message =>
                {
                    // The handler runs for each message and unplugs only at the second. The first
                    // prompt is therefore answered with the device still attached and must be
                    // shown again.
                    if (wizard.Messages.Count == 2)
                    {
                        Hardware.Change("ev65", "attached", "false");
                    }
                    return 0;
                };
                wizard.NextWithoutServer();
                wizard.Choose(Hardware.Package("1.5.4000", "2456"));
                wizard.Next();
                wizard.WaitForTheUpdate();

                // Worked value: the expected string is the old serial EV65SN followed by 01, 05
                // and FA0, which are 1, 5 and 4000 from version 1.5.4000 in hexadecimal.
                Assert.Equal("EV65SN0105FA0", (string)Hardware.Device("ev65").Attribute("serialNumber"));
                Assert.Equal(new[] { "Please unplug the device from the\ncomputer to finalize the update.", "Please unplug the device from the\ncomputer to finalize the update." },
                             wizard.Messages);
            }
        }

        [Fact]
        public void ASelfPoweredDeviceIsAskedToBePoweredOff()
        {
            using (var wizard = new Wizard(Devices.Speak510.Replace("selfPowered='true'", "selfPowered='true' powerCycle='true'")))
            {
                wizard.Answer = message =>
                {
                    // Unplugging at the first prompt means the power-off request is expected
                    // exactly once.
                    Hardware.Change("sp510", "attached", "false");
                    return 0;
                };
                wizard.Next();
                wizard.Choose(Hardware.Package("2.2.0", "0422"));
                wizard.Next();
                wizard.WaitForTheUpdate();

                Assert.Equal("Please power off the device and unplug it\nfrom the computer to finalize the update.", wizard.Messages.Single());
            }
        }
    }
}
