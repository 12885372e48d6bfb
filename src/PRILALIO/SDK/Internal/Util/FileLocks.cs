using System.Collections.Generic;

namespace PRILALIO.SDK.Internal.Util
{
    public class FileLocks
    {
        private static object AccessList = new object();
        /// <summary>
        /// Shared by every FileLocks instance, so one lock object per absolute path exists across
        /// the whole process.
        /// </summary>
        private static Dictionary<string, AsyncReaderWriterLock> FileLockList = null;

        /// <summary>
        /// FileLocks object is a custom structure that attempts to fetch a thread-safe lock based upon the supplied path.
        /// </summary>
        public FileLocks()
        {
            // Each construction replaces the shared dictionary, so locks handed out earlier no
            // longer match later fetches for the same path.
            FileLockList = new Dictionary<string, AsyncReaderWriterLock>();
        }

        /// <summary>
        /// Returns a lock based upon the supplied path syncronized against arguments.
        /// </summary>
        /// <param name="absolutePath">An absolute path against which a lock will be retrieved.</param>
        /// <returns>AsyncReaderWriterLock</returns>
        public AsyncReaderWriterLock FetchLock(string absolutePath)
        {
            AsyncReaderWriterLock readerWriterLock = null;
            // The dictionary is not thread-safe, so lookup and insert must happen together under
            // this lock.
            lock (FileLocks.AccessList)
            {
                // Paths are matched by exact string, so two spellings of the same file get
                // separate locks.
                if (!FileLockList.TryGetValue(absolutePath, out readerWriterLock))
                {
                    // No reader/writer lock in the hashtable. Create a new lock to handle this absolutePath.
                    readerWriterLock = new AsyncReaderWriterLock();
                    FileLockList.Add(absolutePath, readerWriterLock);
                }
            }
            // The lock is returned unacquired; the caller must take the read or write side itself.
            return readerWriterLock;
        }

    }
}
