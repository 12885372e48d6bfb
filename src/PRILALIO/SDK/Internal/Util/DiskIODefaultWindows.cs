/*
 * Implements disk operations on Windows, with two routes for each operation. A path whose length,
 * minus any "\\?\" prefix, is under 260 characters goes to System.IO, and a longer one goes to
 * native Win32 calls on a "\\?\"-prefixed form. Each public method picks the route with
 * IsLongPath. Most first check PathExists, so a missing source or an existing target becomes a
 * no-op. GetLongPath and GetCleanPath convert between the prefixed and plain forms, and listings
 * return plain paths. The native file stream route leaves its handle in FileHandle, which the
 * caller must dispose once the stream is done.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Win32.SafeHandles;
using PRILALIO.SDK.Contracts.Util;

namespace PRILALIO.SDK.Internal.Util
{
    internal class DiskIODefaultWindows : IDiskIO
    {
        /// <summary>
        /// Paths at or above this length, counted without the prefix, take the native route: a
        /// 259-character path uses System.IO and a 260-character one does not.
        /// </summary>
        private const int MAX_SHORT_PATH_LENGTH = 260;
        /// <summary>
        /// With this extended-length prefix Windows skips path normalization, which is why
        /// GetLongPath also turns '/' into '\'.
        /// </summary>
        private const string LONG_PATH_PREFIX = "\\\\?\\";

        /// <summary>
        /// Holds only the handle from the most recent CreateLongPathFileStream call; each call
        /// overwrites it, and nothing in this class disposes it.
        /// </summary>
        internal SafeFileHandle FileHandle;

        /// <summary>
        /// True for a file or a directory; short paths are checked with File.Exists and
        /// Directory.Exists after stripping any prefix, long ones by reading native attributes.
        /// </summary>
        public bool PathExists(string path)
        {
            if (!IsLongPath(path))
            {
                path = GetCleanPath(path);
                return File.Exists(path) || Directory.Exists(path);
            }
            
            return LongPathFileExists(path) || LongPathDirectoryExists(path);
        }

        public string GetDirectoryName(string path)
        {
            if (!IsLongPath(path))
            {
                return Path.GetDirectoryName(GetCleanPath(path));
            }

            return GetLongPathDirectoryName(path);
        }

        /// <summary>
        /// A missing path returns at once, so deleting twice is harmless; a failing native delete
        /// on a long path throws an IOException with no detail.
        /// </summary>
        public void Delete(string path)
        {
            if (!PathExists(path))
            {
                return;
            }
            
            if (!IsLongPath(path))
            {
                File.Delete(GetCleanPath(path));
                return;
            }

            DeleteLongPathFile(path);
        }
        
        /// <summary>
        /// A recursive delete always takes the native walk, even for a short path, so reparse
        /// points inside are unlinked rather than followed; only the non-recursive short case uses
        /// Directory.Delete.
        /// </summary>
        public void DeleteDirectory(string path, bool recursive)
        {
            if (!PathExists(path))
            {
                return;
            }
            
            if (!recursive && !IsLongPath(path))
            {
                Directory.Delete(GetCleanPath(path), recursive);
                return;
            }

            DeleteLongPathDirectory(path, recursive);
        } 
        
        /// <summary>
        /// An existing path returns at once; the long branch creates each missing ancestor in turn,
        /// as Directory.CreateDirectory does for short paths.
        /// </summary>
        public void CreateDirectory(string path)
        {
            if (PathExists(path))
            {
                return;
            }
            
            if (!IsLongPath(path))
            {
                Directory.CreateDirectory(GetCleanPath(path));
                return;
            }

            CreateLongPathDirectory(path);
        }

        /// <summary>
        /// A missing directory yields an empty list rather than an exception.
        /// </summary>
        public List<string> ListDirectories(string path)
        {
            if (!PathExists(path))
            {
                return new List<string>();
            }
            
            if (!IsLongPath(path))
            {
                return Directory.GetDirectories(GetCleanPath(path)).ToList();
            }

            return GetLongPathDirectories(path);
        }

        public List<string> ListFiles(string path)
        {
            if (!PathExists(path))
            {
                return new List<string>();
            }

            if (!IsLongPath(path))
            {
                return Directory.GetFiles(path).ToList();
            }

            return GetLongPathFiles(path);
        }

        /// <summary>
        /// Directory.Move is used only when both paths are short; if either is long, both are
        /// prefixed and moved natively, and a missing source returns silently.
        /// </summary>
        public void Move(string sourcePath, string targetPath)
        {
            if (!PathExists(sourcePath))
            {
                return;
            }
            
            if (!IsLongPath(sourcePath) && !IsLongPath(targetPath))
            {
                Directory.Move(GetCleanPath(sourcePath), GetCleanPath(targetPath));
                return;
            }

            LongPathMove(sourcePath, targetPath);
        }
        
        /// <summary>
        /// A short path gets a FileStream opened by name with the requested sharing; a long one
        /// goes through a native handle.
        /// </summary>
        public Stream CreateFileStream(string path, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            if (!IsLongPath(path))
            {
                return new FileStream(GetCleanPath(path), fileMode, fileAccess, fileShare);
            }

            return CreateLongPathFileStream(path, fileMode, fileAccess, fileShare);
        }

        #region helpers
        private bool LongPathFileExists(string path)
        {
            int attributes = NativeMethods.GetFileAttributesW(GetLongPath(path));
            // A result of -1 means the attributes could not be read, so the path counts as absent;
            // any path without the directory flag (bit 16) is a file.
            return attributes != -1 &&
                   (attributes & 16) == 0;
        }
        
        private bool LongPathDirectoryExists(string path)
        {
            int attributes = NativeMethods.GetFileAttributesW(GetLongPath(path));
            return attributes != -1 &&
                   (attributes & 16) == 16;
        }

        /// <summary>
        /// Works on the prefixed form, so the result keeps the prefix: for \\?\C:\a\b it returns
        /// \\?\C:\a.
        /// </summary>
        private string GetLongPathDirectoryName(string path)
        {
            path = GetLongPath(path);
            int lastDirSeparatorIndex = path.LastIndexOf(Path.DirectorySeparatorChar);
            if (lastDirSeparatorIndex < 0)
            {
                return string.Empty;
            }

            return path.Substring(0, lastDirSeparatorIndex);
        }

        private void DeleteLongPathFile(string path)
        {
            if (!NativeMethods.DeleteFileW(GetLongPath(path)))
            {
                throw new IOException();
            }
        }
        
        /// <summary>
        /// Files are deleted first, then each subdirectory recursively, and RemoveDirectory last,
        /// because that call only removes an empty directory.
        /// </summary>
        private void DeleteLongPathDirectory(string path, bool recursive)
        {
            if (recursive)
            {
                var files = GetLongPathFiles(path);
                foreach (var file in files)
                {
                    Delete(file);
                }
                
                var subDirectories = GetLongPathDirectories(path);
                foreach (var directory in subDirectories)
                {
                    // A junction or symbolic link (bit 1024) is removed itself rather than walked into.
                    int attributes = NativeMethods.GetFileAttributesW(GetLongPath(directory));
                    bool isReparsePoint = attributes != -1 && (attributes & 1024) != 0;
                    DeleteLongPathDirectory(directory, recursive && !isReparsePoint);
                }
            }
            
            // Any native failure, such as a directory that is still not empty, becomes a bare
            // IOException.
            if (!NativeMethods.RemoveDirectory(GetLongPath(path)))
            {
                throw new IOException();
            }
        }
        
        private void CreateLongPathDirectory(string path)
        {
            // Each prefix of the path is visited from the drive downward, e.g. \\?\C:\a then
            // \\?\C:\a\b, and missing ones are created in that order because the native call
            // creates only the last directory.
            var subPaths = GetAllPathsFromPath(GetLongPath(path));
            foreach (var subPath in subPaths)
            {
                // PathExists strips the prefix to choose its route, so short ancestors are checked
                // through System.IO.
                if (!PathExists(subPath) && 
                    !NativeMethods.CreateDirectory(subPath, IntPtr.Zero))
                {
                    throw new IOException();
                }
            }
        }

        private List<string> GetLongPathDirectories(string path)
        {
            List<string> listOfDirectories = new List<string>();
            // The "*" pattern enumerates every entry in the directory, including "." and "..".
            IntPtr handle = NativeMethods.FindFirstFile(
                Path.Combine(GetLongPath(path), "*"),
                out NativeMethods.WIN32_FIND_DATA findData);

            try
            {
                // -1 is INVALID_HANDLE_VALUE, returned when the directory cannot be opened, and
                // the result is then an empty list.
                if (handle != new IntPtr(-1))
                {
                    do
                    {
                        if (((int)findData.dwFileAttributes & 16) != 0 &&
                            findData.cFileName != "." &&
                            findData.cFileName != "..")
                        {
                            // Entries are built from the caller's path and stripped of the prefix,
                            // so a prefixed input still yields plain paths.
                            listOfDirectories.Add(GetCleanPath(Path.Combine(path, findData.cFileName)));
                        }
                    }
                    while (NativeMethods.FindNextFile(handle, out findData));
                }
            }
            finally
            {
                NativeMethods.FindClose(handle);
            }

            return listOfDirectories;
        }

        private List<string> GetLongPathFiles(string path)
        {
            List<string> listOfFiles = new List<string>();
            IntPtr handle = NativeMethods.FindFirstFile(
                Path.Combine(GetLongPath(path), "*"),
                out NativeMethods.WIN32_FIND_DATA findData);

            try
            {
                if (handle != new IntPtr(-1))
                {
                    do
                    {
                        // Anything without the directory bit counts as a file; "." and ".." carry
                        // that bit, so they drop out here without a name check.
                        if (((int)findData.dwFileAttributes & 16) == 0)
                        {
                            listOfFiles.Add(GetCleanPath(Path.Combine(path, findData.cFileName)));
                        }
                    }
                    while (NativeMethods.FindNextFile(handle, out findData));
                }
            }
            finally
            {
                NativeMethods.FindClose(handle);
            }

            return listOfFiles;
        }

        private void LongPathMove(string sourcePath, string targetPath)
        {
            if (!NativeMethods.MoveFileW(GetLongPath(sourcePath), GetLongPath(targetPath)))
            {
                throw new IOException();
            }
        }

        private Stream CreateLongPathFileStream(string path, FileMode fileMode, FileAccess fileAccess, FileShare fileShare)
        {
            // Append becomes OpenOrCreate because it is not a native creation disposition; the
            // stream is then moved to the end.
            bool append = fileMode == FileMode.Append;
            if (fileMode == FileMode.Append)
            {
                fileMode = FileMode.OpenOrCreate;
            }
            // The requested FileMode is passed straight through as the native creation
            // disposition, and the handle is kept in FileHandle so the caller can release it after
            // the stream.
            FileHandle = NativeMethods.CreateFile(GetLongPath(path), fileAccess, FileShare.ReadWrite, IntPtr.Zero, 
                fileMode, 0, IntPtr.Zero);

            if (FileHandle.IsInvalid)
            {
                throw new IOException();
            }
            
            var stream = new FileStream(FileHandle, fileAccess);
            if (append)
            {
                // Seeking to the end once the file is open reproduces Append.
                stream.Seek(0, SeekOrigin.End);
            }
            return stream;
        }

        /// <summary>
        /// Measures the plain form, so adding or removing the prefix never changes the route.
        /// </summary>
        private bool IsLongPath(string path)
        {
            return GetCleanPath(path).Length >= MAX_SHORT_PATH_LENGTH;
        }
        
        /// <summary>
        /// Adds the prefix only when it is missing, so calling it twice gives the same result;
        /// forward slashes become backslashes in both cases.
        /// </summary>
        private string GetLongPath(string path)
        {
            if (!path.StartsWith(LONG_PATH_PREFIX))
            {
                return LONG_PATH_PREFIX + path.Replace('/', Path.DirectorySeparatorChar);
            }

            return path.Replace('/', Path.DirectorySeparatorChar);
        }
        
        /// <summary>
        /// Only a leading prefix is removed; any other path is returned unchanged.
        /// </summary>
        private string GetCleanPath(string path)
        {
            if (!path.StartsWith(LONG_PATH_PREFIX))
            {
                return path;
            }
            
            return path.Substring(LONG_PATH_PREFIX.Length);
        }
        
        /// <summary>
        /// For \\?\C:\a\b, splitting on '\' gives "", "", "?", "C:", "a", "b". The first four
        /// sections, a count taken from the prefix length, are rejoined as \\?\C:, and each later
        /// section is then appended, giving \\?\C:\a and \\?\C:\a\b.
        /// </summary>
        private List<string> GetAllPathsFromPath(string path)
        {
            var sections = path.Replace('/', Path.DirectorySeparatorChar)
                .Split(new []{Path.DirectorySeparatorChar});

            // A path with no separator is returned as its only entry.
            if (sections.Length == 1)
            {
                return new List<string>{path};
            }
            
            int startingIndex = LONG_PATH_PREFIX.Length;
            var subPaths = new List<string>();
            
            //fill the first part of the path ("\\\\?\\C:")
            var finalPath = string.Empty;
            for (int i = 0; i < startingIndex; i++)
            {
                if (i > 0)
                {
                    finalPath += Path.DirectorySeparatorChar;
                }
                finalPath += sections[i];
            }

            for (; startingIndex < sections.Length; ++startingIndex)
            {
                finalPath = Combine(finalPath, sections[startingIndex]);
                subPaths.Add(finalPath);
            }
            
            return subPaths;
        }
        
        /// <summary>
        /// Joins the parts with exactly one separator and strips trailing dots from the second
        /// part, so "x" and "a.." become x\a.
        /// </summary>
        private string Combine(string path1, string path2)
        {
            if (string.IsNullOrEmpty(path1))
            {
                return path2;
            }
            if (string.IsNullOrEmpty(path2))
            {
                return path1;
            }


            return path1.TrimEnd(Path.DirectorySeparatorChar) 
                   + Path.DirectorySeparatorChar 
                   + path2.TrimStart(Path.DirectorySeparatorChar).TrimEnd('.');
        }
        #endregion
    }
}
