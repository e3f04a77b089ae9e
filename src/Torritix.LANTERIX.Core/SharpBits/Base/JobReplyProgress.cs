namespace SharpBits.Base
{
    /// <summary>
    /// Job reply progress
    /// </summary>
    public class JobReplyProgress
    {
        /// <summary>
        /// the job replay progress
        /// </summary>
        private BG_JOB_REPLY_PROGRESS jobReplyProgress;

        /// <summary>
        /// Initializes a new instance of the <see cref="JobReplyProgress"/> class. 
        /// </summary>
        /// <param name="jobReplyProgress">The job reply progress.</param>
        internal JobReplyProgress(BG_JOB_REPLY_PROGRESS jobReplyProgress)
        {
            // Only internal construction is possible, so instances come from job queries.
            this.jobReplyProgress = jobReplyProgress;
        }
    }
}
