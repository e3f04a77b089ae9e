/*
 * Error code for a failure while checking the last run time.
 */
namespace Torritix.LANTERIX.Core
{
    public static class LastRunTimerCheckErrorCodes
    {
        public const string LastRunTimerCheckFailure = "LSTRN-100";
    }
}
