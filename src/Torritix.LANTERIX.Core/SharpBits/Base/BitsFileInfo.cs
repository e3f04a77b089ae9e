/*
 * Holds a remote and local file name pair, either wrapped from BITS file info obtained inside the
 * library or built from two names by callers. An internal property hands the underlying structure
 * back to the library.
 */
namespace SharpBits.Base
{
    public class BitsFileInfo
    {
        /// <summary>
        /// Construct a BitsFileInfo object for internal use
        /// </summary>
        internal BitsFileInfo(BG_FILE_INFO fileInfo)
        {
            this.fileInfo = fileInfo;
        }

        public BitsFileInfo(string remoteName, string localName)
        {
            fileInfo = new BG_FILE_INFO();
            fileInfo.RemoteName = remoteName;
            fileInfo.LocalName = localName;
        }

        public string RemoteName
        {
            get { return fileInfo.RemoteName; }
        }

        public string LocalName
        {
            get { return fileInfo.LocalName; }
        }

        internal BG_FILE_INFO _BG_FILE_INFO
        {
            get { return fileInfo; }
        }

        private BG_FILE_INFO fileInfo;
    }
}
