using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Torritix.LANTERIX.Core.FileTransfer.Interfaces
{
    /// <summary>
    /// Interface that identifies the file transfer manager
    /// </summary>
    public interface IFileTransferManager : ITransferManager
    {
        /// <summary>
        /// Method to get the list of File transfer operation
        /// </summary>
        /// <param name="remoteUri">Webserver url</param>
        /// <param name="localPathName">bits location to download</param>
        /// <param name="customHeaders">custom headers</param>
        /// <param name="progress">progress object</param>
        /// <returns>IFileTransferOperation</returns>
        Task<IFileTransferOperation> CreateOperationAsync(
            Uri remoteUri,
            string localPathName,
            IDictionary<string, string> customHeaders = null,
            IProgress<IFileTransferOperation> progress = null);
    }
}
