// Stand-in for the missing half of the SharpBits BITS wrapper: the manager, which creates jobs
// through the BITS COM service. Only what this program calls is here.
using System;
using System.Runtime.InteropServices;

namespace SharpBits.Base
{
    /// <summary>
    /// Wraps the BITS job manager. Creating it fails where the BITS COM service is not there.
    /// </summary>
    public class BitsManager : IDisposable
    {
        private IBackgroundCopyManager manager;

        public BitsManager()
        {
            manager = (IBackgroundCopyManager)new BackgroundCopyManager();
        }

        /// <summary>
        /// Raised when a job is no longer enumerated by BITS.
        /// </summary>
        public event EventHandler<NotificationEventArgs> OnJobRemoved;

        /// <summary>
        /// Creates a download job with the given display name.
        /// </summary>
        public BitsJob CreateJob(string displayName)
        {
            manager.CreateJob(displayName, BG_JOB_TYPE.BG_JOB_TYPE_DOWNLOAD, out _, out IBackgroundCopyJob job);
            return new BitsJob(this, job);
        }

        internal void NotifyOnJobRemoval(BitsJob job)
        {
            OnJobRemoved?.Invoke(this, new NotificationEventArgs(job));
        }

        public void Dispose()
        {
            if (manager != null)
            {
                Marshal.ReleaseComObject(manager);
                manager = null;
            }
        }
    }
}
