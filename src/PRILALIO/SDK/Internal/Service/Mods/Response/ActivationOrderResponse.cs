/*
 * Response body pairing an activation set id with the mods' order entries, each entry an id and an
 * order number.
 */
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Network.Models;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class ActivationOrderResponse : HTTPBodyBase
{
    [Preserve] public int activationSetId { get; internal set; }
    [Preserve] public ModOrderPairResponse[] mods { get; internal set; }
}
