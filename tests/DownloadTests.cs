/*
 * Tests the download operations against a local TestServer that each test instance starts and
 * Dispose closes. DownloadRetryOperation is given catalog components built by
 * VerificationTests.Component. Their hash check passes but their signature check cannot, so even a
 * successful fetch ends in false with no file left. DownloadOperation is checked for a clean
 * target folder on success and for failure on a 404 or an ftp URI.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Torritix.LANTERIX.Operations.Download;
using Xunit;

namespace Torritix.LANTERIX.Tests
{
    public class DownloadTests : IDisposable
    {
        private readonly TestServer _server = new TestServer();

        public void Dispose()
        {
            _server.Dispose();
        }

        [Fact]
        public async Task RetryOperation_DownloadsAndHashChecks_ThenDeletesUnsignedFile()
        {
            // The served bytes are four long, matching the component's default Size of 4 and the
            // hash in TestHash.
            _server.Files["/subagent/SubAgent.exe"] = Encoding.ASCII.GetBytes("test");
            var analytics = VerificationTests.Component(VerificationTests.TestHash);
            // Of the two upgrade codes, only this one leads the request to carry a PCAnalytics
            // header of true; the other component's request has no such header, as the header
            // assertion below checks.
            analytics.Inventoryinfo = new Inventoryinfo { MsiUpgradeCode = "{0889b815-e98f-43f6-afca-3e4abb07f58b}" };
            var other = VerificationTests.Component(VerificationTests.TestHash);
            other.Inventoryinfo = new Inventoryinfo { MsiUpgradeCode = "{2D024904-4DB8-4C02-AF37-7D7FE230E8C7}" };
            string target = Path.Combine(TestEnvironment.NewFolder(), "Software", "SubAgent.exe");

            foreach (var component in new[] { analytics, other })
            {
                Assert.False(await new DownloadRetryOperation().DownloadWithExponentialBackoffRetryAsync(
                    _server.BaseAddress + "subagent/SubAgent.exe", target, CancellationToken.None, "Tests", component));
                // The downloaded file fails the signature step and is removed, so the target is
                // gone after each attempt.
                Assert.False(File.Exists(target));
            }

            // One request per component is recorded, in order, and a header absent from a request
            // reads as null.
            var headers = _server.Requests.Select(r => r.Value["PCAnalytics"]).ToList();
            Assert.Equal(new[] { "true", null }, headers);
        }

        [Fact]
        public async Task RetryOperation_CancelledToken_GivesFalseWithoutBackOff()
        {
            var watch = Stopwatch.StartNew();

            Assert.False(await new DownloadRetryOperation().DownloadWithExponentialBackoffRetryAsync(
                _server.BaseAddress + "missing.exe", Path.Combine(TestEnvironment.NewFolder(), "missing.exe"),
                new CancellationToken(true), "Tests", VerificationTests.Component(VerificationTests.TestHash)));
            // A token that is already cancelled must end the call before any backoff delay; 30
            // seconds is only the bound the test allows.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(30));
        }

        [Fact]
        public async Task DownloadAsync_HttpLeavesOnlyTheFile_NotFoundAndFtpFail()
        {
            _server.Files["/DCSD_Catalog.cab"] = Encoding.ASCII.GetBytes("catalog");
            string folder = TestEnvironment.NewFolder();
            string target = Path.Combine(folder, "Downloads", "DCSD_Catalog.cab");
            var operation = new DownloadOperation();

            Assert.True(await operation.DownloadAsync("Tests", new Uri(_server.BaseAddress + "DCSD_Catalog.cab"), target, CancellationToken.None));
            // Only the final file sits in the created Downloads folder, so nothing else, such as a
            // partial download, is left beside it.
            Assert.Equal(new[] { target }, Directory.GetFiles(Path.GetDirectoryName(target)));
            Assert.Equal("catalog", File.ReadAllText(target));

            string missing = Path.Combine(folder, "missing.cab");
            Assert.False(await operation.DownloadAsync("Tests", new Uri(_server.BaseAddress + "missing.cab"), missing, CancellationToken.None));
            Assert.False(await operation.DownloadAsync("Tests", new Uri("ftp://127.0.0.1/DCSD_Catalog.cab"), missing, CancellationToken.None));
            // Neither failed call leaves missing.cab or any other entry behind; only the Downloads
            // folder from the first call exists.
            Assert.Equal(new[] { "Downloads" }, Directory.GetFileSystemEntries(folder).Select(Path.GetFileName));
        }
    }
}
