/*
 * Event contract giving the managed mod id of an unsubscribed mod.
 */
using PRILALIO.SDK.Contracts.Events;

namespace PRILALIO.SDK.Contracts.Events.Mods
{
    public interface IModUnsubscribed : IEventBase
    {
        int ManagedModId { get; }
    }
}
