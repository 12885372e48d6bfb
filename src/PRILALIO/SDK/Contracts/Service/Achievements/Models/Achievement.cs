/*
 * Pairs an achievement's metadata with its progress record.
 */
namespace PRILALIO.SDK.Contracts.Service.Achievements.Models
{
	public class Achievement
	{
		public AchievementsMetadata Metadata { get; set; }
		public ProgressModel Progress { get; set; }
	}
}
