namespace Torritix.LANTERIX.Core.Configuration
{
    /// <summary>
    /// The constants class contains all the necessary constants for DCSD Service. These constants are used across the application.
    /// </summary>
    public static class ApplicationFolder
    {
        /// <summary>
        /// Relative paths resolve against the current directory, so they depend on where the
        /// process starts.
        /// </summary>
        public const string Clients = @"..\Clients";
        public const string Shared = @"..\Shared";
        public const string Downloads = @"..\Shared\Downloads";
        public const string Temp = @"..\Temp";
        public const string Software = "Software";
        public const string Logs = "Logs";
        public const string InstallationLogs = "InstallationLogs";
        public const string State = "State";
    }
}
