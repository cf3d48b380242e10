// Stand-in for the vendor's build vector reader: a firmware package is a zip file holding one
// build vector XML (BuildVector element, see README).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace FwBuildVectorReader
{
    public class FirmwareBuildVector
    {
        public enum RegionCollectionType
        {
            Device
        }

        public enum TargetID
        {
            TargetIdBp
        }

        public class RegionInfo
        {
            public int Id { get; set; }
            public string Name { get; set; }
            public List<Tuple<int, string>> Languages { get; set; }
        }

        public class RegionCollection
        {
            public RegionCollectionType Type { get; set; }
            public TargetID TargetId { get; set; }
            public Dictionary<int, RegionInfo> Regions { get; set; }
        }

        public class FirmwareFileInfo
        {
            public string Name { get; set; }
            public int? LanguageId { get; set; }
            public string LanguageName { get; set; }
        }

        public Version MainVersion { get; private set; }
        public string ExtendedVersionInfo { get; private set; }
        public Version MinFirmwareUpdaterVersion { get; private set; }
        public List<int> ProductIds { get; private set; }
        public List<RegionCollection> RegionCollections { get; private set; }
        public List<FirmwareFileInfo> FirmwareFiles { get; private set; }

        public bool HasRegionSpecificFirmwareFiles
        {
            get { return RegionCollections.Any(c => c.Regions.Count > 0); }
        }

        public bool HasLanguageSpecificFirmwareFiles
        {
            get { return FirmwareFiles.Any(f => f.LanguageId.HasValue); }
        }

        /// <summary>Reads the build vector of a firmware package; throws on a file that is no package.</summary>
        public static FirmwareBuildVector Read(string packageFile)
        {
            XElement root;
            using (var zip = ZipFile.OpenRead(packageFile))
            using (var stream = zip.Entries.Single(e => e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase)).Open())
            {
                root = XDocument.Load(stream).Root;
            }
            var minUpdaterVersion = (string)root.Attribute("minUpdaterVersion");
            return new FirmwareBuildVector
            {
                MainVersion = new Version((string)root.Attribute("mainVersion")),
                ExtendedVersionInfo = (string)root.Attribute("extendedVersion") ?? string.Empty,
                MinFirmwareUpdaterVersion = minUpdaterVersion == null ? null : new Version(minUpdaterVersion),
                ProductIds = root.Elements("Product").Select(p => int.Parse((string)p.Attribute("id"), NumberStyles.HexNumber)).ToList(),
                RegionCollections = root.Elements("RegionCollection").Select(c => new RegionCollection
                {
                    Type = (RegionCollectionType)Enum.Parse(typeof(RegionCollectionType), (string)c.Attribute("type")),
                    TargetId = (TargetID)Enum.Parse(typeof(TargetID), (string)c.Attribute("target")),
                    Regions = c.Elements("Region").ToDictionary(r => (int)r.Attribute("id"), r => new RegionInfo
                    {
                        Id = (int)r.Attribute("id"),
                        Name = (string)r.Attribute("name"),
                        Languages = r.Elements("Language").Select(l => Tuple.Create((int)l.Attribute("id"), (string)l.Attribute("name"))).ToList()
                    })
                }).ToList(),
                FirmwareFiles = root.Elements("FirmwareFile").Select(f => new FirmwareFileInfo
                {
                    Name = (string)f.Attribute("name"),
                    LanguageId = (int?)f.Attribute("languageId"),
                    LanguageName = (string)f.Attribute("languageName")
                }).ToList()
            };
        }
    }
}
