/*
 * One mod as listed inside a playset, with its enabled flag, load order, size, version fields,
 * tags and links. It derives from HTTPBodyBase even though it appears as an element of
 * ListModsInPlaysetResponse.mods.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class ModInPlaysetResponse : HTTPBodyBase
{
    [Preserve] public int modId { get; internal set; }
    [Preserve] public string shortDescription { get; internal set; }
    [Preserve] public string requiredVersion { get; internal set; }
    [Preserve] public string state { get; internal set; }
    [Preserve] public bool enabled { get; internal set; }
    [Preserve] public string displayName { get; internal set; }
    /// <summary>
    /// This field is nullable, so a missing preferred version is distinct from 0. PlaysetResponse
    /// and SearchModResponse keep this field as a string instead.
    /// </summary>
    [Preserve] public int? preferredVersion { get; internal set; }
    [Preserve] public string latestVersion { get; internal set; }
    [Preserve] public int loadOrder { get; internal set; }
    [Preserve] public ulong size { get; internal set; }
    [Preserve] public string installed { get; internal set; }
    [Preserve] public string updated { get; internal set; }
    [Preserve] public string[] tags { get; internal set; }
    [Preserve] public string displayImagePath { get; internal set; }
    [Preserve] public ThirdPartyLinksResponse[] thirdPartyLinks { get; internal set; }
}
