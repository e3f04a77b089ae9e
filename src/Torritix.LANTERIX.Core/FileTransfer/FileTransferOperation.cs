/*
 * Wraps one BITS job, which FileTransferManager creates suspended, behind IFileTransferOperation.
 * Start resumes the job and Cancel removes it. Each read of TransferStatus polls the job, maps its
 * state, completes a finished job and reports progress. The proxy, retry delay and no-progress
 * timeout setters pass straight to the job. Any failing call records its exception in one field,
 * and the Exception property returns that field first, so a caller such as DownloadWithBITSAsync
 * can read TransferStatus until it is final and then log Exception.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using SharpBits.Base;
using Torritix.LANTERIX.Core.FileTransfer.Enums;
using Torritix.LANTERIX.Core.FileTransfer.Interfaces;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;

namespace Torritix.LANTERIX.Core.FileTransfer
{
    /// <summary>
    /// One BITS download job of one file.
    /// </summary>
    public sealed class FileTransferOperation : IFileTransferOperation
    {
        internal static ILog Logger = LogFactory.GetLogger(typeof(FileTransferOperation));

        private readonly IProgress<IFileTransferOperation> _progress;
        /// <summary>
        /// TransferStatus, Start and Cancel set this when a call on the job throws. Nothing here
        /// clears it, so once it is set it hides the job's own error.
        /// </summary>
        private Exception _exception;
        /// <summary>
        /// Holds the value last assigned through Proxy, which the getter returns; the job's
        /// settings are not read back.
        /// </summary>
        private WebProxy _proxy;

        internal FileTransferOperation(BitsJob job, Uri remoteUri, string localPathName, IProgress<IFileTransferOperation> progress)
        {
            Job = job;
            RemoteUri = remoteUri;
            LocalPathName = localPathName;
            _progress = progress;
        }

        internal BitsJob Job { get; }

        public Guid Guid => Job.JobId;

        public Uri RemoteUri { get; }

        public string LocalPathName { get; }

        public long TotalBytesToTransfer => (long)Job.Progress.BytesTotal;

        public long BytesTransferred => (long)Job.Progress.BytesTransferred;

        /// <summary>
        /// BITS credentials are not set through this operation; the getter always gives null.
        /// </summary>
        public NetworkCredential ServerCredential
        {
            get => null;
            set => throw new NotSupportedException("Server credentials are not supported for BITS transfers.");
        }

        /// <summary>
        /// The proxy the job uses; null uses the system's proxy settings.
        /// </summary>
        public WebProxy Proxy
        {
            get => _proxy;
            set
            {
                Job.ProxySettings = value == null
                    ? new ProxySettings(ProxyUsage.Preconfig)
                    : new ProxySettings(ProxyUsage.Override, value.Address.Authority, value.BypassList.Any() ? string.Join(";", value.BypassList) : null);
                _proxy = value;
            }
        }

        public uint MinimumRetryDelay
        {
            get => Job.MinimumRetryDelay;
            set => Job.MinimumRetryDelay = value;
        }

        public uint NoProgressTimeout
        {
            get => Job.NoProgressTimeout;
            // Counted in seconds, as BITS counts it; DownloadWithBITSAsync sets 300 or 3600.
            set => Job.NoProgressTimeout = value;
        }

        /// <summary>
        /// The job's error when it failed, else the last error of a call on it, else null.
        /// </summary>
        public Exception Exception
        {
            get
            {
                if (_exception != null)
                {
                    return _exception;
                }

                try
                {
                    // The job's error code is an HRESULT; Marshal.GetExceptionForHR turns it into
                    // the matching exception, which becomes the inner exception beside the BITS
                    // description.
                    if (Job.State == JobState.Error)
                    {
                        BitsError error = Job.Error;
                        return new InvalidOperationException("ErrCode:BITS-100 " + error.Description, Marshal.GetExceptionForHR(error.ErrorCode));
                    }
                }
                catch (Exception ex)
                {
                    // A job that can no longer be queried gives the exception of that query
                    // instead.
                    return ex;
                }

                return Job.LastException;
            }
        }

        /// <summary>
        /// Reads the job's state. A transferred job is completed here, which makes the file
        /// available under its local name.
        /// </summary>
        public TransferOperationStatus TransferStatus
        {
            get
            {
                try
                {
                    TransferOperationStatus status;
                    switch (Job.State)
                    {
                        case JobState.Queued:
                        case JobState.Suspended:
                            status = TransferOperationStatus.Waiting;
                            break;
                        case JobState.Transferred:
                            // Complete moves the job to Acknowledged, so later reads take the
                            // Acknowledged case below instead of completing it again.
                            Job.Complete();
                            status = TransferOperationStatus.Completed;
                            break;
                        case JobState.Acknowledged:
                            status = TransferOperationStatus.Completed;
                            break;
                        case JobState.Error:
                            status = TransferOperationStatus.Failed;
                            break;
                        case JobState.Cancelled:
                            status = TransferOperationStatus.Canceled;
                            break;
                        // Every state not named above counts as still transferring.
                        default:
                            status = TransferOperationStatus.Transferring;
                            break;
                    }

                    // Progress is reported on each successful read, whatever the state, so a
                    // poller that reads once per second sends one report per second.
                    _progress?.Report(this);
                    return status;
                }
                catch (Exception ex)
                {
                    // The caller sees Failed and Exception returns this error, even if the job
                    // itself is still running.
                    _exception = ex;
                    Logger.Error("ErrCode:BITS-106 Failed to update the transfer status.", ex, nameof(TransferStatus));
                    return TransferOperationStatus.Failed;
                }
            }
        }

        public void Start()
        {
            try
            {
                // The job was created suspended, so the transfer begins only here.
                Job.Resume();
            }
            catch (Exception ex)
            {
                _exception = ex;
                Logger.Error("ErrCode:BITS-104 Failed to start the BITS job.", ex, nameof(Start));
                throw;
            }
        }

        public void Cancel()
        {
            try
            {
                Job.Cancel();
            }
            catch (Exception ex)
            {
                _exception = ex;
                Logger.Error("ErrCode:BITS-105 Failed to cancel the BITS job.", ex, nameof(Cancel));
                throw;
            }
        }
    }
}
