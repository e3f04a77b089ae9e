namespace SharpBits.Base
{
    /// <summary>
    /// Job times
    /// </summary>
    public class JobTimes
    {
        /// <summary>
        /// the job times
        /// </summary>
        private BG_JOB_TIMES jobTimes;

        /// <summary>
        /// Initializes a new instance of the <see cref="JobTimes"/> class. 
        /// </summary>
        /// <param name="jobTimes">The job times.</param>
        internal JobTimes(BG_JOB_TIMES jobTimes)
        {
            // Only internal construction is possible, so callers cannot build their own times.
            this.jobTimes = jobTimes;
        }
    }
}
