/*
 * Builds the wizard page where the user picks a language pack region and a voice prompt language
 * before a firmware update. OnVisible reads the device's current region and language codes, then
 * fills the region and language combo boxes from the build vector and picks a starting item in
 * each. Picking a region runs comboBoxNewRegion_SelectedIndexChanged, which fills
 * languagesInSelectedRegion and the label that lists that region's languages. OnNext uses that
 * list to warn about a base language change, checks the update preconditions, and writes the
 * chosen region and language into the shared Model; OnBack sets both back to 0.
 */
namespace FenteVel
{
    using FwBuildVectorReader;
    using FirmwareUpdateApi;
    using FenteVel.Properties;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Text;
    using System.Windows.Forms;

    public partial class LanguageRegionSelectionPage : Form, IWizardPage
    {
        private readonly Model model;
        private readonly IWizardController controller;

        /// <summary>
        /// Holds the languages of the region picked in comboBoxRegion; only the region combo's
        /// change handler fills it, and OnNext reads it.
        /// </summary>
        private readonly List<NameIdPair> languagesInSelectedRegion;

        /// <summary>
        /// Each of these codes stays 0 when it could not be read, and 0 is what later checks treat
        /// as "no value".
        /// </summary>
        private int currentRegionCode;
        private int currentBaseLanguageCode;    // = GetLanguageCode on the primary GNP address.
        private int currentHeadsetLanguageCode; // = GetLanguageCode on GNP address 0x000A.

        /// <summary>
        /// While true, the region combo's change handler returns at once, so adding items one by
        /// one does not rebuild the language list for each item.
        /// </summary>
        private bool ignoreRegionComboboxChanges;

        public LanguageRegionSelectionPage(Model model, IWizardController controller)
        {
            this.model = model;
            this.controller = controller;

            languagesInSelectedRegion = new List<NameIdPair>();

            this.InitializeComponent();
        }

        public Panel MainPanel { get { return this.panel1; } }


        public void OnVisible()
        {
            // These flags turn false only when a connected device says it has no region or no
            // language support; an OTA device or no device at all leaves both true.
            var needsLanguageCode = true;
            var needsRegionCode = true;

            this.currentRegionCode = 0;
            this.currentBaseLanguageCode = 0;
            this.currentHeadsetLanguageCode = 0;

            // Both combos and the label are emptied on each visit, so items and the selection
            // never carry over from an earlier visit to this page.
            this.comboBoxRegion.Items.Clear();
            this.comboBoxHeadsetLanguage.Items.Clear();
            this.labelLanguagesInRegion.Text = "";

            if (this.model.DeviceToUpdate != null)
            {
                if (this.model.DeviceToUpdate.SupportsLanguagePackRegion)
                {
                    // Get the newly installed language pack region
                    try
                    {
                        // A failed read is only traced, so the region code stays 0 and the page
                        // still opens.
                        this.currentRegionCode = this.model.DeviceToUpdate.GetLanguagePackRegion(this.model.DeviceToUpdate.PrimaryGnpAddress);
                    }
                    catch (Exception exc)
                    {
                        Trace.WriteLine("Exception reading language pack region: " + exc.Message);
                    }
                }
                else
                {
                    needsRegionCode = false;
                }

                if (this.model.DeviceToUpdate.SupportsLanguageCode)
                {
                    if (this.model.DeviceToUpdate.HasDockableHeadset)
                    {
                        // 'Base' language is the language in the base unit.
                        try
                        {
                            // Only devices with a dockable headset set the base code, so the
                            // warning in OnNext can only appear for them.
                            this.currentBaseLanguageCode = this.model.DeviceToUpdate.GetLanguageCode(this.model.DeviceToUpdate.PrimaryGnpAddress);
                        }
                        catch (Exception exc)
                        {
                            Trace.WriteLine(string.Format("Exception reading language code from GNP address {0}: {1}", this.model.DeviceToUpdate.PrimaryGnpAddress, exc.Message));
                        }
                        // 'Headset' language is the language of the docked headset. We read it and show it in the combo box, but we don't change it.
                        try
                        { // 0xA = docked headset GNP address
                            this.currentHeadsetLanguageCode = this.model.DeviceToUpdate.GetLanguageCode(0x000A);
                        }
                        catch (Exception exc)
                        {
                            Trace.WriteLine("Exception reading language code from docked headset: ", exc.Message);
                        }
                    }
                    else
                    {
                        // This device has only one language, so Base and Headset language are the same.
                        try
                        {
                            this.currentHeadsetLanguageCode = this.model.DeviceToUpdate.GetLanguageCode(this.model.DeviceToUpdate.PrimaryGnpAddress);
                        }
                        catch (Exception exc)
                        {
                            Trace.WriteLine(string.Format("Exception reading language code from GNP address {0}: {1}", this.model.DeviceToUpdate.PrimaryGnpAddress, exc.Message));
                        }
                    }
                }
                else
                {
                    needsLanguageCode = false;
                }
            }
            else if (this.model.DeviceToOtaUpdate != null)
            {
                this.currentHeadsetLanguageCode = this.model.DeviceToOtaUpdate.CurrentLanguage;
            }

            if (this.model.FirmwareUpdateApi.BuildVectorInfo.HasRegionSpecificFirmwareFiles && needsRegionCode)
            {
                // Show region selection combo
                this.panelRegionSelection.Visible = true;

                NameIdPair selectedPair = null;
                // Set before filling the combo and cleared before the selection below, so only the
                // final selection runs the handler and fills languagesInSelectedRegion.
                ignoreRegionComboboxChanges = true;

                // Find all RegionInfo objects in the build vector where TargetID = BP
                foreach (var c in this.model.FirmwareUpdateApi.BuildVectorInfo.RegionCollections.Where(x => (x.Type == FirmwareBuildVector.RegionCollectionType.Device && x.TargetId == FirmwareBuildVector.TargetID.TargetIdBp)))
                {
                    foreach (var r in c.Regions)
                    {
                        NameIdPair p = new NameIdPair(r.Value.Id, r.Value.Name);

                        if (!this.comboBoxRegion.Items.Contains(p))
                        {
                            this.comboBoxRegion.Items.Add(p);
                        }

                        // The first region, in build vector order, that matches either the
                        // preferred region or the current one wins. If the current region comes
                        // before the preferred one, the current one is chosen.
                        if (selectedPair == null)
                        {
                            if (r.Value.Id == this.model.PreferredLanguagePackRegion)
                            {
                                selectedPair = p;
                            }
                            else if (r.Value.Id == this.currentRegionCode)
                            {
                                selectedPair = p;
                            }
                        }
                    }
                }

                ignoreRegionComboboxChanges = false;

                if (selectedPair != null)
                {
                    this.comboBoxRegion.SelectedItem = selectedPair;
                }
                else
                {
                    // Without a match the first item in the list is selected; the combo is sorted,
                    // so this is the first item in sorted order, not the first one read.
                    this.comboBoxRegion.SelectedIndex = 0;
                }
            }
            else
            {
                this.panelRegionSelection.Visible = false;
            }

            if (this.model.FirmwareUpdateApi.BuildVectorInfo.HasLanguageSpecificFirmwareFiles && needsLanguageCode)
            {
                this.labelHeadsetLanguage.Visible = true;
                this.comboBoxHeadsetLanguage.Visible = true;

                // Show language selection combo
                NameIdPair selectPair = null;

                // Find all FirmwareFileInfo objects in the build vector that have a language id
                foreach (FirmwareBuildVector.FirmwareFileInfo fileInfo in this.model.FirmwareUpdateApi.BuildVectorInfo.FirmwareFiles.Where(x => x.LanguageId.HasValue))
                {
                    NameIdPair p = new NameIdPair(fileInfo.LanguageId.Value, fileInfo.LanguageName);

                    if (!this.comboBoxHeadsetLanguage.Items.Contains(p))
                    {
                        this.comboBoxHeadsetLanguage.Items.Add(p);
                    }

                    // The same first-match rule as for regions applies, checked against the
                    // preferred language code and then the headset code read above.
                    if (selectPair == null)
                    {
                        if (fileInfo.LanguageId.Value == this.model.PreferredLanguageCode)
                        {
                            selectPair = p;
                        }
                        else if (fileInfo.LanguageId.Value == this.currentHeadsetLanguageCode)
                        {
                            selectPair = p;
                        }
                    }
                }

                if (selectPair != null)
                {
                    this.comboBoxHeadsetLanguage.SelectedItem = selectPair;
                }
                else
                {
                    // When nothing matched, the pair with id 0x0409 and name "English" is tried,
                    // and only if the list does not contain it is the first item selected.
                    NameIdPair english = new NameIdPair(0x0409, "English");
                    if (this.comboBoxHeadsetLanguage.Items.Contains(english))
                    {
                        this.comboBoxHeadsetLanguage.SelectedItem = english;
                    }
                    else
                    {
                        this.comboBoxHeadsetLanguage.SelectedIndex = 0;
                    }
                }
            }
            else
            {
                this.labelHeadsetLanguage.Visible = false;
                this.comboBoxHeadsetLanguage.Visible = false;
            }
        }

        /// <summary>
        /// Zeroing both model values means a page that is passed over leaves no region or language
        /// behind for the update.
        /// </summary>
        public bool OnBack()
        {
            // Clear any region required that has been set
            model.LanguageCode = 0;
            model.LanguagePackRegion = 0;
            return true;
        }

        public bool OnNext()
        {
            // If the base language would change after the update, warn the user. Without a region
            // to choose, the region and with it the base language stay as they are.
            if (this.currentBaseLanguageCode != 0 && this.comboBoxRegion.Visible)
            {
                var found = false;
                // The current base language is looked for among the languages of the chosen
                // region; when it is not there, the user must press OK or stay on this page.
                foreach (var x in this.languagesInSelectedRegion)
                {
                    if (x.Id == this.currentBaseLanguageCode)
                    {
                        found = true;
                    }
                }
                if (!found)
                {
                    if (MessageBox.Show(this.controller.ContainerForm, "The current language in the device is\nnot present in the selected region.\nIf you click OK the language in the\ndevice will become English.", Resources.AppMessageBoxTitle, MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) != DialogResult.OK)
                        return false;
                }
            }

            // Verify preconditions after selection/deselection
            if (this.model.FirmwareUpdateApi != null && this.model.FirmwareUpdateApi.PreconditionStatus != FirmwareUpdateApi.PreconditionStatusCode.Ok)
            {
                // The only non-Ok status that lets the wizard go on is UpdatedPrimaryNotFound, and
                // only while the model allows a missing headset; every other status shows the
                // English text and stops here.
                if (this.model.FirmwareUpdateApi.PreconditionStatus != FirmwareUpdateApi.PreconditionStatusCode.UpdatedPrimaryNotFound ||
                    this.model.AllowNoHeadset == false)
                {
                    MessageBox.Show(this.controller.ContainerForm, Utilities.GetEnglishPreconditionText(this.model.FirmwareUpdateApi.PreconditionStatus),
                        Resources.MessageBoxTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return false;
                }
            }

            // Update the chosen languagepack region (if accessible stuff is not null)
            if (this.comboBoxRegion.Visible && this.comboBoxRegion.SelectedItem != null)
            {
                NameIdPair selectedRegion = (NameIdPair)this.comboBoxRegion.SelectedItem;
                model.LanguagePackRegion = selectedRegion.Id;
            }

            // Update the chosen language (if accessible stuff is not null)
            if (this.comboBoxHeadsetLanguage.Visible && this.comboBoxHeadsetLanguage.SelectedItem != null)
            {
                NameIdPair selectedLanguage = (NameIdPair)this.comboBoxHeadsetLanguage.SelectedItem;
                model.LanguageCode = selectedLanguage.Id;
            }

            return true;
        }

        public bool OnCancel()
        {
            return true;
        }

        private void comboBoxNewRegion_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Returns during the bulk fill in OnVisible; see ignoreRegionComboboxChanges.
            if (this.ignoreRegionComboboxChanges)
                return;
            
            NameIdPair selectedPair = (NameIdPair)comboBoxRegion.SelectedItem;
            if (selectedPair == null)
                return;

            // The list and the label are rebuilt from scratch on every change, so languages of a
            // region chosen earlier do not stay behind.
            this.languagesInSelectedRegion.Clear();
            var sb = new StringBuilder();

            // Find all RegionInfo objects in the build vector where TargetID = BP
            foreach (var c in this.model.FirmwareUpdateApi.BuildVectorInfo.RegionCollections.Where(x => (x.Type == FirmwareBuildVector.RegionCollectionType.Device && x.TargetId == FirmwareBuildVector.TargetID.TargetIdBp)))
            {
                // Regions are matched by their key against the selected id, and the break keeps at
                // most one matching region for each collection. Several collections can still each
                // add their languages.
                foreach (var r in c.Regions.Where(x => x.Key == selectedPair.Id))
                {
                    foreach (var l in r.Value.Languages)
                    {
                        this.languagesInSelectedRegion.Add(new NameIdPair(l.Item1, l.Item2));
                        sb.AppendFormat("{0}, ", l.Item2);
                    }
                    break;
                }
            }

            var s = sb.ToString();
            // Each name is followed by ", ", so the last separator is cut: "English, German, "
            // becomes "English, German". With no languages the label is empty.
            if (s.EndsWith(", "))
            {
                s = s.Remove(s.Length - 2);
            }
            this.labelLanguagesInRegion.Text = s;
        }
    }
}
