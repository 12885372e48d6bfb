/*
 * Handles the on-disk side of an installed repository: reading the installed version, writing the
 * complete and dependencies manifests and the version file, uninstalling, and sizing a patch.
 */
using System.Threading.Tasks;

using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Internal.Platypatch.Models;

namespace PRILALIO.SDK.Internal.Platypatch
{
    internal interface ILocalRepoManager
    {
        Task<OperationResult<string>> GetInstalledVersion(FlowData flowData = default);
        Task<Result> WriteCompleteManifest(FolderManifest manifest, FlowData flowData = default);
        Task<Result> WriteDependenciesManifest(FolderManifest manifest, FlowData flowData = default);
        /// <summary>
        /// Takes no version argument; ILocalRepoManagerFactory.Create is where a version is
        /// supplied.
        /// </summary>
        Task<Result> WriteVersionFile(FlowData flowData = default);
        /// <summary>
        /// clear defaults to true.
        /// </summary>
        Task<Result> Uninstall(bool clear = true, FlowData flowData = default);
        Task<PatchSizeResult> CalculateSizeOfPatch(RepoMetaData repoMetaData, string versionToInstall, FlowData flowData = default);
    }
}
