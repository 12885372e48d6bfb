/*
 * Collects SDK-wide settings as nullable properties plus nested section objects, and fills them in
 * two steps. SetIfNotNull merges another Config into this one, copying each top-level value only
 * when it is set and handing each nested section to that section's own merge, so sections are
 * updated in place rather than replaced. SetDefaultConfigValues then gives every property that is
 * still null a fixed default and leaves set values alone, so values merged earlier win over
 * defaults.
 */
using System.Collections.Generic;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Util;
using PRILALIO.SDK.Contracts.Configuration.ThirdParty;

namespace PRILALIO.SDK.Contracts.Configuration
{
	public class Config
	{
		/// <summary>
		/// Nested sections are created up front so that both the merge and the defaults can write
		/// into them without null checks of their own.
		/// </summary>
		public Config()
		{
			ThirdParty = new ThirdPartyConfig();
			CloudSaves = new CloudSavesConfig();
			Achievements = new AchievementsConfig();
			Mods = new ModsConfig();
		}

		// General SDK-wide options
		public BackendEnvironment? Environment { get; set; }
		/// <summary>
		/// Base address of the backend, e.g. http://127.0.0.1:8642. For Local it defaults to the
		/// PRILALIO_BACKEND_URL environment variable, else 127.0.0.1 on DefaultLocalBackendPort;
		/// other environments have no built-in host.
		/// </summary>
		public string BackendBaseUrl { get; set; }
		/// <summary>
		/// Used only by the Local fallback in SetDefaultConfigValues.
		/// </summary>
		public const int DefaultLocalBackendPort = 8642;
		public string GameVersion { get; set; }
		public string GameChecksum { get; set;}
		public Ecosystem? Ecosystem { get; set; }
		public string UserIdType { get; set; }
		public string UserId { get; set; }
		public LogLevel? LogLevel { get; set; }
		public ILogger Logger { get; set; }
		public string DiskIORoot { get; set; }
		public IDiskIO DiskIOHandler { get; set; }
		public int? ChunkSize { get; set; }
		public Language? Language { get; set; }

		public Dictionary<string, string> DefaultHeaders { get; set; }

		public ThirdPartyConfig ThirdParty { get; set; }
		public CloudSavesConfig CloudSaves { get; set; }
		public AchievementsConfig Achievements { get; set; }
		public ModsConfig Mods { get; set; }

		public bool? StandardTelemetryEnabled { get; set;}
		public bool? TelemetryDebugEnabled { get; set; }

		public bool? SkipLegalChecksAndEnableTelemetry { get; set;}

		/// <summary>
		/// cfg must not be null. Reference values such as Logger, DiskIOHandler and DefaultHeaders
		/// are taken as the same objects, so later changes to cfg's header dictionary also show up
		/// here.
		/// </summary>
		public void SetIfNotNull(Config cfg)
		{
			if (cfg.Environment != null)
				this.Environment = cfg.Environment;
			if (cfg.BackendBaseUrl != null)
				this.BackendBaseUrl = cfg.BackendBaseUrl;
			if (cfg.GameVersion != null)
				this.GameVersion = cfg.GameVersion;
			if (cfg.GameChecksum != null)
				this.GameChecksum = cfg.GameChecksum;
			if (cfg.Ecosystem != null)
				this.Ecosystem = cfg.Ecosystem;
			if (cfg.UserIdType != null)
				this.UserIdType = cfg.UserIdType;
			if (cfg.UserId != null)
				this.UserId = cfg.UserId;
			if (cfg.LogLevel != null)
				this.LogLevel = cfg.LogLevel;
			if (cfg.Logger != null)
				this.Logger = cfg.Logger;
			if (cfg.DiskIORoot != null)
				this.DiskIORoot = cfg.DiskIORoot;
			if (cfg.DiskIOHandler != null)
				this.DiskIOHandler = cfg.DiskIOHandler;
			if (cfg.ChunkSize != null)
				this.ChunkSize = cfg.ChunkSize;
			if (cfg.Language != null)
				this.Language = cfg.Language;
			if (cfg.DefaultHeaders != null)
				this.DefaultHeaders = cfg.DefaultHeaders;

			if (cfg.StandardTelemetryEnabled != null)
				this.StandardTelemetryEnabled = cfg.StandardTelemetryEnabled;
			if (cfg.TelemetryDebugEnabled != null)
				this.TelemetryDebugEnabled = cfg.TelemetryDebugEnabled;
			if (cfg.SkipLegalChecksAndEnableTelemetry != null)
				this.SkipLegalChecksAndEnableTelemetry = cfg.SkipLegalChecksAndEnableTelemetry;
			// Nested sections merge field by field, so a null field in cfg's section keeps this
			// section's current value.
			if (cfg.ThirdParty != null)
				this.ThirdParty.SetIfNotNull(cfg.ThirdParty);
			if (cfg.CloudSaves != null)
				this.CloudSaves.SetIfNotNull(cfg.CloudSaves);
			if (cfg.Achievements != null)
				this.Achievements.SetIfNotNull(cfg.Achievements);
			if (cfg.Mods != null)
				this.Mods.SetIfNotNull(cfg.Mods);
		}

		public void SetDefaultConfigValues()
		{
			if (LogLevel == null)
				LogLevel = Enums.LogLevel.L3_Error;
			// Order matters: Environment becomes Sandbox before the URL checks run, so the Local
			// fallback below applies only when Local was set explicitly.
			if (Environment == null)
				Environment = Enums.BackendEnvironment.Sandbox;
			// Only a null URL reads PRILALIO_BACKEND_URL; if that variable is unset, the URL stays
			// null.
			if (BackendBaseUrl == null)
				BackendBaseUrl = System.Environment.GetEnvironmentVariable("PRILALIO_BACKEND_URL");
			if (string.IsNullOrEmpty(BackendBaseUrl) && Environment == Enums.BackendEnvironment.Local)
				BackendBaseUrl = "http://127.0.0.1:" + DefaultLocalBackendPort;
			if (Language == null)
				Language = PRILALIO.SDK.Contracts.Enums.Language.en;
			if (Ecosystem == null)
				Ecosystem = PRILALIO.SDK.Contracts.Enums.Ecosystem.Unidentified;
			if (StandardTelemetryEnabled == null)
				StandardTelemetryEnabled = true;
			if (TelemetryDebugEnabled == null)
				TelemetryDebugEnabled = false;
			// That is 32768; a value merged earlier, even 0, is kept, because only null is
			// replaced.
			if (ChunkSize == null)
				ChunkSize = 32 * 1024; // 32 KB
			if (SkipLegalChecksAndEnableTelemetry == null)
				SkipLegalChecksAndEnableTelemetry = false;

			// Third Party
			if (ThirdParty.Xbox.Enabled == null)
				ThirdParty.Xbox.Enabled = false;
			if (ThirdParty.Psn.Enabled == null)
				ThirdParty.Psn.Enabled = false;
			// DoNpInit is the one PSN flag that defaults to true, unlike Enabled.
			if (ThirdParty.Psn.DoNpInit == null)
				ThirdParty.Psn.DoNpInit = true;
			if (ThirdParty.Nintendo.Enabled == null)
				ThirdParty.Nintendo.Enabled = false;
			if (ThirdParty.Apple.Enabled == null)
				ThirdParty.Apple.Enabled = false;
			if (ThirdParty.Google.Enabled == null)
				ThirdParty.Google.Enabled = false;
			if (ThirdParty.Google.SilentSignInOnly == null)
				ThirdParty.Google.SilentSignInOnly = false;
			if (ThirdParty.Stadia.Enabled == null)
				ThirdParty.Stadia.Enabled = false;
			if (ThirdParty.AutoLogin == null)
				ThirdParty.AutoLogin = false;
			// Like DoNpInit, this prompt check defaults to true, while AutoLogin defaults to
			// false.
			if (ThirdParty.CheckForThirdPartyAutoLoginPrompt == null)
				ThirdParty.CheckForThirdPartyAutoLoginPrompt = true;
		}
	}
}
