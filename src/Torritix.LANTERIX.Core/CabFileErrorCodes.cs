/*
 * Error codes for CAB extraction; this set starts at CABEX-101, not 100.
 */
namespace Torritix.LANTERIX.Core
{
    public static class CabFileErrorCodes
    {
        public const string ExtractionProcessStartFailure = "CABEX-101";
        public const string CabFileExtractionFailure = "CABEX-102";
        public const string CabFileAccessFailure = "CABEX-103";
    }
}
