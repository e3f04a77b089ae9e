/*
 * Error codes for plugin stop failure and failed self-update through the API.
 */
namespace Torritix.LANTERIX.Core
{
    public static class UpdatePluginErrorCodes
    {
        public const string OnPluginStopFailure = "UPDPLG-100";
        public const string ApiSelfUpdateFailure = "UPDPLG-101";
    }
}
