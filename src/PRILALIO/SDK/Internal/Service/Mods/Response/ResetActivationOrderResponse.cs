/*
 * Response body like ActivationOrderResponse but also naming the game; its mods array carries the
 * id and order pairs.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class ResetActivationOrderResponse : HTTPBodyBase
{
    [Preserve] public int activationSetId { get; internal set; }
    [Preserve] public string gameName { get; internal set; }
    [Preserve] public ModOrderPairResponse[] mods { get; internal set; }
}
