/*
 * Declares how playsets and their mods are synced. It covers a full sync or a one-playset sync in
 * a chosen direction, an automatic upstream sync, conflict detection against a list of online
 * playsets, and cleanup of reported mods.
 */
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Contracts.Service.Mods.Result;

namespace PRILALIO.SDK.Internal.Service.Mods;

[Preserve]
internal interface IPlaysetAndModsSyncService
{
    Task<Result> Sync(SyncDirection syncDirection = SyncDirection.Default, FlowData? flowData = null);
    Task<Result> SyncPlayset(int playsetId, SyncDirection syncDirection, FlowData? flowData = null);
    Task<PlaysetSyncResult> AutomaticUpstreamSync(FlowData? flowData = null);
    Task<PlaysetSyncConflict[]> DetectSyncConflicts(ListAllPlaysetsResult onlinePlaysets, FlowData? flowData = null);
    Task<Result> CleanupReportedMods(FlowData? flowData = null);
}
