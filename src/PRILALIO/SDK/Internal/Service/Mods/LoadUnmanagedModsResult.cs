/*
 * Reports two lists from loading unmanaged mods as a Result: mods added and mods removed. Both
 * lists start empty rather than null.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Service.Mods;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class LoadUnmanagedModsResult : Result
{
    [Preserve] public List<IMod> ModsAdded { get; internal set; } = new List<IMod>();
    [Preserve] public List<IMod> ModsRemoved { get; internal set; } = new List<IMod>();
    
}
