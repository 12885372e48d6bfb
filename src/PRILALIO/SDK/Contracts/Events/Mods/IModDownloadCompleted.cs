/*
 * Event contract naming, by its id, a mod whose download completed.
 */
using PRILALIO.SDK.Contracts.Events;

namespace PRILALIO.SDK.Contracts.Events.Mods
{
    public interface IModDownloadCompleted : IEventBase
    {
        int ModId { get; }
    }
}
