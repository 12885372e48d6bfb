/*
 * Summarizes one playset in a listing: an integer id, name, game name, image path, a mod count, an
 * unsigned total size and two timestamps kept as strings.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class ListPlaysetResponse : HTTPBodyBase
{
    [Preserve] public int id { get; internal set; }
    [Preserve] public string name { get; internal set; }
    [Preserve] public string gameName { get; internal set; }
    [Preserve] public string displayImagePath { get; internal set; }
    [Preserve] public int modsCount { get; internal set; }
    /// <summary>
    /// Unsigned 64-bit, so totals beyond the int range still fit.
    /// </summary>
    [Preserve] public ulong modsSize { get; internal set; }
    [Preserve] public string updated { get; internal set; }
    [Preserve] public string latestModUpdate { get; internal set; }
}
