/*
 * Error codes for catalog download cancellation and synchronization failures.
 */
namespace Torritix.LANTERIX.Core
{
    public static class CatalogDownloaderErrorCodes
    {
        public const string TaskCanceledFailure = "CATDOW-100";
        public const string SynchronizationFailure = "CATDOW-101";
    }
}
