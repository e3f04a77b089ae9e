/*
 * Tests the catalog path against a local TestServer: cab extraction and manifest reading, the
 * download entry point with its debug skip flags, failure and cancellation, then the component
 * filter and the installer's exit-code check. xUnit builds a new CatalogTests for each test, so
 * each test gets its own server and downloader, and Dispose runs after the test. Registry debug
 * values and the downloads folder live outside the instance, so both are cleared before and after
 * every test.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Torritix.LANTERIX.Core;
using Torritix.LANTERIX.Core.Common;
using Torritix.LANTERIX.Core.Configuration;
using Torritix.LANTERIX.Operations.Download;
using Torritix.LANTERIX.Operations.Extraction;
using Torritix.LANTERIX.Operations.Installation;
using Torritix.LANTERIX.Operations.ManifestOperation;
using Torritix.LANTERIX.Operations.Process;
using Xunit;

namespace Torritix.LANTERIX.Tests
{
    public class CatalogTests : IDisposable
    {
        /// <summary>
        /// Files maps request paths to the bytes served and Requests records each request, so a
        /// test can prove whether a download happened.
        /// </summary>
        private readonly TestServer _server = new TestServer();
        private readonly CatalogDownloader _downloader = new CatalogDownloader();

        public CatalogTests()
        {
            TestEnvironment.ClearRegistry();
            TestEnvironment.ClearDownloads();
        }

        public void Dispose()
        {
            _server.Dispose();
            TestEnvironment.ClearRegistry();
            TestEnvironment.ClearDownloads();
        }

        /// <summary>
        /// The extracted DCSD_Catalog.xml lands beside the cab, in this folder.
        /// </summary>
        private string CatalogFolder => Path.GetDirectoryName(_downloader.CabFilePath);

        private CatalogProcessOperation Processor()
        {
            return new CatalogProcessOperation(_downloader, new CabExtractOperations(), new ManifestProvider(new XMLSerializer()));
        }

        private static Manifest ReadTestManifest()
        {
            return new XMLSerializer().Deserialize<Manifest>(TestEnvironment.DataPath("DCSD_Catalog.xml"));
        }

        [Fact]
        public void FreshCab_IsExtractedAndRead()
        {
            TestEnvironment.MakeCatalogCab(_downloader.CabFilePath);
            Manifest manifest = null;

            Assert.True(Processor().CabExtractionAndDeserializationOperation(CancellationToken.None, ref manifest));
            // SA1, OT1, OTA1, SA2 is the manifest's own order, which deserialization keeps.
            Assert.Equal(new[] { "SA1", "OT1", "OTA1", "SA2" }, manifest.SoftwareComponent.Select(c => c.PackageID));
            Assert.True(File.Exists(Path.Combine(CatalogFolder, "DCSD_Catalog.xml")));
        }

        [Fact]
        public void SkipFlags_ReadTheXmlAlreadyThere_WithoutDownload()
        {
            // The server holds no file for this URL, so only the two skip flags can make this
            // pass; an empty Requests list shows nothing was fetched.
            TestEnvironment.SetDebugValue("CatalogURL", _server.BaseAddress + "DCSD_Catalog.cab");
            TestEnvironment.SetDebugValue("SkipDownload", 1);
            TestEnvironment.SetDebugValue("SkipExtractFile", 1);
            File.Copy(TestEnvironment.DataPath("DCSD_Catalog.xml"), Path.Combine(CatalogFolder, "DCSD_Catalog.xml"));
            Manifest manifest = null;

            Assert.True(Processor().HandleCatalogDownloadOperation(CancellationToken.None, ref manifest));
            Assert.Equal(4, manifest.SoftwareComponent.Count);
            Assert.Empty(_server.Requests);
        }

        [Fact]
        public void Download_NotFoundOrUnsigned_GivesFalseAndNoManifest()
        {
            TestEnvironment.SetDebugValue("CatalogURL", _server.BaseAddress + "DCSD_Catalog.cab");
            Manifest manifest = null;

            // No file is served yet, so the first call fails; the second gets bytes that fail the
            // signature check. Two requests in all means each call fetched once, and manifest
            // stays null.
            Assert.False(Processor().HandleCatalogDownloadOperation(CancellationToken.None, ref manifest));

            // Served, but Authenticode cannot pass under Mono: the cab is deleted.
            _server.Files["/DCSD_Catalog.cab"] = Encoding.ASCII.GetBytes("unsigned");
            Assert.False(Processor().HandleCatalogDownloadOperation(CancellationToken.None, ref manifest));
            Assert.Null(manifest);
            Assert.Equal(2, _server.Requests.Count);
            Assert.False(File.Exists(_downloader.CabFilePath));
        }

        [Fact]
        public void CancelledToken_GivesFalse()
        {
            TestEnvironment.MakeCatalogCab(_downloader.CabFilePath);
            TestEnvironment.SetDebugValue("CatalogURL", _server.BaseAddress + "DCSD_Catalog.cab");
            // An already-cancelled token: both entry points return false without touching the
            // server, even with a valid cab on disk.
            var cancelled = new CancellationToken(true);
            Manifest manifest = null;

            Assert.False(Processor().CabExtractionAndDeserializationOperation(cancelled, ref manifest));
            Assert.False(Processor().HandleCatalogDownloadOperation(cancelled, ref manifest));
            Assert.Null(manifest);
            Assert.Empty(_server.Requests);
        }

        [Fact]
        public void Filter_KeepsFirstPointOfContactOfThePhase_InOrder()
        {
            var filter = new SWComponentFilterOperation();
            Manifest manifest = ReadTestManifest();

            // isOtaOnly true keeps sub-agent components of phase non-ota, giving SA1 then SA2;
            // false with NON-OTA gives OT1 because the phase match ignores case. No component has
            // phase all, and a null manifest throws inside the filter, which catches it and
            // returns null.
            Assert.Equal(new[] { "SA1", "SA2" }, filter.GetSoftwareComponents(manifest, true, "non-ota").Select(c => c.PackageID));
            Assert.Equal(new[] { "OT1" }, filter.GetSoftwareComponents(manifest, false, "NON-OTA").Select(c => c.PackageID));
            Assert.Empty(filter.GetSoftwareComponents(manifest, false, "all"));
            Assert.Null(filter.GetSoftwareComponents(null, true, "non-ota"));
        }

        [Fact]
        public void Installer_SucceedsOnlyOnExitCodeZero()
        {
            var installer = new InstallOperations();

            // Runs real processes through /bin/sh, so exit 0 and exit 1 test the exit-code check
            // directly; a missing executable must give false rather than throw.
            Assert.True(installer.IsInstallationSuccessful("/bin/sh", "-c \"exit 0\""));
            Assert.False(installer.IsInstallationSuccessful("/bin/sh", "-c \"exit 1\""));
            Assert.False(installer.IsInstallationSuccessful(Path.Combine(TestEnvironment.NewFolder(), "missing.exe"), "/quiet"));
        }
    }
}
