/*
 * Event argument types for BITS notifications: an empty base, one variant holding only a
 * BitsError, and a branch holding the BitsJob that is further extended with either a BitsError or
 * a COMException with a description.
 */
using System;
using System.Runtime.InteropServices;

namespace SharpBits.Base
{
    public class JobNotificationEventArgs : EventArgs
    {
        public JobNotificationEventArgs()
        {
        }
    }

    /// <summary>
    /// This derives from the empty base rather than NotificationEventArgs, so it carries an error
    /// but no job.
    /// </summary>
    public class JobErrorNotificationEventArgs : JobNotificationEventArgs
    {
        private BitsError error;

        internal JobErrorNotificationEventArgs(BitsError error)
        { 
            this.error  =  error;
        }

        public BitsError Error
        {
            get 
            {
                return error;
            }
        }
    }

    public class NotificationEventArgs : JobNotificationEventArgs
    {
        private BitsJob job; 

        internal NotificationEventArgs(BitsJob job)
        {
            this.job = job;
        }

        public BitsJob Job
        {
            get
            {
                return job;
            }
        }
    }

    /// <summary>
    /// Carries both the job from the base and the error that was reported for it.
    /// </summary>
    public class ErrorNotificationEventArgs : NotificationEventArgs
    {
        private BitsError error;

        internal ErrorNotificationEventArgs(BitsJob job, BitsError error)
            : base(job)
        {
            this.error = error;
        }

        public BitsError Error
        {
            get
            {
                return error;
            }
        }
    }

    public class BitsInterfaceNotificationEventArgs : NotificationEventArgs
    {
        private COMException exception;
        private string description;

        internal BitsInterfaceNotificationEventArgs(BitsJob job, COMException exception, string description):base(job)
        {
            this.description = description;
            this.exception  = exception;
        }

        /// <summary>
        /// Message and HResult are read from the stored exception on each call, so a null exception
        /// passed to the constructor makes these getters throw.
        /// </summary>
        public string Message
        {
            get
            {
                return exception.Message;
            }
        }

        public string Description
        {
            get
            {
                return description;
            }
        }

        /// <summary>
        /// The value is the COMException's ErrorCode, the HRESULT returned by the failed COM call.
        /// </summary>
        public int HResult
        {
            get
            {
                return exception.ErrorCode;
            }
        }

    }
}
