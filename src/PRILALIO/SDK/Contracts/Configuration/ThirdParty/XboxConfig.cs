/*
 * Copies cfg.Enabled only when set; a null cfg throws on access.
 */
namespace PRILALIO.SDK.Contracts.Configuration.ThirdParty
{
	public class XboxConfig
	{
		public bool? Enabled { get; set; }

		public void SetIfNotNull(XboxConfig cfg)
		{
			if (cfg.Enabled != null)
			{
				this.Enabled = cfg.Enabled;
			}
		}
	}
}
