/*
 * Declares the download side of mods. A mod can be fetched from its download metadata in several
 * ways: straight to its folder, into a named work-in-progress folder, only its images, or only its
 * content. The interface also works out how much space an install or an upgrade needs. Download
 * calls return a result, take an optional FlowData, and have a flag that leaves the transfer state
 * unset when the download succeeds.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;
using PRILALIO.SDK.Internal.Service.Mods.Models;
using PRILALIO.SDK.Internal.Util.Progress;

namespace PRILALIO.SDK.Internal.Service.Mods;

[Preserve]
internal interface IModsDownloaderService
{
    Task<DownloadResult> Download(ModDownloadMetadata modDownloadMetadata, bool doNotSetTransferStateToSuccessful = false, FlowData? flowData = null);
    Task<DownloadResult> DownloadToWip(string folderName, ModDownloadMetadata modDownloadMetadata, bool doNotSetTransferStateToSuccessful = false, FlowData? flowData = null);
    /// <summary>
    /// Image and content downloads take an optional progress controller, so one controller can add
    /// up the progress of several downloads.
    /// </summary>
    Task<DownloadResult> DownloadAllImages(ModDownloadMetadata modDownloadMetadata, string modFolderPath, IProgressController? progressController = null, FlowData? flowData = null);
    Task<Result> DownloadContent(ModDownloadMetadata modDownloadMetadata, string contentFolderPath, IProgressController? progressController = null, bool doNotSetTransferStateToSuccessful = false, FlowData? flowData = null);
    Task<ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string versionToInstall, FlowData flowData);
    /// <summary>
    /// This overload also takes the currently installed version, and its FlowData is optional; the
    /// other overload requires one.
    /// </summary>
    Task<ModInstallSizeResult> GetRequiredInstallSize(ModDetails modDetails, string currentlyInstalledVersion, string versionToInstall, FlowData? flowData = null);
}
