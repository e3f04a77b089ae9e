/*
 * Keeps a list of BitsFile wrappers that mirrors one job's BITS file enumerator. The constructor
 * fills the list through Refresh, and Dispose disposes each wrapper and then releases the
 * enumerator COM object.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace SharpBits.Base
{
    public class BitsFiles : List<BitsFile>, IDisposable
    {
        private IEnumBackgroundCopyFiles fileList = null;
        private BitsJob job;

        internal BitsFiles(BitsJob job, IEnumBackgroundCopyFiles fileList)
        {
            this.fileList = fileList;
            this.job = job;
            Refresh();
        }

        /// <summary>
        /// Rebuilds from the start of the enumerator, so a second call replaces the entries rather
        /// than appending to them.
        /// </summary>
        internal void Refresh()
        {
            uint count;
            IBackgroundCopyFile curFile;
            uint numFetched = 0;

            //Reset the enumerator to the beginning
            this.fileList.Reset();

            //Clear any existing files
            Clear();

            //Get the count of files
            this.fileList.GetCount(out count);

            //Loop though and get the currenet file
            for (int i = 0; i < count; i++)
            {
                //Get the file
                this.fileList.Next(1, out curFile, out numFetched);

                // Next may fetch fewer items than asked; a step that yields none is skipped, so
                // the list can end up shorter than count.
                if (numFetched == 1)
                {
                    Add(new BitsFile(job, curFile));
                }
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Helper to dispose safely
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes every Dispose call after the first do nothing.
            if (!disposed)
            {
                disposed = true;
                if (disposing)
                {
                    foreach (BitsFile file in this)
                    {
                        file.Dispose();
                    }
                    Clear();
                    if (fileList != null)
                    {
                        // Releases the enumerator only after the files it produced have been
                        // disposed and removed from the list.
                        Marshal.ReleaseComObject(fileList);
                        fileList = null;
                    }
                }
            }

        }

        private bool disposed = false;
    }
}
