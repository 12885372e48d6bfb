/*
 * Returns loaded mods keyed by string on top of the shared Result. The dictionary starts empty, so
 * it is never null unless it is replaced.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Service.Mods;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class LoadModsResult : Result
{
    [Preserve]
    public Dictionary<string, IMod> Mods { get; internal set; } = new Dictionary<string, IMod>();
}
