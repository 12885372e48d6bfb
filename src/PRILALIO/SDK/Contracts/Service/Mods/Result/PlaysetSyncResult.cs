/*
 * Returns the sync conflicts as an array, null until assigned.
 */
using PRILALIO.SDK.Contracts.Attributes;
namespace PRILALIO.SDK.Contracts.Service.Mods.Result
{
    [Preserve]
    public class PlaysetSyncResult : PRILALIO.SDK.Contracts.Result
    {
        [Preserve]
        public PlaysetSyncConflict[] PlaysetSyncConflicts { get; set; }
    }
}
