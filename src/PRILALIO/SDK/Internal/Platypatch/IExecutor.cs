/*
 * Top-level patching operations against a named repository: fetching its metadata, sizing a patch,
 * installing a version into a folder, and uninstalling.
 */
using System.Threading.Tasks;

using PRILALIO.SDK.Internal.Platypatch.Models;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Internal.Platypatch.Results;
using PRILALIO.SDK.Internal.Util.Progress;

namespace PRILALIO.SDK.Internal.Platypatch
{
    [PRILALIO.SDK.Contracts.Attributes.Preserve]
    internal interface IExecutor
    {
        Task<RepositoryMetaDataResult> GetRepositoryMetaData(string repositoryName, FlowData flowData = default);
        /// <summary>
        /// Requires a RepoMetaData that the caller already holds; InstallToFolder takes one in the
        /// same way.
        /// </summary>
        Task<PatchSizeResult> CalculateSizeOfPatch(RepoMetaData repositoryMetadata, string appName, string absoluteDestination, string versionToInstall, FlowData flowData = default);
        /// <summary>
        /// Only the metadata, repository name, app name and destination are required; version,
        /// progressController, the transfer-state flag and flowData all have defaults.
        /// </summary>
        Task<Result> InstallToFolder(RepoMetaData repositoryMetadata, string repositoryName, string appName, string absoluteDestination, string version = null, IProgressController progressController = null, bool doNotSetTransferStateToSuccessful = false, FlowData flowData = default);
        /// <summary>
        /// clean has no default, so every caller must choose it.
        /// </summary>
        Task<Result> Uninstall(string absoluteInstallationPath, string appName, bool clean, FlowData flowData = default);
    }
}
