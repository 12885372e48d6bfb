/*
 * Wraps the .NET File, Directory, Path and FileStream calls behind IDiskIO. Most operations first
 * ask PathExists, which accepts either a file or a directory. A missing path is therefore skipped
 * for deletes and moves and gives an empty list for listings, and an existing path is skipped for
 * creation.
 */
namespace PRILALIO.SDK.Internal.Util
{
    using Contracts.Util;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Implemmentation of the IDiskIO interface to abstract from the concrete Disk IO implemmentation and have a unified
    /// way to handle whatever operation needs to be performed. This is the default implemmentation, based upon the .NET
    /// APIs.
    /// </summary>
    internal class DiskIODefault : IDiskIO
    {
        public bool PathExists(string path)
        {
            return File.Exists(path) || Directory.Exists(path);
        }

        public string GetDirectoryName(string path)
        {
            return Path.GetDirectoryName(path);
        }

        public void Delete(string path)
        {
            if (this.PathExists(path))
            {
                File.Delete(path);
            }
        }

        public void DeleteDirectory(string path, bool recursive = false)
        {
            if (this.PathExists(path))
            {
                Directory.Delete(path, recursive);
            }
        }

        public void CreateDirectory(string path)
        {
            if (!this.PathExists(path))
            {
                Directory.CreateDirectory(path);
            }
        }

        public List<string> ListDirectories(string path)
        {
            if (this.PathExists(path))
            {
                // Only the direct subdirectories are returned, as paths that include the given
                // directory; ListFiles works the same way for files.
                return Directory.GetDirectories(path).ToList();
            }

            return new List<string>();
        }

        public List<string> ListFiles(string path)
        {
            if (this.PathExists(path))
            {
                return Directory.GetFiles(path).ToList();
            }

            return new List<string>();
        }

        public void Move(string sourcePath, string targetPath)
        {
            if (this.PathExists(sourcePath))
            {
                Directory.Move(sourcePath, targetPath);
            }
        }

        /// <summary>
        /// There is no existence check here: the mode argument decides whether a missing file is
        /// created, and the caller owns the returned stream and must dispose it.
        /// </summary>
        public Stream CreateFileStream(string path, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            return new FileStream(path, fileMode, fileAccess, fileShare);
        }
    }
}
