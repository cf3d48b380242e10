// Stand-in for the vendor's firmware info reader: downloads and parses the firmware server's
// firmware info XML (FirmwareInfo element, see README).
using System;
using System.Net;
using System.Xml.Linq;

namespace FirmwareInfoReader
{
    public class FirmwareInfo
    {
        public string ErrorMessage { get; set; }
        public Version LatestVersion { get; set; }
        public string ReleaseDate { get; set; }
        public Uri ReleaseNotesUrl { get; set; }
        public Uri FirmwareFileUrl { get; set; }
        public Version MinimumFirmwareForAnnouncement { get; set; }
        public Version MinimumFirmwareUpdaterAppVersion { get; set; }
    }

    public static class FirmwareInfoDownloader
    {
        /// <summary>Never throws: a failure is told in ErrorMessage.</summary>
        public static FirmwareInfo GetFirmwareInfo(Uri firmwareInfoUrl)
        {
            try
            {
                string xml;
                using (var webClient = new WebClient())
                {
                    xml = webClient.DownloadString(firmwareInfoUrl);
                }
                var root = XDocument.Parse(xml).Root;
                var releaseNotesUrl = (string)root.Element("ReleaseNotesUrl");
                return new FirmwareInfo
                {
                    LatestVersion = new Version((string)root.Element("LatestVersion")),
                    ReleaseDate = (string)root.Element("ReleaseDate"),
                    ReleaseNotesUrl = releaseNotesUrl == null ? null : new Uri(releaseNotesUrl, UriKind.RelativeOrAbsolute),
                    FirmwareFileUrl = new Uri(firmwareInfoUrl, (string)root.Element("FirmwareFileUrl")),
                    MinimumFirmwareForAnnouncement = OptionalVersion(root.Element("MinimumFirmwareForAnnouncement")),
                    MinimumFirmwareUpdaterAppVersion = OptionalVersion(root.Element("MinimumFirmwareUpdaterAppVersion"))
                };
            }
            catch (Exception ex)
            {
                return new FirmwareInfo { ErrorMessage = ex.Message };
            }
        }

        /// <summary>Puts baseUrl in place of the scheme and host of url.</summary>
        public static string ReplaceUrlPath(string url, string baseUrl)
        {
            return baseUrl.TrimEnd('/') + new Uri(url).PathAndQuery;
        }

        private static Version OptionalVersion(XElement element)
        {
            return element == null ? null : new Version(element.Value);
        }
    }
}
