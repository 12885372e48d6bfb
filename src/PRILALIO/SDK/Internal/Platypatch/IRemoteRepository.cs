using System.Threading.Tasks;

using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Util.Progress;
using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Internal.Platypatch.Results;
using PRILALIO.SDK.Internal.Platypatch.Pgp.Messages;
using static PRILALIO.SDK.Contracts.Network.ITransferStatus;

namespace PRILALIO.SDK.Internal.Platypatch
{
    /// <summary>
    /// A signed remote repository; Initialize must run before metadata or manifests are fetched.
    /// </summary>
    internal interface IRemoteRepository
    {
        /// <summary>
        /// Runs before any fetch; the repository's PGP context is initialized from the public key
        /// message.
        /// </summary>
        Task Initialize(FlowData flowData = default);
        Task<RepoMetaData> GetRepositoryMetaData(FlowData flowData = default);
        /// <summary>
        /// Manifest of every file in a full install of the given version.
        /// </summary>
        Task<FolderManifest> GetCompleteManifest(string version, FlowData flowData = default);
        Task<FolderManifest> GetDependenciesManifest(string version, FlowData flowData = default);
        /// <summary>
        /// Manifest of only what changes between fromVersion and version, for an incremental
        /// update.
        /// </summary>
        Task<FolderManifest> GetPatchManifest(string version, string fromVersion, FlowData flowData = default);
        /// <summary>
        /// Downloads every file listed in the manifest under absoluteLocalRootPath;
        /// doNotSetTransferStateToSuccessful leaves the final transfer state to the caller.
        /// </summary>
        /// <summary>
        /// Downloads the patch archive (operations file, new files, VCDIFF diffs) that turns
        /// fromVersion into version, to absoluteLocalZipPath, together with its patch manifest.
        /// </summary>
        Task<DownloadPatchZipResult> DownloadPatch(string version, string fromVersion, string absoluteLocalZipPath, FlowData flowData = default);
        Task<DownloadFilesResult> DownloadFilesInManifest(FolderManifest manifest, string absoluteLocalRootPath, IProgressController progressController = null, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = default);
    }
}
