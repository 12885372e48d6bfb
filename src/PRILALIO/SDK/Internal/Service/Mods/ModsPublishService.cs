/*
 * Publishes a local work-in-progress mod, and later versions of it, to the mods backend. Every
 * entry point looks the WIP up in the cache by its guid. UploadFiles then packs the content into a
 * temporary zip and uploads it, together with the thumbnail and screenshots, each through its own
 * presigned address; the publish request names only the files that were uploaded. After a
 * successful backend call, MarkPublished writes the mod id, the Publishing state and the version
 * back to the cached WIP, which the update paths depend on because they refuse a WIP whose id is
 * not positive. UpdatePublishedModVersionV2 uploads nothing and only patches version fields, and
 * Unpublish marks matching cached WIPs as Removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Internal.Platypatch;
using PRILALIO.SDK.Internal.Service.Mods.Helpers;
using PRILALIO.SDK.Internal.Service.Mods.Request;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods
{
    /// <summary>
    /// Publishes WIP mods: the WIP's content (its content file or folder, or the whole WIP
    /// folder but the .metadata and .cpatch folders) is packed into content.zip, which goes with
    /// the thumbnail and screenshots to presigned upload addresses; then the publish request
    /// names the uploaded files. The published mod's id is kept on the WIP record, so later
    /// versions of the same WIP go to that mod.
    /// </summary>
    [Preserve]
    internal class ModsPublishService : IModsPublishService
    {
        /// <summary>
        /// Used both as the name of the uploaded content file and as the suffix of the temporary
        /// zip in the temp folder.
        /// </summary>
        internal const string ContentFileName = "content.zip";

        private readonly IModsBackendApiService _backend;
        private readonly IModsCache _cache;
        private readonly IPathFactory _pathFactory;
        private readonly IFileIO _fileIo;
        /// <summary>
        /// Held as the concrete Context type; when the injected context is another IContext
        /// implementation, the cast yields null and published requests carry no game name.
        /// </summary>
        private readonly Context _context;
        private readonly ILogger _logger;

        [Preserve]
        public ModsPublishService(IModsBackendApiService backend, IModsCache cache, IPathFactory pathFactory, IFileIO fileIo, IContext context, ILogger logger = null)
        {
            _backend = backend;
            _cache = cache;
            _pathFactory = pathFactory;
            _fileIo = fileIo;
            _context = context as Context;
            _logger = logger;
        }

        public Task<PublishResult> PublishWIP(PublishWipData publishWipData, FlowData? flowData = null)
        {
            // Both first-publish entry points share Publish; the flag only picks the request type
            // and is passed on to the backend.
            return Publish(publishWipData, false, flowData);
        }

        public Task<PublishResult> PublishV2WIP(PublishWipData publishWipData, FlowData? flowData = null)
        {
            return Publish(publishWipData, true, flowData);
        }

        public async Task<PublishUpdateResult> PublishUpdateV1(PublishUpdateData publishUpdateData, bool isNewVersion = false, FlowData? flowData = null)
        {
            var fd = new FlowData(flowData);
            // A null update data gives a null guid; only a WIP that was published before, with a
            // positive id, can be updated.
            IMod wip = await _cache.GetWipMod(publishUpdateData?.WipGuid).ConfigureAwait(false);
            if (wip == null || wip.Id <= 0)
            {
                return Failure<PublishUpdateResult>(Contracts.Enums.Errors.NotFound.NoMod, "No published WIP mod " + publishUpdateData?.WipGuid);
            }

            // Content is packed and uploaded only for a new version; otherwise the request's
            // contentFileName stays null and only the images are uploaded again.
            UploadedFiles files = await UploadFiles(wip, isNewVersion, fd).ConfigureAwait(false);
            if (!files.Result.Success)
            {
                return files.Result.CastTo<PublishUpdateResult>();
            }

            // The display name falls back to the WIP's, but tags are taken only from the caller
            // here, and the descriptions always come from the WIP record.
            var request = new PublishUpdateRequest
            {
                modId = wip.Id.ToString(System.Globalization.CultureInfo.InvariantCulture),
                displayName = publishUpdateData.DisplayName ?? wip.DisplayName,
                os = OsString(publishUpdateData.Os),
                recommendedGameVersion = publishUpdateData.RecommendedGameVersion,
                shortDescription = wip.ShortDescription,
                longDescription = wip.LongDescription,
                tags = publishUpdateData.Tags?.ToArray(),
                contentFileName = files.Content,
                thumbnail = files.Thumbnail,
                screenshotsToAdd = files.Screenshots.ToArray(),
                dependencies = ToDependencies(publishUpdateData.Dependencies),
                changelogEntry = publishUpdateData.Changelog,
                forumLinksToAdd = publishUpdateData.ForumLinks?.ToArray(),
                userModVersion = publishUpdateData.UserModVersion
            };
            PublishUpdateResult result = await _backend.PublishUpdate(request, fd).ConfigureAwait(false);
            if (result.Success)
            {
                // The backend's mod id wins when it is positive; otherwise the WIP keeps its own
                // id.
                await MarkPublished(wip, result.ModId > 0 ? result.ModId : wip.Id, publishUpdateData.UserModVersion).ConfigureAwait(false);
            }

            return result;
        }

        public async Task<PublishUpdateResult> PublishNewModVersionV2(PublishUpdateData publishNewModVersionData, FlowData? flowData = null)
        {
            var fd = new FlowData(flowData);
            IMod wip = await _cache.GetWipMod(publishNewModVersionData?.WipGuid).ConfigureAwait(false);
            if (wip == null || wip.Id <= 0)
            {
                return Failure<PublishUpdateResult>(Contracts.Enums.Errors.NotFound.NoMod, "No published WIP mod " + publishNewModVersionData?.WipGuid);
            }

            // A new version always carries freshly packed and uploaded content.
            UploadedFiles files = await UploadFiles(wip, true, fd).ConfigureAwait(false);
            if (!files.Result.Success)
            {
                return files.Result.CastTo<PublishUpdateResult>();
            }

            // Caller-given screenshot names replace the uploaded ones in the request, even though
            // the WIP's screenshots were still uploaded; tags fall back to the ids of the WIP's
            // tags.
            var request = new PublishNewModVersionRequest
            {
                displayName = publishNewModVersionData.DisplayName ?? wip.DisplayName,
                os = OsString(publishNewModVersionData.Os),
                recommendedGameVersion = publishNewModVersionData.RecommendedGameVersion,
                shortDescription = wip.ShortDescription,
                longDescription = wip.LongDescription,
                tags = (publishNewModVersionData.Tags ?? wip.Tags?.Select(t => t.Id).ToList())?.ToArray(),
                contentFileName = files.Content,
                thumbnail = files.Thumbnail,
                screenshotNames = (publishNewModVersionData.ScreenshotNames ?? files.Screenshots).ToArray(),
                dependencies = ToDependencies(publishNewModVersionData.Dependencies),
                forumLinks = publishNewModVersionData.ForumLinks?.ToArray(),
                userModVersion = publishNewModVersionData.UserModVersion,
                changelogEntry = publishNewModVersionData.Changelog
            };
            PublishUpdateResult result = await _backend.PublishNewModVersion(request, wip.Id, fd).ConfigureAwait(false);
            if (result.Success)
            {
                await MarkPublished(wip, wip.Id, publishNewModVersionData.UserModVersion).ConfigureAwait(false);
            }

            return result;
        }

        public async Task<PublishUpdateResult> UpdatePublishedModVersionV2(PublishUpdateData publishUpdateData, string version, FlowData? flowData = null)
        {
            var fd = new FlowData(flowData);
            IMod wip = await _cache.GetWipMod(publishUpdateData?.WipGuid).ConfigureAwait(false);
            if (wip == null || wip.Id <= 0)
            {
                return Failure<PublishUpdateResult>(Contracts.Enums.Errors.NotFound.NoMod, "No published WIP mod " + publishUpdateData?.WipGuid);
            }

            // With no version given, the latest one is looked up from the backend.
            if (string.IsNullOrEmpty(version))
            {
                GetModVersionsResult versions = await _backend.GetVersions(wip.Id, fd).ConfigureAwait(false);
                if (!versions.Success)
                {
                    return versions.CastTo<PublishUpdateResult>();
                }

                // Versions are ordered by their id parsed as an integer, with non-numeric ids
                // counting as 0; for ids 2, 10 and beta the order is beta, 2, 10, so 10 is chosen.
                // An empty or missing version list gives a null version.
                version = versions.Versions?.OrderBy(v => int.TryParse(v.Id, out int n) ? n : 0).LastOrDefault()?.Id;
            }

            // Only version fields are patched: nothing is uploaded, the content and thumbnail stay
            // as published, and the cached WIP is not changed.
            var request = new PatchModVersionRequest
            {
                displayName = publishUpdateData.DisplayName,
                recommendedGameVersion = publishUpdateData.RecommendedGameVersion,
                tags = publishUpdateData.Tags?.ToArray(),
                screenshotNames = publishUpdateData.ScreenshotNames?.ToArray(),
                dependencies = ToDependencies(publishUpdateData.Dependencies),
                forumLinks = publishUpdateData.ForumLinks?.ToArray(),
                userModVersion = publishUpdateData.UserModVersion,
                changelogEntry = publishUpdateData.Changelog
            };
            return await _backend.PatchModVersion(request, wip.Id, version, fd).ConfigureAwait(false);
        }

        public async Task<Result> Unpublish(int modId, FlowData? flowData = null)
        {
            Result result = await _backend.Unpublish(modId, new FlowData(flowData)).ConfigureAwait(false);
            if (result.Success)
            {
                // The cache changes only after the backend accepted the unpublish, and every
                // cached WIP with that mod id is marked Removed, not just one. The matches are
                // copied into a list first, so the UpdateMod calls never run while the query over
                // Values is still being enumerated.
                foreach (IMod wip in (await _cache.GetAllMods().ConfigureAwait(false)).Values.Where(m => m.Id == modId && m.LocalData?.LocalType == LocalType.WorkInProgress).ToList())
                {
                    wip.State = ModState.Removed;
                    await _cache.UpdateMod(wip).ConfigureAwait(false);
                }
            }

            return result;
        }

        private async Task<PublishResult> Publish(PublishWipData data, bool v2, FlowData flowData)
        {
            var fd = new FlowData(flowData);
            IMod wip = await _cache.GetWipMod(data?.wipGuid).ConfigureAwait(false);
            // A first publish needs no mod id, unlike the update paths.
            if (wip == null)
            {
                return Failure<PublishResult>(Contracts.Enums.Errors.NotFound.NoMod, "No WIP mod " + data?.wipGuid);
            }

            // This is checked before any upload, so an unnamed WIP fails without anything being
            // packed or uploaded.
            if (string.IsNullOrEmpty(wip.DisplayName))
            {
                return Failure<PublishResult>(Contracts.Enums.Errors.InvalidInput.MissingParameter, "The WIP mod needs a display name to be published");
            }

            UploadedFiles files = await UploadFiles(wip, true, fd).ConfigureAwait(false);
            if (!files.Result.Success)
            {
                return files.Result.CastTo<PublishResult>();
            }

            // The v1 request is a PublishRequest with a background color and forum link added; all
            // the shared fields are set afterwards on either type.
            PublishRequest request = v2 ? new PublishRequest() : new PublishV1Request
            {
                backgroundColor = data.backgroundColor,
                forumLink = data.forumLink
            };
            request.modName = wip.Name;
            request.displayName = wip.DisplayName;
            request.gameName = _context?.Namespace;
            request.os = OsString(data.os);
            request.recommendedGameVersion = data.recommendedGameVersion;
            request.shortDescription = wip.ShortDescription;
            request.longDescription = wip.LongDescription;
            // Caller tags win; otherwise the ids of the WIP's tags are sent, and if both are null
            // the field stays null.
            request.tags = (data.tags ?? wip.Tags?.Select(t => t.Id).ToList())?.ToArray();
            request.contentFileName = files.Content;
            request.thumbnail = files.Thumbnail;
            request.screenshotNames = files.Screenshots.ToArray();
            request.dependencies = ToDependencies(data.dependencies);
            request.forumLinks = data.forumLinks?.ToArray();
            request.userModVersion = data.userModVersion;
            PublishResult result = await _backend.Publish(request, v2, fd).ConfigureAwait(false);
            if (result.Success)
            {
                // The new mod id from the backend is stored on the WIP, and the update and
                // new-version paths then require it to be positive.
                await MarkPublished(wip, result.ModId, data.userModVersion).ConfigureAwait(false);
            }

            return result;
        }

        /// <summary>
        /// Stores the published state on the cached WIP and persists it; a null user version keeps
        /// the previous one, and LatestUpdate is taken in UTC.
        /// </summary>
        private async Task MarkPublished(IMod wip, int modId, string userModVersion)
        {
            wip.Id = modId;
            wip.State = ModState.Publishing;
            wip.UserModVersion = userModVersion ?? wip.UserModVersion;
            wip.LatestUpdate = DateTime.UtcNow;
            await _cache.UpdateMod(wip).ConfigureAwait(false);
        }

        private class UploadedFiles
        {
            /// <summary>
            /// Starts successful, so a call that uploads no content and finds no images still
            /// succeeds; Content and Thumbnail stay null for anything not uploaded, and callers
            /// check Result before reading the names.
            /// </summary>
            public Result Result = Result.ResultSuccessful();
            public string Content;
            public string Thumbnail;
            public List<string> Screenshots = new List<string>();
        }

        /// <summary>
        /// Packs and uploads the content (when withContent) and uploads the images of a WIP.
        /// </summary>
        private async Task<UploadedFiles> UploadFiles(IMod wip, bool withContent, FlowData fd)
        {
            var files = new UploadedFiles();
            string folder = wip.LocalData?.FolderAbsolutePath;
            // A WIP without local data has no folder, so returning here also guarantees that
            // LocalData is non-null for the image steps below.
            if (string.IsNullOrEmpty(folder) || !_fileIo.PathExists(folder))
            {
                files.Result = Failure<Result>(Contracts.Enums.Errors.NotFound.NoResource, "The folder of WIP mod " + wip.Name + " does not exist");
                return files;
            }

            if (withContent)
            {
                ZipContentResult zip = PackContent(wip, folder);
                if (!zip.Success)
                {
                    files.Result = zip;
                    return files;
                }

                // The temporary zip is deleted in finally, so it is removed whether the upload
                // succeeds, fails or throws.
                try
                {
                    files.Result = await Upload(wip.Name, ContentFileName, zip.ZipPath, fd).ConfigureAwait(false);
                }
                finally
                {
                    await _fileIo.Delete(zip.ZipPath).ConfigureAwait(false);
                }

                // Uploads run in the order content, thumbnail, screenshots and stop at the first
                // failure; files already uploaded are not undone.
                if (!files.Result.Success)
                {
                    return files;
                }

                files.Content = ContentFileName;
            }

            string thumbnail = wip.LocalData.ThumbnailFilename;
            // A thumbnail that fails the resource path check is skipped silently rather than
            // failing the publish.
            if (!string.IsNullOrEmpty(thumbnail) && ModPath.VerifyModResourceAbsolutePath(_fileIo, folder, thumbnail, out string thumbnailPath))
            {
                files.Result = await Upload(wip.Name, Path.GetFileName(thumbnail), thumbnailPath, fd).ConfigureAwait(false);
                if (!files.Result.Success)
                {
                    return files;
                }

                // Only the file name part is reported, so a thumbnail stored as images/thumb.png
                // is sent as thumb.png, the same name used for its presigned upload.
                files.Thumbnail = Path.GetFileName(thumbnail);
            }

            foreach (string screenshot in wip.LocalData.ScreenshotsFilenames ?? new List<string>())
            {
                // Screenshots that fail the path check are left out of the list without failing
                // the upload.
                if (ModPath.VerifyModResourceAbsolutePath(_fileIo, folder, screenshot, out string screenshotPath))
                {
                    files.Result = await Upload(wip.Name, Path.GetFileName(screenshot), screenshotPath, fd).ConfigureAwait(false);
                    if (!files.Result.Success)
                    {
                        return files;
                    }

                    files.Screenshots.Add(Path.GetFileName(screenshot));
                }
            }

            return files;
        }

        private async Task<Result> Upload(string modGuid, string fileName, string absolutePath, FlowData fd)
        {
            // Each file gets its own presigned address, requested with the WIP name and the file's
            // name, and the content type returned with it is used for the upload.
            GetPresignedUrlResult url = await _backend.GetPresignedUrl(modGuid, fileName, fd).ConfigureAwait(false);
            if (!url.Success)
            {
                return url;
            }

            // A successful response without an address still counts as a failure, because there is
            // nowhere to upload to.
            if (string.IsNullOrEmpty(url.PresignedUrl))
            {
                return Failure<Result>(Contracts.Enums.Errors.InvalidNetworkResponse.UnexpectedResponseError, "No upload address for " + fileName);
            }

            // The transfer is labelled with the WIP name and the file name joined by a slash.
            var transfer = new TransferStatus(ETransferType.Upload, ETransferServiceType.Mods, modGuid + "/" + fileName);
            return await _backend.UploadFileToPresignedUrl(url.PresignedUrl, absolutePath, url.ContentType, transfer, null, null, fd).ConfigureAwait(false);
        }

        /// <summary>
        /// Packs the WIP content into a zip in the temp folder; entry names use '/'.
        /// </summary>
        private ZipContentResult PackContent(IMod wip, string folder)
        {
            // The zip is named after the WIP, so a WIP named mymod packs into mymod_content.zip in
            // the temp folder.
            string zipPath = _pathFactory.GetTempPath(wip.Name + "_" + ContentFileName);
            try
            {
                string content = wip.LocalData?.ContentFileOrFolder;
                // An empty content setting packs the whole WIP folder, a rooted path is used as it
                // is, and a relative one is resolved against the WIP folder.
                string contentPath = string.IsNullOrEmpty(content) ? folder : (Path.IsPathRooted(content) ? content : Path.Combine(folder, content));
                Directory.CreateDirectory(Path.GetDirectoryName(zipPath));
                // ZipFile.Open in Create mode fails when the file already exists, so a leftover
                // zip of the same name is deleted first.
                if (File.Exists(zipPath))
                {
                    File.Delete(zipPath);
                }

                using (ZipArchive archive = ZipFile.Open(zipPath, ZipArchiveMode.Create))
                {
                    // A single content file becomes one entry named by its file name alone.
                    if (File.Exists(contentPath))
                    {
                        archive.CreateEntryFromFile(contentPath, Path.GetFileName(contentPath));
                    }
                    else if (Directory.Exists(contentPath))
                    {
                        // The root ends in exactly one separator, so Substring strips the whole
                        // prefix: root /w/mod/ and file /w/mod/data/a.bin give the entry
                        // data/a.bin.
                        string root = Path.GetFullPath(contentPath).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        // Files are sorted ordinally so that the entry order does not depend on
                        // how the file system lists them.
                        foreach (string file in Directory.EnumerateFiles(contentPath, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
                        {
                            string relative = Path.GetFullPath(file).Substring(root.Length).Replace(Path.DirectorySeparatorChar, '/');
                            string first = relative.Split('/')[0];
                            // Only the top-level metadata and CPatch folders are skipped; folders
                            // with the same names deeper down are still packed.
                            if (first == Constants.MetadataFolderName || first == PlatypatchConstants.CPatchMetadataFolderName)
                            {
                                continue;
                            }

                            archive.CreateEntryFromFile(file, relative);
                        }
                    }
                    else
                    {
                        return Failure<ZipContentResult>(Contracts.Enums.Errors.NotFound.NoResource, "The content of WIP mod " + wip.Name + " does not exist");
                    }
                }

                return new ZipContentResult { Success = true, ZipPath = zipPath };
            }
            catch (Exception ex)
            {
                // Any IO or zip exception becomes a FileIOError result carrying the exception
                // message, so the callers get a result and never see the exception.
                _logger?.Log("Packing WIP mod " + wip.Name + " failed: " + ex.Message, LogLevel.L3_Error);
                return Failure<ZipContentResult>(Contracts.Enums.Errors.InternalError.FileIOError, "Could not pack the WIP content: " + ex.Message);
            }
        }

        /// <summary>
        /// Any value not listed, including the default, maps to any.
        /// </summary>
        internal static string OsString(ModPlatform platform)
        {
            switch (platform)
            {
                case ModPlatform.Osx: return "osx";
                case ModPlatform.Linux: return "linux";
                case ModPlatform.Windows: return "windows";
                case ModPlatform.XboxOne: return "xboxone";
                case ModPlatform.XboxSeriesXS: return "xboxseriesxs";
                case ModPlatform.Playstation5: return "ps5";
                default: return "any";
            }
        }

        private static PublishDependencyRequest[] ToDependencies(List<ModDependency> dependencies)
        {
            // A null list gives null dependencies; each entry sends its id as an invariant string
            // when it has one and otherwise its display name, so id 42 is sent as 42.
            return dependencies?.Select(d => new PublishDependencyRequest
            {
                type = d.Type.ToDependencyTypeString(),
                value = d.Id?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? d.DisplayName,
                version = d.Version
            }).ToArray();
        }

        private static T Failure<T>(Enum error, string details) where T : Result, new()
        {
            return new T { Success = false, Error = new Error(error, details) };
        }
    }
}
