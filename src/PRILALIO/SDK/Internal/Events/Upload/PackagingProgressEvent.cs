/*
 * Upload packaging progress payload: the current stage, a float progress value, the source folder,
 * a reference string and an event id.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Events.Upload;

namespace PRILALIO.SDK.Internal.Events.Upload
{
    public class PackagingProgressEvent : IPackagingProgressEvent
    {
        public Guid EventId { get; set; }
        public PackagingStage CurrentStage { get; set; }
        public float Progress { get; set; }
        public string SourceFolder { get; set; }
        public string Reference { get; set; }
    }
}
