// Stand-in for the missing half of the SharpBits BITS wrapper: a job and its files. Only what
// this program calls is here.
using System;
using System.Runtime.InteropServices;

namespace SharpBits.Base
{
    /// <summary>
    /// Wraps one BITS job. COM failures of the calls below are thrown as COMException.
    /// </summary>
    public class BitsJob : IDisposable
    {
        private IBackgroundCopyJob job;

        internal BitsJob(BitsManager manager, IBackgroundCopyJob job)
        {
            this.job = job;
            job.GetId(out Guid id);
            JobId = id;
        }

        public Guid JobId { get; }

        /// <summary>
        /// The last COM failure a wrapper of this job reported instead of throwing.
        /// </summary>
        public COMException LastException { get; private set; }

        public JobState State
        {
            get
            {
                job.GetState(out BG_JOB_STATE state);
                return (JobState)state;
            }
        }

        public BitsError Error
        {
            get
            {
                job.GetError(out IBackgroundCopyError error);
                return new BitsError(this, error);
            }
        }

        public JobProgress Progress
        {
            get
            {
                job.GetProgress(out BG_JOB_PROGRESS progress);
                return new JobProgress(progress);
            }
        }

        public uint MinimumRetryDelay
        {
            get
            {
                job.GetMinimumRetryDelay(out uint seconds);
                return seconds;
            }
            set => job.SetMinimumRetryDelay(value);
        }

        public uint NoProgressTimeout
        {
            get
            {
                job.GetNoProgressTimeout(out uint seconds);
                return seconds;
            }
            set => job.SetNoProgressTimeout(value);
        }

        public ProxySettings ProxySettings
        {
            get => new ProxySettings(job);
            set => job.SetProxySettings((BG_JOB_PROXY_USAGE)value.ProxyUsage, value.ProxyList, value.ProxyBypassList);
        }

        /// <summary>
        /// Sets the HTTP headers sent with each request, one "Name: value" a line.
        /// </summary>
        public void SetCustomHeaders(string headers)
        {
            ((IBackgroundCopyJobHttpOptions)job).SetCustomHeaders(headers);
        }

        public void AddFile(string remoteName, string localName)
        {
            job.AddFile(remoteName, localName);
        }

        public void Resume()
        {
            job.Resume();
        }

        public void Cancel()
        {
            job.Cancel();
        }

        /// <summary>
        /// Ends a transferred job, which makes its files available under their local names.
        /// </summary>
        public void Complete()
        {
            job.Complete();
        }

        internal void PublishException(COMException exception)
        {
            LastException = exception;
        }

        public void Dispose()
        {
            if (job != null)
            {
                Marshal.ReleaseComObject(job);
                job = null;
            }
        }
    }

    /// <summary>
    /// Wraps one file of a job.
    /// </summary>
    public class BitsFile : IDisposable
    {
        private IBackgroundCopyFile file;

        internal BitsFile(BitsJob job, IBackgroundCopyFile file)
        {
            this.file = file;
        }

        public void Dispose()
        {
            if (file != null)
            {
                Marshal.ReleaseComObject(file);
                file = null;
            }
        }
    }
}
