/*
 * Describes a game with string name, appId, id and extension, its tags as InternalModTag entries
 * and its actions as InternalModGameActions. Unlike most of its siblings it does not derive from
 * HTTPBodyBase.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Internal.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class GameDataResponse
{
    [Preserve] public string name { get; internal set; }
    [Preserve] public string appId { get; internal set; }
    [Preserve] public string id { get; internal set; }
    [Preserve] public string extension { get; internal set; }
    [Preserve] public InternalModTag[] tags { get; internal set; }
    [Preserve] public InternalModGameActions actions { get; internal set; }
}
