/*
 * Wraps a BITS error COM interface together with its job and exposes the error's description and
 * code as properties. When a COM call fails, each getter hands the exception to the job's
 * PublishException and returns a fallback value instead of throwing.
 */
using SharpBits.Base;
using System;
using System.Threading;

namespace SharpBits.Base
{
    public class BitsError
    {
        private IBackgroundCopyError error;
        private BitsJob job;

        internal BitsError(BitsJob job, IBackgroundCopyError error)
        {
            // Both getters call into error, so a null one is rejected up front.
            if (error == null)
            {
                throw new ArgumentNullException("error", "Parameter IBackgroundCopyError cannot be a null reference");
            }
            this.error = error;
            this.job = job;
        }

        /// <summary>
        /// Gets a human-readable description of the error.
        /// </summary>
        public string Description
        {
            get
            {
                string description = string.Empty;
                try
                {
                    // Requests the text in the current thread's UI culture by passing its LCID; on
                    // a COM failure the empty starting value is returned.
                    error.GetErrorDescription(Convert.ToUInt32(Thread.CurrentThread.CurrentUICulture.LCID), out description);
                }
                catch (System.Runtime.InteropServices.COMException ex)
                {
                    job.PublishException(ex);
                }
                return description;
            }
        }

        /// <summary>
        /// Gets the error code for the most recent step in the current file.
        /// </summary>
        public int ErrorCode
        {
            get
            {
                BG_ERROR_CONTEXT context;
                int code = 0;
                try
                {
                    // The error context is read but discarded; when GetError throws, code's
                    // starting value of 0 is returned.
                    error.GetError(out context, out code);
                    return code;
                }
                catch (System.Runtime.InteropServices.COMException exception)
                {
                    job.PublishException(exception);
                }
                return code;
            }
        }
    }
}
