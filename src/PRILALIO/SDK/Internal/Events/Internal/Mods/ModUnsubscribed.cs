/*
 * Unsubscribe event payload; ManagedModId reads -1 until assigned, beside a separate name string
 * for unmanaged or WIP mods.
 */
using System;
using PRILALIO.SDK.Contracts.Events.Mods;

namespace PRILALIO.SDK.Internal.Events.Internal.Mods
{
    public class ModUnsubscribed : IModUnsubscribed
    {
        public Guid EventId { get; set; }
        public int ManagedModId { get; set; } = -1;
        public string UnmanagedOrWipModName { get; set; }
    }
}
