using System;
using System.Globalization;
using System.Windows.Forms;

namespace FenteVel
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // A bad /pid, /region or /language value throws while parsing, before the window is
            // created.
            Application.Run(new MainForm(ParseCommandLine(args)));
        }

        /// <summary>
        /// Switches: /pid:HEX /sn:TEXT /path:TEXT /region:N /language:N /allownoheadset /log
        /// /noversioncheck /sdk /usbota; anything else is ignored.
        /// </summary>
        internal static Model ParseCommandLine(string[] args)
        {
            var model = new Model();
            foreach (var arg in args)
            {
                // The split is at the first colon only, so a value such as a /path may itself hold
                // colons.
                var separator = arg.IndexOf(':');
                // Switch names match in any case, but values are kept as written.
                var name = (separator < 0 ? arg : arg.Substring(0, separator)).ToLowerInvariant();
                var value = separator < 0 ? string.Empty : arg.Substring(separator + 1);
                switch (name)
                {
                    case "/pid":
                        // Hex digits with no prefix: "/pid:2410" gives 0x2410, which is 9232.
                        model.TargetDeviceNormalModeUsbProductId = int.Parse(value, NumberStyles.HexNumber);
                        break;
                    case "/sn":
                        model.TargetDeviceSerialNumber = value;
                        break;
                    case "/path":
                        model.TargetDeviceUsbPath = value;
                        break;
                    case "/region":
                        // Decimal, as is /language. 0 leaves the preference unset.
                        model.PreferredLanguagePackRegion = int.Parse(value);
                        break;
                    case "/language":
                        model.PreferredLanguageCode = int.Parse(value);
                        break;
                    case "/allownoheadset":
                        model.AllowNoHeadset = true;
                        break;
                    case "/log":
                        model.EnableLogging = true;
                        break;
                    case "/noversioncheck":
                        model.NoVersionCheck = true;
                        break;
                    case "/sdk":
                        model.IsSDKInvoked = true;
                        break;
                    case "/usbota":
                        model.UsbOta = true;
                        // A repeated switch overwrites the earlier value.
                        break;
                }
            }
            return model;
        }
    }
}
