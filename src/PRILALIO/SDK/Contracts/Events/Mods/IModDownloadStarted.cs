/*
 * Event contract naming, by its id, a mod whose download started.
 */
using PRILALIO.SDK.Contracts.Events;

namespace PRILALIO.SDK.Contracts.Events.Mods
{
    public interface IModDownloadStarted : IEventBase
    {
        int ModId { get; }
    }
}
