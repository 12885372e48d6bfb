/*
 * Loads nation configurations from a built-in XML text asset and from one XML file per custom
 * nation into a dictionary keyed by lower-cased config ID. It then hands out filtered, name-sorted
 * or randomly picked entries from that dictionary. Custom nations are written to numbered files in
 * the custom nation folder, and any file is found later by re-reading every XML there and matching
 * its ConfigID; that match drives update and delete. Startup bonus names, display names and
 * tooltips live in three parallel static lists, rebuilt from a second XML plus the string table.
 * Awake sets the static Instance, and SafeSetup does the first load.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Globalization;
using Ceras;

namespace ElveNo
{
	public class APlayerConfigManager : MonoBehaviour
	{
		public static APlayerConfigManager Instance;

		public void Awake()
		{
			// Each Awake overwrites the static handle, so the most recently awakened component is
			// the one other code reaches through Instance.
			Instance = this;
		}

		// call this to safely try to setup, to avoid calling setup multiple times
		// or before the StringTable has even loaded.
		public void SafeSetup()
		{
			//don't call setup more than once
			if (ConfigStateDict.Keys.Count > 0)
				return;

			// Any entry in the dictionary makes later SafeSetup calls return early. That early
			// return also keeps the OnRefresh handler below from being subscribed twice.
			LoadConfigs();

			LoadStartingBonuses();

			// Only bonus display names and tooltips are re-read on a refresh. The "$$...$$" nation
			// names resolved in LoadConfigs stay as they were first localized.
			if (AStringTable.Instance != null)
				AStringTable.Instance.OnRefresh += LoadStartingBonuses;
		}

		//Set up the possible player choices from the loaded pretext config.
		public void LoadConfigs()
		{
			XmlSerializer serializer = new XmlSerializer(typeof(List<APlayerSetupState>));
			List<APlayerSetupState> loadedConfigs;
			using (Stream r = AGame.GenerateStreamFromString(ConfigXML.text))
			{
				// The built-in list is parsed before the custom files are appended. On a duplicate
				// ID the built-in entry is therefore kept and the custom one is skipped.
				loadedConfigs = serializer.Deserialize(r) as List<APlayerSetupState>;
			}

			// We now have all the game-provided nation configs in loadedConfigs.
			// Now find the custom nations.

			string customNationPath = AApplicationState.Instance.GetCustomNationPath();
			// Without the folder, only the built-in configs are loaded.
			if (Directory.Exists (customNationPath)) 
			{
				string[] customNations = Directory.GetFiles (customNationPath);
				XmlSerializer nationSerializer = new XmlSerializer(typeof(APlayerSetupState));
				foreach (string custNation in customNations) 
				{
					// EndsWith here is case-sensitive, so a file ending in ".XML" is not loaded.
					if (custNation.EndsWith (".xml")) 
					{
						FileStream fs = File.OpenRead (custNation);
						if (fs == null) 
						{
							ALogger.LogWarningFormat ("Error loading custom nation info from {0}", custNation);
						} 
						else 
						{
							// No need to validate; Custom Nations were validated when they were created.
							APlayerSetupState tempState = null;
							// A file that fails to parse is logged and left out, and the finally
							// block closes its stream whether or not parsing succeeded.
							try
							{
								tempState = nationSerializer.Deserialize (fs) as APlayerSetupState;
							}
							catch (Exception)
							{
								ALogger.LogWarningFormat ("Error loading custom nation info from {0}", custNation);
							}
							finally
							{
								fs.Close ();
							}
							if (tempState != null)
							{
								// This flag is what GetCustomNations collects on and what
								// allowCustomConfigs=false filters out.
								tempState.IsCustomNation = true;
								loadedConfigs.Add (tempState);
							}
						}
					}
				}
			}

			// Clearing makes a second call rebuild the dictionary from scratch rather than add to
			// it.
			ConfigStateDict.Clear();
			for (int index = 0; index < loadedConfigs.Count; index++)
			{
				// Keys are lower-cased with the invariant culture, so IDs "ABC" and "abc" collide
				// and the later one is skipped with a warning.
				string configKey = loadedConfigs[index].ConfigID.ToLower(CultureInfo.InvariantCulture);
				if (ConfigStateDict.ContainsKey(configKey))
				{
					ALogger.LogWarning("Duplicate config ID " + configKey + " encountered, skipping");
					continue;
				}

				// if nation name is in double-dollars formatting, attempt to get from string table
				// this is to accommodate translation of things like the "Revolutionary" nation names
				// without having to duplicate the raw config-XML somehow.
				string nationName = loadedConfigs[index].NationName;
				// The length test needs at least three characters between the markers. For
				// example, "$$abc$$" (length 7) is looked up, while "$$ab$$" (length 6) is kept as
				// written.
				if (nationName.Length > 6 &&
					nationName.Substring(0, 2) == "$$" &&
					nationName.Substring(nationName.Length - 2, 2) == "$$" )
				{
					loadedConfigs[index].NationName = AGame.GetLocString(nationName);
				}

				ConfigStateDict.Add(configKey, loadedConfigs[index]);
			}
		}

		/// <summary>
		/// Fills the caller's list in place after clearing it, in dictionary enumeration order. The
		/// added objects are the stored instances, so changing one changes the dictionary's entry.
		/// </summary>
		public void GetCustomNations(List<APlayerSetupState> customNations)
		{
			if (customNations == null) {
				ALogger.LogWarning ("Null custom nations list for getting custom nations.");
				return;
			}

			customNations.Clear ();
			foreach (APlayerSetupState state in ConfigStateDict.Values) 
			{
				if (state.IsCustomNation)
					customNations.Add (state);
			}
		}

		public bool AddConfig(string nationName, APlayerSetupState setupState)
		{
			string configKey = setupState.ConfigID.ToLower(CultureInfo.InvariantCulture);
			// The key is lower-cased as LoadConfigs does, and Add throws if the
			// ID is already present.
			ConfigStateDict.Add(configKey, setupState);

			// Save the new nation to file.
			string customNationPath = AApplicationState.Instance.GetCustomNationPath();
			if (!Directory.Exists(customNationPath))
			{
				Directory.CreateDirectory(customNationPath);
			}
				
			// Finds the first unused slot from CustomNation_000.xml to CustomNation_999.xml. For
			// example, if 000 and 001 exist, the loop stops at 2 and writes CustomNation_002.xml.
			int numCustomNations = 0;
			const int cMaxNumNations = 1000;
			string filename = string.Format("{0}/CustomNation_{1}.xml", customNationPath, numCustomNations.ToString("000"));
			while (numCustomNations < cMaxNumNations &&
				File.Exists (filename)) 
			{
				++numCustomNations;
				filename = string.Format("{0}/CustomNation_{1}.xml", customNationPath, numCustomNations.ToString("000"));
			}

			// When all 1000 names exist the counter ends at 1000, which fails this test, and no
			// file is written.
			if (numCustomNations > cMaxNumNations - 1) 
			{
				ALogger.LogWarning ("You have " + (cMaxNumNations - 1) + " custom nations. Cannot make more");
				return false;
			}

			XmlSerializer nationSerializer = new XmlSerializer(typeof(APlayerSetupState));
			// The chosen name does not exist yet, so the writer creates a new file.
			StreamWriter writer = new StreamWriter(filename);
			nationSerializer.Serialize (writer, setupState);
			writer.Close ();
			return true;
		}

		/// <summary>
		/// Returns the full path of the first *.xml whose stored ConfigID equals the given one with
		/// case-sensitive ==. It returns "" when the folder is missing or nothing matches, and
		/// unreadable files are logged and passed over.
		/// </summary>
		public string FindCorrespondingCustomNationFile(APlayerSetupState customNationToFind)
		{
			string customNationPath = AApplicationState.Instance.GetCustomNationPath();
			if (Directory.Exists (customNationPath))
			{
				// Search for any *.xml that has a matching config ID.
				string[] customNations = Directory.GetFiles(customNationPath, "*.xml");
				XmlSerializer nationSerializer = new XmlSerializer(typeof(APlayerSetupState));
				foreach (string custNation in customNations)
				{
					FileStream fs = File.OpenRead(custNation);
					if (fs == null)
					{
						ALogger.LogWarningFormat("Error loading custom nation info from {0}", custNation);
					}
					else
					{
						APlayerSetupState tempState = null;
						try
						{
							tempState = nationSerializer.Deserialize(fs) as APlayerSetupState;
						}
						catch (Exception)
						{
							ALogger.LogWarningFormat("Error loading custom nation info from {0}", custNation);
						}
						finally
						{
							fs.Close();
						}
						if (tempState != null && tempState.ConfigID == customNationToFind.ConfigID) 
						{
							return custNation;
						}						
					}
				}
			}

			return "";
		}

		/// <summary>
		/// Only the file on disk is rewritten here; the dictionary entry is not replaced. Write
		/// errors are logged at suppressed level rather than thrown.
		/// </summary>
		public void UpdateCustomNationFile(APlayerSetupState customNationToSave)
		{
			// Find the file corresponding to this custom nation.
			string filename = FindCorrespondingCustomNationFile(customNationToSave);

			// Update it.
			if (!string.IsNullOrEmpty(filename))
			{
				try
				{
					XmlSerializer nationSerializer = new XmlSerializer(typeof(APlayerSetupState));
					StreamWriter writer = new StreamWriter(filename);
					nationSerializer.Serialize(writer, customNationToSave);
					writer.Close();
				}
				catch (Exception e)
				{
					ALogger.LogWarning(LogType.LT_SUPPRESSED, "Error while trying to re-save Custom Nation file for " + customNationToSave.ConfigID + " at " + filename);
					ALogger.LogWarning(LogType.LT_SUPPRESSED, e.ToString());
				}
			}
			else
			{
				ALogger.LogWarning("Unable to find Custom Nation XML file for " + customNationToSave.ConfigID);
			}
		}

		/// <summary>
		/// The dictionary entry is removed only after File.Delete succeeds. If the delete throws,
		/// the entry stays and false is returned.
		/// </summary>
		public bool DeleteCustomNationConfig(APlayerSetupState customNationConfigToDelete)
		{
			bool successfullyDeleted = false;

			// Find the file corresponding to this custom nation.
			string filename = FindCorrespondingCustomNationFile(customNationConfigToDelete);

			// Delete it.
			if (!string.IsNullOrEmpty(filename))
			{
				try
				{
					File.Delete(filename);
					// Removal lower-cases the ID to match the dictionary key.
					ConfigStateDict.Remove(customNationConfigToDelete.ConfigID.ToLower(CultureInfo.InvariantCulture));
					successfullyDeleted = true;
				}
				catch (Exception e)
				{
					ALogger.LogWarning(LogType.LT_SUPPRESSED, "Error while trying to delete Custom Nation file for " + customNationConfigToDelete.ConfigID + " at " + filename);
					ALogger.LogWarning(LogType.LT_SUPPRESSED, e.ToString());
				}
			}
			else
			{
				ALogger.LogWarning("Unable to find Custom Nation XML file for " + customNationConfigToDelete.ConfigID);
			}

			return successfullyDeleted;
		}

		/// <summary>
		/// Returns "" when no unused config remains, and callers such as ProcessRandomSettings then
		/// leave their choice unchanged.
		/// </summary>
		public string PickRandomConfig(List<string> usedConfigs, bool allowCustomConfigs=true)
		{
			List<string> possibleConfigIDs = GetPossibleConfigIDs(usedConfigs, false, allowCustomConfigs);

			if (possibleConfigIDs.Count == 0)
				return "";

			// Index 0 is skipped by design, assuming the "random" entry sits there; Range with
			// ints excludes the upper bound, so with 5 IDs the pick is 1 to 4. A single ID is
			// returned as is.
			int randomNationIndex = possibleConfigIDs.Count > cRandomNationIndex + 1 ? UnityEngine.Random.Range(cRandomNationIndex + 1, possibleConfigIDs.Count) : 0;
			return possibleConfigIDs[randomNationIndex];
		}

		public APlayerSetupState GetSetupState(string rawConfigName)
		{
			// Lower-casing matches the key form built in LoadConfigs, so "ABC" finds the entry
			// stored under "abc". The returned object is the stored instance.
			string configName = rawConfigName.ToLower(CultureInfo.InvariantCulture);
			if (ConfigStateDict.ContainsKey(configName))
			{
				return ConfigStateDict[configName];
			}

			return null;
		}

		/// <summary>
		/// No lower-casing is applied here, unlike GetSetupState, so a mixed-case ID such as "ABC"
		/// is not found even when "abc" is stored.
		/// </summary>
		public bool DoesNationExist(string configID)
		{
			if (ConfigStateDict.ContainsKey(configID)) 
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the first key matching either random keyword, in its lower-cased dictionary
		/// form, or null when neither is loaded.
		/// </summary>
		public string GetTheRandomNationConfigID()
		{
			foreach (string configKey in ConfigStateDict.Keys)
			{
				if (IsTheRandomSetting(configKey))
					return configKey;
			}

			return null;
		}

		/// <summary>
		/// Entries in usedConfigs must be dictionary keys (lower-case); unknown ones are logged and
		/// ignored. A candidate counts as used if its ID or its flag equals a used entry's,
		/// ignoring case, so two nations sharing a flag exclude each other.
		/// </summary>
		public bool IsNationOrFlagAlreadyUsed(List<string> usedConfigs, APlayerSetupState potentialConfig)
		{
			foreach (string used in usedConfigs)
			{
				if (!ConfigStateDict.ContainsKey(used))
				{
					ALogger.LogWarning(LogType.LT_SUPPRESSED, "PlayerConfigManager's dictionary of configs no longer contains " + used);
					continue;
				}

				APlayerSetupState usedConfig = ConfigStateDict[used];
				if (potentialConfig.ConfigID.Equals(usedConfig.ConfigID, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
				if (potentialConfig.Flag.Equals(usedConfig.Flag, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Gets list of possible config IDs that haven't already been used.
		/// </summary>
		/// <returns>The possible config keys.</returns>
		/// <param name="usedConfigs">Used configs.</param>
		/// <param name="sortByName">if set to <c>true</c> sort by name.</param>
		public List<string> GetPossibleConfigIDs(List<string> usedConfigs, bool sortByName, bool allowCustomConfigs=true)
		{
			// Without sorting, the result follows dictionary enumeration order. A null usedConfigs
			// skips the used-filter entirely.
			List<string> possibleConfigIDs = new List<string>();
			foreach (var playerConfig in ConfigStateDict) {
				APlayerSetupState setupState = ConfigStateDict[playerConfig.Key];
				if (setupState.IsCustomNation && !allowCustomConfigs)
					continue;
				
				if (usedConfigs != null && IsNationOrFlagAlreadyUsed(usedConfigs, setupState))
					continue;
				
				possibleConfigIDs.Add(playerConfig.Key);
			}

			// if there are no valid entries left, due to the filtering above & script prior, add the "random" option
			if (usedConfigs!=null && possibleConfigIDs.Count == 0)
			{
				ALogger.LogWarning(string.Format("No valid nation configs left after removing {0} used configs!",usedConfigs.Count));
				// The fallback returns a single entry, the first used ID, so a caller drawing from
				// this list gets that ID back again. With usedConfigs null the list can come back
				// empty.
				possibleConfigIDs.Add(usedConfigs[0]);
			}
			
			if (sortByName)
			{
				// The random entry is sorted first and every other entry is ordered by NationName
				// using culture-sensitive CompareTo.
				possibleConfigIDs.Sort((a, b) =>
				{
					APlayerSetupState aConfig = ConfigStateDict[a];
					APlayerSetupState bConfig = ConfigStateDict[b];

					if (IsTheRandomSetting(aConfig.ConfigID))
						return -1;
					if (IsTheRandomSetting(bConfig.ConfigID))
						return 1;

					return aConfig.NationName.CompareTo(bConfig.NationName);
				});
			}

			//finished -- return
			return possibleConfigIDs;

		}

		public List<APlayerSetupState> GetPossibleNationSetups(List<string> usedConfigIDs, bool sortByName, bool allowCustomConfigs=true)
		{
			// Resolves each surviving key back to its stored setup object, keeping the same order,
			// sorted or not.
			List<string> possibleConfigIDs = GetPossibleConfigIDs(usedConfigIDs, sortByName, allowCustomConfigs);

			List<APlayerSetupState> possibleNationSetups = new List<APlayerSetupState>();
			foreach (string configKey in possibleConfigIDs)
			{
				possibleNationSetups.Add(ConfigStateDict[configKey]);
			}

			return possibleNationSetups;
		}

		public List<string> GetPossibleNationNames(List<string> usedConfigs, bool sortByName, bool allowCustomConfigs=true)
		{
			// Yields display names from the stored NationName, which holds the "$$"-resolved text
			// but not the "NationName-" string table override.
			List<string> possibleConfigIDs = GetPossibleConfigIDs(usedConfigs, sortByName, allowCustomConfigs);

			List<string> possibleNationNames = new List<string>();

			foreach (string configKey in possibleConfigIDs)
			{
				possibleNationNames.Add(ConfigStateDict[configKey].NationName);
			}

			return possibleNationNames;
		}

		public List<string> GetPossibleCityNamesCollection(List<string> usedConfigs, bool sortByName)
		{
			// Custom nations are always excluded here, and the random keyword is skipped below
			// because it has no name collection.
			List<string> possibleConfigIDs = GetPossibleConfigIDs(usedConfigs, sortByName, false);

			List<string> possibleCityNamesCollection = new List<string>();
			foreach (string configKey in possibleConfigIDs)
			{
				//no city name corresponding to random "keyword"
				if (IsTheRandomSetting(configKey))
					continue;

				possibleCityNamesCollection.Add(ConfigStateDict[configKey].CityNameCollection);
			}

			return possibleCityNamesCollection;
		}
        public List<string> GetPossibleTownNamesCollection(List<string> usedConfigs, bool sortByName)
        {
            // Same filtering as the city version: built-in nations only, without the random
            // keyword.
            List<string> possibleConfigIDs = GetPossibleConfigIDs(usedConfigs, sortByName, false);

            List<string> possibleTownNamesCollection = new List<string>();
            foreach (string configKey in possibleConfigIDs)
            {
                //no city name corresponding to random "keyword"
                if (IsTheRandomSetting(configKey))
                    continue;

                possibleTownNamesCollection.Add(ConfigStateDict[configKey].TownNameCollection);
            }

            return possibleTownNamesCollection;
        }
        public List<string> GetPossibleFlags(List<string> usedConfigs, bool sortByName)
		{
			// Uses the default allowCustomConfigs of true, so custom nations' flags are included.
			List<string> possibleConfigIDs = GetPossibleConfigIDs(usedConfigs, sortByName);

			List<string> possibleFlags = new List<string>();

			foreach (string configKey in possibleConfigIDs)
			{
				possibleFlags.Add(ConfigStateDict[configKey].Flag);
			}

			return possibleFlags;
		}

		//Reads through the starting bonus XML and reads out
		//1) the bonus name
		//2) the display name (from the string table)
		//3) the tooltip (from the string table)
		public void LoadStartingBonuses ()
		{
			// Clearing first lets the string table refresh call this repeatedly without
			// duplicating entries. Index i in all three lists refers to the same bonus.
			StartupBonusNames.Clear ();
			StartupBonusDisplayNames.Clear ();
			StartupBonusTooltips.Clear ();

			LoadPossibleStartupBonuses(StartingBonusesXML, StartupBonusNames, StartupBonusDisplayNames, StartupBonusTooltips);
		}

		protected void LoadPossibleStartupBonuses(TextAsset startingBonusXML, List<string> startupBonusNames, List<string> startupBonusDisplayNames, List<string> startupBonusTooltips)
		{
			#region error checking
			// If any target list is null, nothing is loaded and the lists stay as they were.
			if (
					startupBonusNames == null ||
					startupBonusDisplayNames == null ||
					startupBonusTooltips == null
				)
			{
				ALogger.LogWarning("PlayerConfigManager: Missing Startup Bonus List.");
				return; 

			}

            #endregion

			XmlSerializer serializer = new XmlSerializer(typeof(AStartupBonusWrapper));
			AStartupBonusWrapper readInData;
			using (Stream r = AGame.GenerateStreamFromString(startingBonusXML.text))
			{
				readInData = serializer.Deserialize(r) as AStartupBonusWrapper;
			}

			for (int i = 0; i < readInData.StartupBonusNames.Count; i++)
			{

				string bonusName = (readInData.StartupBonusNames [i]);
				// Both strings are looked up by suffixing the bonus name; for example, bonus "X"
				// reads "X-DisplayName" and "X-Tooltip".
				string displayName = AStringTable.Instance.GetString(bonusName + "-DisplayName");
				string tooltip = AStringTable.Instance.GetString(bonusName + "-Tooltip");

				startupBonusNames.Add (bonusName);
				startupBonusDisplayNames.Add (displayName);
				startupBonusTooltips.Add (tooltip);
			}
		}

		//returns -1 if not found
		public int FindIndexOfStartingBonusByName (string bonusName)
		{
			if (!string.IsNullOrEmpty (bonusName)) 
			{
				for (int i = 0; i < StartupBonusNames.Count; i++) {
					if (StartupBonusNames [i].Equals (bonusName))
						return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Returns false and leaves setupState untouched when the name is unknown. Otherwise it
		/// copies the stored config and blanks the player name.
		/// </summary>
		public bool SetupFromPlayerConfig(APlayerSetupState setupState, string rawConfigName)
		{
			APlayerSetupState source = GetSetupState(rawConfigName);
			if (source == null)
			{
				ALogger.LogWarning("Could not find player config " + rawConfigName + "!");
				return false;
			}

			setupState.CopyFrom(source);
			setupState.PlayerName = "";
			return true;
		}

		/// <summary>
		/// Matches either the nation keyword or the starting bonus keyword, ignoring case; null or
		/// empty input is never random.
		/// </summary>
		public bool IsTheRandomSetting(string entryName)
		{
			if (!string.IsNullOrEmpty (entryName)) 
			{
				if (entryName.Equals (cRandomSettingKeyword, StringComparison.OrdinalIgnoreCase))
					return true;

				if (entryName.Equals(cRandomStartingBonus, StringComparison.OrdinalIgnoreCase))
					return true;
			}

			return false;
		}

		/// <summary>
		/// Process random settings
		/// </summary>
		/// <param name="usedNationConfigs">Used configs.</param>
		public void ProcessRandomSettings(APlayerConfigEntry playerConfig, List<string> usedNationConfigs, bool allowCustomConfigs)
		{
			if (playerConfig == null) 
			{
				ALogger.LogWarning ("Unable to process random settings on null Player Config");
				return;
			}

			//this only triggers if the random starting bonus setting is enabled in this PlayerConfig
			if (IsTheRandomSetting(playerConfig.BonusName))
			{
				// Range with ints excludes its upper bound, so with the index at 0 and five
				// bonuses the pick is 1 to 4 and slot 0 is never chosen.
				int randomStartingBonusIndex = UnityEngine.Random.Range(cRandomStartingBonusIndex + 1, APlayerConfigManager.StartupBonusNames.Count);
				playerConfig.BonusName = APlayerConfigManager.StartupBonusNames[randomStartingBonusIndex];
			}

			if (IsTheRandomSetting(playerConfig.ConfigID))
			{
				string randomConfigKey = PickRandomConfig(usedNationConfigs, allowCustomConfigs);
				if (!string.IsNullOrEmpty(randomConfigKey))
				{
					playerConfig.ConfigID = randomConfigKey;
					// Appending the chosen ID keeps later PickRandomConfig calls with this same
					// list from picking this nation or its flag again.
					usedNationConfigs.Add(playerConfig.ConfigID);
				}
			}
		}

		/// <summary>
		/// Returns a localized strings a Nation's name
		/// </summary>
		/// <param name="config"></param>
		/// <returns></returns>
		public static string GetLocalizedNationName(APlayerSetupState config)
		{
			if (config == null)
			{
				ALogger.LogWarning("Null APlayerSetupState requesting localized Nation Name");
				return "";
			}

			// The prefix is used only for splinter nations and gets a trailing space if it lacks
			// one; for example, prefix "P" and name "N" give "P N".
			string splinterPrefix = config.IsSplinterNation ? AStringTable.Instance.GetString("Game-Misc-RevolutionaryNationNamePrefix") : "";
			if (!string.IsNullOrEmpty(splinterPrefix) && !splinterPrefix.EndsWith(" "))
				splinterPrefix += " ";

			string nationName = splinterPrefix + config.NationName;
			if (AStringTable.Instance != null)
			{
				string nationKey = "NationName-" + config.ConfigID;
				// A "NationName-<ConfigID>" string, when present, replaces the config's own
				// NationName, and the splinter prefix is kept in front of it.
				if (AStringTable.Instance.CheckGetString(nationKey, out string localizedNationName))
				{
					nationName = splinterPrefix + localizedNationName;
				}
			}

			return nationName;
		}

		public static string GetLocalizedNationNameFromConfigID(string configID)
		{
			if (string.IsNullOrEmpty(configID))
			{
				ALogger.LogWarning("Null APlayerSetupState requesting localized Nation Name");
				return "";
			}

			// Without a string table entry, the raw config ID itself is returned as the name.
			string nationName = configID;
			if (AStringTable.Instance != null)
			{
				string nationKey = "NationName-" + configID;
				if (AStringTable.Instance.CheckGetString(nationKey, out string localizedNationName))
				{
					nationName = localizedNationName;
				}
			}

			return nationName;
		}

		//determines num available before random option kicks in
		[SerializeField] 
		public static int cRandomStartingBonusIndex = 0;
		/// <summary>
		/// PickRandomConfig starts its random draw one past this index.
		/// </summary>
		[SerializeField]
		public static int cRandomNationIndex = 0;
		[SerializeField]
		public static string cRandomSettingKeyword = "random";
		/// <summary>
		/// IsTheRandomSetting treats this bonus name as random alongside cRandomSettingKeyword.
		/// </summary>
		public static string cRandomStartingBonus = "TECHAGE1-STARTUPBONUS-RANDOM";

		// set in Unity
		public TextAsset ConfigXML;
		public TextAsset StartingBonusesXML;

		/// <summary>
		/// Keyed by invariant lower-cased ConfigID; the values are the objects handed out by the
		/// getters, not copies.
		/// </summary>
		protected Dictionary<string, APlayerSetupState> ConfigStateDict = new Dictionary<string, APlayerSetupState>();

		//Bonuses were already set up to read out in APlayerConfigManager.
		//But theoretically we could make a settings option that lets us 
		//constrain a player pool to only have certain starting bonuses
		public static List<string> StartupBonusNames = new List<string> ();
		/// <summary>
		/// Parallel to StartupBonusNames: same length and the same index for the same bonus after
		/// LoadStartingBonuses.
		/// </summary>
		public static List<string> StartupBonusDisplayNames = new List<string> ();
		public static List<string> StartupBonusTooltips = new List<string> ();

	}
}
