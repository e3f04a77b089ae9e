/*
 * Error codes for file access, missing files, wrong file types, deletion and transfer failures,
 * numbered FILE-100 to FILE-104.
 */
namespace Torritix.LANTERIX.Core
{
    public static class CommonFileErrorCodes
    {
        public const string FileAccessFailure = "FILE-100";
        public const string FileNotFound = "FILE-101";
        public const string InvalidFileType = "FILE-102";
        public const string DeleteFileFailure = "FILE-103";
        public const string TransferFileFailure = "FILE-104";
    }
}
