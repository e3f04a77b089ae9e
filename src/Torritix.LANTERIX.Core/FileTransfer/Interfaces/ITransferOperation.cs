using System;
using Torritix.LANTERIX.Core.FileTransfer.Enums;

namespace Torritix.LANTERIX.Core.FileTransfer.Interfaces
{
    /// <summary>
    /// Interface that identifies the ovarall transfer operation
    /// </summary>
    public interface ITransferOperation
    {
        /// <summary>
        /// Method to get the GUID value that uniquely identifies transfer operation
        /// </summary>        
        Guid Guid { get; }        

        /// <summary>
        /// Method to start the transfer operation
        /// </summary>
        void Start();

        /// <summary>
        /// Method to cancel the transfer operation
        /// </summary>
        void Cancel();

        /// <summary>
        /// Method to get the status of the transfer operation
        /// </summary>        
        TransferOperationStatus TransferStatus { get; }

        /// <summary>
        /// Method to get the error message, if the transfer operation fails
        /// </summary>        
        Exception Exception { get; }

        /// <summary>
        /// Method to Set/Get the minimum time, in seconds, that the BITS should wait before retrying after a transient failure.
        /// </summary>        
        uint MinimumRetryDelay { get; set; }

        /// <summary>
        /// Method to set/get the amount of time, in seconds, to push the data transfers should continue to run when only a low-priority 
        /// background job with low thread usage remains.
        /// </summary>        
        uint NoProgressTimeout { get; set; }

    }
}
