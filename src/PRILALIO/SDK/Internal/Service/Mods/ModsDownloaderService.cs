/*
 * Downloads a mod version's content and images into a mod folder and reports the outcome as a
 * DownloadResult. Download and DownloadToWip only work out the target folder, then share
 * DownloadInto, which publishes started, failed or completed events around two steps. First,
 * DownloadContent fetches the repository metadata through the executor and installs the requested
 * version into the folder. Then DownloadAllImages saves the thumbnail and screenshots under the
 * folder's metadata subfolder. A content failure deletes the folder and ends the flow, while image
 * failures never fail it; GetRequiredInstallSize uses the same repository metadata to ask the
 * executor for a patch size instead of installing.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Events.Internal.Mods;
using PRILALIO.SDK.Internal.Platypatch;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Platypatch.Results;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Util.Progress;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    /// <summary>
    /// Downloads and installs mod versions: the content through platypatch (the mod's repository
    /// installed into "&lt;modId&gt;_&lt;version&gt;" under the subscribed mods folder, or into a WIP
    /// folder), the thumbnail and screenshots into the mod's .metadata folder.
    /// </summary>
    [Preserve]
    internal class ModsDownloaderService : IModsDownloaderService
    {
        /// <summary>
        /// The executor, downloader, path factory and file IO are used without null checks and must
        /// be set; the event hub and logger are optional, and every use goes through ?. so a null
        /// one just skips events or logging.
        /// </summary>
        private readonly IExecutor _executor;
        private readonly IFileDownloader _fileDownloader;
        private readonly IPathFactory _pathFactory;
        private readonly IFileIO _fileIo;
        private readonly IInternalEventHub _eventHub;
        private readonly ILogger _logger;

        [Preserve]
        public ModsDownloaderService(IExecutor executor, IFileDownloader fileDownloader, IPathFactory pathFactory, IFileIO fileIo,
            IInternalEventHub eventHub = null, ILogger logger = null)
        {
            _executor = executor;
            _fileDownloader = fileDownloader;
            _pathFactory = pathFactory;
            _fileIo = fileIo;
            _eventHub = eventHub;
            _logger = logger;
        }

        public Task<DownloadResult> Download(ModDownloadMetadata modDownloadMetadata, bool doNotSetTransferStateToSuccessful = false, FlowData? flowData = null)
        {
            // A null metadata becomes mod id 0 and a null version, and a null folder name from the
            // helper is treated as a missing id or version, so the call fails before any event is
            // published or the disk is touched.
            string folderName = ModPath.GetModFolderName(modDownloadMetadata?.ModId ?? 0, modDownloadMetadata?.Version, false, _logger);
            if (folderName == null)
            {
                return Task.FromResult(Failure<DownloadResult>(Contracts.Enums.Errors.InvalidInput.MissingParameter, "A mod id and version are required to download a mod"));
            }

            return DownloadInto(_pathFactory.GetModsPath(folderName), modDownloadMetadata, doNotSetTransferStateToSuccessful, flowData);
        }

        public Task<DownloadResult> DownloadToWip(string folderName, ModDownloadMetadata modDownloadMetadata, bool doNotSetTransferStateToSuccessful = false, FlowData? flowData = null)
        {
            // Unlike Download, the mod id and version are not checked here; the caller's folder
            // name alone picks the WIP folder.
            if (string.IsNullOrEmpty(folderName) || modDownloadMetadata == null)
            {
                return Task.FromResult(Failure<DownloadResult>(Contracts.Enums.Errors.InvalidInput.MissingParameter, "A WIP folder and a mod are required"));
            }

            return DownloadInto(_pathFactory.GetModsPath(folderName, LocalType.WorkInProgress), modDownloadMetadata, doNotSetTransferStateToSuccessful, flowData);
        }

        public async Task<DownloadResult> DownloadAllImages(ModDownloadMetadata modDownloadMetadata, string modFolderPath, IProgressController? progressController = null, FlowData? flowData = null)
        {
            var fd = new FlowData(flowData);
            var result = new DownloadResult { Success = true };
            // Images go into the metadata subfolder of the mod folder, and the file names returned
            // in the result are relative to that subfolder.
            string metadataFolder = Path.Combine(modFolderPath, Constants.MetadataFolderName);
            // A missing or relative thumbnail URL is skipped silently, and a failed download is
            // only logged as a warning, so the result stays successful with no thumbnail file
            // name.
            if (IsAbsoluteUrl(modDownloadMetadata.ThumbnailUrl))
            {
                string fileName = "thumbnail" + Extension(modDownloadMetadata.ThumbnailUrl);
                Result thumbnail = await _fileDownloader.PerformDownload(modDownloadMetadata.ThumbnailUrl, Path.Combine(metadataFolder, fileName), null, fd).ConfigureAwait(false);
                if (thumbnail.Success)
                {
                    result.ThumbnailFilename = fileName;
                }
                else
                {
                    _logger?.Log("Thumbnail of mod " + modDownloadMetadata.ModId + " not downloaded: " + thumbnail.Error?.Details, LogLevel.L2_Warning, fd);
                }
            }

            // The index advances only for absolute URLs and before the download, so a failed
            // screenshot leaves a gap: for three absolute URLs where the second fails, the result
            // lists screenshot_0 and screenshot_2.
            int index = 0;
            foreach (string url in modDownloadMetadata.ScreenshotUrls ?? new List<string>())
            {
                if (!IsAbsoluteUrl(url))
                {
                    continue;
                }

                string fileName = "screenshot_" + index.ToString(CultureInfo.InvariantCulture) + Extension(url);
                index++;
                Result screenshot = await _fileDownloader.PerformDownload(url, Path.Combine(metadataFolder, fileName), null, fd).ConfigureAwait(false);
                if (screenshot.Success)
                {
                    result.ScreenshotsFilenames.Add(fileName);
                }
            }

            return result;
        }

        public async Task<Result> DownloadContent(ModDownloadMetadata modDownloadMetadata, string contentFolderPath, IProgressController? progressController = null, bool doNotSetTransferStateToSuccessful = false, FlowData? flowData = null)
        {
            var fd = new FlowData(flowData);
            // Without a repository path there is nothing to install, so NoResource is returned
            // before the executor is called.
            if (string.IsNullOrEmpty(modDownloadMetadata?.RepositoryPath))
            {
                return Failure<Result>(Contracts.Enums.Errors.NotFound.NoResource, "Mod " + modDownloadMetadata?.ModId + " has no content repository");
            }

            // The repository metadata must be fetched first because InstallToFolder needs it; a
            // failed fetch is returned as it is.
            RepositoryMetaDataResult metaData = await _executor.GetRepositoryMetaData(modDownloadMetadata.RepositoryPath, fd).ConfigureAwait(false);
            if (!metaData.Success)
            {
                return metaData;
            }

            // The mod id, as an invariant string, is the app name, and the requested version is
            // installed straight into contentFolderPath.
            return await _executor.InstallToFolder(metaData.RepositoryMetaData, modDownloadMetadata.RepositoryPath, AppName(modDownloadMetadata.ModId),
                contentFolderPath, modDownloadMetadata.Version, progressController, doNotSetTransferStateToSuccessful, fd).ConfigureAwait(false);
        }

        public Task<ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string versionToInstall, FlowData flowData)
        {
            // Passes no installed version, so the size is measured against the target version's
            // folder.
            return GetRequiredInstallSize(modDetails, null, versionToInstall, flowData);
        }

        public async Task<ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string currentlyInstalledVersion, string versionToInstall, FlowData? flowData = null)
        {
            var fd = new FlowData(flowData);
            if (modDetails == null || string.IsNullOrEmpty(modDetails.RepositoryPath))
            {
                return Failure<ModInstallSizeResult>(Contracts.Enums.Errors.NotFound.NoResource, "The mod has no content repository");
            }

            // An empty target version falls back to the version in the mod details.
            versionToInstall = string.IsNullOrEmpty(versionToInstall) ? modDetails.Version : versionToInstall;
            RepositoryMetaDataResult metaData = await _executor.GetRepositoryMetaData(modDetails.RepositoryPath, fd).ConfigureAwait(false);
            if (!metaData.Success)
            {
                return metaData.CastTo<ModInstallSizeResult>();
            }

            // Sized against the folder of the installed version, or the target's (empty) folder.
            string folderName = ModPath.GetModFolderName(modDetails.Id, string.IsNullOrEmpty(currentlyInstalledVersion) ? versionToInstall : currentlyInstalledVersion, false, _logger);
            // A null folder name from the helper is passed on as an empty folder name rather than
            // failing the call.
            PatchSizeResult size = await _executor.CalculateSizeOfPatch(metaData.RepositoryMetaData, AppName(modDetails.Id),
                _pathFactory.GetModsPath(folderName ?? ""), versionToInstall, fd).ConfigureAwait(false);
            if (!size.Success)
            {
                return size.CastTo<ModInstallSizeResult>();
            }

            return new ModInstallSizeResult { Success = true, InstallSize = size.PatchSize };
        }

        private async Task<DownloadResult> DownloadInto(string folder, ModDownloadMetadata modDownloadMetadata, bool doNotSetTransferStateToSuccessful, FlowData flowData)
        {
            var fd = new FlowData(flowData);
            // The started event goes out before any work; each return path below then publishes
            // either a failed or a completed event.
            _eventHub?.Publish(new ModDownloadStarted { EventId = Guid.NewGuid(), ModId = modDownloadMetadata.ModId });
            Result content = await DownloadContent(modDownloadMetadata, folder, null, doNotSetTransferStateToSuccessful, fd).ConfigureAwait(false);
            if (!content.Success)
            {
                _logger?.Log("Download of mod " + modDownloadMetadata.ModId + " failed: " + content.Error?.Details, LogLevel.L3_Error, fd);
                // A failed install deletes the whole target folder recursively, so a failed
                // download leaves no partial folder behind.
                if (_fileIo.PathExists(folder))
                {
                    await _fileIo.DeleteDirectory(folder, true).ConfigureAwait(false);
                }

                _eventHub?.Publish(new ModDownloadFailed { EventId = Guid.NewGuid(), ModId = modDownloadMetadata.ModId });
                return content.CastTo<DownloadResult>();
            }

            // Image downloads get no progress controller and cannot turn the result into a
            // failure; the content folder is then set on whatever image result comes back.
            DownloadResult result = await DownloadAllImages(modDownloadMetadata, folder, null, fd).ConfigureAwait(false);
            result.ContentFileOrFolder = folder;
            _eventHub?.Publish(new ModDownloadCompleted { EventId = Guid.NewGuid(), ModId = modDownloadMetadata.ModId });
            return result;
        }

        /// <summary>
        /// The platypatch app name of a mod: its id.
        /// </summary>
        internal static string AppName(int modId)
        {
            return modId.ToString(CultureInfo.InvariantCulture);
        }

        private static bool IsAbsoluteUrl(string url)
        {
            // Both checks must pass before Extension builds a Uri from the string, since the Uri
            // constructor throws on a relative or malformed one.
            return !string.IsNullOrEmpty(url) && Uri.IsWellFormedUriString(url, UriKind.Absolute);
        }

        /// <summary>
        /// Takes the extension from the URL's path, so any query string is ignored; a missing
        /// extension, or one longer than six characters including the dot, falls back to .png, so a
        /// path ending in /shot.jpeg gives .jpeg and one ending in /shot gives .png.
        /// </summary>
        private static string Extension(string url)
        {
            string path = new Uri(url).AbsolutePath;
            string extension = Path.GetExtension(path);
            return string.IsNullOrEmpty(extension) || extension.Length > 6 ? ".png" : extension;
        }

        /// <summary>
        /// Builds a failed result of the caller's result type, so each entry point can fail with
        /// its own type.
        /// </summary>
        private static T Failure<T>(Enum error, string details) where T : Result, new()
        {
            return new T { Success = false, Error = new Error(error, details) };
        }
    }
}
