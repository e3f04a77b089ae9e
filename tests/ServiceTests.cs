/*
 * End-to-end tests that run the built service through ServiceRun, using the registry, a TestServer
 * and WMI data prepared for each test, and then assert on the lines in its log. The constructor
 * and Dispose delete the service key, the test MDM account and enrollment keys, and the catalog
 * files. Each test begins with OobeQuietPeriod set to 0. One test instead loads the service
 * assembly from its build output and calls its unobserved-task handler through reflection.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Torritix.LANTERIX.Core;
using Torritix.LANTERIX.Core.Configuration;
using Xunit;

namespace Torritix.LANTERIX.Tests
{
    public class ServiceTests : IDisposable
    {
        private const string MdmAccount = @"SOFTWARE\Microsoft\Provisioning\OMADM\Accounts\TorritixTest";
        private const string MdmEnrollment = @"SOFTWARE\Microsoft\Enrollments\TorritixTest";

        private readonly TestServer _server = new TestServer();

        public ServiceTests()
        {
            Cleanup();
            // The key is recreated after Cleanup deleted it, so the quiet period value has a key
            // to go under.
            RegistryManager.CreateRegistryKey(ServiceRun.RegistryKey);
            // A zero quiet period is what the first test then sees logged as already passed.
            RegistryManager.WriteValue(ServiceRun.RegistryKey, "OobeQuietPeriod", 0);
        }

        public void Dispose()
        {
            _server.Dispose();
            Cleanup();
        }

        private static void Cleanup()
        {
            RegistryManager.DeleteKey(ServiceRun.RegistryKey);
            RegistryManager.DeleteKey(MdmAccount);
            RegistryManager.DeleteKey(MdmEnrollment);
            TestEnvironment.ClearDownloads();
        }

        private static string WmiData(string persistence)
        {
            string file = Path.Combine(TestEnvironment.NewFolder(), "wmi-data.xml");
            // Copies the default WMI data, replacing every >Enabled< text with the given state.
            File.WriteAllText(file, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi-data.xml")).Replace(">Enabled<", $">{persistence}<"));
            return file;
        }

        [Fact]
        public void Service_RunsOnePassFromLocalCab_AndStopsOnSigterm()
        {
            _server.Files["/catalog/subagent/SubAgent.exe"] = Encoding.ASCII.GetBytes("test");
            string xml = Path.Combine(TestEnvironment.NewFolder(), "DCSD_Catalog.xml");
            File.WriteAllText(xml, File.ReadAllText(TestEnvironment.DataPath("DCSD_Catalog.xml")).Replace("127.0.0.1:8000/", _server.BaseAddress));
            // The cab goes straight into the downloads folder, so the pass reads this catalog
            // locally.
            TestEnvironment.MakeCatalogCab(Path.Combine(ApplicationData.GetLocalPath(ApplicationFolder.Downloads), "DCSD_Catalog.cab"), xml);

            using (var service = new ServiceRun())
            {
                // The run is read once re-scheduled appears, and by then every line below is
                // expected to be present.
                string log = service.WaitForLog("re-scheduled");
                foreach (string line in new[]
                {
                    "Product: Torritix Connected Service Delivery", "Service started.", "OOBE has already been completed.",
                    "OOBE Quiet Period has already passed.", "Service execution is scheduled", "Prerequisites met. Proceeding...",
                    "Catalog manifest read.", "System SKU: 0A1B", "Supported OS validated", "SubAgent is not installed.",
                    "Application downloaded successfully", "File Torritix signature verification failed", "Completed main flow.",
                })
                {
                    Assert.Contains(line, log);
                }

                // Stop sends SIGTERM, and the stop lines are read after the script has exited.
                Assert.True(service.Stop());
                log = service.WaitForLog("Service stopped.");
                Assert.Contains("Service stopping...", log);
                Assert.Contains("Service stopped.", log);
            }
        }

        [Fact]
        public void Service_StopsItself_WhenBiosPersistenceIsOff()
        {
            using (var service = new ServiceRun(WmiData("Disabled")))
            {
                // With persistence Disabled, the service ends on its own and no signal is sent.
                string log = service.WaitForLog("Service stopped.");

                Assert.Contains("BIOS Persistence is OFF, posting request to stop Service.", log);
                Assert.Contains("Service stopped.", log);
                Assert.DoesNotContain("Prerequisites met", log);
            }
        }

        [Fact]
        public void Service_SetsManualStartAndStopsItself_OnManagedDevice()
        {
            RegistryManager.CreateRegistryKey(MdmAccount);
            RegistryManager.CreateRegistryKey(MdmEnrollment);
            // An account key plus an enrollment with a discovery URL make the device appear
            // MDM-enrolled to the service.
            RegistryManager.WriteValue(MdmEnrollment, "DiscoveryServiceFullURL", "https://mdm.example/discovery");

            using (var service = new ServiceRun())
            {
                string log = service.WaitForLog("Service stopped.");

                Assert.Contains("This device is enrolled to MDM.", log);
                Assert.Contains("Service stopped.", log);
                // The start-type change is checked in the console output that ServiceRun collects,
                // not in the log.
                Assert.Contains("ChangeServiceConfig start type 3 (Manual)", service.Output);
            }
        }

        [Fact]
        public void Service_LastRunWithinADay_SchedulesNoPassBeforeADayHasPassed()
        {
            // Worked example: a run one hour ago puts the next pass at lastRun plus one day, 23
            // hours from now, in the form the service logs.
            DateTime lastRun = DateTime.Now.AddHours(-1);
            RegistryManager.WriteValue(ServiceRun.RegistryKey, "LastRuntime", lastRun.ToString("yyyy-MM-dd HH:mm:ss"));

            using (var service = new ServiceRun())
            {
                string log = service.WaitForLog("Service execution is scheduled");

                Assert.Contains($"Service execution is scheduled to run at {lastRun.AddDays(1):yyyy-MM-dd HH:mm:ss}.", log);
                Assert.True(service.Stop());
                // Stopped before the due time, the service must not have started a pass.
                Assert.DoesNotContain("Service execution started.", service.WaitForLog("Service stopped."));
            }
        }

        [Fact]
        public void UnobservedTaskException_IsObserved_NotRethrown()
        {
            // Path to the Debug net48 build of the service, four levels above the test binaries.
            string service = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "src", "Torritix.LANTERIX.WinService", "bin", "Debug", "net48", "Torritix.LANTERIX.WinService.exe");
            // The handler is private and static, so it is reached by reflection and invoked with a
            // null sender.
            MethodInfo handler = Assembly.LoadFrom(Path.GetFullPath(service)).GetType("Torritix.LANTERIX.WinService.Program")
                .GetMethod("OnUnobservedTaskException", BindingFlags.NonPublic | BindingFlags.Static);
            var args = new UnobservedTaskExceptionEventArgs(new AggregateException(new InvalidOperationException("lost")));

            handler.Invoke(null, new object[] { null, args });

            // Observed set to true means the exception was marked with SetObserved, so the runtime
            // does not rethrow it.
            Assert.True(args.Observed);
        }
    }
}
