/*
 * Pairs a mod id with its integer order. These pairs fill the mods arrays of
 * ActivationOrderResponse and ResetActivationOrderResponse.
 */
using PRILALIO.SDK.Contracts.Attributes;

namespace PRILALIO.SDK.Internal.Service.Mods.Response;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class ModOrderPairResponse
{
    [Preserve] public int id { get; internal set; }
    [Preserve] public int order { get; internal set; }
}
