using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SharpBits.Base;
using Torritix.LANTERIX.Core.FileTransfer.Interfaces;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;

namespace Torritix.LANTERIX.Core.FileTransfer
{
    /// <summary>
    /// Creates file transfer operations as BITS download jobs. Creating the manager fails where
    /// the BITS service cannot be reached.
    /// </summary>
    public sealed class FileTransferManager : IFileTransferManager
    {
        internal static ILog Logger = LogFactory.GetLogger(typeof(FileTransferManager));

        private readonly string _jobName;
        private readonly BitsManager _manager;
        private readonly List<FileTransferOperation> _operations = new List<FileTransferOperation>();

        /// <summary>
        /// Initializes a new instance of the <see cref="FileTransferManager"/> class.
        /// </summary>
        /// <param name="jobName">The display name of the jobs it creates.</param>
        public FileTransferManager(string jobName)
        {
            _jobName = jobName;
            _manager = new BitsManager();
        }

        /// <summary>
        /// Creates a suspended download job of one file; Start runs it. The custom headers are sent
        /// with every request of the job.
        /// </summary>
        public Task<IFileTransferOperation> CreateOperationAsync(
            Uri remoteUri,
            string localPathName,
            IDictionary<string, string> customHeaders = null,
            IProgress<IFileTransferOperation> progress = null)
        {
            BitsJob job = null;
            try
            {
                job = _manager.CreateJob(_jobName);
                job.AddFile(remoteUri.AbsoluteUri, localPathName);
                if (customHeaders != null && customHeaders.Count > 0)
                {
                    job.SetCustomHeaders(string.Join("\r\n", customHeaders.Select(header => $"{header.Key}: {header.Value}")));
                }

                var operation = new FileTransferOperation(job, remoteUri, localPathName, progress);
                _operations.Add(operation);
                return Task.FromResult<IFileTransferOperation>(operation);
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:BITS-101 Failed to create the transfer operation.", ex, nameof(CreateOperationAsync));
                // A job that could not be set up is removed from the BITS queue.
                job?.Cancel();
                throw;
            }
        }

        /// <summary>
        /// Gets the operations this manager created.
        /// </summary>
        public Task<IReadOnlyList<ITransferOperation>> GetOperationListAsync()
        {
            return Task.FromResult<IReadOnlyList<ITransferOperation>>(_operations.ToList<ITransferOperation>());
        }

        /// <summary>
        /// Releases the jobs' and the manager's COM objects; the jobs themselves stay with BITS.
        /// </summary>
        public void Dispose()
        {
            try
            {
                _operations.ForEach(operation => operation.Job.Dispose());
                _operations.Clear();
                _manager.Dispose();
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:BITS-103 Failed to release the BITS jobs.", ex, nameof(Dispose));
            }
        }
    }
}
