/*
 * Settable data for install progress: the current stage, a progress value, repository and app
 * names, the target folder, the version being installed and a reference, tagged by an EventId.
 */
using System;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Events.Download;

namespace PRILALIO.SDK.Internal.Events.Download
{
	public class InstallProgressEvent : IInstallProgressEvent
	{
		public Guid EventId { get; set; }
		public InstallStage CurrentStage { get; set; }
		public float Progress { get; set; }
		public string RepositoryName { get; set; }
		public string AppName { get; set; }
		public string InstallFolder { get; set; }
		public string InstallingVersion { get; set; }
		public string Reference { get; set; }
	}
}
