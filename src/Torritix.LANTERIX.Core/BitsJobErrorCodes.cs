/*
 * Error codes for BITS transfer jobs: creating, reloading, starting, cancelling and disposing a
 * job, and updating its transfer status, numbered BITS-100 to 106.
 */
namespace Torritix.LANTERIX.Core
{
    public static class BitsJobErrorCodes
    {
        public const string BitsTransferOperationFailure = "BITS-100";
        public const string CretaeBitsTransferOperationFailure = "BITS-101";
        public const string ReloadBitsJobFailure = "BITS-102";
        public const string OnDisposeBitsJobFailure = "BITS-103";
        public const string OnStartBitsJobFailure = "BITS-104";
        public const string OnCanceltBitsJobFailure = "BITS-105";
        public const string UpdateBitsTransferStatusFailure = "BITS-106";
    }
}
