/*
 * Holds Google sign-in settings as nullable fields; SetIfNotNull copies each field separately, so
 * a null in cfg keeps the current value. cfg must not be null.
 */
namespace PRILALIO.SDK.Contracts.Configuration.ThirdParty
{
    public class GoogleConfig
	{
		public bool? Enabled { get; set; }
		public string ClientId { get; set; }
		public bool? SilentSignInOnly { get; set; }

		public void SetIfNotNull(GoogleConfig cfg)
		{
			if (cfg.Enabled != null)
			{
				this.Enabled = cfg.Enabled;
			}

			if (cfg.ClientId != null)
			{
				this.ClientId = cfg.ClientId;
			}

			if (cfg.SilentSignInOnly != null)
			{
				this.SilentSignInOnly = cfg.SilentSignInOnly;
			}
		}
    }
}
