/*
 * Tests for the check-for-updates page of the wizard. Each test publishes firmware info, and
 * sometimes a package, on the shared FirmwareServer fixture, then starts a wizard over one
 * device-file record and moves to that page. Labels and buttons are read only after WaitUntil,
 * because their texts change while the test runs. The tests check status texts, page moves and the
 * messages shown, and after an update they check the device record's firmwareVersion.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace FenteVel.Tests
{
    public class CheckForUpdatesTests : IClassFixture<FirmwareServer>
    {
        /// <summary>
        /// A device-file record for the stubs. The path sp510 is how Hardware.Device finds it again
        /// after an update. The scanner stub reports productId 0422 in normal mode and dfuProductId
        /// 0421 in update mode. gnProtocol='true' lets the GN protocol stub answer while the record
        /// is not in update mode. The server entries in these tests are published under 0421, the
        /// dfuProductId.
        /// </summary>
        private const string Speak510WithServer = "<Device path='sp510' vendorId='0B0E' productId='0422' dfuProductId='0421' name='Speak 510' serialNumber='SP510SN' " +
            "firmwareVersion='2.1.100' valueAndServicePack='Value 1' gnProtocol='true' fwuProtocols='4' firmwareInfoUrl='https://www.vendor.example/firmwareinfo_0421.xml'/>";

        /// <summary>
        /// xUnit makes one fixture for the class and hands it to every test, so files published by
        /// one test can still be in its folder for later tests.
        /// </summary>
        private readonly FirmwareServer server;

        public CheckForUpdatesTests(FirmwareServer server)
        {
            this.server = server;
        }

        /// <summary>
        /// Moves the wizard one page on and fails the test unless that page is CheckForUpdatesPage,
        /// so each test starts on that page. Args are passed on as the wizard's command-line
        /// arguments.
        /// </summary>
        private static Wizard CheckForUpdates(string devices, params string[] args)
        {
            var wizard = new Wizard(devices, args);
            wizard.Next();
            Assert.IsType<CheckForUpdatesPage>(wizard.CurrentPage);
            return wizard;
        }

        /// <summary>
        /// Copies a package built for this version and these product ids into the server folder
        /// under the given name. Overwrite is true because the shared folder may already hold a
        /// file of that name from another test.
        /// </summary>
        private void PublishPackage(string name, string version, string productIds)
        {
            File.Copy(Hardware.Package(version, productIds), Path.Combine(server.Folder, name), true);
        }

        [Fact]
        public void ANewerVersionIsDownloadedAndInstalledWithoutTheFilePage()
        {
            // The package lists 0422, the normal-mode product id, while the server entry is
            // published under 0421. The release notes URL is given as the bare text notes.html.
            PublishPackage("speak510.zip", "2.2.0", "0422");
            server.Publish("0421", "2.2.0", "speak510.zip", "<ReleaseNotesUrl>notes.html</ReleaseNotesUrl>");
            using (var wizard = CheckForUpdates(Speak510WithServer))
            {
                wizard.WaitUntil(() => wizard.Find<Button>("buttonNext").Enabled);

                Assert.Equal("Download complete", wizard.Find<Label>("labelDownloadStatus").Text);
                // The current version label shows firmwareVersion and valueAndServicePack from the
                // record, separated by two spaces.
                Assert.Equal("2.1.100  Value 1", wizard.Find<Label>("labelCurrentFirmwareVersion").Text);
                Assert.Equal("2.2.0", wizard.Find<Label>("labelFirmwareVersion").Text);
                Assert.Equal("2026-11-30", wizard.Find<Label>("labelReleaseDate").Text);
                Assert.Equal("Your device firmware is not up-to-date.", wizard.Find<Label>("labelUpdateAdvise").Text);
                Assert.True(File.Exists(Path.Combine(wizard.Model.FirmwareDownloadFolder, "speak510.zip")));

                // The link handler is private, so it is called through reflection with a null
                // sender and null event args. Clicking the link with notes.html as the URL is
                // expected to give exactly one message.
                typeof(CheckForUpdatesPage).GetMethod("linkLabelReleaseNote_LinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Invoke(wizard.CurrentPage, new object[] { null, null });
                Assert.Equal("Invalid release notes URL", wizard.Messages.Single());

                // Because the download has completed, Next skips the file selection page and goes
                // straight to the download page.
                wizard.Next();
                Assert.IsType<GenericDownloadPage>(wizard.CurrentPage);
                wizard.WaitForTheUpdate();
                Assert.Equal("2.2.0", (string)Hardware.Device("sp510").Attribute("firmwareVersion"));
            }
        }

        [Fact]
        public void AnUpToDateDeviceIsAdvisedAndAskedOnNext()
        {
            // The published version equals the record's firmwareVersion 2.1.100, so the device
            // counts as up to date.
            PublishPackage("speak510-same.zip", "2.1.100", "0422");
            server.Publish("0421", "2.1.100", "speak510-same.zip");
            using (var wizard = CheckForUpdates(Speak510WithServer))
            {
                wizard.WaitUntil(() => wizard.Find<Label>("labelUpdateAdvise").Text.Contains("up-to-date."));
                Assert.Equal("Your device firmware is up-to-date. You should not upgrade.", wizard.Find<Label>("labelUpdateAdvise").Text);
                // In the up-to-date case Next stays disabled until the user starts the download
                // with buttonDownloadOrAbort.
                Assert.False(wizard.Find<Button>("buttonNext").Enabled);

                wizard.Click("buttonDownloadOrAbort");
                wizard.WaitUntil(() => wizard.Find<Button>("buttonNext").Enabled);
                // With the reply that this lambda gives to the question on Next, the wizard is
                // expected to stay on the check page.
                wizard.Answer = message => 1;
                wizard.Next();

                Assert.Equal("Your device firmware is up-to-date.\nDo you want to continue anyway?", wizard.Messages.Single());
                Assert.IsType<CheckForUpdatesPage>(wizard.CurrentPage);
            }
        }

        [Fact]
        public void ADownloadCanBeAbortedAndStartedAgain()
        {
            // HeldPackage keeps the download running until Release, which is what allows the Abort
            // state to be reached.
            using (var package = new HeldPackage(Hardware.Package("2.2.0", "0422")))
            {
                server.Publish("0421", "2.2.0", package.Url);
                using (var wizard = CheckForUpdates(Speak510WithServer))
                {
                    wizard.WaitUntil(() => wizard.Find<Button>("buttonDownloadOrAbort").Text == "Abort");
                    wizard.Click("buttonDownloadOrAbort");
                    wizard.WaitUntil(() => wizard.Find<Label>("labelDownloadStatus").Text == "Download aborted");
                    // An aborted download leaves no firmware file set in the model.
                    Assert.Null(wizard.Model.FirmwareFilename);

                    package.Release();
                    // The same button that aborted the download starts it again.
                    wizard.Click("buttonDownloadOrAbort");
                    wizard.WaitUntil(() => wizard.Find<Label>("labelDownloadStatus").Text == "Download complete");
                    Assert.True(wizard.Find<Button>("buttonNext").Enabled);
                    File.Delete(wizard.Model.FirmwareFilename);
                }
            }
        }

        [Fact]
        public void AnUnpublishedFirmwareIsChosenFromAFile()
        {
            // The version 0.0.0 is expected to be shown as firmware that is not yet published.
            server.Publish("0421", "0.0.0", "speak510.zip");
            using (var wizard = CheckForUpdates(Speak510WithServer))
            {
                wizard.WaitUntil(() => wizard.Find<Label>("labelFirmwareStatus").Text == "Firmware for your product is not yet published");
                wizard.Next();
                Assert.IsType<FirmwareFileSelectionPage>(wizard.CurrentPage);

                // The package is picked as a file, since nothing usable can be downloaded.
                wizard.Choose(Hardware.Package("2.2.0", "0422"));
                wizard.Next();
                Assert.IsType<GenericDownloadPage>(wizard.CurrentPage);
                wizard.WaitForTheUpdate();
                Assert.Equal("2.2.0", (string)Hardware.Device("sp510").Attribute("firmwareVersion"));
                Assert.Empty(wizard.Messages);
            }
        }

        [Fact]
        public void AnOtaHeadsetIsLookedUpByItsDfuProductId()
        {
            // Only 24A0 is published, so the test passes only if the headset is looked up under
            // that id.
            server.Publish("24A0", "1.3.0", "evolve2-65.zip");
            using (var wizard = CheckForUpdates(Devices.Link370("0011223344AA"), "/sn:HS1"))
            {
                wizard.WaitUntil(() => wizard.Find<Label>("labelFirmwareVersion").Text == "1.3.0");
                Assert.Equal("1.2.0", wizard.Find<Label>("labelCurrentFirmwareVersion").Text);
            }
        }

        [Theory]
        [InlineData("<MinimumFirmwareForAnnouncement>3.0.0</MinimumFirmwareForAnnouncement>", "2.2.0", "There are no firmware updates for your device.")]
        [InlineData(null, "2.2.0", "Unable to retrieve firmware info from Fenlario server")]
        public void TheServerAnswerIsTold(string more, string latestVersion, string status)
        {
            server.Publish("0421", latestVersion, "speak510.zip", more);
            if (more == null)
            {
                // With more null, the info file is deleted right after publishing. The server then
                // has no entry for 0421, and exactly one message is expected.
                File.Delete(Path.Combine(server.Folder, "firmwareinfo_0421.xml"));
            }
            using (var wizard = CheckForUpdates(Speak510WithServer))
            {
                wizard.WaitUntil(() => wizard.Find<Label>("labelFirmwareStatus").Text == status);
                Assert.Equal(more == null ? 1 : 0, wizard.Messages.Count);
            }
        }

        [Fact]
        public void AFileTheServerLacksIsTold()
        {
            // The entry names a file that is never copied into the server folder, so the download
            // fails and the button offers Retry.
            server.Publish("0421", "2.2.0", "missing.zip");
            using (var wizard = CheckForUpdates(Speak510WithServer))
            {
                wizard.WaitUntil(() => wizard.Find<Label>("labelDownloadStatus").Text == "File not found on Fenlario server");
                Assert.Equal("Retry", wizard.Find<Button>("buttonDownloadOrAbort").Text);
            }
        }

        [Fact]
        public void AnUpdaterOlderThanTheServerAsksForCloses()
        {
            // Asking for updater version 99.0 is expected to close or hide the form after one
            // message.
            server.Publish("0421", "2.2.0", "speak510.zip", "<MinimumFirmwareUpdaterAppVersion>99.0</MinimumFirmwareUpdaterAppVersion>");
            using (var wizard = CheckForUpdates(Speak510WithServer))
            {
                wizard.WaitUntil(() => wizard.Form.IsDisposed || !wizard.Form.Visible);
                Assert.StartsWith("You need to update your Fenlario Direct to version 99.0", wizard.Messages.Single());
            }
        }
    }
}
