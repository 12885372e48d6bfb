/*
 * Resolves every folder and file location the SDK uses from one base folder plus separate roots
 * for features. Configure may run before or after the first path request: it overwrites the base
 * directly, while the lazy fallback in Root only fills the base while it is still empty. Every mod
 * location goes through GetModsRootPath, so one configured mods root moves the per-type, metadata,
 * journal and staging folders together.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using PRILALIO.SDK.Contracts.Configuration;
using PRILALIO.SDK.Contracts.Service.Mods.Enums;

namespace PRILALIO.SDK.Internal.Util
{
	/// <summary>
	/// Builds every absolute path the SDK writes to. The root is Config.DiskIORoot, or a
	/// "PRILALIO/&lt;namespace&gt;" folder under the user's local application data; cloud saves,
	/// achievements and mods may each have their own root from the config.
	/// </summary>
	internal class PathFactory : IPathFactory
	{
		private readonly Context _context;
		/// <summary>
		/// Empty until Configure sets it or Root first resolves it; after that Root reuses it and
		/// never reads the context config again.
		/// </summary>
		private string _root;
		private string _cloudSavesRoot;
		private string _achievementsRoot;
		private string _modsRoot;

		public PathFactory(Context context)
		{
			_context = context;
		}

		/// <summary>
		/// Takes the non-null path settings of config; a partial config (as UpdateConfig passes)
		/// leaves the other roots as they were.
		/// </summary>
		public Task Configure(Config config)
		{
			if (config != null)
			{
				// Empty strings count as unset, so a config can never reset a root back to its
				// default.
				if (!string.IsNullOrEmpty(config.DiskIORoot))
				{
					_root = config.DiskIORoot;
				}

				if (!string.IsNullOrEmpty(config.CloudSaves?.RootPath))
				{
					_cloudSavesRoot = config.CloudSaves.RootPath;
				}

				if (!string.IsNullOrEmpty(config.Achievements?.RootPath))
				{
					_achievementsRoot = config.Achievements.RootPath;
				}

				if (!string.IsNullOrEmpty(config.Mods?.RootPath))
				{
					_modsRoot = config.Mods.RootPath;
				}
			}

			return Task.CompletedTask;
		}

		private string Root
		{
			get
			{
				// Fallback order is the context config's DiskIORoot, then the app-data folder. For
				// example, namespace "game1" gives <LocalAppData>/PRILALIO/game1, and an empty
				// namespace gives <LocalAppData>/PRILALIO/default.
				if (string.IsNullOrEmpty(_root))
				{
					string configured = _context?.Config?.DiskIORoot;
					_root = !string.IsNullOrEmpty(configured)
						? configured
						: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
							"PRILALIO", string.IsNullOrEmpty(_context?.Namespace) ? "default" : _context.Namespace);
				}

				return _root;
			}
		}

		private static string Combine(string root, string path)
		{
			// A null or empty path returns the base folder itself.
			if (string.IsNullOrEmpty(path))
			{
				return root;
			}

			// A rooted path ignores the base: Combine("/data", "/tmp/x") returns "/tmp/x".
			return Path.IsPathRooted(path) ? path : Path.Combine(root, path);
		}

		public string GetPath(string path)
		{
			return Combine(Root, path);
		}

		public string GetDefaultCachePath(string path = "")
		{
			return Combine(Path.Combine(Root, "cache"), path);
		}

		public string GetAchievementsPath(string path = "")
		{
			// A configured root is used as is, not joined under Root; Configure never stores an
			// empty string, so ?? covers the unset case.
			return Combine(_achievementsRoot ?? Path.Combine(Root, "achievements"), path);
		}

		public string GetCloudSavesPath(string path = "")
		{
			return Combine(_cloudSavesRoot ?? Path.Combine(Root, "cloudsaves"), path);
		}

		public string GetModsRootPath(string path = "")
		{
			return Combine(_modsRoot ?? Path.Combine(Root, "mods"), path);
		}

		public string GetModsPath(string path = "", LocalType type = LocalType.Subscribed)
		{
			// The enum name, lower-cased, is the folder: LocalType.Subscribed gives <mods
			// root>/subscribed/<path>.
			return Combine(GetModsRootPath(type.ToString().ToLowerInvariant()), path);
		}

		public string GetModsMetadataPath(string path = "", LocalType type = LocalType.Subscribed)
		{
			return Combine(GetModsRootPath(Path.Combine("metadata", type.ToString().ToLowerInvariant())), path);
		}

		public string GetModPlaysetsMetadataPath(string path = "")
		{
			return Combine(GetModsRootPath(Path.Combine("metadata", "playsets")), path);
		}

		public string GetJournalPath(string journalName)
		{
			// ".json" is appended to the name, and a null name yields a file called ".json".
			return GetModsRootPath(Path.Combine("journals", journalName + ".json"));
		}

		public string GetPatchDownloadStagingPath(string path = "")
		{
			return Combine(GetModsRootPath("staging"), path);
		}

		public string GetTempPath(string path = "")
		{
			return Combine(Path.Combine(Root, "temp"), path);
		}
	}
}
