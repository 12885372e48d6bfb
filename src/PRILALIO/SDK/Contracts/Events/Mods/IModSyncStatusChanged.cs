/*
 * Event contract telling subscribers whether a mod sync is now running.
 */
using PRILALIO.SDK.Contracts.Events;

namespace PRILALIO.SDK.Contracts.Events.Mods
{
    public interface IModSyncStatusChanged : IEventBase
    {
        bool IsSyncOngoing { get; }
    }
}
