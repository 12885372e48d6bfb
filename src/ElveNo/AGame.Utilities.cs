/*
 * Helpers for the game controller. It converts players, map locations and entities to string
 * target names and back, seeds the random generators, and counts players by AI difficulty, type
 * and faction. It also builds the resource key lists that decide resource sort priority. The
 * static part parses delimited text, loads icons with fallbacks, draws debug lines, tests camera
 * viewport positions and scores fuzzy name matches. GetTargetName and GetGameObjectFromTargetName
 * are a pair, so the prefixes one writes must be the ones the other reads. The Split overloads
 * that take a char share the static TempSplitChars array and overwrite its first slot before each
 * split.
 */
namespace ElveNo {
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Text;
	using UnityEngine;
	using UnityEngine.UI;

	/// <summary>
	/// Parent class that controls a whole game.
	/// </summary>
	public partial class AGame : MonoBehaviour {
		/// <summary>
		/// Compares the decimal text of playerID with each player's PlatformID and takes the first
		/// real player that matches. If no player matches, it logs a warning and changes nothing.
		/// </summary>
		public void SetOnlinePlayer(ulong playerID) {
			APlayer humanPlayer = null;
			string testPlatformID = playerID.ToString();
			foreach(APlayer p in Players) {
				if (p.IsReal() && testPlatformID.CompareTo(p.PlatformID) == 0) {
					humanPlayer = p;
					break;
				}
			}
			if (humanPlayer == null) {
				ALogger.LogWarning($"SetOnlinePlayer - could not find player to match user {playerID}!");
				return;
			}
			// Runs only after a match. The matched player becomes the current player, then its
			// number is passed to the network manager as the local player.
			AGame.Instance.SetCurrentPlayer(humanPlayer);
			ANetworkManager.Instance.SetLocalPlayer(humanPlayer.PlayerNum);
		}

		/// <summary>
		/// Components are checked in a fixed order: player, location, entity, then ToString. An
		/// object with both APlayer and ALocation is therefore named as a player. Example: a
		/// location at tile (3,7) gives cLocationNamePrefix followed by "3-7".
		/// </summary>
		public string GetTargetName(GameObject targetObj) {
			// Used to make UI-less commands and callbacks
			if (targetObj == null) {
				return AGame.cTargetNameNull;
			}
			APlayer targetPlr = targetObj.GetComponent<APlayer>();
			if (targetPlr != null) {
				return $"{AGame.cPlayerNamePrefix}{targetPlr.PlayerNum}";
			}
			ALocation locObj = targetObj.GetComponent<ALocation>();
			if (locObj != null) {
				ATileCoord c = locObj.TileCoord;
				return $"{AGame.cLocationNamePrefix}{c.X}-{c.Y}";
			}
			AEntity ent = targetObj.GetComponent<AEntity>();
			if (ent != null) {
				return ent.GetUniqueID();
			}
			return targetObj.ToString();
		}

		/// <summary>
		/// Reverses GetTargetName. Text with the location prefix goes through ATileCoord's string
		/// constructor. Text with the player prefix is parsed as a player number. Any other text,
		/// including the null-target name, is looked up as an entity ID, and the method returns
		/// null if nothing matches.
		/// </summary>
		public GameObject GetGameObjectFromTargetName(string targetText) {
			if (targetText.StartsWith(cLocationNamePrefix)) {
				string cStr = targetText.Remove(0, cLocationNamePrefix.Length);
				ATileCoord coord = new ATileCoord(cStr);
				return AMapController.Instance.GetLocation(coord).gameObject;
			}
			if (targetText.StartsWith(cPlayerNamePrefix)) {
				string playerID = targetText.Remove(0, cPlayerNamePrefix.Length);
				int playerIDVal = -1;
				int.TryParse(playerID, out playerIDVal);
				// A negative number, or a number GetPlayer cannot resolve, logs a warning and
				// returns null.
				if (playerIDVal < 0) {
					ALogger.LogWarning("Could not resolve target name " + targetText + " to valid player number!");
					return null;
				}
				APlayer plr = GetPlayer(playerIDVal);
				if (plr == null) {
					ALogger.LogWarning("Could not resolve target name " + targetText + " to valid player object!");
					return null;
				}
				return plr.gameObject;
			}
			AEntity ent = AGame.Instance.FindEntityByID(targetText);
			if (ent != null) {
				return ent.gameObject;
			}
			return null;
		}

		/// <summary>
		/// One seed goes to three places: the constants store, Unity's global Random and a new
		/// System.Random in GameRand. Both generators therefore restart from the same seed.
		/// GetRandomRangeInt and the off-screen helpers below draw from Unity's generator.
		/// </summary>
		public void SetSeed(int seedVal) {
			AGameConstants.Instance.SetSeed(seedVal);
			UnityEngine.Random.InitState(seedVal);
			this.GameRand = new System.Random(seedVal);
			ALogger.Log(LogType.LT_SUPPRESSED, $"*** GameRand set seed {seedVal}");

			AUIManager.Instance.RefreshWatermark();
		}

		public string GetPersonalityDisplayName(PlayerAIPersonality p, bool useFullText) {
			string suffix = "";
			if (useFullText) {
				suffix = "-Full";
			}
			// Example: with useFullText set, a personality whose enum name is X gives the key
			// "Game-Personality-X-Full". Without it the key is "Game-Personality-X".
			string key = $"Game-Personality-{p.ToString()}{suffix}";
			return AStringTable.Instance.GetString(key);
		}

		/// <summary>
		/// Returns the PlayerNum of the real, non-eliminated player with the greatest total
		/// strength, or -1 if there is none. The comparison is strict, so on a tie the earlier
		/// player in Players wins. A player counts only if its strength is above -1.
		/// </summary>
		public int GetHighestScorePlayer() {
			float highestScore = -1;
			int highestScorePlayerNum = -1;
			foreach(APlayer p in Players) {
				if (p.GetIsEliminated() || !p.IsReal()) {
					continue;
				}
				float strength = p.GetTotalStrength();
				if (strength > highestScore) {
					highestScore = strength;
					highestScorePlayerNum = p.PlayerNum;
				}
			}
			return highestScorePlayerNum;
		}

		public void OnPlayerEliminated(APlayer plr) {
			// hook for special map behavior
			AGameData gameData = this.GetComponent<AGameData>();
			// The eliminated-player counter goes up by one only while the tracking flag in the
			// game data reads as true.
			if (gameData.GetFloatValueAsBool(ACardEffect.cIsTrackingEliminatedPlayers)) {
				gameData.AdjustBaseValue(ACardEffect.cTrackEliminatedPlayersKey, 1.0f);
			}
		}

		public void WakeUpArmy(ATileCoord atCoord) {
			ALocation l = AMapController.Instance.GetLocation(atCoord);
			if (l == null) {
				ALogger.LogWarning($"Invalid coord {atCoord}");
				return;
			}
			// Takes the army representative across all unit layers. An empty tile returns quietly,
			// and an invalid coordinate logs a warning.
			AEntity army = l.GetArmyRep(cUnitLayerAll);
			if (army == null) {
				// nothing to wake up
				return;
			}
			AEntityCharacter c = army.GetComponent<AEntityCharacter>();
			c.ClearArmyGuardStatus();
		}

		public void AdjustDomainSelectionCount(string domainID, int deltaVal) {
			AGameData gameData = this.GetComponent<AGameData>();
			// The key is cDomainSelectionCount, a dash, then the domain ID.
			// GetDomainSelectionCount builds the same key, so the two must stay in step. A
			// negative deltaVal lowers the count.
			string domainSelectionCountKey = AGame.cDomainSelectionCount + "-" + domainID;
			gameData.AdjustBaseValue(domainSelectionCountKey, deltaVal);
		}

		public int GetDomainSelectionCount(string domainID) {
			AGameData gameData = this.GetComponent<AGameData>();
			string domainSelectionCountKey = AGame.cDomainSelectionCount + "-" + domainID;
			return gameData.GetFloatValueAsInt(domainSelectionCountKey);
		}

		public void SetIsCheating() {
			this.GameIsValidForTelemetry = false;
		}
		/// <summary>
		/// Only PT_AI players are scanned, and each must carry an APlayerAI component. Difficulties
		/// are compared as enum integers. With no AI players it returns false and foundLevel
		/// becomes (AIDifficultyLevel)(-1), so callers should check the return value before using
		/// foundLevel.
		/// </summary>
		public bool GetHighestPlayerDifficulty(out AIDifficultyLevel foundLevel) {
			bool anyAI = false;
			int highestLevelInt = -1;
			foreach(APlayer p in Players) {
				if (p.PlayerType != APlayerType.PT_AI) {
					continue;
				}
				int thisLevelInt = (int)p.GetComponent<APlayerAI>().GetDifficulty();
				anyAI = true;
				if (thisLevelInt > highestLevelInt) {
					highestLevelInt = thisLevelInt;
				}
			}
			foundLevel = (AIDifficultyLevel)highestLevelInt;
			return anyAI;
		}

		public AIDifficultyLevel GetDefaultPlayerDifficulty() {
			return AIDifficultyLevel.ADL_Standard;
		}

		/// <summary>
		/// Goods keys get 200. A key in TrackedResources gets 100 plus its index, and anything else
		/// gets 0. Example: coin is added first by SetupGameResourceKeys and gets 100, while
		/// knowledge is fifth and gets 104. The add order there therefore sets the sort order.
		/// </summary>
		public int GetResourceSortPriority(string resKey) {
			if (resKey.StartsWith(AGame.cGameDataGoodsPrefix)) {
				return 200;
			}
			for(int i = 0; i < TrackedResources.Count; ++i) {
				if ((TrackedResources[i].CompareTo(resKey) == 0)) {
					return (100 + i);
				}
			}
			return 0;
		}
		
		/// <summary>
		/// Appends to TrackedResources, ConstructionResources and RegionStatKeys without clearing
		/// them, so a second call would add duplicate entries.
		/// </summary>
		void SetupGameResourceKeys() {
			// add basic resource keys in order (0-99 sort values)
			TrackedResources.Add(APlayer.cResCoin);
			TrackedResources.Add(APlayer.cResImprovementPoints);
			TrackedResources.Add(APlayer.cResSpecialists);
			TrackedResources.Add(APlayer.cResArcana);
			TrackedResources.Add(APlayer.cResKnowledge);
			TrackedResources.Add(APlayer.cResCulture);
			TrackedResources.Add(APlayer.cResSpecialPowerCharge);

			// add domain/subdomain aggregate resources			
			TrackedResources.Add(AGame.cGameDataResourcePrefix + ADomainManager.cDomainGovernment);
			TrackedResources.Add(AGame.cGameDataResourcePrefix + ADomainManager.cDomainExploration);
			TrackedResources.Add(AGame.cGameDataResourcePrefix + ADomainManager.cDomainWarfare);
			TrackedResources.Add(AGame.cGameDataResourcePrefix + ADomainManager.cDomainArts);
			TrackedResources.Add(AGame.cGameDataResourcePrefix + ADomainManager.cDomainEngineering);
			TrackedResources.Add(AGame.cGameDataResourcePrefix + ADomainManager.cDomainDiplomacy);


			// This list also holds city production points and the engineering aggregate, which are
			// not in the tracked basics.
			ConstructionResources.Add(APlayer.cResImprovementPoints);
			ConstructionResources.Add(APlayer.cResSpecialists);
			ConstructionResources.Add(APlayer.cResArcana);
			ConstructionResources.Add(ACity.cProductionPoints);
			ConstructionResources.Add(AGame.cGameDataResourcePrefix + ADomainManager.cDomainEngineering);

			// Region stats add city food and expansion points to the player resources. They leave
			// out special power charge.
			RegionStatKeys.Add(APlayer.cResCoin);
			RegionStatKeys.Add(APlayer.cResKnowledge);
			RegionStatKeys.Add(APlayer.cResCulture);
			RegionStatKeys.Add(APlayer.cResImprovementPoints);
			RegionStatKeys.Add(APlayer.cResSpecialists);
			RegionStatKeys.Add(APlayer.cResArcana);
			RegionStatKeys.Add(ACity.cProductionPoints);
			RegionStatKeys.Add(ACity.cResCityFood);
			RegionStatKeys.Add(ACity.cExpansionPoints);
			RegionStatKeys.Add(AGame.cGameDataResourcePrefix + ADomainManager.cDomainGovernment);
			RegionStatKeys.Add(AGame.cGameDataResourcePrefix + ADomainManager.cDomainExploration);
			RegionStatKeys.Add(AGame.cGameDataResourcePrefix + ADomainManager.cDomainWarfare);
			RegionStatKeys.Add(AGame.cGameDataResourcePrefix + ADomainManager.cDomainArts);
			RegionStatKeys.Add(AGame.cGameDataResourcePrefix + ADomainManager.cDomainEngineering);
			RegionStatKeys.Add(AGame.cGameDataResourcePrefix + ADomainManager.cDomainDiplomacy);
		}

		/// <summary>
		/// Counts AI players by enum integer value. Example: with ADL_Standard and
		/// requireExactMatch false, players at Standard and every higher-valued level are counted.
		/// With true, only Standard counts.
		/// </summary>
		public int GetPlayerCountByAIDifficulty(AIDifficultyLevel difficultyToCheck, bool requireExactMatch) {
			int retval = 0;
			int targetDifficultyInt = (int)difficultyToCheck;
			foreach(APlayer p in Players) {
				if (p.PlayerType != APlayerType.PT_AI) {
					continue;
				}
				int playerDiffLevel = (int)p.GetComponent<APlayerAI>().GetDifficulty();
				if (requireExactMatch) {
					if (playerDiffLevel == targetDifficultyInt) {
						++retval;
					}
				} else {
					// at or above this difficulty level
					if (playerDiffLevel >= targetDifficultyInt) {
						++retval;
					}
				}
			}
			return retval;
		}

		/// <summary>
		/// Null entries are skipped. A player whose type is neither PT_AI nor PT_Human is counted
		/// in neither output.
		/// </summary>
		public void GetPlayerCountByType(out int humanPlayers, out int aiPlayers) {
			humanPlayers = 0;
			aiPlayers = 0;
			foreach(APlayer p in Players) {
				if (p == null) {
					continue;
				}
				if (p.PlayerType == APlayerType.PT_AI) {
					aiPlayers++;
				}
				if (p.PlayerType == APlayerType.PT_Human) {
					humanPlayers++;
				}
			}
		}

		/// <summary>
		/// Players with a null or empty faction are skipped, so an empty factionID matches no one.
		/// </summary>
		public int GetFactionPlayerCount(string factionID) {
			int retval = 0;
			foreach(APlayer p in this.Players) {
				string pFaction = p.GetFaction();
				if (string.IsNullOrEmpty(pFaction)) {
					continue;
				}
				if (pFaction.CompareTo(factionID) != 0) {
					continue;
				}
				retval++;
			}
			return retval;
		}

		/// <summary>
		/// Returns null, not an empty list, when no player has the faction, so callers must
		/// null-check the result. The list is created on the first match.
		/// </summary>
		public List<APlayer> GetFactionPlayers(string factionID) {
			List<APlayer> retval = null;
			foreach(APlayer p in this.Players) {
				string pFaction = p.GetFaction();
				if (string.IsNullOrEmpty(pFaction)) {
					continue;
				}
				if (pFaction.CompareTo(factionID) != 0) {
					continue;
				}
				if (retval == null) {
					retval = new List<APlayer>();
				}
				retval.Add(p);
			}
			return retval;
		}

		/// <summary>
		/// Removes result log entries whose IDs are at or beyond the given ID. It then resets
		/// NextEventID so the next logged event reuses that ID, and asks the on-screen log to drop
		/// the entry with that ID.
		/// </summary>
		public void UndoGameResultLog(int gameLogEventID) {
			this.GameResultLog.RemoveEntriesAtAndBeyond(gameLogEventID);
			this.GameResultLog.NextEventID = gameLogEventID;
			AUIManager.Instance.GameLog.GetComponent<AGameLog>().RemoveEntryByEventID(gameLogEventID);
		}

		/// <summary>
		/// Sorts the passed list in place and returns the same instance. Squared distances give the
		/// same order as true distances without a square root. List.Sort is not stable, so objects
		/// at equal distance may swap places.
		/// </summary>
		static public List<GameObject> SortObjectListByDistance(List<GameObject> unsortedList, Vector3 pos) {
			unsortedList.Sort(delegate(GameObject a, GameObject b) {
				float aSqDist = (a.transform.position - pos).sqrMagnitude;
				float bSqDist = (b.transform.position - pos).sqrMagnitude;
				if (aSqDist < bSqDist) {
					return -1;
				}
				if (aSqDist > bSqDist) {
					return 1;
				}
				return 0;
			});
			return unsortedList;
		}

		/// <summary>
		/// Membership uses Contains with default equality and ignores how many times an element
		/// appears. Example: a=[1,2] and b=[2,3] give deltaAdd [3], deltaRemove [1] and a result of
		/// true. Two lists with the same members return false.
		/// </summary>
		static public bool GenerateListDelta<T>(List<T> a, List<T> b, out List<T> deltaAdd, out List<T> deltaRemove) {
			// return any elements added to list B or removed from list A
			deltaAdd = new List<T>();
			deltaRemove = new List<T>();
			foreach(T element in b) {
				if (!a.Contains(element)) {
					deltaAdd.Add(element);
				}
			}
			foreach(T element in a) {
				if (!b.Contains(element)) {
					deltaRemove.Add(element);
				}
			}
			if (deltaAdd.Count > 0 || deltaRemove.Count > 0) {
				return true;
			}
			return false;
		}

		static public AStringTable GetStringTable() {
			if (Instance.StringTable == null) {
				return null;
			}
			return Instance.StringTable.GetComponent<AStringTable>();
		}
		/// <summary>
		/// Failed lookups produce visible markers. "??key??" means there is no StringTable object.
		/// "$$key$$" means the object has no AStringTable component.
		/// </summary>
		static public string GetLocString(string stringKey) {
			if (Instance.StringTable == null) {
				return $"??{stringKey}??";
			}
			AStringTable stringTable = Instance.StringTable.GetComponent<AStringTable>();
			if (stringTable == null) {
				return $"$${stringKey}$$";
			}
			return stringTable.GetString(stringKey);
		}

		static public MemoryStream GenerateStreamFromString(string value) {
			// A null value becomes an empty stream. Otherwise the stream holds the UTF-8 bytes of
			// the text.
			return new MemoryStream(Encoding.UTF8.GetBytes(value ?? ""));
		}


		// static helper functions
		static public void DrawDebugMark(Vector3 worldPos, Color useColor, float s = 0.25f) {
			// Draws an X from two diagonals on the XZ plane at worldPos height, each reaching s
			// along both axes. No duration is given, so it lasts one frame.
			Debug.DrawLine(worldPos + new Vector3(-s,0,-s), worldPos + new Vector3(s,0,s), useColor);
			Debug.DrawLine(worldPos + new Vector3(-s,0,s), worldPos + new Vector3(s,0,-s), useColor);
		}

		/// <summary>
		/// Maps the 2D points' x and y to world x and z at drawHeight, then draws the four edges
		/// for a quarter second.
		/// </summary>
		static public void DrawRect2D(Vector2 a, Vector2 b, float drawHeight, Color drawColor) {
			Vector3 c1 = new Vector3(a.x, drawHeight, a.y);
			Vector3 c2 = new Vector3(b.x, drawHeight, a.y);
			Vector3 c3 = new Vector3(b.x, drawHeight, b.y);
			Vector3 c4 = new Vector3(a.x, drawHeight, b.y);
			float duration = 0.25f;
			Debug.DrawLine(c1, c2, drawColor, duration);
			Debug.DrawLine(c2, c3, drawColor, duration);
			Debug.DrawLine(c3, c4, drawColor, duration);
			Debug.DrawLine(c4, c1, drawColor, duration);
		}

		static public float GetHeightAt(Vector3 pos) {
			return 0;
		}

		static public string GetTimeDisplay(float sec) {
			// Example: 125.7 seconds gives min 2 and seconds floor(5.7)=5, so "02:05". D2 is only
			// a minimum width, so 100 minutes prints three digits.
			int min = Mathf.FloorToInt(sec / 60);
			int seconds = Mathf.FloorToInt(sec - (min * 60));
			string output = string.Format("{0:D2}:{1:D2}", min, seconds);
			return output;
		}

		static public List<string> Split(string rawInput, char splitChar = ',') {
			List<string> retval = new List<string>();
			Split(retval, rawInput, splitChar);
			return retval;
		}

		/// <summary>
		/// The target list is cleared first, so a null input leaves it empty. An empty string
		/// yields one empty entry, because string.Split returns a single element.
		/// </summary>
		static public void Split(List<string> retval, string rawInput, char splitChar = ',') {
			retval.Clear();
			if (rawInput == null) {
				return;
			}
			AGame.TempSplitChars[0] = splitChar;
			string[] subStrings = rawInput.Split(TempSplitChars);
			foreach(string s in subStrings) {
				retval.Add(s);
			}

		}

		/// <summary>
		/// A plain number is tried first, so "-2" parses as a single value and is never split as a
		/// range. Example: "2.5" gives v1=2.5 and v2=0. "1-3" gives v1=1 and v2=3 and returns 1.
		/// Text that parses neither way leaves both at 0.
		/// </summary>
		static public float ParseAsFloatOrRange(string rawInput, out float v1, out float v2) {
			v1 = 0;
			v2 = 0;
			float fTest = 0.0f;
			if (float.TryParse(rawInput, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fTest)) {
				v1 = fTest;
			} else {
				float loVal = 0.0f;
				float hiVal = 0.0f;
				if (SplitFloatRange(rawInput, out loVal, out hiVal)) {
					v1 = loVal;
					v2 = hiVal;
				}
			}
			return v1;
		}

		static public bool SplitFloatRange(string rawInput, out float v1, out float v2) {
			// expected format: "1.0 - 2.0"
			v1 = 0;
			v2 = 0;
			bool parse1 = false;
			bool parse2 = false;
			// The input must split into exactly two parts on '-', so a negative bound such as
			// "-1-2" fails. NumberStyles.Float allows leading and trailing whitespace, which lets
			// "1.0 - 2.0" parse.
			List<string> strings = Split(rawInput, '-');
			if (strings.Count != 2) {
				return false;
			}
			parse1 = float.TryParse(strings[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v1);
			parse2 = float.TryParse(strings[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out v2);
			if (!parse1 || !parse2) {
				return false;
			}
			return true;
		}

		static public List<float> SplitToFloats(string rawInput, char splitChar = ',', float defaultVal = 0.0f) {
			List<float> retval = new List<float>();
			if (rawInput == null) {
				return retval;
			}
			// Each separator adds one entry, so "1,,2" gives three values. Parsing uses the
			// invariant culture, so '.' is the decimal point.
			string[] subStrings = rawInput.Split(splitChar);
			foreach(string s in subStrings) {
				float sAsFloat = defaultVal;
				float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out sAsFloat);
				retval.Add(sAsFloat);
			}
			return retval;
		}

		static public List<int> SplitToInts(string rawInput, char splitChar = ',', int defaultVal = 0) {
			List<int> retval = new List<int>();
			if (rawInput == null) {
				return retval;
			}
			string[] subStrings = rawInput.Split(splitChar);
			foreach(string s in subStrings) {
				int sAsInt = defaultVal;
				int.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out sAsInt);
				retval.Add(sAsInt);
			}
			return retval;
		}

		/// <summary>
		/// Each entry must split into exactly two parts on splitChar. Malformed entries log a
		/// warning and are skipped. Only the second part is compared, with exact, case-sensitive
		/// equality. Example: "A-B" with '-' matches searchVal "B" but not "A". A null list gives
		/// false.
		/// </summary>
		public static bool CheckSplitList(List<string> checkStrings, char splitChar, string searchVal) {
			if (checkStrings == null) {
				return false;
			}
			foreach(string restrictEntry in checkStrings) {
				List<string> subStrings = Split(restrictEntry, splitChar);
				if (subStrings.Count != 2) {
					ALogger.LogWarningFormat("Invalid format for CheckSplitList {0}, must have structure <A>-<B>", restrictEntry);
					continue;
				}
				if (subStrings[1] == searchVal) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Fills the outputs in order and leaves any missing one as "". It returns the real piece
		/// count, which can exceed the number of outputs; extra pieces are dropped. Example:
		/// "a,b,c" gives "a" and "b" and returns 3. Null input returns 0.
		/// </summary>
		static public int Split(string rawInput, char splitChar, out string s1, out string s2) {
			s1 = "";
			s2 = "";
			if (rawInput == null) {
				return 0;
			}
			AGame.TempSplitChars[0] = splitChar;
			string[] subStrings = rawInput.Split(TempSplitChars);
			if (subStrings.Length >= 1) {
				s1 = subStrings[0];
			}
			if (subStrings.Length >= 2) {
				s2 = subStrings[1];
			}
			return subStrings.Length;
		}

		/// <summary>
		/// Same pattern as the two-output overload, with three outputs.
		/// </summary>
		static public int Split(string rawInput, char splitChar, out string s1, out string s2, out string s3) {
			s1 = "";
			s2 = "";
			s3 = "";
			if (rawInput == null) {
				return 0;
			}
			AGame.TempSplitChars[0] = splitChar;
			string[] subStrings = rawInput.Split(TempSplitChars);
			if (subStrings.Length >= 1) {
				s1 = subStrings[0];
			}
			if (subStrings.Length >= 2) {
				s2 = subStrings[1];
			}
			if (subStrings.Length >= 3) {
				s3 = subStrings[2];
			}
			return subStrings.Length;
		}

		/// <summary>
		/// Same pattern, with four outputs.
		/// </summary>
		static public int Split(string rawInput, char splitChar, out string s1, out string s2, out string s3, out string s4) {
			s1 = "";
			s2 = "";
			s3 = "";
			s4 = "";
			if (rawInput == null) {
				return 0;
			}
			AGame.TempSplitChars[0] = splitChar;
			string[] subStrings = rawInput.Split(TempSplitChars);
			if (subStrings.Length >= 1) {
				s1 = subStrings[0];
			}
			if (subStrings.Length >= 2) {
				s2 = subStrings[1];
			}
			if (subStrings.Length >= 3) {
				s3 = subStrings[2];
			}
			if (subStrings.Length >= 4) {
				s4 = subStrings[3];
			}
			return subStrings.Length;
		}

		/// <summary>
		/// Same pattern, with five outputs.
		/// </summary>
		static public int Split(string rawInput, char splitChar, out string s1, out string s2, out string s3, out string s4, out string s5) {
			s1 = "";
			s2 = "";
			s3 = "";
			s4 = "";
			s5 = "";
			if (rawInput == null) {
				return 0;
			}
			AGame.TempSplitChars[0] = splitChar;
			string[] subStrings = rawInput.Split(TempSplitChars);
			if (subStrings.Length >= 1) {
				s1 = subStrings[0];
			}
			if (subStrings.Length >= 2) {
				s2 = subStrings[1];
			}
			if (subStrings.Length >= 3) {
				s3 = subStrings[2];
			}
			if (subStrings.Length >= 4) {
				s4 = subStrings[3];
			}
			if (subStrings.Length >= 5) {
				s5 = subStrings[4];
			}
			return subStrings.Length;
		}
		static public int SplitFirst(string rawInput, char splitChar, out string s1, out string s2) {
			// splits first instance of split character, allows for multiple splitChar instances in the second string
			s1 = "";
			s2 = "";
			if (rawInput == null) {
				return 0;
			}
			int splitIndex = rawInput.IndexOf(splitChar);
			// With no separator, or with the separator as the last character, s1 is the whole
			// input and the method returns 1. Example: "a:" gives s1 "a:". A leading separator
			// still splits: ":b" gives "" and "b" and returns 2. "a:b:c" gives "a" and "b:c".
			if ((splitIndex == -1) || (splitIndex == (rawInput.Length - 1))) {
				s1 = rawInput;
				s2 = "";
				return 1;
			}
			s1 = rawInput.Substring(0, splitIndex);
			s2 = rawInput.Substring(splitIndex+1,(rawInput.Length - (splitIndex+1)));
			return 2;
		}

		/// <summary>
		/// An empty or null key returns null with no fallback. Keys beginning with the faith
		/// resource, with or without the workable prefix, all use the faith icon.
		/// </summary>
		static public Sprite LoadIcon(string iconKey) {
			if (string.IsNullOrEmpty(iconKey)) {
				return null;
			}
			if (iconKey.StartsWith(ACity.cResCityFaith)) {
				iconKey = ACity.cResCityFaith;
			}
			else if (iconKey.StartsWith(AWorkerManager.cWorkable + ACity.cResCityFaith)) {
				iconKey = ACity.cResCityFaith;
			}
			string fileName = string.Format("{0}-Icon", iconKey);
			// Lookup order: UI/Icons/<key>-Icon; then the same path with the workable prefix
			// removed; then <key>-Icon at the Resources root; then the raw key; finally
			// UI/Icons/Unknown-Icon.
			Sprite retval = Resources.Load("UI/Icons/" + fileName, typeof(Sprite)) as Sprite;
			if ((retval == null) && iconKey.StartsWith(AWorkerManager.cWorkable)) {
				retval = Resources.Load("UI/Icons/" + iconKey.Remove(0, AWorkerManager.cWorkable.Length) + "-Icon", typeof(Sprite)) as Sprite;
			}
			if (retval == null) {
				retval = Resources.Load(fileName, typeof(Sprite)) as Sprite;
			}
			if (retval == null) {
				retval = Resources.Load(iconKey, typeof(Sprite)) as Sprite;
			}
			if (retval == null) {
				retval = Resources.Load("UI/Icons/Unknown-Icon", typeof(Sprite)) as Sprite;
			}

			return retval;
		}

		static public Sprite LoadStartingBonusIcon(string iconKey) {
			string fileName = string.Format("{0}-Icon", iconKey);
			// Same fallback chain as LoadIcon, but under the starting bonus icon folder and
			// without the faith mapping or root-level tries.
			Sprite retval = Resources.Load("Cards/StartingBonuses/Icons/" + fileName, typeof(Sprite)) as Sprite;
			if ((retval == null) && iconKey.StartsWith(AWorkerManager.cWorkable)) {
				retval = Resources.Load("Cards/StartingBonuses/Icons/" + iconKey.Remove(0, AWorkerManager.cWorkable.Length) + "-Icon", typeof(Sprite)) as Sprite;
			}
			if (retval == null) {
				retval = Resources.Load("Cards/StartingBonuses/Icons//Unknown-Icon", typeof(Sprite)) as Sprite;
			}

			return retval;
		}

		/// <summary>
		/// The integer Random.Range excludes its maximum, hence the +1, which makes the range
		/// floor(x) to ceil(y) inclusive. Example: (1.5, 3.2) gives lowInt 1 and highInt 4-1=3, so
		/// results run from 1 to 4.
		/// </summary>
		public static int GetRandomRangeInt(Vector2 rangeParams) {
			int lowInt = Mathf.FloorToInt(rangeParams.x);
			int highInt = Mathf.CeilToInt(rangeParams.y) - lowInt;
			int rAdj = UnityEngine.Random.Range(0, highInt+1);
			return lowInt + rAdj;
		}

		/// <summary>
		/// A leading "-" marks a reversed tag and is stripped alone, so "-+X" returns "+X". Without
		/// "-", SanitizeTag strips a leading "+". Example: "-Fire" gives "Fire" with isReversedTag
		/// true.
		/// </summary>
		public static string SanitizeReversibleTag(string tagName, out bool isReversedTag) {
			isReversedTag = false;
			if (tagName.StartsWith("-")) {
				isReversedTag = true;
				return tagName.Remove(0, 1);
			}
			return SanitizeTag(tagName);
		}

		public static string SanitizeTag(string tagName) {
			if (tagName.StartsWith("+")) {
        		return tagName.Remove(0, 1);
			}
			return tagName;
		}

		/// <summary>
		/// The table is read as ascending thresholds, and the loop stops at the first entry above
		/// val. Example: with [0,10,20], val 15 gives 1, 25 gives 2 and -5 gives -1. An empty table
		/// also gives -1.
		/// </summary>
		public static int FindFloatIndexInRange(float val, List<float> table) {
			if (table.Count == 0) {
				return -1;
			}
			int i = 0;
			int retval = -1;
			for(i = 0; i < table.Count; i++) {
				if (val >= table[i]) {
					retval = i;
				}
				else {
					break;
				}
			}
			return retval;
		}

		/// <summary>
		/// The index is clamped into the list. Example: with [5,8,9], index 7 gives 9 and -2 gives
		/// 5. An empty list gives 0.
		/// </summary>
		public static int GetListEntryCapped(List<int> listValues, int listIndex) {
			if (listValues.Count == 0) {
				return 0;
			}
			if (listIndex < 0) {
				listIndex = 0;
			}
			if (listIndex >= listValues.Count) {
				listIndex = listValues.Count - 1;
			}
			return listValues[listIndex];
		}

		public static string TrimTrailingWhitespace(StringBuilder s, bool appendNewlineToNonEmpty) {
			return AGame.TrimTrailingWhitespace(s.ToString(), appendNewlineToNonEmpty);
		}

		public static string TrimTrailingWhitespace(string s, bool appendNewlineToNonEmpty) {
			// Only CR, LF and space are removed from the end; tabs stay. Example: "abc \r\n"
			// becomes "abc", and with appendNewlineToNonEmpty it becomes "abc\r\n". An empty
			// result never gets a newline.
			while(s.EndsWith("\r") || s.EndsWith("\n") || s.EndsWith(" ")) {
				s = s.Remove(s.Length - 1, 1);
			}
			if (string.IsNullOrEmpty(s) || (!appendNewlineToNonEmpty)) {
				return s;
			}
			return $"{s}\r\n";
		}

		/// <summary>
		/// isValid is false when the result is empty, either before or after the cut.
		/// </summary>
		public static string EnforceLength(string s, int maxLen, bool trimTrailingWhitespace, out bool isValid) {
			isValid = true;
			string retval = "";
			if (trimTrailingWhitespace) {
				retval = AGame.TrimTrailingWhitespace(s, false);
			}
			else {
				retval = s;
			}
			if (string.IsNullOrEmpty(retval)) {
				isValid = false;
				return retval;
			}

			if (retval.Length > maxLen) {
				retval = retval.Substring(0, maxLen);
			}
			// The cut can leave trailing spaces, so the text is trimmed again. Example: "hello
			// world" with maxLen 6 cuts to "hello ", then trims to "hello".
			if (trimTrailingWhitespace) {
				retval = AGame.TrimTrailingWhitespace(retval, false);
			}
			if (string.IsNullOrEmpty(retval)) {
				isValid = false;
				return retval;
			}
			isValid = true;
			return retval;			
		}

		public static Color GetColorFromText(string colorText) {
			List<string> parts = Split(colorText, ',');
			if (parts.Count != 3) {
				ALogger.LogWarningFormat("invalid color text {0}", colorText);
				return Color.black;
			}
			float r = 0;
			float g = 0;
			float b = 0;
			float.TryParse(parts[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out r);
			float.TryParse(parts[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out g);
			float.TryParse(parts[2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out b);
			// Each component is divided by 256. Example: "255,128,0" gives about (0.996, 0.5, 0).
			// A part that fails to parse becomes 0, and a wrong part count logs a warning and
			// returns black.
			r = r / 256.0f;
			g = g / 256.0f;
			b = b / 256.0f;
			return new Color(r, g, b);
		}

		public static Color GetColorFromHex(string colorHex) {
			Color retval;
			// Parses an HTML-style colour string with Unity's ColorUtility.
			ColorUtility.TryParseHtmlString(colorHex, out retval);
			return retval;
		}

		public static bool IsOnScreen(Vector3 worldPos, float clipThreshold = 0.1f) {
			Vector3 viewportPos = AInputHandler.Instance.GameCamera.WorldToViewportPoint(worldPos);

			// Viewport coordinates run from 0 to 1 across the game camera's view, and negative z
			// means behind the camera. With the default threshold of 0.1, x and y may range from
			// -0.1 to 1.1.
			if (viewportPos.x < -clipThreshold || viewportPos.x > 1.0f + clipThreshold || viewportPos.y < -clipThreshold || viewportPos.y > 1.0f + clipThreshold || viewportPos.z < 0) {
				return false;
			}
			return true;
		}

		public static float GetOnscreenCenterDistance(Vector3 worldPos) {
			Vector3 viewportPos = AInputHandler.Instance.GameCamera.WorldToViewportPoint(worldPos);
			
			// check distance from middle of the screen
			float dx = Mathf.Abs(viewportPos.x - 0.5f);
			float dy = Mathf.Abs(viewportPos.y - 0.5f);
			// Distance in viewport units from the screen centre: 0 at the centre, about 0.707 at a
			// corner. A point behind the camera is not filtered out.
			return Mathf.Sqrt(dx*dx + dy*dy);
		}

		public static Vector3 GetRandomPositionOffScreen(Vector3 viewPortExtension) {
			float xComp = UnityEngine.Random.Range(-viewPortExtension.x, viewPortExtension.x);
			float zComp = UnityEngine.Random.Range(-viewPortExtension.y, viewPortExtension.y);
			Vector3 viewportPos = Vector3.zero;

			// A negative offset places the point before 0, and any other offset places it past 1.
			// Both axes land outside the view together, so the point falls in a corner region
			// beyond the screen. Example: extension x 0.2 with draw 0.1 gives viewport x 1.1.
			viewportPos.x = xComp < 0 ? xComp : (1 + xComp);
			viewportPos.y = zComp < 0 ? zComp : (1 + zComp);
			return AInputHandler.Instance.GetWorldPosFromViewport(viewportPos, false);
		}

		public static Vector3 GetRandomDirectionAcrossScreen(Vector3 startPos) {
			// get random direction, based on start position
			Vector3 startViewportPos = AInputHandler.Instance.GameCamera.WorldToViewportPoint(startPos);
			// Each component points toward the far half of the screen: a start at viewport x 0.5
			// or less gives +x. Viewport y maps to world z. If both random components come out 0,
			// the normalized result is the zero vector.
			float xVal = (startViewportPos.x <= 0.5f) ? 1 : -1;
			float zVal = (startViewportPos.y <= 0.5f) ? 1 : -1;

			Vector3 retval = Vector3.zero;
			retval.x = UnityEngine.Random.Range(0.0f, xVal);
			retval.z = UnityEngine.Random.Range(0.0f, zVal);
			return retval.normalized;						
		}

		public static string CapNumericDisplay(int rawVal, int minVal, int maxVal) {
			string rawStr = rawVal.ToString();
			if (rawVal >= minVal && rawVal <= maxVal) {
				// in range, return normally
				return rawStr;
			}
			// Example: with range 0 to 99, 150 shows "99+" and -3 shows "< 0".
			if (rawVal > maxVal) {
				return maxVal.ToString() + "+";
			}
			if (rawVal < minVal) {
				return "< " + minVal.ToString();
			}
			return rawStr + "??";
		}

		/// <summary>
		/// Picks the name with the highest GetStringSimilarity score; the first one wins a tie.
		/// Scores are never below 0, so a non-empty list always returns a name, and an empty list
		/// returns "".
		/// </summary>
		public static string FindSimilarName(string nameFragment, List<string> nameList) {
			float highestScore = -1;
			string highestScoreName = "";
			foreach(string s in nameList) {
				float thisScore = AGame.GetStringSimilarity(nameFragment, s);
				if (thisScore > highestScore) {
					highestScore = thisScore;
					highestScoreName = s;
				}
			}
			return highestScoreName;
		}

		/// <summary>
		/// Compares characters position by position up to the shorter length. An exact match scores
		/// 5 and a case-insensitive match scores 2. Otherwise it scores 1 if the fragment's
		/// previous character equals this one, which rewards a one-character shift. Example: "Elf"
		/// against "elm" scores 2+5+0=7.
		/// </summary>
		public static float GetStringSimilarity(string nameFragment, string checkName) {
			int i;
			float totalScore = 0.0f;
			for(i = 0; i < nameFragment.Length; ++i) {
				if (i >= checkName.Length) {
					break;
				}
				char f = nameFragment[i];
				char n = checkName[i];
				float scoreAdj = 0.0f;
				string fStr = f.ToString();
				string nStr = n.ToString();
				if (fStr.CompareTo(nStr) == 0) {
					scoreAdj = 5.0f;
				}
				else if (fStr.ToLower(System.Globalization.CultureInfo.InvariantCulture).CompareTo(nStr.ToLower(System.Globalization.CultureInfo.InvariantCulture)) == 0) {
					scoreAdj = 2.0f;
				}
				else {
					if (i > 0) {
						char lastF = nameFragment[i-1];
						string lastFStr = lastF.ToString();
						if (lastFStr.ToLower(System.Globalization.CultureInfo.InvariantCulture).CompareTo(nStr.ToLower(System.Globalization.CultureInfo.InvariantCulture)) == 0) {
							scoreAdj = 1.0f;
						}
					}
				}
				totalScore += scoreAdj;
			}
			return totalScore;
		}

		public static void AddUniqueStringToList(List<string> involvedItems, string itemID) {
			if (involvedItems == null) {
				return;
			}
			// Keeps the list free of duplicates using default string equality. A null list is
			// ignored.
			if (involvedItems.Contains(itemID)) {
				return;
			}
			involvedItems.Add(itemID);
		}
	}
}
