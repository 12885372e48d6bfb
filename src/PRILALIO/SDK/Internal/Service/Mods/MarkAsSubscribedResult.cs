/*
 * Returns the mods marked as subscribed and an integer playset id. Unlike the list results, the
 * array has no initializer and stays null until it is set.
 */
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Internal.Service.Mods;

[Preserve]
// ReSharper disable once UnusedType.Global
internal class MarkAsSubscribedResult : Result
{
    [Preserve]
    public IMod[] ModsSubscribed { get; internal set; }

    [Preserve]
    public int PlaysetId { get; internal set; }
}
