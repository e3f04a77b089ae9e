/*
 * Error codes for service start-up and lifetime failures, from configuration loading and registry
 * access to scheduler, stop and unhandled errors, numbered SRVINIT-100 to 106.
 */
namespace Torritix.LANTERIX.Core
{
    public static class ServiceInitErrorCodes
    {
        public const string ConfigLoadFailure = "SRVINIT-100";
        public const string RegistryAccessFailure = "SRVINIT-101";
        public const string DependencyMissing = "SRVINIT-102";
        public const string OnStopFailure = "SRVINIT-103";
        public const string InitializationFailure = "SRVINIT-104";
        public const string ShedulerFailure = "SRVINIT-105";
        public const string UnhandledFailure = "SRVINIT-106";
    }
}
