/*
 * Event payload naming one mod to load and one to unload, plus a flag for whether the active
 * playset was updated.
 */
using System;
using PRILALIO.SDK.Contracts.Events.Mods;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Events.Internal.Mods
{
    public class ModLoadStatusChanged : IModLoadStatusChanged
    {
        public Guid EventId { get; set; }
        public bool IsActivePlaysetUpdated { get; set; }
        public IMod NewModToLoad { get; set; }
        public IMod ModToUnload { get; set; }
    }
}
