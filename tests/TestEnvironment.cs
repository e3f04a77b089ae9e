using System;
using System.IO;
using System.Runtime.CompilerServices;
using Torritix.LANTERIX.Core;
using Torritix.LANTERIX.Core.Configuration;
using Torritix.LANTERIX.Logger.Helper;
using Xunit;

// The tests share the machine registry, the WMI data, the downloads folder and the log file.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace System.Runtime.CompilerServices
{
    /// <summary>
    /// Declared here because .NET Framework 4.8 does not define it; the compiler needs only the name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
    internal sealed class ModuleInitializerAttribute : Attribute
    {
    }
}

namespace Torritix.LANTERIX.Tests
{
    /// <summary>
    /// Sets up what Program.Main sets up before any class under test is touched: the application
    /// data and the log factory, whose loggers stay silent when created before it.
    /// </summary>
    internal static class TestEnvironment
    {
        internal const string ApplicationName = "Tests";

        internal static readonly string LogDirectory = Path.Combine(Path.GetTempPath(), "torritix-tests", "Logs");

        [ModuleInitializer]
        internal static void Initialize()
        {
            ApplicationData.Initialize(ApplicationName);
            LogFactory.Initialize("Tests", LogDirectory);
            Environment.SetEnvironmentVariable("WMI_DATA_FILE", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "wmi-data.xml"));
            Environment.SetEnvironmentVariable("COMPUTERNAME", Environment.MachineName);
        }

        internal static string DataPath(string fileName)
        {
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", fileName);
        }

        /// <summary>
        /// Removes the application's registry key with everything the test wrote under it.
        /// </summary>
        internal static void ClearRegistry()
        {
            RegistryManager.DeleteKey(ApplicationData.RegistryKey);
        }

        /// <summary>
        /// Sets a value under the application's DebugConfig key.
        /// </summary>
        internal static void SetDebugValue(string name, object value)
        {
            string key = ApplicationData.GetRegistryKey(ApplicationRegKey.DebugConfig);
            RegistryManager.CreateRegistryKey(key);
            RegistryManager.WriteValue(key, name, value);
        }

        /// <summary>
        /// Removes the catalog files from the shared downloads folder and makes sure it exists.
        /// </summary>
        internal static void ClearDownloads()
        {
            string folder = ApplicationData.GetLocalPath(ApplicationFolder.Downloads);
            Directory.CreateDirectory(folder);
            File.Delete(Path.Combine(folder, "DCSD_Catalog.cab"));
            File.Delete(Path.Combine(folder, "DCSD_Catalog.xml"));
        }

        /// <summary>
        /// Packs a catalog's XML, the test catalog's by default, into a cab with Debian's gcab.
        /// </summary>
        internal static void MakeCatalogCab(string cabPath, string xmlPath = null)
        {
            string source = Path.Combine(NewFolder(), "DCSD_Catalog.xml");
            File.Copy(xmlPath ?? DataPath("DCSD_Catalog.xml"), source);
            using (var gcab = System.Diagnostics.Process.Start("gcab", $"-c -n \"{cabPath}\" \"{source}\""))
            {
                gcab.WaitForExit();
                Xunit.Assert.Equal(0, gcab.ExitCode);
            }
        }

        /// <summary>
        /// A fresh empty folder for one test.
        /// </summary>
        internal static string NewFolder()
        {
            string folder = Path.Combine(Path.GetTempPath(), "torritix-tests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
