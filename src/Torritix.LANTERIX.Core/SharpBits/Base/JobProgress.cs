namespace SharpBits.Base
{
    /// <summary>
    /// Gets the total number of bytes in the entire job and the number of bytes transferred in the job.
    /// </summary>
    public class JobProgress
    {
        /// <summary>
        /// the job progress
        /// </summary>
        private BG_JOB_PROGRESS jobProgress;

        /// <summary>
        /// Initializes a new instance of the <see cref="JobProgress"/> class. 
        /// </summary>
        /// <param name="jobProgress">The job progress.</param>
        internal JobProgress(BG_JOB_PROGRESS jobProgress)
        {
            // Set once here, so the values describe the moment of the query.
            this.jobProgress = jobProgress;
        }

        /// <summary>
        /// Gets the bytes total.
        /// </summary>
        /// <value>
        /// The bytes total.
        /// </value>
        public ulong BytesTotal
        {
            get
            {
                // BITS reports ulong.MaxValue while the total size is still unknown, and this maps
                // it to 0. A zero total therefore means "unknown", not "complete", and must be
                // checked before dividing BytesTransferred by it.
                if (jobProgress.BytesTotal == ulong.MaxValue)
                    return 0;
                return jobProgress.BytesTotal;
            }
        }

        /// <summary>
        /// Gets the bytes transferred.
        /// </summary>
        /// <value>
        /// The bytes transferred.
        /// </value>
        public ulong BytesTransferred
        {
            get
            {
                // Returned as reported, with no mapping of its own.
                return jobProgress.BytesTransferred;
            }
        }
    }
}
