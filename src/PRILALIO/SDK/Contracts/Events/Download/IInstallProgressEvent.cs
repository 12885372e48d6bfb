/*
 * Event contract for install progress, giving the current stage, a progress value and the
 * reference, repository, app, install folder and version being installed; its event id comes from
 * IEventBase.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Events;

namespace PRILALIO.SDK.Contracts.Events.Download
{
    public interface IInstallProgressEvent : IEventBase
    {
        InstallStage CurrentStage { get; }
        float Progress { get; }
        string Reference { get; }
        string RepositoryName { get; }
        string AppName { get; }
        string InstallFolder { get; }
        string InstallingVersion { get; }
    }
}
