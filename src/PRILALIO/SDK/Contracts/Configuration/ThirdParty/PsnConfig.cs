namespace PRILALIO.SDK.Contracts.Configuration.ThirdParty
{
	public class PsnConfig
	{
		public bool? Enabled { get; set; }
		public bool? DoNpInit { get; set; }

		/// <summary>
		/// Each field is copied only when non-null; cfg must not be null.
		/// </summary>
		public void SetIfNotNull(PsnConfig cfg)
		{
			if (cfg.Enabled != null)
			{
				this.Enabled = cfg.Enabled;
			}

			if (cfg.DoNpInit != null)
			{
				this.DoNpInit = cfg.DoNpInit;
			}
		}
	}
}
