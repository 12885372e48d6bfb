using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Exceptions;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Platypatch.Pgp;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using PRILALIO.SDK.Internal.Platypatch.Results;
using PRILALIO.SDK.Internal.Service;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Mapper;
using PRILALIO.SDK.Internal.Util.Progress;
using PRILALIO.SDK.Util;
using PRILALIO.SDK.Network.Enums;
using PRILALIO.SDK.Network.Models;
using TinyJson;

namespace PRILALIO.SDK.Internal.Platypatch
{
    /// <summary>
    /// A signed repository on the backend. Initialize asks the backend for the repository's
    /// signed-URL pieces (a file's URL is prepend + relative path + append) and loads the
    /// repository key from _keys/public.gpg. Every text file read from it (repository.json and
    /// the manifests) must carry a valid detached signature in "&lt;file&gt;.asc"; every content file
    /// must match the hash its signed manifest gives, or it is deleted and the download fails.
    /// </summary>
    /// <remarks>
    /// Layout under the repository root: <c>_keys/public.gpg</c>, <c>repository.json</c>,
    /// <c>&lt;version&gt;/complete/manifest</c>, <c>&lt;version&gt;/_dependencies/manifest</c>,
    /// <c>&lt;version&gt;/files/&lt;relative path&gt;</c> (the complete content),
    /// <c>&lt;version&gt;/patches/&lt;fromVersion&gt;/manifest</c> and
    /// <c>&lt;version&gt;/patches/&lt;fromVersion&gt;/patch.zip</c>.
    /// For Live and Sandbox the repository key must be certified by the platypatch root key.
    /// The other environments have no root key, so the repository key served by the backend is
    /// the trust anchor there; the signatures and hashes are checked all the same.
    /// </remarks>
    internal class RemoteRepository : IRemoteRepository
    {
        private const string FilesFolderName = "files";
        private const string PatchesFolderName = "patches";
        private const string PatchZipFileName = "patch.zip";

        private readonly string _repositoryName;
        private readonly BackendEnvironment _environment;
        private readonly IRepoPgpContext _pgpContext;
        private readonly IMessageValidator _messageValidator;
        private readonly IRequestBuilderAndResponseParserFactory _requestFactory;
        private readonly IFileDownloader _fileDownloader;
        private readonly IFileIntegrityVerifier _fileIntegrityVerifier;
        private readonly IFileSystemOperation _fileSystemOperation;
        private readonly IFileIO _fileIo;
        private readonly ILogger _logger;

        private string _prepend;
        private string _append;

        public RemoteRepository(string repositoryName,
            BackendEnvironment environment,
            IRepoPgpContext pgpContext,
            IMessageValidator messageValidator,
            IRequestBuilderAndResponseParserFactory requestFactory,
            IFileDownloader fileDownloader,
            IFileIntegrityVerifier fileIntegrityVerifier,
            IFileSystemOperation fileSystemOperation,
            IFileIO fileIo,
            ILogger logger = null)
        {
            _repositoryName = repositoryName;
            _environment = environment;
            _pgpContext = pgpContext;
            _messageValidator = messageValidator;
            _requestFactory = requestFactory;
            _fileDownloader = fileDownloader;
            _fileIntegrityVerifier = fileIntegrityVerifier;
            _fileSystemOperation = fileSystemOperation;
            _fileIo = fileIo;
            _logger = logger;
        }

        public async Task Initialize(FlowData flowData = default)
        {
            var fd = new FlowData(flowData);
            RequestBuilder builder = await _requestFactory.CreateRequestBuilder(fd)
                .SetHostType(HostTypes.HostType.Platypatch)
                .SetPath("repository")
                .SetMethod(RESTMethod.GET)
                .AddQuery("name", _repositoryName)
                .SetSessionAuthHeader()
                .ConfigureAwait(false);
            Response response = await builder.Send().ConfigureAwait(false);
            PRILALIOResponseParser<PatchRepositoryResponse> parser = _requestFactory.CreateResponseParser<PatchRepositoryResponse>(response, fd);
            Result result = parser.GetResultObject();
            if (!result.Success || parser.GetResponse() == null)
            {
                throw new PlatypatchException("Could not get the address of repository '" + _repositoryName + "': " + result.Error?.Details);
            }

            _prepend = parser.GetResponse().Prepend ?? "";
            _append = parser.GetResponse().Append ?? "";

            byte[] keyBytes = await GetFile(PlatypatchConstants.RepositoryPublicKeyFileName, fd).ConfigureAwait(false);
            if (!(AsciiArmourParser.GetMessage(Encoding.UTF8.GetString(keyBytes)) is PgpKeyMessage repoKey))
            {
                throw new PlatypatchException("The key of repository '" + _repositoryName + "' is not a public key block");
            }

            if (_environment.GetPlatypatchRootKey() == null)
            {
                // No root key in this environment: the repository key is the anchor of trust.
                _pgpContext.KeyRing.Add(repoKey, isRootKey: true);
            }
            else
            {
                // Throws when the key is not certified by the root key.
                _pgpContext.Initialize(repoKey);
            }
        }

        public async Task<RepoMetaData> GetRepositoryMetaData(FlowData flowData = default)
        {
            string text = await GetSignedText(PlatypatchConstants.RepositoryMetaDataFileName, flowData).ConfigureAwait(false);
            RepoMetaData metaData = JSONParser.FromJson<RepoMetaData>(text);
            if (metaData?.Content?.Versions == null)
            {
                throw new PlatypatchException("The metadata of repository '" + _repositoryName + "' lists no versions");
            }

            return metaData;
        }

        public async Task<FolderManifest> GetCompleteManifest(string version, FlowData flowData = default)
        {
            string path = version + "/" + PlatypatchConstants.CompleteFolderName + "/" + PlatypatchConstants.ManifestFileName;
            return new FolderManifest(PlatypatchConstants.CompleteFolderName, await GetSignedText(path, flowData).ConfigureAwait(false), version);
        }

        public async Task<FolderManifest> GetDependenciesManifest(string version, FlowData flowData = default)
        {
            string path = version + "/" + PlatypatchConstants.DependenciesFolderName + "/" + PlatypatchConstants.ManifestFileName;
            return new FolderManifest(PlatypatchConstants.DependenciesFolderName, await GetSignedText(path, flowData).ConfigureAwait(false), version);
        }

        public async Task<FolderManifest> GetPatchManifest(string version, string fromVersion, FlowData flowData = default)
        {
            string path = version + "/" + PatchesFolderName + "/" + fromVersion + "/" + PlatypatchConstants.ManifestFileName;
            return new FolderManifest(PatchesFolderName, await GetSignedText(path, flowData).ConfigureAwait(false), version);
        }

        public async Task<DownloadPatchZipResult> DownloadPatch(string version, string fromVersion, string absoluteLocalZipPath, FlowData flowData = default)
        {
            var fd = new FlowData(flowData);
            FolderManifest manifest;
            try
            {
                manifest = await GetPatchManifest(version, fromVersion, fd).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                return Failure<DownloadPatchZipResult>(ex.Message);
            }

            string url = BuildUrl(version + "/" + PatchesFolderName + "/" + fromVersion + "/" + PatchZipFileName);
            var transfer = new TransferStatus(ETransferType.Download, ETransferServiceType.Mods, absoluteLocalZipPath);
            Result download = await _fileDownloader.PerformDownload(url, absoluteLocalZipPath, transfer, fd, true).ConfigureAwait(false);
            if (!download.Success)
            {
                return download.CastTo<DownloadPatchZipResult>();
            }

            return new DownloadPatchZipResult
            {
                Success = true,
                PatchManifest = manifest,
                ZipFilePath = absoluteLocalZipPath
            };
        }

        public async Task<DownloadFilesResult> DownloadFilesInManifest(FolderManifest manifest, string absoluteLocalRootPath, IProgressController progressController = null, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = default)
        {
            var fd = new FlowData(flowData);
            var localPaths = new List<string>();
            List<ManifestFileEntry> entries;
            try
            {
                entries = manifest.FileEntries;
            }
            catch (Exception ex)
            {
                return Failure<DownloadFilesResult>("Unreadable manifest: " + ex.Message);
            }

            var subProgress = progressController?.GetSubProcessChunk((uint)Math.Max(1, entries.Count));
            // Folders first, so empty folders exist too.
            foreach (ManifestFileEntry entry in entries.Where(e => e.Flags.HasFlag(ManifestFileEntryFlags.Directory)))
            {
                string localPath = LocalPath(absoluteLocalRootPath, entry.RelativePath);
                if (localPath == null)
                {
                    return Failure<DownloadFilesResult>("Manifest entry '" + entry.RelativePath + "' points outside of the install folder");
                }

                FileIOStatus status = await _fileIo.CreateDirectory(localPath).ConfigureAwait(false);
                if (!status.Success)
                {
                    return status.ToResult<DownloadFilesResult>();
                }

                subProgress?.RecordProgress(1);
            }

            foreach (ManifestFileEntry entry in entries.Where(e => !e.Flags.HasFlag(ManifestFileEntryFlags.Directory)))
            {
                string localPath = LocalPath(absoluteLocalRootPath, entry.RelativePath);
                if (localPath == null)
                {
                    return Failure<DownloadFilesResult>("Manifest entry '" + entry.RelativePath + "' points outside of the install folder");
                }

                string remotePath = manifest.Version + "/" + FilesFolderName + "/" + entry.RelativePath.Replace('\\', '/');
                if (entry.Flags.HasFlag(ManifestFileEntryFlags.Symlink))
                {
                    // A link's file holds the relative path of its target.
                    byte[] target = await GetFile(remotePath, fd).ConfigureAwait(false);
                    string targetPath = LocalPath(absoluteLocalRootPath, Encoding.UTF8.GetString(target).Trim());
                    if (targetPath == null)
                    {
                        return Failure<DownloadFilesResult>("Link '" + entry.RelativePath + "' points outside of the install folder");
                    }

                    Result link = _fileSystemOperation.CreateSymlink(targetPath, localPath, fd, _logger);
                    if (!link.Success)
                    {
                        return link.CastTo<DownloadFilesResult>();
                    }

                    localPaths.Add(localPath);
                    subProgress?.RecordProgress(1);
                    continue;
                }

                var transfer = new TransferStatus(ETransferType.Download, ETransferServiceType.Mods, localPath);
                Result download = await _fileDownloader.PerformDownload(BuildUrl(remotePath), localPath, transfer, fd, doNotSetTransferStateToSuccessful).ConfigureAwait(false);
                if (!download.Success)
                {
                    return download.CastTo<DownloadFilesResult>();
                }

                if (!_fileIntegrityVerifier.CheckIntegrity(manifest, entry, localPath, fd))
                {
                    _logger?.Log("File '" + entry.RelativePath + "' of repository '" + _repositoryName + "' does not match its manifest hash; deleted", LogLevel.L3_Error, fd);
                    await _fileIo.Delete(localPath).ConfigureAwait(false);
                    return Failure<DownloadFilesResult>("File '" + entry.RelativePath + "' failed the integrity check");
                }

                Result flags = _fileSystemOperation.ApplyFlags(entry, absoluteLocalRootPath, fd, _logger);
                if (!flags.Success)
                {
                    return flags.CastTo<DownloadFilesResult>();
                }

                localPaths.Add(localPath);
                subProgress?.RecordProgress(1);
            }

            return new DownloadFilesResult
            {
                Success = true,
                LocalPaths = localPaths
            };
        }

        private string BuildUrl(string relativePath)
        {
            if (_prepend == null)
            {
                throw new PlatypatchException("Repository '" + _repositoryName + "' used before Initialize");
            }

            string escaped = string.Join("/", relativePath.Replace('\\', '/').Split('/').Select(Uri.EscapeDataString));
            return _prepend + escaped + _append;
        }

        /// <summary>
        /// The absolute local path of a manifest entry, or null when it would leave the root.
        /// </summary>
        private static string LocalPath(string root, string relativePath)
        {
            string fullRoot = Path.GetFullPath(root).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string full = Path.GetFullPath(Path.Combine(fullRoot, PathHelper.SanitizePath(relativePath.Replace('\\', '/'))));
            return full.StartsWith(fullRoot, StringComparison.Ordinal) ? full : null;
        }

        private async Task<byte[]> GetFile(string relativePath, FlowData flowData)
        {
            Response response = await _requestFactory.CreateRequestBuilder(flowData)
                .SetHostType(HostTypes.HostType.None)
                .SetPath(BuildUrl(relativePath))
                .SetMethod(RESTMethod.GET)
                .SetContentType(ContentType.OctetStream)
                .Send()
                .ConfigureAwait(false);
            if (response == null || response.StatusCode != 200 || response.Body == null)
            {
                throw new PlatypatchException("Could not download '" + relativePath + "' of repository '" + _repositoryName + "' (HTTP " + response?.StatusCode + ")");
            }

            return response.Body;
        }

        /// <summary>
        /// Downloads a text file with its detached signature and returns the text once the
        /// signature is valid; throws otherwise.
        /// </summary>
        private async Task<string> GetSignedText(string relativePath, FlowData flowData)
        {
            var fd = new FlowData(flowData);
            byte[] data = await GetFile(relativePath, fd).ConfigureAwait(false);
            byte[] signature = await GetFile(relativePath + "." + PlatypatchConstants.SignatureFileExtension, fd).ConfigureAwait(false);
            bool valid;
            try
            {
                valid = AsciiArmourParser.GetMessage(Encoding.UTF8.GetString(signature)) is PgpSignatureMessage message
                        && _messageValidator.IsValid(message, data, _pgpContext.KeyRing);
            }
            catch (Exception ex)
            {
                _logger?.Log("Signature check of '" + relativePath + "' failed: " + ex.Message, LogLevel.L3_Error, fd);
                valid = false;
            }

            if (!valid)
            {
                throw new PlatypatchException("The signature of '" + relativePath + "' in repository '" + _repositoryName + "' is not valid");
            }

            return Encoding.UTF8.GetString(data);
        }

        private static T Failure<T>(string details) where T : Result, new()
        {
            return new T
            {
                Success = false,
                Error = new Error(Contracts.Enums.Errors.InternalError.PlatypatchError, details)
            };
        }
    }
}
