/*
 * Error code for failing to log sub-agent installation details.
 */
namespace Torritix.LANTERIX.Core
{
    public static class LoggingErrorCodes
    {
        public const string LogsSubagentInstallationDetailsFailure = "LOG-100";
    }
}
