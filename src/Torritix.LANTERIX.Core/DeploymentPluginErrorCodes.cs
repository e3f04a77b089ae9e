/*
 * Error codes for the deployment plugin's start, scheduler, sub-agent installation and stop
 * failures.
 */
namespace Torritix.LANTERIX.Core
{
    public static class DeploymentPluginErrorCodes
    {
        public const string OnStartFailure = "DEPL-100";
        public const string ShedulerFailure = "DEPL-101";
        public const string ProcessSubagentInstallationFailure = "DEPL-102";
        public const string OnStopFailure = "DEPL-103";
    }
}
