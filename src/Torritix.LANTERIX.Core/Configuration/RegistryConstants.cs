namespace Torritix.LANTERIX.Core.Configuration
{
    /// <summary>
    /// Registry constants is the class that contains the registry name to be used in the configuration
    /// </summary>
    public static class ApplicationRegName
    {
        /// <summary>
        /// Registry value names; they must match the names stored on the machine exactly.
        /// </summary>
        public const string LastRuntime = "LastRuntime";
        public const string PersistenceState = "PersistenceState";
        public const string OobeQuietPeriod = "OobeQuietPeriod";
        public const string CatalogURL = "CatalogURL";
        public const string SkipDownload = "SkipDownload";
        public const string SkipExtractFile = "SkipExtractFile";
    }
    /// <summary>
    /// Registry constants is the class that contains the registry key to be used in the configuration
    /// </summary>
    public static class ApplicationRegKey
    {
        /// <summary>
        /// Registry subkey names rather than value names.
        /// </summary>
        public const string PersistedSWStatus = "PersistedSWStatus";
        public const string DebugConfig = "DebugConfig";
    }
}
