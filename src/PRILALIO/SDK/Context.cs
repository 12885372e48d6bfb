/*
 * Builds one SDK session and drives its startup. The private constructor creates the logger, HTTP
 * client, path factory, file IO, state cache, event hub, IoC container and service objects, in an
 * order where each step uses only what earlier steps set. Create then awaits Init, which
 * configures paths on the captured synchronization context, initializes disk caches, loads or
 * creates identifiers and sets the default HTTP headers, then optionally starts telemetry. Later
 * config changes go through UpdateConfig, which reapplies headers, disk IO, logger and paths. The
 * mods service alone is resolved lazily from the container; the other services are constructed
 * directly.
 */
using PRILALIO.SDK.Network;
using PRILALIO.SDK.Network.DotNet;
using PRILALIO.SDK.Internal.Cache;
using PRILALIO.SDK.Internal.Logging;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Internal.Service.Mods;
using PRILALIO.SDK.Contracts;
using PRILALIO.SDK.Contracts.Attributes;
using PRILALIO.SDK.Contracts.Configuration;
using PRILALIO.SDK.Contracts.Enums;
using PRILALIO.SDK.Contracts.Events;
using PRILALIO.SDK.Contracts.Internal;
using PRILALIO.SDK.Contracts.Logging;
using PRILALIO.SDK.Contracts.Network;
using PRILALIO.SDK.Contracts.Service.Account;
using PRILALIO.SDK.Contracts.Service.Achievements;
using PRILALIO.SDK.Contracts.Service.DataStorage;
using PRILALIO.SDK.Contracts.Service.Generic;
using PRILALIO.SDK.Contracts.Service.Inventory;
using PRILALIO.SDK.Contracts.Service.Legal;
using PRILALIO.SDK.Contracts.Service.Loyalty;
using PRILALIO.SDK.Contracts.Service.Mods;
using PRILALIO.SDK.Contracts.Service.Profile;
using PRILALIO.SDK.Contracts.Service.Telemetry;
using PRILALIO.SDK.Contracts.Service.ThirdParty;
using PRILALIO.SDK.Events;
using PRILALIO.SDK.Internal.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using External.TinyIoc;
using PRILALIO.SDK.Internal.Credential;
using PRILALIO.SDK.Internal.Platypatch;
using PRILALIO.SDK.Internal.Service.Achievements;
using PRILALIO.SDK.Internal.Service.Account;
using PRILALIO.SDK.Internal.Service.Inventory;
using PRILALIO.SDK.Internal.Service.Legal;
using PRILALIO.SDK.Internal.Service.Loyalty;
using PRILALIO.SDK.Internal.Service.Profile;
using PRILALIO.SDK.Internal.Service.Telemetry;
using Logger = PRILALIO.SDK.Internal.Logging.Logger;
using PRILALIO.SDK.Internal.Service.DataStorage;
using PRILALIO.SDK.Internal.Service.DataStorage.CloudSave;
using PRILALIO.SDK.Internal.Service.ThirdParty;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;
using PRILALIO.SDK.Util;

namespace PRILALIO.SDK
{
	[Preserve]
	public class Context : IContext
	{
		/// <summary>
		/// Backing field for Mods; null until the first access resolves it.
		/// </summary>
		private IModsService _modsService;
		private readonly Config _config;
		private const string SdkVersionTextFileName = "prilalio_sdk_info.txt";
		
		public static async Task<IContext> Create(Platform platform, string @namespace, Config config = null)
		{
			// The context is returned only after Init finishes, so callers of Create get one whose
			// caches, identifiers and headers are already set up.
			Context context = CreateWithoutInit(platform, @namespace, config);
			await context.Init().ConfigureAwait(false);
			return context;
		}

		internal static Context CreateWithoutInit(Platform platform, string @namespace, Config config = null)
		{
			// A null config is replaced by a default Config before the constructor runs.
			config = config ?? new Config();
			ValidateConfig(config);
			return new Context(platform, @namespace, config);
		}

		private static void ValidateConfig(Config config)
		{
		}

		public IAccountService Account { get; }
		public IAchievementsService Achievements { get; }
		public IDataStorageService DataStorage { get; }
		public IThirdPartyService ThirdParty { get; }
		public ILegalService Legal { get; }
		public ILoyaltyService Loyalty { get; }
		public IProfileService Profile { get; }
		public ITelemetryService Telemetry { get; }
		public IInventoryService Inventory { get; }
		/// <summary>
		/// The first access resolves ModsService from the container, where it is registered as a
		/// singleton. Init and CleanUpSyncedState cast this value to ModsService.
		/// </summary>
		public IModsService Mods => _modsService ?? (_modsService = Container.Resolve<IModsService>());
		public IEventHub Events { get; }

		public string Namespace { get; }
		public Platform Platform { get; }

		public Config Config => _config;
		public DateTime SessionStart { get; }

		/// <summary>
		/// Captured from the thread that constructs the context; Init and the identifier setters
		/// post work to it, and the event hub receives it.
		/// </summary>
		internal SynchronizationContext MainThreadSynchronizationContext { get; private set; }

		internal async Task<bool> GetLoggedIn()
		{
			// Reads player data from the state cache on every call; no logged-in flag is kept in
			// memory.
			return (await StateCache.GetPlayerData().ConfigureAwait(false)).LoggedIn;
		}

		internal HTTP HTTP { get; set; }
		internal FileIO FileIO { get; set; }
		internal StateCache StateCache { get; }
		internal ILogger Logger { get; private set; }
		/// <summary>
		/// Static, so every Context in the process shares one set of file locks; the file
		/// downloader factory passes it in.
		/// </summary>
		internal static FileLocks DiskFileLocks { get; private set; } = new FileLocks();
		internal static object StandardCallsLock { get; private set; } = new object();
		internal string TelemetryUserIdType { get; set; }
		internal string PseudonymizedId { get; set; }
		internal string ApplicationSessionId { get; set; }
		internal string MachineUId { get; private set; }
		internal string MachineGeneratedUId { get; private set; }
		internal string CacheUUId { get; private set; }

		internal ICredentialFactory CredentialFactory { get; set; }
		internal IRequestBuilderCredentialBridge RequestBuilderCredentialBridge { get; set; }
		internal IPathFactory PathFactory { get; }
		internal ICancellationTokenRegister CancellationTokenRegister { get; }

		internal TinyIoCContainer Container { get; }

		//Private, use the static Create method to create a new SDK instance
		private Context(Platform platform, string @namespace, Config config)
		{
			MainThreadSynchronizationContext = SynchronizationContext.Current;
			Namespace = @namespace;
			SessionStart = DateTime.UtcNow;
			ApplicationSessionId = GenerateUUId();
			Platform = platform;

			_config = config ?? new Config();
			// Filling defaults here matters because the container factories later read values such
			// as ChunkSize and Environment through .Value.
			_config.SetDefaultConfigValues();

			// A logger supplied in the config wins; otherwise one is built from the configured
			// level.
			Logger = _config.Logger ?? new Logger(_config.LogLevel);
			
			HTTP = CreateHttpClient();
			PathFactory = new PathFactory(this);
			// FileIO needs the PathFactory, so the PathFactory must be created first.
			FileIO = new FileIO(this, PathFactory);
			CancellationTokenRegister = new CancellationTokenRegister(Logger);

			// The custom disk IO handler is attached to FileIO before StateCache is built on top
			// of that FileIO.
			if (Config.DiskIOHandler != null)
			{
				OnDiskIOUpdated();
			}

			StateCache = new StateCache(FileIO, Logger);

			Events = new InternalEventHub(MainThreadSynchronizationContext);

			// Registration reads FileIO, PathFactory, Logger, Events and CancellationTokenRegister
			// from this context, so all of them must be assigned before this point.
			Container = new TinyIoCContainer();
			Container.RegisterSdkDependencies(this);
			Container.RegisterSdkServices(Namespace);

			Account = new AccountService(this);
			Achievements = ConstructAchievementsService();
			DataStorage = new DataStorageService(this, PathFactory);
			ThirdParty = new ThirdPartyService(this);
			Inventory = new InventoryService(this);
			Legal = new LegalService(this);
			Loyalty = new LoyaltyService(this);
			Profile = new ProfileService(this);
			Telemetry = ConstructTelemetryService();
			CredentialFactory = new CredentialFactory(this);
			RequestBuilderCredentialBridge = new RequestBuilderCredentialBridge();
		}

		private TelemetryService ConstructTelemetryService()
		{
			IPseudonymizationService pseudonymizationService = new PseudonymizationService(this);
			return new TelemetryService(this, pseudonymizationService);
		}

		public async Task UpdateConfig(Config cfg)
		{
			// Values from cfg are merged into the current config. The side effects that follow are
			// chosen by which fields cfg itself sets.
			Config.SetIfNotNull(cfg);
			await OnConfigUpdated(cfg).ConfigureAwait(false);
		}

		public void Log(string msg, LogLevel logLevel = LogLevel.L1_Debug, FlowData flowData = null)
		{
			Logger.Log(msg, logLevel, flowData);
		}

		public async Task<Result> Shutdown()
		{
			// Compared with true because the setting is nullable; null counts as disabled.
			if (Config.StandardTelemetryEnabled == true)
			{
				await Telemetry.Exit().ConfigureAwait(false);
			}

			// Cancels every registered token. The result reports success whenever no exception is
			// thrown.
			CancellationTokenRegister.CancelAllTokens(null);

			return new Result()
			{
				Success = true
			};
		}

		/// <summary>
		/// Filters combine with AND, and a null filter is ignored. With no filters the HTTP
		/// client's list is returned as is. Type Download with state null gives every download in
		/// any state.
		/// </summary>
		public List<ITransferStatus> GetTransfers(ETransferType? transferType = null, ETransferState? state = null, ETransferServiceType? serviceType = null, string transferId = null)
		{
			List<ITransferStatus> allTransfers = HTTP.GetTransfers();
			if (!transferType.HasValue && !state.HasValue && !serviceType.HasValue && transferId == null)
			{
				return allTransfers;
			}

			List<ITransferStatus> result = new List<ITransferStatus>();

			foreach (ITransferStatus transferStatus in allTransfers)
			{
				if (transferType.HasValue && transferType.Value != transferStatus.Type)
				{
					continue;
				}

				if (state.HasValue && transferStatus.State != state.Value)
				{
					continue;
				}

				if (serviceType.HasValue && transferStatus.ServiceType != serviceType)
				{
					continue;
				}

				if (transferId != null && transferStatus.Id != transferId)
				{
					continue;
				}

				result.Add(transferStatus);
			}

			return result;
		}

		public IStorageInformation GetStorageInformation()
		{
			// The empty relative path gives the path factory's root, whose device storage is
			// reported.
			return ThirdPartyHelper.GetDeviceStorageInformation(PathFactory.GetPath(""), Logger);
		}

		/// <summary>
		/// Order matters: paths must be configured before the info file and the caches use them,
		/// and StateCache.Init must run before SetCacheUUId reads player data.
		/// </summary>
		internal async Task Init()
		{
			// Set configuration provided path to the path factory as a task ont the main thread
			await MainThreadSynchronizationContext.OnMainThread(() =>
			{
				PathFactory.Configure(Config);
			}).ConfigureAwait(false);

			// Only desktop platforms write the SDK info file.
			switch (Platform)
			{
				case Platform.Windows:
				case Platform.MacOS:
				case Platform.Linux:
					{
						await WriteSDKInfoFile().ConfigureAwait(false);
						break;
					}
			}

			// Init the disk states
			await StateCache.Init().ConfigureAwait(false);
			await SetCacheUUId().ConfigureAwait(false);
			// This is where Mods is first read, so the container builds ModsService and its cache
			// here. The casts need the concrete implementations registered by the container and
			// the constructor.
			await ((Mods as ModsService).ModsCache as ModsCache).Init().ConfigureAwait(false);
			await (Achievements as AchievementsService).AchievementsDataCache.Init().ConfigureAwait(false);
			await (Achievements as AchievementsService).AchievementsImageCache.Init().ConfigureAwait(false);
			DoPlatformSpecificInit();
			await SetTelemetryUUId().ConfigureAwait(false);
			await SetMachineUid().ConfigureAwait(false);
			// Headers are set after the identifiers are loaded.
			OnDefaultHeadersUpdated();

			// Skipping legal checks marks the age check and all legal documents as done before
			// telemetry is started below.
			if (Config.SkipLegalChecksAndEnableTelemetry == true && Telemetry is TelemetryService)
			{
				TelemetryService telemetryInternal = Telemetry as TelemetryService;
				await telemetryInternal.SetAgeCheckStatus(true).ConfigureAwait(false);
				await telemetryInternal.SetAllLegalDocumentsViewedDone().ConfigureAwait(false);
			}

			if (Config.StandardTelemetryEnabled == true)
			{
				await Telemetry.Start().ConfigureAwait(false);
			}
		}

		internal string GetPlatform()
		{
			return Platform.GetPlatform();
		}

		internal async Task SetLoggedIn(string userId, string sessionToken, string refreshToken, TrustLevel trustLevel, string @namespace, FlowData flowData = null)
		{
			Log($"Account logged in.\nUserId: {userId}", LogLevel.L1_Debug, flowData);
			// The player is marked logged in before the session tokens are stored.
			await StateCache.Player.SetLoggedIn(userId).ConfigureAwait(false);

			await StateCache.Session.SetSession(sessionToken, refreshToken, trustLevel, @namespace).ConfigureAwait(false);
		}

		internal async Task ClearLoginSession(bool hardClear = false)
		{
			await StateCache.Player.SetLoggedOut(hardClear).ConfigureAwait(false);
			// A soft clear only logs the player out and keeps the stored session tokens. A hard
			// clear also removes the session.
			if (hardClear)
			{
				await StateCache.Session.ClearSession().ConfigureAwait(false);
			}
		}

		internal async Task SetTelemetryData(string pseudonymizedId, string idType)
		{
			// Kept in memory and persisted through the state cache.
			PseudonymizedId = pseudonymizedId;
			TelemetryUserIdType = idType;
			await StateCache.Player.SetPseudonymizedUserId(pseudonymizedId, idType).ConfigureAwait(false);
		}

		private HTTP CreateHttpClient()
		{
			return new HTTPDotNet(Logger);
		}
		
		private IAchievementsService ConstructAchievementsService()
		{
			AchievementsMetadataCache achievementsMetadataCache = new AchievementsMetadataCache(FileIO, Logger);
			AchievementsImageCache achievementsImageCache = new AchievementsImageCache(FileIO, Logger);
			return new AchievementsService(this, achievementsMetadataCache, achievementsImageCache);
		}

		private async Task OnConfigUpdated(Config cfg)
		{
			// Headers are rebuilt from the merged Config, not only from cfg.
			if (cfg.DefaultHeaders != null)
			{
				OnDefaultHeadersUpdated();
			}

			if (cfg.DiskIOHandler != null)
			{
				OnDiskIOUpdated();
			}

			// A new level replaces the logger with a fresh Logger, even if the config supplied a
			// custom one.
			if (cfg.LogLevel.HasValue)
			{
				Logger = new Logger(cfg.LogLevel);
			}

			await PathFactory.Configure(cfg).ConfigureAwait(false);
		}

		private void OnDiskIOUpdated()
		{
			if (Config.DiskIOHandler != null)
			{
				FileIO.DiskIO = Config.DiskIOHandler;
			}
		}

		private void OnDefaultHeadersUpdated()
		{
			// Cleared first so headers dropped from the config do not linger; the error-version
			// and PRILALIO headers are added after the custom ones.
			HTTP.ClearDefaultHeaders();
			if (Config.DefaultHeaders != null)
			{
				foreach (KeyValuePair<string, string> header in Config.DefaultHeaders)
				{
					HTTP.AddDefaultHeader(header.Key, header.Value);
				}
			}

			HTTP.AddDefaultHeader("X-PRILALIO-Error-Version", "v2");
			// Adds the SDK's own headers from namespace, game version, SDK version and platform.
			HTTP.SetPRILALIOHeaders(Namespace, _config.GameVersion, SDKVersion.GetVersion(), Platform.GetPlatform());
		}

		private async Task<bool> SetMachineUid()
		{
			// Runs on the captured context because it reads a UnityEngine API.
			return await MainThreadSynchronizationContext.OnMainThread(() => Task.FromResult(InnerSetMachineUid())).ConfigureAwait(false);
		}

		private bool InnerSetMachineUid()
		{
			MachineUId = UnityEngine.SystemInfo.deviceUniqueIdentifier;
			return true;
		}

		/// <summary>
		/// Reuses the identifier stored in the session id file when it can be read; otherwise it
		/// generates one and saves it, so the value lasts across sessions.
		/// </summary>
		private async Task SetTelemetryUUId()
		{
			var op = await FileIO.ReadText(Internal.Enums.FilePath.SessionId).ConfigureAwait(false);

			// Keep old session id
			if (op.Status.Success && op.Result != null)
			{
				MachineGeneratedUId = op.Result;
			}
			else
			{
				// Generate new uid
				MachineGeneratedUId = GenerateUUId();

				// And save it
				await FileIO.Write(Internal.Enums.FilePath.SessionId, MachineGeneratedUId).ConfigureAwait(false);
			}
		}

		private async Task SetCacheUUId()
		{
			// Run on the captured context. The cache id is generated once and stored in player
			// data, so later sessions reuse it.
			await MainThreadSynchronizationContext.OnMainThread(async () =>
			{
				PlayerData playerData = await StateCache.GetPlayerData();
				CacheUUId = playerData.CacheUUId;

				if (string.IsNullOrEmpty(CacheUUId))
				{
					CacheUUId = GenerateUUId();
					await StateCache.Player.SetCacheUUId(CacheUUId);
				}
			}).ConfigureAwait(false);
		}

		private async Task WriteSDKInfoFile()
		{
			// Writes "version|revision|build time" as UTF-8 to the path factory's location for
			// this file name.
			string path = PathFactory.GetPath(SdkVersionTextFileName);

			StringBuilder sb = new StringBuilder(64);
			sb.Append(SDKVersion.GetVersion());
			sb.Append("|");
			sb.Append(SDKVersion.GetRevisionVersion());
			sb.Append("|");
			sb.Append(SDKVersion.GetBuildTime());

			MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(sb.ToString()));
			await FileIO.Write(path, stream).ConfigureAwait(false);
		}

		private string GenerateUUId()
		{
			// The 16 GUID bytes as uppercase hex with the dashes removed, giving 32 characters.
			// The byte order follows ToByteArray, not Guid.ToString.
			return BitConverter.ToString(Guid.NewGuid().ToByteArray()).Replace("-", string.Empty);
		}

		internal async Task CleanUpSyncedState()
		{
			// Passes true to the mods cache cleanup, then removes cloud saves from disk; both
			// steps cast to the concrete services.
			await (Mods as ModsService).ModsCache.CleanUpSyncedModState(true).ConfigureAwait(false);
			await ((DataStorage.CloudSave as CloudSaveService).CleanUpCloudSavesFromDisk()).ConfigureAwait(false);
		}

		private void DoPlatformSpecificInit()
		{
		}

		[Preserve]
		public static string[] GetMiscUtilStrings()
		{
			return new string[]
			{
				"C# SDK Devs old and new:",
				"Alex Sample",
				"Jordan Example",
				"Robin Placeholder",
				"Casey Demo"
			};
		}
	}
}
