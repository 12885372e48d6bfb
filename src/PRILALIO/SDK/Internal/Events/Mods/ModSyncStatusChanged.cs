/*
 * Sync status event whose read-only EventId is a new Guid for each instance.
 */
using PRILALIO.SDK.Contracts.Events.Mods;
using System;

namespace PRILALIO.SDK.Internal.Events.Mods
{
    public class ModSyncStatusChanged : IModSyncStatusChanged
    {
        public Guid EventId { get; } = Guid.NewGuid();
        
        public bool IsSyncOngoing { get; set; }
    }
}
