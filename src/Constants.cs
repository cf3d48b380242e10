/*
 * Holds the shared values and the controller contract used by the wizard pages.
 * DeviceSelectionPage compares the LINK_370 product IDs against each device's normal-mode product
 * ID to find a dongle. It also looks for the GNP_FWU_PROTOCOL_CSR_OTA code in the bytes returned
 * by a protocol query. It uses IWizardController to toggle the Next button, own message boxes and
 * marshal refreshes.
 */
using System;
using System.Windows.Forms;

namespace FenteVel
{
    /// <summary>
    /// Bit values meant to be OR-combined; mfUnchecked, mfString and mfByCommand are all 0, so
    /// combining them changes nothing and a bit test cannot detect them.
    /// </summary>
    public enum ItemFlags
    {
        mfUnchecked = 0,
        mfString = 0,
        mfDisabled = 2,
        mfGrayed = 1,
        mfChecked = 8,
        mfPopup = 16,
        mfBarBreak = 32,
        mfBreak = 64,
        mfByPosition = 1024,
        mfByCommand = 0,
        mfSeparator = 2048
    }

    static class Constants
    {
        /// <summary>
        /// Product IDs are written partly in hex and partly in decimal, so compare values, not
        /// spellings.
        /// </summary>
        public const Int32 GN_OBROLIN_USB_VENDOR_ID = 0x0b0e;
        public const Int32 TRIDENT_RECOVERY_VENDOR_ID = 0x074D;
        public const Int32 COPENHAGEN_ADVANCE_PID = 0x1061;
        public const Int32 COPENHAGEN_ADVANCE_MS_PID = 0x1062;
        public const Int32 LINK_370_UC_USB_PRODUCT_ID = 9309;
        public const Int32 LINK_370_MS_USB_PRODUCT_ID = 9310;
        public const int APACHE_DFU_MODE_PID = 0x1001;
        public const int COPENHAGEN_ADVANCE_DFU_MODE_PID = 0x1060;
        public const int LINK_220_DFU_USB_PRODUCT_ID = 2317;
        public const int LINK_280_DFU_USB_PRODUCT_ID = 2319;
        public const int SPEAK_410_DFU_USB_PRODUCT_ID = 0x0411;
        public const int SPEAK_450_DFU_USB_PRODUCT_ID = 2376;
        public const int SPEAK_510_DFU_USB_PRODUCT_ID = 1057;
        public const int BIZ_2400_MONO_DFU_USB_PRODUCT_ID = 0x2402;
        public const int BIZ_2400_DUO_DFU_USB_PRODUCT_ID = 0x91B;
        public const int BIZ_2400_II_MONO_DFU_USB_PRODUCT_ID = 0x096A;
        public const int BIZ_2400_II_DUO_DFU_USB_PRODUCT_ID = 0x096C;
        public const int EVOLVE_65_MONO_DFU_USB_PRODUCT_ID = 0x0954;
        public const int EVOLVE_65_DUO_DFU_USB_PRODUCT_ID = 0x94E;

        //Gn Fwu protocols
        public const int GNP_FWU_PROTOCOL_CSR_DFU = 0x01;
        public const int GNP_FWU_PROTOCOL_STM_DFU = 0x02;
        public const int GNP_FWU_PROTOCOL_CSR_STM_DFU = 0x03;
        public const int GNP_FWU_PROTOCOL_SITEL_HID = 0x04;
        public const int GNP_FWU_PROTOCOL_CONEXANT_HID = 0x05;
        public const int GNP_FWU_PROTOCOL_CSR_STM_HID = 0x06;
        public const int GNP_FWU_PROTOCOL_CSR_OTA = 0x07;
        public const int GNP_FWU_PROTOCOL_CSR_BLE_OTA = 0x08;
    }

    /// <summary>
    /// Pages use ContainerForm as message-box owner and Invoke target, and IsCurrentPage to skip
    /// refreshes while they are hidden.
    /// </summary>
    public interface IWizardController
    {
        Form ContainerForm { get; }
        /// <summary>
        /// The button and cursor properties are set-only, so pages cannot read back the current
        /// state.
        /// </summary>
        bool NextButtonEnabled { set; }
        bool BackButtonEnabled { set; }
        bool CancelButtonEnabled { set; }
        bool ShowWaitCursor { set; }
        void InitializeSequence();
        void GotoStartPage();
        void GotoNextPage();
        void GotoPreviousPage();
        bool IsCurrentPage(IWizardPage page);
        void ExitApplication();
    }
}
