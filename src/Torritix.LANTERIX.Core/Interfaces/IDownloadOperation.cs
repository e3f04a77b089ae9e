using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using Torritix.LANTERIX.Core.FileTransfer.Interfaces;
using Torritix.LANTERIX.Core.FileTransfer.Enums;

namespace Torritix.LANTERIX.Core.Interfaces
{
    /// <summary>
    /// This interface is to write any kind of generic download operation
    /// </summary>
    public interface IDownloadOperation
    {
        /// <summary>
        /// </summary>
        /// <param name="appName">service name to access the downloaded path</param>
        /// <param name="remote">remote server URI</param>
        /// <param name="local">local location to save the file </param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <param name="customHeaders">custome header passed as a dictionary</param>
        /// <param name="useLongTimeOut">uselonger timeout</param>
        /// <param name="interruptFunction">interrupt function</param>
        /// <returns>the result that indicates the operation is successful or not</returns>
        Task<bool> DownloadAsync(
            string appName,
            Uri remote,
            string local,
            CancellationToken cancellationToken,
            IDictionary<string, string> customHeaders = null,
            bool useLongTimeOut = false,
            Action<IFileTransferOperation> interruptFunction = null);

        /// <summary>
        /// Downloads the file using HTTP Client
        /// </summary>
        /// <param name="appName">service name to access the downloaded path</param>
        /// <param name="remote">remote server URI</param>
        /// <param name="local">local location to save the file </param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <param name="customHeaders">custome header passed as a dictionary</param>
        /// <returns>the result that indicates the operation is successful or not</returns>
        Task<bool> DownloadWithHttpClientAsync(
            string appName,        
            Uri remote,
            string local,
            CancellationToken cancellationToken,
            IDictionary<string, string> customHeaders = null);

        /// <summary>
        /// Downloads the file using BITS
        /// </summary>
        /// <param name="appName">service name to access the downloaded path</param>
        /// <param name="remote">remote server URI</param>
        /// <param name="local">local location to save the file </param>
        /// <param name="cancellationToken">cancellation token</param>
        /// <param name="customHeaders">custome header passed as a dictionary</param>
        /// <param name="useLongTimeOut">uselonger timeout</param>
        /// <param name="interruptFunction">interrupt function</param>
        /// <returns>the result that indicates the operation is successful or not</returns>
        Task<bool> DownloadWithBITSAsync(
            string appName,
            Uri remote,
            string local,
            CancellationToken cancellationToken,
            IDictionary<string, string> customHeaders = null,
            bool useLongTimeOut = false,
            Action<IFileTransferOperation> interruptFunction = null);
    }
}
