/*
 * Error codes for downloads over HTTPS, over BITS, after retries, and for general download
 * failure.
 */
namespace Torritix.LANTERIX.Core
{
    public static class DownloadProcessErrorCodes
    {
        public const string HttpsDownloadFailure = "DLPRCS-100";
        public const string BitsDownloadFailure = "DLPRCS-101";
        public const string RetryDownloadFailure = "DLPRCS-102";
        public const string DownloadFailure = "DLPRCS-103";
    }
}
