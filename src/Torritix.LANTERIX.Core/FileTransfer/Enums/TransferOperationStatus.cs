using System;

namespace Torritix.LANTERIX.Core.FileTransfer.Enums
{
    /// <summary>
    /// Enum of the possible operations that can be done to a BITS job in its current state.
    /// </summary>
    public enum TransferOperationStatus
    {
        /// <summary>
        /// Only Waiting is fixed at 0; inserting a member shifts the values after it.
        /// </summary>
        Waiting  = 0,
        Transferring,
        Completed,
        Canceled,
        Failed
    }
}
