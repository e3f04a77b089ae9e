using System;

namespace SharpBits.Base
{
    /// <summary>
    /// Describes the pieces or range of the file to download.
    /// </summary>
    public class FileRange
    {
        /// <summary>
        /// the file range
        /// </summary>
        private BG_FILE_RANGE fileRange;

        /// <summary>
        /// Initializes a new instance of the <see cref="FileRange"/> class. 
        /// </summary>
        /// <param name="fileRange">The file range.</param>
        internal FileRange(BG_FILE_RANGE fileRange)
        {
            // Wraps a range that BITS has already reported.
            this.fileRange = fileRange;
        }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FileRange"/> class. 
        /// Constructor for the file range
        /// </summary>
        /// <param name="initialOffset">The initial offset.</param>
        /// <param name="length">The length.</param>
        public FileRange(UInt64 initialOffset, UInt64 length)
        {
            // Offset and length are in bytes. For example, offset 1024 and length 512 request
            // bytes 1024 through 1535.
            fileRange = new BG_FILE_RANGE();
            fileRange.InitialOffset = initialOffset;
            fileRange.Length = length;
        }
    }
}
