/*
 * Holds a cloud-saves root path; SetIfNotNull copies another's path only when non-null.
 */
namespace PRILALIO.SDK.Contracts.Configuration
{
	public class CloudSavesConfig
	{
		public string RootPath { get; set;}

		public void SetIfNotNull(CloudSavesConfig cfg)
		{
			if (cfg.RootPath != null)
			{
				this.RootPath = cfg.RootPath;
			}
		}
	}
}
