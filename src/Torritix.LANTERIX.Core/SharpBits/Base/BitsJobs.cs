using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SharpBits.Base
{
    /// <summary>
    /// Keyed by job GUID. Wrappers are kept across updates, so references held by callers stay the
    /// same objects.
    /// </summary>
    public class BitsJobs : Dictionary<Guid, BitsJob>, IDisposable
    {
        private IEnumBackgroundCopyJobs jobList = null;
        private BitsManager manager;

        internal BitsJobs(BitsManager manager)
        {
            this.manager = manager;
        }

        internal BitsJobs(BitsManager manager, IEnumBackgroundCopyJobs jobList)
        {
            this.manager = manager;
            this.jobList = jobList;
            Update();
        }

        internal void Update(IEnumBackgroundCopyJobs jobList)
        {
            // Only this path locks. The constructor calls Update without the lock.
            lock (this)
            {
                this.jobList = jobList;
                Update();
            }
        }

        private void Update()
        {
            uint count;
            IBackgroundCopyJob job;
            uint numFetched = 0;
            BitsJob realJob;

            //get a clone of the job collection.  We'll need to verify if the jobs are no longer valid
            //remove from the clone the jobs from the enumerator;
            Dictionary<Guid, BitsJob> clone = new Dictionary<Guid, BitsJob>();
            // Copies the current wrappers before Clear, so they can be matched against the new
            // enumeration and reused.
            foreach (KeyValuePair<Guid, BitsJob> p in this)
            {
                clone.Add(p.Key, p.Value);
            }

            //Reset to the beginning;
            this.jobList.Reset();

            //Clear the jobs;
            Clear();

            //Get the count
            this.jobList.GetCount(out count);

            for (int i = 0; i < count; i++)
            {
                //Get the job
                this.jobList.Next(1, out job, out numFetched);

                if (numFetched == 1)
                {
                    Guid jobId;
                    job.GetId(out jobId);

                    //if a job exists in clone, use that one.  Otherwise create a new one
                    if (clone.ContainsKey(jobId))
                    {
                        // Removing the matched job leaves clone holding only jobs that are no
                        // longer enumerated.
                        realJob = clone[jobId];
                        clone.Remove(jobId);
                    }
                    else
                    {
                        realJob = new BitsJob(manager, job);
                    }
                    // Add throws ArgumentException if the enumerator yields the same job id twice.
                    Add(realJob.JobId, realJob);
                }
            }

            // Jobs left over have disappeared. The manager is notified before each wrapper is
            // disposed, so handlers still see a live object.
            foreach (BitsJob realjob in clone.Values)
            {
                manager.NotifyOnJobRemoval(realjob);
                realjob.Dispose();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    // The jobs are disposed before Clear drops the only references to them.
                    foreach (BitsJob job in Values)
                    {
                        job.Dispose();
                    }
                    Clear();
                    if (jobList != null)
                    {
                        Marshal.ReleaseComObject(jobList);
                        jobList = null;
                    }
                }
            }
        }

        private bool disposed = false;
    }
}
