/*
 * Unit tests for three Core helpers: packing an upgrade GUID into its registry form, deserializing
 * the catalog manifest XML from the test data folder, and creating a file link. The manifest and
 * link tests write under fresh folders from TestEnvironment.NewFolder, so one test's files never
 * meet another's.
 */
using System.IO;
using Torritix.LANTERIX.Core;
using Torritix.LANTERIX.Core.Common;
using Torritix.LANTERIX.Core.IO;
using Xunit;

namespace Torritix.LANTERIX.Tests
{
    public class CoreTests
    {
        [Fact]
        public void UpgradeCode_ConvertsToRegistryFormat()
        {
            // Worked example: 2D024904 reversed by character gives 409420d2, 4DB8 gives 8bd4 and
            // 4C02 gives 20c4, then each byte pair of AF377D7FE230E8C7 is swapped to give
            // fa73d7f72e038e7c, all lowercase with no dashes.
            Assert.Equal("409420d28bd420c4fa73d7f72e038e7c", ConvertUpgradeCodeToProductCode.ConvertToRegistryFormatUpgradeCode("2D024904-4DB8-4C02-AF37-7D7FE230E8C7"));
            // Input that is not a GUID yields an empty string rather than an exception.
            Assert.Equal(string.Empty, ConvertUpgradeCodeToProductCode.ConvertToRegistryFormatUpgradeCode("not a guid"));
        }

        [Fact]
        public void XmlSerializer_ReadsManifest_MalformedGivesNull()
        {
            var manifest = new XMLSerializer().Deserialize<Manifest>(TestEnvironment.DataPath("DCSD_Catalog.xml"));

            Assert.Equal("127.0.0.1:8000/catalog", manifest.BaseLocation);
            Assert.Equal(4, manifest.SoftwareComponent.Count);
            Assert.Equal("SA1", manifest.SoftwareComponent[0].PackageID);
            Assert.Equal("0A1B", manifest.SoftwareComponent[0].SupportedSystems.Brands[0].Models[0].SystemID);
            Assert.Equal("{0889B815-E98F-43F6-AFCA-3E4ABB07F58B}", manifest.SoftwareComponent[0].Inventoryinfo.MsiUpgradeCode);

            string malformed = Path.Combine(TestEnvironment.NewFolder(), "DCSD_Catalog.xml");
            // A truncated document with an unclosed element, for which Deserialize must return
            // null instead of throwing.
            File.WriteAllText(malformed, "<Manifest xmlns=\"openmanage/cm/dm\"><SoftwareComponent");
            Assert.Null(new XMLSerializer().Deserialize<Manifest>(malformed));
        }

        [Fact]
        public void ReparsePoint_Create_MakesThisObjectALinkToTheTarget()
        {
            string folder = TestEnvironment.NewFolder();
            var target = new FileInfo(Path.Combine(folder, "target.txt"));
            File.WriteAllText(target.FullName, "target");
            var link = new FileInfo(Path.Combine(folder, "link.txt"));

            Assert.True(new ReparsePoint(link).Create(target));
            // Reading through the link returns the target's text, so the link resolves to the
            // target.
            Assert.Equal("target", File.ReadAllText(link.FullName));
        }
    }
}
