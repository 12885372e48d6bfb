/*
 * One requirement of a mod, with a string id, product type and name plus an integer version.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class RequirementResponse
{
    [Preserve] public string id { get; internal set; }
    [Preserve] public string productType { get; internal set; }
    [Preserve] public string name { get; internal set; }
    [Preserve] public int version { get; internal set; }
}
