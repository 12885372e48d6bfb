/*
 * Result carrying one path string, ZipPath, which is null until it is set.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class ZipContentResult : Result
{
    [Preserve] public string ZipPath { get; internal set; }
}
