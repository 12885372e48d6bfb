using System.IO;
using PRILALIO.SDK.Internal.Util;
using PRILALIO.SDK.Contracts.Logging;

namespace PRILALIO.SDK.Internal.Service.Mods.Helpers
{
	internal static class ModPath
	{
		/// <summary>
		/// Gets launcher v1 style mod folder name from mod id, can get folder for temporary mod.
		/// </summary>
		internal static string GetModFolderName(int modId, string version, bool tempFolder = false, ILogger logger = null)
		{
			// Ids of zero or below, and blank versions, return null, so callers must handle a null
			// folder name.
			if(modId <= 0 || string.IsNullOrWhiteSpace(version))
			{
				logger?.Log($"{nameof(GetModFolderName)} was called with invalid values modId={modId} version={version}!",
				            Contracts.Enums.LogLevel.L2_Warning,
				            null);

				return null;
			}

			// For example, modId 15 with version "1.2" gives "15_1.2", and "Temp_15_1.2" when
			// tempFolder is set.
			string path = $"{modId}{'_'}{version}";

			if(tempFolder)
			{
				path = $"{"Temp"}{'_'}{path}";
			}

			return path;
		}

		/// <summary>
		/// Gets playset mods journal name for specific playset id.
		/// </summary>
		internal static string GetPlaysetModsJournalName(string journalName, int playsetId)
		{
			// Prefixes the playset id, e.g. playset 7 with "mods.json" gives "7_mods.json".
			return $"{playsetId}_{journalName}";
		}

		/// <summary>
		/// Verifies if given mod resource (.mod, .thumbnail) is found on disk meta folder or root.
		/// </summary>
		internal static bool VerifyModResourceAbsolutePath(IFileIO fileIO, string modPath, string resourceFileName, out string absolutePath)
		{
			// The .metadata subfolder is checked first, so a copy there wins over one at the mod
			// root.
			string relativePathWithMetadataFolder = Path.Combine(modPath, ".metadata", resourceFileName);

			if(fileIO.PathExists(relativePathWithMetadataFolder))
			{
				absolutePath = relativePathWithMetadataFolder;

				return true;
			}

			string relativePathWithNoMetadataFolder = Path.Combine(modPath, resourceFileName);

			if(fileIO.PathExists(relativePathWithNoMetadataFolder))
			{
				absolutePath = relativePathWithNoMetadataFolder;

				return true;
			}

			// absolutePath is null when the resource exists in neither location.
			absolutePath = default;

			return false;
		}
	}
}
