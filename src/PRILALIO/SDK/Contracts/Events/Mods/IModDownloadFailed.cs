/*
 * Event contract naming, by its id, a mod whose download failed.
 */
using PRILALIO.SDK.Contracts.Events;

namespace PRILALIO.SDK.Contracts.Events.Mods
{
    public interface IModDownloadFailed : IEventBase
    {
        int ModId { get; }
    }
}
