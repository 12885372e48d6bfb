/*
 * Declares how mods are published: the first publish of a work-in-progress mod, updates to a
 * published mod, and unpublishing by mod id. It has a V1 path and a V2 path. V1 uses one update
 * call with an isNewVersion flag, while V2 splits a new version and a change to an existing
 * version into two calls.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Mods.Models;
using PRILALIO.SDK.Contracts.Service.Mods.Result;

namespace PRILALIO.SDK.Internal.Service.Mods;

[Preserve]
internal interface IModsPublishService
{
    /// <inheritdoc cref="IPDXModsService.PublishWIP"/>
    Task<PublishResult> PublishWIP(PublishWipData publishWipData, FlowData? flowData = null);

    Task<PublishResult> PublishV2WIP(PublishWipData publishWipData, FlowData? flowData = null);

    /// <inheritdoc cref="IPDXModsService.PublishUpdateWIP"/>
    Task<PublishUpdateResult> PublishUpdateV1(PublishUpdateData publishUpdateData, bool isNewVersion = false, FlowData? flowData = null);
    Task<PublishUpdateResult> PublishNewModVersionV2(PublishUpdateData publishNewModVersionData, FlowData? flowData = null);
    /// <summary>
    /// The version string selects which published version gets updated.
    /// </summary>
    Task<PublishUpdateResult> UpdatePublishedModVersionV2(PublishUpdateData publishUpdateData, string version, FlowData? flowData = null);

    /// <inheritdoc cref="IPDXModsService.Unpublish"/>
    Task<Result> Unpublish(int modId, FlowData? flowData = null);
}
