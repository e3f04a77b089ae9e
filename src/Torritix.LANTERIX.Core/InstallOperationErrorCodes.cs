/*
 * Error code for a failed installation operation.
 */
namespace Torritix.LANTERIX.Core
{
    public static class InstallOperationErrorCodes
    {
        public const string InstallationFailure = "INSTOP-100";
    }
}
