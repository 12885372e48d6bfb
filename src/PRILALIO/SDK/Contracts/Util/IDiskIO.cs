/*
 * Wraps the file-system calls the SDK needs (existence checks, deletion, directory creation and
 * listing, moves and stream opening) behind one interface that other implementations can provide.
 */
using System.IO;
using System.Collections.Generic;

namespace PRILALIO.SDK.Contracts.Util
{
    public interface IDiskIO
    {
        bool PathExists(string path);
        string GetDirectoryName(string path);
        void Delete(string path);
        void DeleteDirectory(string path, bool recursive);
        void CreateDirectory(string path);
        List<string> ListDirectories(string path);
        List<string> ListFiles(string path);
        void Move(string sourcePath, string targetPath);
        /// <summary>
        /// Takes the same FileMode, FileAccess and FileShare values as a System.IO FileStream.
        /// </summary>
        Stream CreateFileStream(string path, FileMode fileMode, FileAccess fileAccess, FileShare fileShare);
    }
}
