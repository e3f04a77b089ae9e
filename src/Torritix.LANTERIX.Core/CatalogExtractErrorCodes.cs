/*
 * Error codes for catalog extraction: cancellation, download, extract path and synchronization
 * failures.
 */
namespace Torritix.LANTERIX.Core
{
    public static class CatalogExtractErrorCodes
    {
        public const string TaskCanceledFailure = "CATEXT-100";
        public const string DownloadFailure = "CATEXT-101";
        public const string ExtractPathFailure = "CATEXT-102";
        public const string SynchronizationFailure = "CATEXT-103";
    }
}
