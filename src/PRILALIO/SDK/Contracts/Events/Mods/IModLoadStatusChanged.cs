/*
 * Event contract pairing a mod to load with a mod to unload, and flagging whether the active
 * playset changed.
 */
using PRILALIO.SDK.Contracts.Events;
using PRILALIO.SDK.Contracts.Service.Mods.Models;

namespace PRILALIO.SDK.Contracts.Events.Mods
{
    public interface IModLoadStatusChanged : IEventBase
    {
        bool IsActivePlaysetUpdated { get; }
        IMod NewModToLoad { get; }
        IMod ModToUnload { get; }
    }
}
