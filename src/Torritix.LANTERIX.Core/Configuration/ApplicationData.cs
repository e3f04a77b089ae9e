using System;
using System.IO;

namespace Torritix.LANTERIX.Core.Configuration
{
    /// <summary>
    /// Where this application keeps its files and its registry values. Initialize must run once,
    /// before any other member is used.
    /// </summary>
    public static class ApplicationData
    {
        /// <summary>
        /// The folder that every application of the product shares, in the machine-wide
        /// application data folder.
        /// </summary>
        private static readonly string ProductFolder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Torritix", "DCSD");

        /// <summary>
        /// The application's name, as given to Initialize.
        /// </summary>
        public static string Name { get; private set; }

        /// <summary>
        /// The application's registry key under HKEY_LOCAL_MACHINE, SOFTWARE\Torritix\DCSD\&lt;name&gt;.
        /// </summary>
        public static string RegistryKey { get; private set; }

        /// <summary>
        /// Sets the application's name, its folder and its registry key.
        /// </summary>
        /// <param name="name">The application's name, such as Service.</param>
        public static void Initialize(string name)
        {
            Name = name;
            RegistryKey = $@"SOFTWARE\Torritix\DCSD\{name}";
        }

        /// <summary>
        /// Gets a subkey of the application's registry key, such as DebugConfig.
        /// </summary>
        public static string GetRegistryKey(string subKey)
        {
            return $@"{RegistryKey}\{subKey}";
        }

        /// <summary>
        /// Gets the full path of a path relative to the application's folder, so that
        /// ..\Shared\Downloads lands beside it. Backslashes separate folders on every system.
        /// </summary>
        public static string GetLocalPath(string relativePath)
        {
            return Path.GetFullPath(Path.Combine(ProductFolder, Name, relativePath.Replace('\\', Path.DirectorySeparatorChar)));
        }
    }
}
