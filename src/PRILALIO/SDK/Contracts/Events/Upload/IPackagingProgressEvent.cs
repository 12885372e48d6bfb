/*
 * Event contract for packaging progress, giving the current stage, a progress value, the reference
 * and the source folder.
 */
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Events;

namespace PRILALIO.SDK.Contracts.Events.Upload
{
    public interface IPackagingProgressEvent : IEventBase
    {
        PackagingStage CurrentStage { get; }
        float Progress { get; }
        string Reference { get; }
        string SourceFolder { get; }
    }
}
