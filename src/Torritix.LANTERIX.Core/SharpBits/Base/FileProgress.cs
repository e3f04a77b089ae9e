namespace SharpBits.Base
{
    /// <summary>
    /// Gets the progress of the file, including the number of bytes transferred and the total number of bytes in the file.
    /// </summary>
    public class FileProgress
    {   
        /// <summary>
        /// the file progress
        /// </summary>
        private BG_FILE_PROGRESS fileProgress;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileProgress"/> class. 
        /// </summary>
        /// <param name="fileProgress">The file progress.</param>
        internal FileProgress(BG_FILE_PROGRESS fileProgress)
        {
            // The native progress record is assigned only here and never reassigned by this class.
            this.fileProgress = fileProgress;
        }
    }
}
