/*
 * Keeps the local records of one app installed in a repository folder and can uninstall it. The
 * records are a version file and per-version manifests under .cpatch/<app>, with every path built
 * from the repo path, app name and version given at construction. GetInstalledVersion reads the
 * version file and reports "-1" when it is absent; both CalculateSizeOfPatch and the non-clear
 * uninstall rely on it. A clear uninstall checks for a .cpatch folder and then deletes the whole
 * repo. A non-clear uninstall reads the complete manifest of the installed version and removes
 * links, then files, then emptied folders, skipping entries that resolve outside the repo. It
 * finally removes either the repo or only this app's .cpatch folder.
 */
using Errors = PRILALIO.SDK.Contracts.Enums.Errors;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Util;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal class LocalRepoManager : ILocalRepoManager
    {
        private readonly string _absoluteRepoPath;
        private readonly string _appName;
        /// <summary>
        /// Version used in manifest paths and written by WriteVersionFile; when null, the non-clear
        /// uninstall takes the version from the version file instead.
        /// </summary>
        private readonly string _version;
        private readonly IFileIO _fileIo;
        private readonly IFileSystemOperation _fileSystemOperation;
        /// <summary>
        /// Optional; every log call goes through a null-conditional, so a null logger just silences
        /// logging.
        /// </summary>
        private readonly ILogger _logger;

        public LocalRepoManager(string absoluteRepoPath, string appName, string version, IFileIO fileIO, IFileSystemOperation fileSystemOperation, ILogger logger = null)
        {
            _absoluteRepoPath = absoluteRepoPath;
            _appName = appName;
            _version = version;
            _fileIo = fileIO;
            _fileSystemOperation = fileSystemOperation;
            _logger = logger;
        }

        /// <summary>
        /// A missing version file is not an error: the call succeeds with "-1" as a marker, which
        /// CleverWithDeletions checks to treat the repo as not installed. Otherwise the status and
        /// text from ReadText are returned as they are.
        /// </summary>
        public async Task<OperationResult<string>> GetInstalledVersion(FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            string versionFilePath = Path.Combine(this._absoluteRepoPath, ".cpatch", this._appName, "version");
            if (!_fileIo.PathExists(versionFilePath))
            {
                return new OperationResult<string>
                {
                    Status = new FileIOStatus()
                    {
                        Success = true
                    },
                    Result = "-1"
                };
            }

            return await _fileIo.ReadText(versionFilePath, fd);
        }

        public Task<Result> WriteCompleteManifest(FolderManifest manifest, FlowData flowData = null)
        {
            // Lands at .cpatch/<app>/<version>/complete/manifest, the same path
            // CleverWithDeletions reads back at uninstall time.
            return WriteManifest(manifest, "complete", flowData);
        }

        public Task<Result> WriteDependenciesManifest(FolderManifest manifest, FlowData flowData = null)
        {
            // Stored beside the complete manifest, in the "_dependencies" subfolder of the same
            // version folder.
            return WriteManifest(manifest, "_dependencies", flowData);
        }

        public async Task<Result> WriteVersionFile(FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            _logger?.Log("LocalRepoManager.WriteVersionFile", LogLevel.L0_Info, fd);

            string versionFilePath = Path.Combine(_absoluteRepoPath, ".cpatch", this._appName, "version");
            // Writes the constructor's version as UTF-8 bytes with nothing added, under the same
            // path GetInstalledVersion reads.
            return ResultMappers.ToResult(await this._fileIo.Write(versionFilePath, new MemoryStream(Encoding.UTF8.GetBytes(this._version)), fd));
        }

        /// <summary>
        /// Uninstalls a repository (locally).
        /// </summary>
        public async Task<Result> Uninstall(bool clear = true, FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            // clear defaults to true, so a caller that wants only this app's files removed must
            // pass false.
            if (clear)
            {
                return await ClearUninstall(fd);
            }
            else
            {
                return await CleverWithDeletions(fd);
            }
        }

        public async Task<PatchSizeResult> CalculateSizeOfPatch(RepoMetaData repoMetaData, string versionToInstall, FlowData flowData = null)
        {
            OperationResult<string> versionOr = await GetInstalledVersion(new FlowData(flowData));
            if (!versionOr.Status.Success)
            {
                // A failed version read becomes a PatchSizeResult carrying the same error.
                return ResultMappers.ToResult(versionOr.Status).CastTo<PatchSizeResult>();
            }
            // When nothing is installed this is "-1", which is passed on unchanged to
            // RepoMetaData.CalculateSizeOfPatch.
            string versionToUninstall = versionOr.Result;

            long patchSize = repoMetaData.CalculateSizeOfPatch(versionToInstall, versionToUninstall);

            return new PatchSizeResult
            {
                Success = true,
                PatchSize = patchSize
            };
        }

        /// <summary>
        /// Clear removes the whole repo.
        /// </summary>
        private async Task<Result> ClearUninstall(FlowData flowData = null)
        {
            // Verify that it looks like a cpatch repo.
            string cpatchPath = Path.Combine(_absoluteRepoPath, ".cpatch");
            // This check guards the recursive delete below: a folder without .cpatch is rejected
            // with BadInput and left untouched.
            if (!_fileIo.PathExists(cpatchPath))
            {
                return new Result
                {
                    Success = false,
                    Error = new Error(Errors.BadInput.BadInput, "The folder at " + _absoluteRepoPath + " is not a platypatch repository")
                };
            }

            // Clear means just "rm -rf" the whole dir.
            return ResultMappers.ToResult(await this._fileIo.DeleteDirectory(_absoluteRepoPath, true).ConfigureAwait(false));
        }

        /// <summary>
        /// Removes only what the installed version's complete manifest lists, then tidies up the
        /// .cpatch tree. Any failed step returns at once, leaving the remaining entries in place.
        /// </summary>
        private async Task<Result> CleverWithDeletions(FlowData flowData = null)
        {
            FlowData fd = new FlowData(flowData);
            string versionToUninstall = _version;
            if (versionToUninstall == null)
            {
                // Can't say anything.
                var getVersionOr = await GetInstalledVersion(fd);
                if (!getVersionOr.Status.Success)
                {
                    return ResultMappers.ToResult(getVersionOr.Status);
                }

                // "-1" marks a missing version file, so there is nothing to remove and the call
                // succeeds.
                if (getVersionOr.Result == "-1")
                {
                    _logger?.Log("Attempted to uninstall a not installed repo at '" + _absoluteRepoPath + "'", LogLevel.L0_Info, fd);
                    return Result.ResultSuccessful();
                }

                versionToUninstall = getVersionOr.Result;
            }

            // We now at this point know what version we have installed and that we only have one version installed.

            string completeManifestPath = Path.Combine(this._absoluteRepoPath, ".cpatch", this._appName, versionToUninstall, "complete", "manifest");
            var manifestContentOr = await _fileIo.ReadText(completeManifestPath, fd).ConfigureAwait(false);
            if (!manifestContentOr.Status.Success)
            {
                return ResultMappers.ToResult(manifestContentOr.Status);
            }

            // Parses the stored manifest text and tags it with the version being removed.
            FolderManifest manifest = new FolderManifest("", manifestContentOr.Result, versionToUninstall);

            // An entry flagged both Symlink and Directory is handled only as a link. Entries with
            // neither flag count as files. These queries are lazy and run when each loop starts.
            var linkEntries = manifest.FileEntries.Where(f => f.Flags.HasFlag(ManifestFileEntryFlags.Symlink));
            var fileEntries = manifest.FileEntries.Where(f => !f.Flags.HasFlag(ManifestFileEntryFlags.Directory) && !f.Flags.HasFlag(ManifestFileEntryFlags.Symlink));
            var directoryEntries = manifest.FileEntries.Where(f => f.Flags.HasFlag(ManifestFileEntryFlags.Directory) && !f.Flags.HasFlag(ManifestFileEntryFlags.Symlink));

            // Links go first, so a link left inside a folder cannot make that folder look
            // non-empty in the folder pass.
            foreach (ManifestFileEntry link in linkEntries)
            {
                string pathOfLink = Path.Combine(_absoluteRepoPath, link.RelativePath);
                // Paths that resolve outside the repo, for example through "..", are logged and
                // skipped rather than touched.
                if (!IsInsideRepo(pathOfLink))
                {
                    _logger?.Log("Skipping manifest entry '" + link.RelativePath + "' that points outside of the repo at '" + _absoluteRepoPath + "'", LogLevel.L0_Info, fd);
                    continue;
                }
                // The first failed unlink ends the uninstall; later links, files and folders stay.
                var unlinkResult = _fileSystemOperation.Unlink(pathOfLink);
                if (!unlinkResult.Success)
                {
                    return unlinkResult;
                }
            }

            // Strategy: First uninstall all files, then get rid of now empty folders.
            foreach (ManifestFileEntry entry in fileEntries)
            {
                string fullPath = Path.Combine(_absoluteRepoPath, entry.RelativePath);
                if (!IsInsideRepo(fullPath))
                {
                    _logger?.Log("Skipping manifest entry '" + entry.RelativePath + "' that points outside of the repo at '" + _absoluteRepoPath + "'", LogLevel.L0_Info, fd);
                    continue;
                }
                // A listed file that is already gone is only logged, so a partly removed install
                // can still be uninstalled.
                if (_fileIo.PathExists(fullPath))
                {
                    var deleteFileOR = await _fileIo.Delete(fullPath).ConfigureAwait(false);
                    if (!deleteFileOR.Success)
                    {
                        return ResultMappers.ToResult(deleteFileOR);
                    }
                }
                else
                {
                    // File did not exist. This is a removed file by a version mismatch.
                    _logger?.Log("Tried to delete expected file at '" + fullPath + "' but it did not exist", LogLevel.L0_Info, fd);
                }
            }

            // Folders go only after files are removed so they can be empty; they are taken
            // deepest path first, so a child is removed before its parent.
            foreach (ManifestFileEntry directoryEntry in directoryEntries.OrderByDescending(d => d.RelativePath.Length))
            {
                // For example, "a/b/c" (length 5) is visited before "a/b" (3) and "a" (1), so by
                // the time "a" is checked its child folders are already gone.
                string fullPath = Path.Combine(this._absoluteRepoPath, directoryEntry.RelativePath);
                if (!IsInsideRepo(fullPath))
                {
                    _logger?.Log("Skipping manifest entry '" + directoryEntry.RelativePath + "' that points outside of the repo at '" + _absoluteRepoPath + "'", LogLevel.L0_Info, fd);
                    continue;
                }
                if (!_fileIo.PathExists(fullPath))
                {
                    // A folder is still kept if it holds anything not in the manifest, since only
                    // an empty listing leads to deletion.
                    continue; // It already has been removed.
                }
                var files = await _fileIo.ListFiles(fullPath).ConfigureAwait(false);
                var subFolders = await _fileIo.ListDirectories(fullPath).ConfigureAwait(false);
                // Both files and subfolders are checked, so only a truly empty folder is deleted
                // non-recursively here.
                if (!files.Result.Any() && !subFolders.Result.Any())
                {
                    // Empty folder. Delete it.
                    var folderDeletionOperation = await _fileIo.DeleteDirectory(fullPath, false).ConfigureAwait(false);
                    // A failure on an empty folder aborts the rest of the folder pass.
                    if (!folderDeletionOperation.Success)
                    {
                        return ResultMappers.ToResult(folderDeletionOperation);
                    }
                }
            }

            // Once the manifest entries are handled, the repo root is listed to decide how much of
            // the .cpatch tree can go.
            var repoFiles = await _fileIo.ListFiles(_absoluteRepoPath).ConfigureAwait(false);
            if (!repoFiles.Status.Success)
            {
                return ResultMappers.ToResult(repoFiles.Status);
            }

            // We are done with the repo itself. Are we completely done with the platypatch folder in this folder?
            // I.e. are we the only app that has ever used platypatch in this folder?
            var repoFolders = await _fileIo.ListDirectories(_absoluteRepoPath).ConfigureAwait(false);
            if (!repoFolders.Status.Success)
            {
                return ResultMappers.ToResult(repoFolders.Status);
            }

            bool noRepoFilesLeft = repoFiles.Result.Count == 0;
            bool noRepoFoldersLeft = repoFolders.Result.Count == 0;
            // Compares only the last path segment with ".cpatch". For example, a root holding no
            // files and just a ".cpatch" folder is deleted entirely, recursively, including
            // .cpatch.
            bool onlyCpatchLeft = repoFolders.Result.Count == 1 && System.IO.Path.GetFileName(repoFolders.Result[0]) == ".cpatch";

            if (noRepoFilesLeft && (noRepoFoldersLeft || onlyCpatchLeft))
            {
                // The directory is now empty. There is no point in having it around.
                return ResultMappers.ToResult(await _fileIo.DeleteDirectory(_absoluteRepoPath, true).ConfigureAwait(false));
            }
            else
            {
                // We might not be alone in this folder using platypatch. So clean out our own folder.
                string ourCpatchFolder = Path.Combine(_absoluteRepoPath, ".cpatch", _appName);
                // Something else remains in the repo, so only .cpatch/<app> is removed recursively
                // and any other app's data under .cpatch is kept.
                return ResultMappers.ToResult(await _fileIo.DeleteDirectory(ourCpatchFolder, true).ConfigureAwait(false));
            }
        }

        /// <summary>
        /// Both paths are resolved with GetFullPath, which collapses ".." segments, and an empty
        /// value is taken as the current directory. The root gets exactly one trailing separator,
        /// so "/repo2/x" does not match root "/repo" and the root itself does not count as inside.
        /// The comparison is ordinal, so case must match.
        /// </summary>
        private bool IsInsideRepo(string path)
        {
            string root = Path.GetFullPath(string.IsNullOrEmpty(_absoluteRepoPath) ? "." : _absoluteRepoPath)
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string candidate = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            return candidate.StartsWith(root, StringComparison.Ordinal);
        }

        private async Task<Result> WriteManifest(FolderManifest manifest, String subFolder, FlowData flowData = null)
        {
            // Needs a non-null version, since Path.Combine throws on a null segment.
            string manifestPath = Path.Combine(this._absoluteRepoPath, ".cpatch", this._appName, _version, subFolder, "manifest");

            // Stored as UTF-8, the same encoding WriteVersionFile uses.
            byte[] manifestContent = Encoding.UTF8.GetBytes(manifest.RawContents);

            return ResultMappers.ToResult(await _fileIo.Write(manifestPath, new MemoryStream(manifestContent), flowData).ConfigureAwait(false));
        }
    }
}
