/*
 * Response body listing VersionResponse entries under modVersions. The list has no initializer, so
 * it is null until set.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class ModVersionResponse : HTTPBodyBase
{
    [Preserve] public List<VersionResponse> modVersions { get; internal set; }
}
