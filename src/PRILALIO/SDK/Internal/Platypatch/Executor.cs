/*
 * Carries out the patching layer's repository work behind four public calls: reading repository
 * metadata, sizing a patch, installing a version into a folder and uninstalling. Each call builds
 * its own FlowData from the caller's and passes it on. Any exception from its work becomes a
 * failed result through Failure, so callers check Success rather than catch. Collaborators are
 * made fresh by the injected factories on every call, and no state is kept between calls.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Platypatch.Results;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Util.Progress;

namespace PRILALIO.SDK.Internal.Platypatch
{
    /// <summary>
    /// Installs, updates and removes one app (a mod) from a remote repository into a local folder.
    /// A fresh install downloads the complete manifest's files; an update from an installed
    /// version that the repository has a patch for applies that patch's operations; any other
    /// update removes the installed files and installs the complete version again. The complete
    /// manifest and the version file are written under .cpatch/appName once the files are in.
    /// </summary>
    [Preserve]
    internal class Executor : IExecutor
    {
        /// <summary>
        /// Set once in the constructor and never null-checked. A missing one, other than the
        /// logger, throws inside a public method's try and comes back as a failed result.
        /// </summary>
        private readonly IRemoteRepositoryFactory _remoteRepositoryFactory;
        private readonly ILocalRepoManagerFactory _localRepoManagerFactory;
        private readonly IPatchManagerFactory _patchManagerFactory;
        private readonly IFileIntegrityVerifier _fileIntegrityVerifier;
        private readonly IPathFactory _pathFactory;
        private readonly IFileIO _fileIo;
        private readonly ILogger _logger;

        [Preserve]
        public Executor(IRemoteRepositoryFactory remoteRepositoryFactory,
            ILocalRepoManagerFactory localRepoManagerFactory,
            IPatchManagerFactory patchManagerFactory,
            IFileIntegrityVerifier fileIntegrityVerifier,
            IPathFactory pathFactory,
            IFileIO fileIo,
            ILogger logger = null)
        {
            _remoteRepositoryFactory = remoteRepositoryFactory;
            _localRepoManagerFactory = localRepoManagerFactory;
            _patchManagerFactory = patchManagerFactory;
            _fileIntegrityVerifier = fileIntegrityVerifier;
            _pathFactory = pathFactory;
            _fileIo = fileIo;
            _logger = logger;
        }

        public async Task<RepositoryMetaDataResult> GetRepositoryMetaData(string repositoryName, FlowData flowData = default)
        {
            // Every call below and Failure receive fd; the caller's own FlowData is never passed
            // on.
            var fd = new FlowData(flowData);
            try
            {
                IRemoteRepository repository = await _remoteRepositoryFactory.Create(repositoryName).ConfigureAwait(false);
                await repository.Initialize(fd).ConfigureAwait(false);
                return new RepositoryMetaDataResult
                {
                    Success = true,
                    RepositoryMetaData = await repository.GetRepositoryMetaData(fd).ConfigureAwait(false)
                };
            }
            catch (Exception ex)
            {
                // Any exception from the factory, Initialize or the request becomes a failed
                // result carrying its message.
                return Failure<RepositoryMetaDataResult>(ex, fd);
            }
        }

        public async Task<PatchSizeResult> CalculateSizeOfPatch(RepoMetaData repositoryMetadata, string appName, string absoluteDestination, string versionToInstall, FlowData flowData = default)
        {
            var fd = new FlowData(flowData);
            try
            {
                // Built for versionToInstall, unlike InstallToFolder's first manager, which has a
                // null version; the local manager's result is returned unchanged.
                ILocalRepoManager local = _localRepoManagerFactory.Create(absoluteDestination, appName, versionToInstall);
                return await local.CalculateSizeOfPatch(repositoryMetadata, versionToInstall, fd).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return Failure<PatchSizeResult>(ex, fd);
            }
        }

        public async Task<Result> InstallToFolder(RepoMetaData repositoryMetadata, string repositoryName, string appName, string absoluteDestination, string version = null, IProgressController progressController = null, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = default)
        {
            var fd = new FlowData(flowData);
            try
            {
                // No version given: the last one in the repository's order.
                if (version == null)
                {
                    // With VersionOrder ["1", "2", "3"] this picks "3"; null metadata or a null or
                    // empty order leaves version null for the check below.
                    version = repositoryMetadata?.Content?.VersionOrder?.LastOrDefault();
                }

                // Runs before anything is read, fetched or removed, so an unknown version leaves
                // the folder untouched. A null version prints as empty: "Version '' is not in
                // repository ...".
                if (version == null || repositoryMetadata?.Content?.Versions == null || !repositoryMetadata.Content.Versions.ContainsKey(version))
                {
                    return new Result
                    {
                        Success = false,
                        Error = new Error(Contracts.Enums.Errors.NotFound.NoModVersion, "Version '" + version + "' is not in repository '" + repositoryName + "'")
                    };
                }

                // Created with a null version; it only reads the installed version and, on the
                // full-download path, removes the old files.
                ILocalRepoManager installed = _localRepoManagerFactory.Create(absoluteDestination, appName, null);
                OperationResult<string> installedVersion = await installed.GetInstalledVersion(fd).ConfigureAwait(false);
                // A failed read ends the install, as a Result, before any network request.
                if (!installedVersion.Status.Success)
                {
                    return installedVersion.Status.ToResult();
                }

                string fromVersion = installedVersion.Result;
                // Asking for the installed version succeeds at once, with nothing fetched, removed
                // or rewritten.
                if (fromVersion == version)
                {
                    return Result.ResultSuccessful();
                }

                IRemoteRepository repository = await _remoteRepositoryFactory.Create(repositoryName).ConfigureAwait(false);
                await repository.Initialize(fd).ConfigureAwait(false);
                // Needed on both paths: the full download installs from it, the patch path checks
                // files against it, and it is written to the folder at the end.
                FolderManifest completeManifest = await repository.GetCompleteManifest(version, fd).ConfigureAwait(false);

                Models.Version target = repositoryMetadata.Content.Versions[version];
                // An installed "-1" never looks for a patch and skips the uninstall below.
                // Example: installed "2" and target "3" with a Patches key "2" applies that patch;
                // installed "1" without one uninstalls and downloads "3" in full.
                bool hasPatch = fromVersion != "-1" && target.Patches != null && target.Patches.ContainsKey(fromVersion);
                Result filesResult;
                if (hasPatch)
                {
                    filesResult = await ApplyPatch(repository, version, fromVersion, completeManifest, absoluteDestination, progressController, fd).ConfigureAwait(false);
                }
                else
                {
                    if (fromVersion != "-1")
                    {
                        // A failed removal returns before anything new is downloaded.
                        Result removed = await installed.Uninstall(false, fd).ConfigureAwait(false);
                        if (!removed.Success)
                        {
                            return removed;
                        }
                    }

                    // Only this path passes doNotSetTransferStateToSuccessful; ApplyPatch never
                    // receives it.
                    filesResult = await repository.DownloadFilesInManifest(completeManifest, absoluteDestination, progressController, doNotSetTransferStateToSuccessful, fd).ConfigureAwait(false);
                }

                if (!filesResult.Success)
                {
                    return filesResult;
                }

                ILocalRepoManager local = _localRepoManagerFactory.Create(absoluteDestination, appName, version);
                Result written = await local.WriteCompleteManifest(completeManifest, fd).ConfigureAwait(false);
                // Fetched and written only when the complete manifest was written and the target
                // lists at least one dependency.
                if (written.Success && target.Dependencies != null && target.Dependencies.Length > 0)
                {
                    written = await local.WriteDependenciesManifest(await repository.GetDependenciesManifest(version, fd).ConfigureAwait(false), fd).ConfigureAwait(false);
                }

                if (!written.Success)
                {
                    return written;
                }

                // Written last, so the version file changes only once the files and manifests are
                // in; its Result is the install's result.
                return await local.WriteVersionFile(fd).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return Failure<Result>(ex, fd);
            }
        }

        public async Task<Result> Uninstall(string absoluteInstallationPath, string appName, bool clean, FlowData flowData = default)
        {
            var fd = new FlowData(flowData);
            try
            {
                ILocalRepoManager local = _localRepoManagerFactory.Create(absoluteInstallationPath, appName, null);
                return await local.Uninstall(clean, fd).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return Failure<Result>(ex, fd);
            }
        }

        /// <summary>
        /// Downloads the patch archive to the staging folder, applies its operations to the
        /// install and checks every file the patch manifest lists against the complete manifest's
        /// hash.
        /// </summary>
        private async Task<Result> ApplyPatch(IRemoteRepository repository, string version, string fromVersion, FolderManifest completeManifest, string absoluteDestination, IProgressController progressController, FlowData fd)
        {
            // A new GUID in "N" format (32 hex digits, no hyphens) gives each call its own staging
            // zip.
            string zipPath = _pathFactory.GetPatchDownloadStagingPath(Guid.NewGuid().ToString("N") + ".zip");
            try
            {
                DownloadPatchZipResult zip = await repository.DownloadPatch(version, fromVersion, zipPath, fd).ConfigureAwait(false);
                if (!zip.Success)
                {
                    // Returned as is; the outer finally still deletes the zip path if it exists.
                    return zip;
                }

                IPatchManager patchManager = _patchManagerFactory.Create(zip.ZipFilePath);
                try
                {
                    PatchOperation[] operations = await patchManager.GetOperations(fd).ConfigureAwait(false);
                    if (operations == null)
                    {
                        return Failure<Result>(new InvalidDataException("The patch from " + fromVersion + " to " + version + " has no operations file"), fd);
                    }

                    // Unknown operations without a path are dropped, while one with a path fails
                    // the patch before anything is applied. Example: [Unknown "", Patch "a.dll"]
                    // applies the Patch; [Unknown "b.txt"] fails with "Unknown patch operation for
                    // 'b.txt'".
                    operations = operations.Where(o => !(o.Type == PatchOperationType.Unknown && string.IsNullOrEmpty(o.RelativePath))).ToArray();
                    PatchOperation unknown = operations.FirstOrDefault(o => o.Type == PatchOperationType.Unknown);
                    if (unknown != null)
                    {
                        return Failure<Result>(new InvalidDataException("Unknown patch operation for '" + unknown.RelativePath + "'"), fd);
                    }

                    Result applied = await patchManager.ApplyOperations(operations, zip.PatchManifest, absoluteDestination, progressController, fd).ConfigureAwait(false);

                    // The patch manager writes each diff next to its file; they are not part of the install.
                    foreach (PatchOperation patched in operations.Where(o => o.Type == PatchOperationType.Patch))
                    {
                        // This loop runs before the apply result is checked, so diffs are removed
                        // even after a failed apply. A Patch of "bin/a.dll" checks
                        // SanitizePath("bin/a.dll.vcdiff") under absoluteDestination.
                        string diffPath = Path.Combine(absoluteDestination, PRILALIO.SDK.Util.PathHelper.SanitizePath(patched.RelativePath + ".vcdiff"));
                        if (_fileIo.PathExists(diffPath))
                        {
                            await _fileIo.Delete(diffPath).ConfigureAwait(false);
                        }
                    }

                    if (!applied.Success)
                    {
                        return applied;
                    }
                }
                finally
                {
                    (patchManager as IDisposable)?.Dispose();
                }

                // Directory and symlink entries are skipped; the first file that fails ends the
                // install.
                foreach (ManifestFileEntry entry in zip.PatchManifest.FileEntries.Where(e => !e.Flags.HasFlag(ManifestFileEntryFlags.Directory) && !e.Flags.HasFlag(ManifestFileEntryFlags.Symlink)))
                {
                    // When the complete manifest has no entry for this path, the patch manifest's
                    // own entry is the reference.
                    ManifestFileEntry expected = completeManifest.FileEntries.FirstOrDefault(e => e.RelativePath == entry.RelativePath) ?? entry;
                    if (!_fileIntegrityVerifier.CheckIntegrity(completeManifest, expected, Path.Combine(absoluteDestination, entry.RelativePath), fd))
                    {
                        return Failure<Result>(new InvalidDataException("File '" + entry.RelativePath + "' failed the integrity check after patching"), fd);
                    }
                }

                return Result.ResultSuccessful();
            }
            finally
            {
                // Runs on every exit, so the zip is removed after success, failure or exception.
                // An exception from this delete replaces any earlier one and reaches
                // InstallToFolder's catch.
                if (_fileIo.PathExists(zipPath))
                {
                    await _fileIo.Delete(zipPath).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Builds a new result of the requested type with Success false and
        /// InternalError.PlatypatchError holding only ex.Message, so the stack trace is not kept.
        /// The log line is written only when a logger exists.
        /// </summary>
        private T Failure<T>(Exception ex, FlowData fd) where T : Result, new()
        {
            _logger?.Log("Platypatch: " + ex.Message, LogLevel.L3_Error, fd);
            return new T
            {
                Success = false,
                Error = new Error(Contracts.Enums.Errors.InternalError.PlatypatchError, ex.Message)
            };
        }
    }
}
