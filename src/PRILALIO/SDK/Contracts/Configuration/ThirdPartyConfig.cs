using PRILALIO.SDK.Contracts.Configuration.ThirdParty;

namespace PRILALIO.SDK.Contracts.Configuration
{
	/// <summary>
	/// The third-party sign-in options; every provider section exists from construction, so
	/// SetIfNotNull and SetDefaultConfigValues can merge into them.
	/// </summary>
	public class ThirdPartyConfig
	{
		public ThirdPartyConfig()
		{
			Xbox = new XboxConfig();
			Psn = new PsnConfig();
			Nintendo = new NintendoConfig();
			Apple = new AppleConfig();
			Google = new GoogleConfig();
			Stadia = new StadiaConfig();
		}

		public XboxConfig Xbox { get; set; }
		public PsnConfig Psn { get; set; }
		public NintendoConfig Nintendo { get; set; }
		public AppleConfig Apple { get; set; }
		public GoogleConfig Google { get; set; }
		public StadiaConfig Stadia { get; set; }

		public bool? AutoLogin { get; set; }
		public bool? CheckForThirdPartyAutoLoginPrompt { get; set; }

		/// <summary>
		/// Provider sections merge field by field; a null in cfg never clears a value.
		/// </summary>
		public void SetIfNotNull(ThirdPartyConfig cfg)
		{
			if (cfg.Xbox != null)
				this.Xbox.SetIfNotNull(cfg.Xbox);
			if (cfg.Psn != null)
				this.Psn.SetIfNotNull(cfg.Psn);
			if (cfg.Nintendo != null)
				this.Nintendo.SetIfNotNull(cfg.Nintendo);
			if (cfg.Apple != null)
				this.Apple.SetIfNotNull(cfg.Apple);
			if (cfg.Google != null)
				this.Google.SetIfNotNull(cfg.Google);
			if (cfg.Stadia != null)
				this.Stadia.SetIfNotNull(cfg.Stadia);
			if (cfg.AutoLogin != null)
				this.AutoLogin = cfg.AutoLogin;
			if (cfg.CheckForThirdPartyAutoLoginPrompt != null)
				this.CheckForThirdPartyAutoLoginPrompt = cfg.CheckForThirdPartyAutoLoginPrompt;
		}
	}
}
