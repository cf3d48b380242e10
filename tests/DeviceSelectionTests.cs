/*
 * Tests the device-selection page through the Wizard harness. Each test describes the attached
 * hardware as device XML from Devices, opens the main form on it, and checks the list box, the
 * buttons and the Model fields that Next fills in. Hardware.Attach and Hardware.Change alter the
 * simulated devices between steps, so a later refresh or device-change message sees the new state.
 * Command-line arguments given to the Wizard preselect a device, and the tests read the program's
 * messages from wizard.Messages.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using FirmwareUpdateApi;
using Xunit;

namespace FenteVel.Tests
{
    public class DeviceSelectionTests
    {
        [Fact]
        public void ChoosingADeviceHandsItToTheModelAndOpensTheFilePage()
        {
            // The three records joined by + describe one set of attached devices. The expected
            // list puts the normal-mode devices first, then a restore entry for the update-mode
            // device, then the dongle's headsets, each prefixed by "-  ".
            using (var wizard = new Wizard(Devices.Evolve65 + Devices.Biz2400InUpdateMode + Devices.Link370("0011223344AA")))
            {
                Assert.Equal("Fenlario Firmware Updater", wizard.Form.Text);
                Assert.Equal(new[] { "Evolve 65", "Link 370", "Restore Biz 2400 (firmware update mode)", "-  Evolve2 65 (Evolve2 65)", "-  Evolve2 65 (Evolve 75)" },
                             wizard.Devices.Items.Cast<object>().Select(item => item.ToString()));
                // On this page the Back button is labelled Refresh, and the second test clicks it
                // to rescan the hardware.
                Assert.Equal("Refresh", wizard.Find<Button>("buttonBack").Text);
                Assert.True(wizard.Find<CheckBox>("checkBoxCheckForLatestFirmware").Visible);

                wizard.Find<CheckBox>("checkBoxCheckForLatestFirmware").Checked = false;
                wizard.Next();

                Assert.IsType<FirmwareFileSelectionPage>(wizard.CurrentPage);
                Assert.Equal("Evolve 65", wizard.Model.DeviceToUpdate.Name);
                // 0x0954 is the record's dfuProductId, not its productId 2456, so the model keeps
                // the update-mode product id of the chosen device.
                Assert.Equal(0x0954, wizard.Model.FirmwareUpdateModeUsbProductId);
                Assert.False(wizard.Model.DownloadFirmwareFromFenlario);
                // The shown version is firmwareVersion and valueAndServicePack joined by two
                // spaces: "1.4.3900" + "  " + "Value 2".
                Assert.Equal("1.4.3900  Value 2", wizard.Find<Label>("labelCurrentFirmwareVersionValue").Text);
            }
        }

        [Fact]
        public void TheListFollowsTheHardwareOnRefreshAndOnDeviceChangeMessages()
        {
            using (var wizard = new Wizard(Devices.Evolve65))
            {
                Assert.Single(wizard.Devices.Items);

                // After the hardware changes, the Refresh click must list both devices and keep
                // the earlier selection.
                Hardware.Attach(Devices.Evolve65 + Devices.Speak510);
                wizard.Click("buttonBack");
                Assert.Equal(2, wizard.Devices.Items.Count);
                Assert.Equal("Evolve 65", wizard.Devices.SelectedItem.ToString());

                Hardware.Change("ev65", "attached", "false");
                // 0x0219 is WM_DEVICECHANGE and 0x8004 is DBT_DEVICEREMOVECOMPLETE. WndProc is
                // protected, so reflection calls it on the form to make the list rebuild without a
                // click.
                var message = Message.Create(wizard.Form.Handle, 0x0219, (System.IntPtr)0x8004, System.IntPtr.Zero);
                typeof(MainForm).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(wizard.Form, new object[] { message });
                Assert.Equal(new[] { "Speak 510" }, wizard.Devices.Items.Cast<object>().Select(item => item.ToString()));
                Assert.False(wizard.Find<CheckBox>("checkBoxCheckForLatestFirmware").Visible);
            }
        }

        [Fact]
        public void DevicesInUpdateModeAreListedForRecoveryAndTwoOfThemStopNext()
        {
            // Both records carry mode='update', one with another vendorId, and both must become
            // RecoverableDevice entries.
            using (var wizard = new Wizard(Devices.Biz2400InUpdateMode + Devices.RecoveryVendorDevice))
            {
                Assert.All(wizard.Devices.Items.Cast<object>(), item => Assert.IsType<RecoverableDevice>(item));
                Assert.Equal(2, wizard.Devices.Items.Count);

                // With two recoverable devices attached, Next shows a message and stays on the
                // page, leaving Model.DeviceToRecover null.
                wizard.Next();

                Assert.Contains("There are multiple Fenlario devices connected", wizard.Messages.Single());
                Assert.IsType<DeviceSelectionPage>(wizard.CurrentPage);
                Assert.Null(wizard.Model.DeviceToRecover);
            }
        }

        [Fact]
        public void TheRealProductIdIsAskedOverGnProtocolAndKeptWithoutIt()
        {
            // Traced: the first record has realProductId 0422 and gnProtocol true, giving 0x0422.
            // The second has gnProtocol switched off, so it keeps productId 0x2456. The results
            // follow the attach order.
            Hardware.Attach(Devices.Speak510 + Devices.Evolve65.Replace("gnProtocol='true'", "gnProtocol='false'"));
            var fwuDevices = new System.Collections.Generic.List<FwuDevice>();
            new Model().GetAvailableDevices(fwuDevices, new System.Collections.Generic.List<RecoverableDevice>(),
                                            new System.Collections.Generic.List<ChildDeviceScannerInterface.ChildDeviceInfo>());

            Assert.Equal(new[] { 0x0422, 0x2456 }, fwuDevices.Select(d => d.NormalModeProductId));
        }

        [Fact]
        public void OnlyHeadsetsThatTheDongleReportsWithTheOtaProtocolAreListed()
        {
            // Here the dongle is connected to the second headset's address, and no headset entry
            // appears. In the first test, connected to the first headset's address, both entries
            // appeared.
            using (var wizard = new Wizard(Devices.Link370("0011223344BB")))
            {
                Assert.Equal(new[] { "Link 370" }, wizard.Devices.Items.Cast<object>().Select(item => item.ToString()));
            }
        }

        [Fact]
        public void ChoosingAHeadsetConnectsTheDongleToIt()
        {
            // /sn:HS2 preselects the second headset's entry by its serial number.
            using (var wizard = new Wizard(Devices.Link370("0011223344AA"), "/sn:HS2"))
            {
                Assert.Equal("-  Evolve2 65 (Evolve 75)", wizard.Devices.SelectedItem.ToString());
                Assert.True(wizard.Find<CheckBox>("checkBoxCheckForLatestFirmware").Visible);
                wizard.Find<CheckBox>("checkBoxCheckForLatestFirmware").Checked = false;

                wizard.Next();

                // After Next, the dongle's connected attribute holds the chosen headset's
                // btAddress, and the model holds an OTA target instead of a device to update.
                Assert.Equal("0011223344BB", (string)Hardware.Device("link").Attribute("connected"));
                Assert.Equal("HS2", wizard.Model.DeviceToOtaUpdate.DeviceInfo.ChildDeviceSerialNumber);
                Assert.Null(wizard.Model.DeviceToUpdate);
            }
        }

        [Theory]
        [InlineData("/pid:0422")]
        [InlineData("/sn:SP510SN")]
        [InlineData("/path:SP510")]
        public void TheCommandLinePreselectsADevice(string argument)
        {
            // Before the Speak 510 come a device without a serial number and one whose serial number is a part of the Speak 510's.
            var devices = Devices.Evolve65.Replace("serialNumber='EV65SN' ", "") +
                          Devices.Evolve65.Replace("'ev65'", "'ev65b'").Replace("EV65SN", "SN") + Devices.Speak510;
            // All three arguments must reach the last record. /pid:0422 matches its realProductId
            // rather than productId 0420. /path:SP510 matches path 'sp510' although the case
            // differs. /sn must skip the record with no serial and must not accept "SN", which is
            // only part of "SP510SN".
            using (var wizard = new Wizard(devices, argument))
            {
                Assert.Equal("Speak 510", wizard.Devices.SelectedItem.ToString());
            }
        }

        [Fact]
        public void CancelClosesTheProgram()
        {
            using (var wizard = new Wizard(Devices.Evolve65))
            {
                wizard.Click("buttonCancel");
                // Either state counts as closed, since the form may be hidden or disposed.
                Assert.True(wizard.Form.IsDisposed || !wizard.Form.Visible);
            }
        }
    }
}
