/*
 * A mod listed as a dependant of a search result, with a string id, display name, install flag and
 * state.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class SearchDependantModResponse
{
    [Preserve] public string modId { get; internal set; }
    [Preserve] public string displayName { get; internal set; }
    [Preserve] public bool installed { get; internal set; }
    [Preserve] public string state { get; internal set; }
}
