/*
 * Event contract giving the managed mod id of a subscribed mod.
 */
using PRILALIO.SDK.Contracts.Events;

namespace PRILALIO.SDK.Contracts.Events.Mods
{
    public interface IModSubscribed : IEventBase
    {
        int ManagedModId { get; }
    }
}
