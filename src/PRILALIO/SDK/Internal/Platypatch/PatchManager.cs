/*
 * Opens a patch zip archive for reading and applies the operations it lists to a folder on disk.
 * GetOperations turns each line of the archive's "operations" entry into a PatchOperation.
 * ApplyOperations sorts those operations by Type and passes each one to ApplyOperation, which
 * calls one handler per type and stops at the first failure. The new-file and patch handlers
 * extract archive entries to disk and then apply flags from the manifest; the patch handler also
 * decodes an Xdelta diff into a temporary file and moves it over the original. Every handler
 * shares the one open archive until Dispose, and PatchManagerFactory creates one manager for each
 * zip path.
 */
using Errors = PRILALIO.SDK.Contracts.Enums.Errors;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Util.Progress;
using PRILALIO.SDK.Util;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal class PatchManager : IPatchManager, IDisposable
    {
        private readonly IFileIO _fileIo;
        private readonly IPathFactory _pathFactory;
        private readonly IFileSystemOperation _fileSystemOperation;
        private readonly ILogger _logger;

        private readonly ZipArchive _zipArchive;

        private bool _disposed;

        public PatchManager(string patchZipPath, 
            IFileIO fileIo, 
            IPathFactory pathFactory,
            IFileSystemOperation fileSystemOperation,
            ILogger logger = null)
        {
            _fileIo = fileIo;
            _pathFactory = pathFactory;
            _fileSystemOperation = fileSystemOperation;
            _logger = logger;

            // The injected IFileIO must be the concrete FileIO; with any other type, `as` yields
            // null and this call throws. Because leaveOpen is false, the archive owns this stream
            // and closes it when it is disposed.
            var stream = (_fileIo as FileIO).CreateReadStream(patchZipPath);
             // Entry names are decoded as UTF-8, and the archive is read-only, so no handler can
             // change it.
             _zipArchive = new ZipArchive(stream, ZipArchiveMode.Read, false, Encoding.UTF8);
        }

        public async Task<PatchOperation[]> GetOperations(FlowData flowData = null)
        {
            var operationsEntry = _zipArchive.GetEntry("operations");
            // A missing "operations" entry gives null, not an empty array, so callers must check
            // for null.
            if (operationsEntry == null)
            {
                return null;
            }

            using (var operationsFileStream = operationsEntry.Open())
            using (var reader = new StreamReader(operationsFileStream))
            {
                var patchOperations = new List<PatchOperation>();
                while (!reader.EndOfStream)
                {
                    var line = await reader.ReadLineAsync();
                    // Every line, blank ones included, is passed to the PatchOperation
                    // constructor, which does the parsing; the order of lines is kept.
                    patchOperations.Add(new PatchOperation(line));
                }

                return patchOperations.ToArray();
            }
        }
    
        public async Task<Result> ApplyOperations(PatchOperation[] operations,
            FolderManifest manifest,
            string targetAbsoluteRoot,
            IProgressController progressController = null,
            FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            // The progress chunk has one unit for each operation, and a unit is recorded only
            // after that operation succeeds.
            var subProgress = progressController?.GetSubProcessChunk((uint)operations.Length);
            // OrderBy follows the numeric order of the PatchOperationType values and is stable, so
            // operations of the same type keep their order from the archive.
            var sortedOperations = operations.OrderBy(x => x.Type);
            // Run each operation sequentially
            foreach (var operation in sortedOperations)
            {
                var res = await ApplyOperation(operation,
                    manifest, 
                    targetAbsoluteRoot,
                    fd);
                // Operations that already ran are not undone, and the progress for the remaining
                // operations is never recorded.
                if (!res.Success)
                {
                    return res;
                }

                subProgress?.RecordProgress(1);
            }

            return Result.ResultSuccessful();
        }

        internal Task<Result> ApplyOperation(PatchOperation operation,
            FolderManifest manifest,
            string targetAbsoluteRoot,
            FlowData flowData = null)
        {
            var fd = new FlowData(flowData);
            switch (operation.Type)
            {
                case PatchOperationType.New:
                    return ApplyNewFileOperation(operation, 
                        manifest,
                        targetAbsoluteRoot,
                        fd);
                case PatchOperationType.Patch:
                    return ApplyPatchOperation(operation,
                        manifest,
                        targetAbsoluteRoot,
                        fd);
                case PatchOperationType.Delete:
                    return ApplyDeleteOperation(operation,
                        manifest,
                        targetAbsoluteRoot,
                        fd);
                case PatchOperationType.CreateDirectory:
                    return ApplyCreateDirectoryOperation(operation, 
                        manifest,
                        targetAbsoluteRoot,
                        fd);
                case PatchOperationType.Symlink:
                    return ApplySymlinkOperation(operation, 
                        manifest,
                        targetAbsoluteRoot,
                        fd);
                case PatchOperationType.UpdateFlags:
                    return ApplyUpdateFlagsOperation(operation,
                        manifest,
                        targetAbsoluteRoot,
                        fd);
                default:
                    // An unknown type throws instead of returning a failed Result, so the
                    // exception escapes ApplyOperations.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private Task<Result> ApplyUpdateFlagsOperation(PatchOperation operation,
            FolderManifest manifest,
            string targetAbsoluteRoot,
            FlowData flowData)
        {
            var fd = new FlowData(flowData);

            // The work is synchronous; the TaskCompletionSource only wraps the result in a task
            // that has already completed.
            var taskSource = new TaskCompletionSource<Result>();
            // The manifest entry is matched on the exact RelativePath string. A null manifest or
            // no match gives a failed Result with no Error, and New and Patch operations inherit
            // that failure.
            var entry = manifest?.FileEntries?.FirstOrDefault(e => e.RelativePath == operation.RelativePath);
            if (entry == null)
            {
                taskSource.SetResult(new Result { Success = false });
                return taskSource.Task;
            }

            var result =_fileSystemOperation.ApplyFlags(entry,
                targetAbsoluteRoot,
                fd);
            taskSource.SetResult(result);
            return taskSource.Task;
        }

        private async Task<Result> ApplySymlinkOperation(PatchOperation operation,
            FolderManifest manifest,
            string targetAbsoluteRoot,
            FlowData flowData)
        {
            var fd = new FlowData(flowData);

            var linkName = Path.Combine(targetAbsoluteRoot, PathHelper.SanitizePath(operation.RelativePath));

            // The archive entry named after the link holds the link's target path as text,
            // relative to the root.
            var targetRelativePath = await ReadEntryAsStringOrDefault(operation.RelativePath, fd);
            if(string.IsNullOrEmpty(targetRelativePath))
            {
                return new Result
                {
                    Success = false,
                    Error = new Error(Errors.InternalError.InternalError, $"No symlink target found in archive '{operation.RelativePath}'")
                };
            }

            // The target is resolved under the root, so the link is created with an absolute
            // target path.
            var target = Path.Combine(targetAbsoluteRoot, PathHelper.SanitizePath(targetRelativePath));

            // Need to delete before because linux seems to not overwrite symlinks
            if (_fileIo.PathExists(linkName))
            {
                // DeleteTarget deletes a directory only when it is empty, because the delete is
                // not recursive; a non-empty directory at the link path makes this operation fail.
                var res = await DeleteTarget(linkName);
                if (!res.Success)
                {
                    return res.ToResult();
                }
            }

            return _fileSystemOperation.CreateSymlink(target, linkName, fd, _logger);
        }

        private async Task<Result> ApplyCreateDirectoryOperation(PatchOperation operation,
            FolderManifest manifest,
            string targetAbsoluteRoot,
            FlowData fd)
        {
            var dirName = Path.Combine(targetAbsoluteRoot, PathHelper.SanitizePath(operation.RelativePath));
            var res = await _fileIo.CreateDirectory(dirName);

            return res.ToResult();
        }

        private async Task<Result> ApplyDeleteOperation(PatchOperation operation,
            FolderManifest manifest,
            string targetAbsoluteRoot,
            FlowData fd)
        {
            var targetPath = Path.Combine(targetAbsoluteRoot, PathHelper.SanitizePath(operation.RelativePath));

            if (_fileIo.PathExists(targetPath))
            {
                // An existing directory is removed only if it is empty, through the same
                // non-recursive DeleteTarget.
                var res = await DeleteTarget(targetPath);
                return res.ToResult();
            }

            // Already deleted, we can assume this operation is considered OK
            return Result.ResultSuccessful();
        }

        private async Task<Result> ApplyPatchOperation(PatchOperation operation,
            FolderManifest manifest,
            string targetAbsoluteRoot,
            FlowData flowData)
        {
            var fd = new FlowData(flowData);
            // The diff entry sits next to the file in the archive; for example, "bin/app.dll" is
            // patched from "bin/app.dll.vcdiff".
            var vcDiffFileName = operation.RelativePath + ".vcdiff";

            // The diff is first extracted under the target root, so that it can be opened from
            // disk as the delta stream.
            var res = await WriteEntryToDisk(vcDiffFileName, targetAbsoluteRoot, fd);
            if (!res.Success)
            {
                return res;
            }

            var diffFilePath = Path.Combine(targetAbsoluteRoot, PathHelper.SanitizePath(vcDiffFileName));
            var inFilePath = Path.Combine(targetAbsoluteRoot, PathHelper.SanitizePath(operation.RelativePath));
            // The decoded output goes to a temporary path, so the original file remains readable
            // as the source while decoding runs.
            var outFilePath = _pathFactory.GetTempPath(PathHelper.SanitizePath(operation.RelativePath + ".new"));

            try
            {
                var fileIo = _fileIo as FileIO;
                using (var diffData = fileIo.CreateReadStream(diffFilePath, fd))
                using (var inData = fileIo.CreateReadStream(inFilePath, fd))
                using (var outData = fileIo.CreateReadWriteStream(outFilePath, fd))
                {
                    // The existing file is the source, the diff supplies the delta, and Run writes
                    // the rebuilt file to the output. The using block closes all three streams
                    // before the original is deleted and replaced.
                    var decoder = new Xdelta.Decoder(inData, diffData, outData);
                    decoder.Run();
                }

                var result = await MoveToFinalDestination(inFilePath, outFilePath);
                if (!result.Success)
                {
                    return result.ToResult();
                }

                // Flags are applied again from the manifest after the file is replaced, so a file
                // missing from the manifest fails the patch even though its new content has been
                // written.
                return await ApplyUpdateFlagsOperation(operation,
                    manifest,
                    targetAbsoluteRoot,
                    fd);
            }
            catch (Exception ex)
            {
                // Exceptions from decoding, from the move, or from applying flags are turned into
                // a failed Result that carries only the exception message.
                return new Result
                {
                    Success = false,
                    Error = new Error(Errors.InternalError.InternalError, ex.Message)
                };
            }
        }

        /// <summary>
        /// The file is replaced by deleting the original and then moving the temporary file onto
        /// its path. An exception from the synchronous Move propagates to the caller.
        /// </summary>
        private async Task<FileIOStatus> MoveToFinalDestination(string inFilePath, string outFilePath)
        {
            if (_fileIo.PathExists(inFilePath))
            {
                var res = await _fileIo.Delete(inFilePath);
                if (!res.Success)
                {
                    return res;
                }
            }

            _fileIo.DiskIO.Move(outFilePath, inFilePath);
            return new FileIOStatus { Success = true };
        }

         /// <summary>
         /// A new file is the archive entry of the same relative path, written under the root; the
         /// manifest's flags are then applied to it.
         /// </summary>
         private async Task<Result> ApplyNewFileOperation(PatchOperation operation,
            FolderManifest manifest,
            string targetAbsoluteRoot,
            FlowData flowData)
        {
            var res = await WriteEntryToDisk(operation.RelativePath, 
                targetAbsoluteRoot, flowData);
            if (!res.Success)
            {
                return res;
            }

            return await ApplyUpdateFlagsOperation(operation,
                manifest,
                targetAbsoluteRoot,
                flowData);
        }

        private async Task<Result> WriteEntryToDisk(string relativePath, 
            string targetAbsoluteRoot,
            FlowData flowData)
        {
            var fd = new FlowData(flowData);
            var finalTargetPath = Path.Combine(targetAbsoluteRoot, PathHelper.SanitizePath(relativePath));

            // The exact entry name is tried first. The fallback replaces '/' in stored names with
            // the platform separator, so on Windows an entry stored as "dir/file" matches the
            // relativePath "dir\file".
            var entry = _zipArchive.GetEntry(relativePath);

            if (entry == null)
            {
                entry = _zipArchive.Entries.FirstOrDefault(e => e.FullName.Replace('/', Path.DirectorySeparatorChar) == relativePath);
            }

            try
            {
                // If neither lookup matches, entry is null and Open throws a
                // NullReferenceException, which the general catch turns into a failed Result. On
                // InvalidDataException, the entry is reopened through a non-public method found by
                // reflection, and an exception raised inside that handler is not caught by the
                // later catch, so it reaches the caller.
                using (var inStream = entry.Open())
                {
                    return (await _fileIo.Write(finalTargetPath, inStream, fd)).ToResult();
                }                
            }
            catch (InvalidDataException) // Windows thing: Workaround for non-standard entries to zip, workaround exists for ease of use for devs.
            {
                // Stream is likely unreadable, this may happen if entry fullpath is written with '/' instead of '\' or the other way around
                using (var inStream = entry.GetType().GetMethod("OpenInReadMode", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(entry, new object[]{false}) as Stream)
                {
                    return (await _fileIo.Write(finalTargetPath, inStream, fd)).ToResult();
                }                
            }
            catch (Exception ex)
            {
                return new Result
                {
                    Success = false,
                    Error = new Error(Errors.InternalError.InternalError, ex.Message)
                };
            }
        }
    
        /// <summary>
        /// Only the exact entry name is looked up here. A missing entry or a read error is logged
        /// at error level when a logger is set, and null is returned; the symlink handler treats
        /// null or empty text as a failure.
        /// </summary>
        private async Task<string> ReadEntryAsStringOrDefault(string relativePath, FlowData flowData)
        {
            var fd = new FlowData(flowData);
            try
            {
                var entry = _zipArchive.GetEntry(relativePath);
                using (var inStream = entry.Open())
                using (var reader = new StreamReader(inStream))
                {
                    return await reader.ReadToEndAsync();
                }
            }
            catch (Exception ex)
            {
                _logger?.Log($"Error getting '{relativePath}' from archive. Got exception: {ex.Message}", LogLevel.L3_Error, fd);
                return null;
            }
        }

        private async Task<FileIOStatus> DeleteTarget(string path)
        {
            FileIOStatus result;
            // A path whose file-name part is empty, such as "root/links/", or a path that is an
            // existing directory, is deleted as a directory; any other path is deleted as a file.
            if (string.IsNullOrEmpty(Path.GetFileName(path)) || Directory.Exists(path))
            {
                result = await _fileIo.DeleteDirectory(path, recursive: false);
            }
            else
            {
                result = await _fileIo.Delete(path);
            }

            return result;
        }

        ~PatchManager()
        {
            // The finalizer goes through the public Dispose, so Dispose(true) also runs here.
            Dispose();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // The _disposed flag makes repeated calls do nothing.
            if (_disposed)
            {
                return;
            }
            
            if(disposing)
            {
                // Disposing the archive also closes the file stream opened in the constructor,
                // because leaveOpen was false.
                _zipArchive?.Dispose();
            }

            _disposed = true;
        }
    }

    [Contracts.Attributes.Preserve]
    internal class PatchManagerFactory : IPatchManagerFactory
    {
        private readonly IFileIO _fileIo;
        private readonly IPathFactory _pathFactory;
        private readonly IFileSystemOperation _fileSystemOperation;
        private readonly ILogger _logger;

        [Contracts.Attributes.Preserve]
        public PatchManagerFactory(IFileIO fileIO, 
            IPathFactory pathFactory,
            IFileSystemOperation fileSystemOperation,
            ILogger logger = null)
        {
            _fileIo = fileIO;
            _pathFactory = pathFactory;
            _fileSystemOperation = fileSystemOperation;
            _logger = logger;
        }

        /// <summary>
        /// Each call opens a new archive, and the returned manager keeps it open until it is
        /// disposed.
        /// </summary>
        public IPatchManager Create(string patchZipPath)
        {
            return new PatchManager(patchZipPath, 
                _fileIo, 
                _pathFactory,
                _fileSystemOperation,
                _logger);
        }
    }
}
