/*
 * Compile-time settings shared by the service: service, sub-agent and catalog file names, registry
 * paths and value names, download endpoints, retry and timing values, and the names under which
 * the prerequisite checks report. Because every member is const, its value is copied into each
 * calling assembly when that assembly is built, so a change here takes effect only after those
 * callers are rebuilt.
 */
using System;

namespace Torritix.LANTERIX.Core.Application_Constants
{
    /// <summary>
    /// The constants class contains all the necessary constants for DCSD Service. These constants are used across the application.
    /// </summary>
    public static class ApplicationConstants
    {
        public const string DCSDServiceName = @"TorritixConnectedServiceDelivery";
        public const string DCSDSubagentName = @"TorritixConnectedServiceDeliverySubAgent";
        public const string DCSDCatalogCabFileName = @"DCSD_Catalog.cab";
        public const string DCSDCatalogXmlFileName = @"DCSD_Catalog.xml";
        public const string ClientsFolder = @"Clients";
        public const string SubAgentStartupRegistryPath = @"SOFTWARE\Torritix\Torritix TechHub\AgentRegistration\{14E74B3E-C7BF-4D48-ADE2-DA41D6C338EB}";
        public const int LastRunTime = -1;
        public const int FileExpirationDays = -1;
        public const int SpeedThreshold = 20000000;   // bytes/sec = 160 Mbps
        public const string Environment = "Development";
        public const string CDNEndpoint = "https://updates.example/non_du/ClientService/DCSD/";
        public const string CDNEndpointDebug = "https://vault-debug.example/CGSVault/";
        public const int RetryCount = 2;
        public const bool DCSD_Subagent_FirstPointOfContact = true;
        public const string DCSD_Subagent_InstallationPhase = "non-ota";
        public const bool DCSD_Non_Subagent_SWcomponent_FirstPointOfContact = false;
        public const string DCSD_Non_Subagent_SWcomponent_InstallationPhase = "all";
        public const int MinimumBuildNo = 18362;
        /// <summary>
        /// Fallback quiet period that OOBEMonitor uses when the registry value is missing, is not
        /// an integer, or is negative.
        /// </summary>
        public const int OobeQuietPeriodInMinutes = 180;

        public const string BIOS_PersistenceSupportedPlatform_Check = "BIOS_PersistenceSupportedPlatform_Check";
        public const string DCSDLastRebootCheck = "DCSDLastRebootCheck";
        public const string DCSDCabFileAging = "DCSDCabFileAging";
        public const string DCSDCheckNetworkAvailability = "DCSDCheckNetworkAvailability";
        public const string MeteredConnectionChecker = "MeteredConnectionChecker";
        public const int RetryIntervalMinutes = 5;
        public const int RetryLimitMinutes = 60;
        /// <summary>
        /// Registry path under which Windows Installer lists installed products by their upgrade
        /// code.
        /// </summary>
        public const string UpgradeCodeRegistryKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Installer\UpgradeCodes";
        public const string SubAgentStartupRegistryValue = "StartupType";
    }
}
