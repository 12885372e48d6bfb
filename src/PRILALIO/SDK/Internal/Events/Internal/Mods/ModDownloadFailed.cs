/*
 * Mod event payload pairing an event identifier with a numeric mod id.
 */
using System;
using PRILALIO.SDK.Contracts.Events.Mods;

namespace PRILALIO.SDK.Internal.Events.Internal.Mods
{
    public class ModDownloadFailed : IModDownloadFailed
    {
        public Guid EventId { get; set; }
        public int ModId { get; set; }
    }
}
