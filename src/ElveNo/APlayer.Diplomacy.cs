using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace ElveNo {
	public partial class APlayer : MonoBehaviour, IPhaseUpdater {
		//======================================================
		// DIPLOMACY
		//======================================================
		public void ResetRelationshipValue(int otherPlayer) {
			AGameData gd = GetComponent<AGameData>();
			// Keyed as (otherPlayer, this), the reverse order of the key SetEnableDiplomacy writes
			// on the other player, so this clears the value the other player's enabling placed on
			// us.
			string relationshipKey = GetRelationshipValueKey(otherPlayer, this.PlayerNum);

			// Set base value, remove buffs.
			gd.SetBaseValue(relationshipKey, 0.0f);
			gd.RemoveBuffsForKey(relationshipKey);
		}

		public void SetEnableDiplomacy(bool v, int toPlayerNum, float repeatableBonusStrength, float repeatableBonusDecay) {
			AGameData gd = GetComponent<AGameData>();
			string modKey = GetDiplomaticActionKey(toPlayerNum);
			// The previous state is read before overwriting so the count adjustment below fires
			// only on a real transition; repeated enables or disables leave the count unchanged.
			bool prevVal = gd.GetFloatValueAsBool(modKey);
			gd.SetBaseValueAsBool(modKey, v);

			// Enabling diplomacy creates or refreshes a relationship buff on the other player.
			// The enabled diplomacy count only changes when the state actually changes.
			if (prevVal != v) {
				// The count moves by +1 on enable and -1 on disable, so it stays equal to the
				// number of players we currently have diplomacy enabled with.
				float toAdd = 1.0f;
				if (!v) {
					toAdd = -1.0f;
				}

				ACardOperatorInfo op = new ACardOperatorInfo();
				op.Data = cEnabledDiplomacyCount;
				op.Val = toAdd;
				op.Op = EffectOperator.ADD;
				// Routed through the effect system instead of a direct set, so the change goes
				// through the same data path as card effects, and OnGameDataChange's
				// cEnabledDiplomacyCount branch refreshes resource projections.
				ACardEffects.ExecuteEffectAdjustGameData(gd, op, gameObject);
			}

			if (!v) {
				// Disabling does not remove the buff already placed on the other player; the buff
				// only decays with its own decay rate.
				return; // we are done if we disabling diplomacy
			}

			APlayer other = AGame.Instance.GetPlayer(toPlayerNum);
			if (other == null) {
				ALogger.LogWarning(string.Format("SetEnableDiplomacy, invalid player {0}! (our player = {1})", toPlayerNum, this.PlayerNum));
				return;
			}
			AGameData otherGD = other.GetComponent<AGameData>();
			string buffDesc = AStringTable.Instance.GetString("Game-Misc-EnableDiplomacyBuff");
			// The key is (this, toPlayerNum) and is written into the other player's data: the buff
			// raises how the other player regards us, not the reverse.
			string key = GetRelationshipValueKey(this.PlayerNum, toPlayerNum);
			// Calling again while the buff exists refreshes it rather than stacking a second copy,
			// which is what makes the bonus "repeatable".
			otherGD.CreateOrRefreshBuff(cEnableDiplomacyBuffID, buffDesc, -1, key, GameDataModifierType.GDMT_Add, repeatableBonusStrength, repeatableBonusDecay);
		}

		public string GetDiplomaticActionKey(int otherPlayerNum) {
			// Produces keys like "<cDiplomaticActionEnabled>-3"; the player number is the only
			// suffix, so one flag per other player.
			return cDiplomaticActionEnabled + "-" + otherPlayerNum;
		}

		public bool HasDiplomaticActionsFor(int otherPlayerNum) {
			AGameData gd = GetComponent<AGameData>();
			string key = GetDiplomaticActionKey(otherPlayerNum);
			return gd.GetFloatValueAsBool(key);
		}

		//===================================================================================
		// We return info to display in the panel when you go to inspect another player,
		// and where info about another player is generally desired.
		//===================================================================================
		public string GetPlayerViewStatsText(int fromPlayer) {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			// Despite the name, this is the debug flag for viewing AI players, and it gates the
			// extra region, territory and army figures below.
			bool isAIViewingInfo = AGame.Instance.DebugViewAIPlayers;

			// Overall strength is always shown
			float strength = GetTotalStrength(null);
			sb.AppendLine(string.Format(AStringTable.Instance.GetString("UI-PlayerViewStatsPanel-OverallStrength"), strength));

			// If we have an embassy with this player, tell us
			if (AGame.Instance.GetPlayer(fromPlayer).HasEmbassy(this.PlayerNum)) {
				sb.AppendLine(AStringTable.Instance.GetString("UI-PlayerViewStatsPanel-HasEmbassy"));
			}

			if (isAIViewingInfo) {
				sb.AppendLine(string.Format(AStringTable.Instance.GetString("UI-PlayerViewStatsPanel-Rel"), GetNormalizedRelativePower(fromPlayer)));
				List<ACity> cities = GetAllCities();

				int numRegions = GetCityCount(false);

				sb.AppendLine(string.Format(AStringTable.Instance.GetString("UI-PlayerViewStatsPanel-Regions"), numRegions));

				int numLocs = 0;
				foreach (ACity c in cities) {
					numLocs += c.GetControlledLocations().Count;
				}
				sb.AppendLine(string.Format(AStringTable.Instance.GetString("UI-PlayerViewStatsPanel-Territory"), numLocs));

				// Named "Slow": it walks all units, so it only runs in the debug view.
				int unitCount = GetUnitCountSlow();
				sb.AppendLine(string.Format(AStringTable.Instance.GetString("UI-PlayerViewStatsPanel-ArmySize"), unitCount));
			}

			sb.AppendLine("");

			// Get diplomatic relationship from this player to other players that he has met
			bool addedNewline = false;
			List<APlayer> allPlayers = AGame.Instance.Players;
			APlayer visualizedPlayer = AGame.Instance.GetVisualizedPlayer();
			foreach (APlayer p in allPlayers) {
				int metTurn;
				// Only real, surviving, other players we have met are listed; metTurn is required
				// by the call but not used.
				if (p.IsReal() && !p.GetIsEliminated() && p.PlayerNum != this.PlayerNum && HasDiscoveredPlayer(p.PlayerNum, out metTurn) == true) {
					DiplomaticRelationship dr = GetDiplomaticRelationship(p.PlayerNum);
					float value = GetRelationshipValue(p.PlayerNum, null);
					string nation = p.GetNationName(true);
					// The nation name is hidden if the player viewing the panel has not met that
					// player, even though this player has.
					if (visualizedPlayer != null && !visualizedPlayer.HasDiscoveredPlayer(p.PlayerNum, out metTurn)) {
						nation = AStringTable.Instance.GetString("UI-Misc-PlayerNotDiscovered");
					}
					string str = string.Format(AStringTable.Instance.GetString("UI-PlayerViewStatsPanel-DiplomaticRelationshipFormat"), nation, AGame.Instance.GetDiplomaticRelationshipDisplayName(dr), value);
					sb.AppendLine(str);
					addedNewline = true;
				}
			}
			// The blank separator line is only written when at least one relationship line was
			// added.
			if (addedNewline) {
				sb.AppendLine("");
			}

			// AI info: attribute weights in debug view, otherwise the personality if it has one.
			APlayerAI ai = GetComponent<APlayerAI>();
			if (ai != null) {
				if (isAIViewingInfo) {
					foreach (AIAttributeEvaluationWeight d in ai.GetAIAttributes()) {
						sb.AppendLine(string.Format("{0}: {1:0.##}", d.AttributeType.ToString(), d.Weight));
					}
				} else {
					PlayerAIPersonality personality = ai.GetPersonality();
					if (personality != PlayerAIPersonality.AIP_Default) {
						sb.AppendLine(string.Format(AStringTable.Instance.GetString("UI-PlayerViewStatsPanel-PersonalityFormat"), AGame.Instance.GetPersonalityDisplayName(personality, true)));
					}
				}
			}
			return sb.ToString();
		}

		//===================================================================================
		// RESPOND TO PLAYER MESSAGES
		//===================================================================================
		protected void AutoRespondToPlayerMessages() {
			// Answers every pending player-message alert with the card's default choice, so this
			// is meant for players that cannot choose themselves.
			foreach (AGameAlert ga in AAlertManager.Instance.GetAllAlertsOfType(AGameAlertType.GAT_PlayerMessage, PlayerNum)) {
				int contextID = ga.TargetParam;
				// The alert's TargetParam is used as the message context ID; the message lookup is
				// not null-checked.
				APlayerMessage pm = GetPlayerMessage(contextID);
				if (pm.MessageType == PlayerMessageType.PMT_Choice) {
					string failText;
					ACard choiceCard = pm.GetChoiceCard(out failText);
					if (choiceCard != null) {
						// Use the default choice
						APlayer otherPlayer = AGame.Instance.GetPlayer(pm.FromPlayer);
						// The default choice is evaluated in the context of the sender's game
						// object.
						int choice = choiceCard.GetDefaultChoice(null, null, otherPlayer.gameObject);
						PlayCardOptionAndSendResponse(choiceCard, choice, otherPlayer, contextID);
					}
				}
			}
		}

		public void PlayCardOptionAndSendResponse(ACard choiceCard, int choiceIndex, APlayer otherPlayer, int plrMessgeContextID) {
			// The option is played before the response is sent, so the opponent's notice follows
			// an already-applied choice.
			ACommandManager.Instance.CommandPlayCardOption(null, choiceCard, choiceIndex, PlayerNum, otherPlayer.gameObject, plrMessgeContextID);

			// Create a response message to let the opponent know of our choice
			APlayerMessage response = APlayerMessage.CreateResponseMessage(PlayerNum, otherPlayer.PlayerNum, choiceCard.ID, choiceIndex);
			ACommandManager.Instance.CommandPlayerMessage(response, true);
		}

		//===================================================================================
		// PLAYER STRENGTH and RELATIVE POWER
		//===================================================================================

		// This is used by the believability system and diplomacy system to determine power.
		public float GetTotalStrength(Dictionary<string, float> breakdown = null) {
			// Each local variable holds the other one's constant: regionPopFactor reads the
			// vassal-pop value and vassalFactor the region-pop value, and the uses below are
			// swapped to match, so vassal population is scored with the vassal factor and region
			// population with the region factor.
			float regionPopFactor = GetGameValue(cGameValueStrengthScorePerVassalPop);
			float vassalFactor = GetGameValue(cGameValueStrengthScorePerRegionPop);
			float eachLocWorth = GetGameValue(cGameValueStrengthScorePerControlledLocation);
			float eachTownWorth = GetGameValue(cGameValueStrengthScorePerTown);
			float techWorth = GetGameValue(cGameValueStrengthScorePerCompletedTech);
			float unitWorth = GetGameValue(cGameValueStrengthScorePerUnitAge);

			// set specific values directly.
            if (breakdown != null) {
				breakdown[cStrengthDetailsRegionPop] = 0;
				breakdown[cStrengthDetailsVassalPop] = 0;
				breakdown[cStrengthDetailsControlledLocs] = 0;
				breakdown[cStrengthDetailsTowns] = 0;
				breakdown[cStrengthDetailsTechs] = 0;
				breakdown[cStrengthDetailsUnits] = 0;
			}

			float strengthScore = 0;
            float tempVal = 0;
            // City related parts of the score:
            List<ACity> cities = GetAllCities();
            foreach (ACity c in cities) {
                if (c == null) {
                    ALogger.LogWarning(string.Format("Player {0} has null city in all cities!", PlayerNum));
                    continue;
                }

                // Subregions only count their population when they are vassals; other subregions,
                // such as outposts, add nothing to strength.
                if (c.IsSubregion()) {
                    if (c.IsVassal()) {
						tempVal = regionPopFactor * c.GetPopulation();
                        strengthScore += tempVal;
						if (breakdown != null) {
							breakdown[cStrengthDetailsVassalPop] += tempVal;
						}
					}
				} else {
					tempVal = vassalFactor * c.GetPopulation();
                    strengthScore += tempVal;
					if (breakdown != null) {
						breakdown[cStrengthDetailsRegionPop] += tempVal;
					}

					// Full regions score population, controlled locations and towns. For example,
					// with factors 1, 2 and 5, a region with pop 10, 4 locations and 2 towns adds
					// 10 + 8 + 10 = 28.
					tempVal = eachLocWorth * c.GetControlledLocations().Count;
					strengthScore += tempVal;
					if (breakdown != null) {
						breakdown[cStrengthDetailsControlledLocs] += tempVal;
					}

					tempVal = eachTownWorth * c.GetTownCount();
					strengthScore += tempVal;
					if (breakdown != null) {
						breakdown[cStrengthDetailsTowns] += tempVal;
					}
				}
			}

            // Completed techs:
			List<string> completedTechs = GetAllCompletedTechs();
			tempVal = techWorth * completedTechs.Count;
			strengthScore += tempVal;
			if (breakdown != null) {
				breakdown[cStrengthDetailsTechs] += tempVal;
			}

			// Add unit age values
			foreach (AEntityCharacter unit in GetUnits()) {
				// Units tagged cIgnoreForScoring are left out of both the total and the breakdown,
				// matching GetMilitaryPower.
				if (!unit.HasTag(cIgnoreForScoring)) {
					// Units are weighted by the age of their entity info, so later-age units count
					// more per head.
					tempVal = unit.GetEntityInfo().GetFilterAge() * unitWorth;
					strengthScore += tempVal;
					if (breakdown != null) {
						breakdown[cStrengthDetailsUnits] += tempVal;
					}
				}
			}

            return strengthScore;
		}

		// Our strength compared to the other player. Returned values are from -1 to 1. A value of 1.0 indicates we are much stronger than the other player, a value of -1 indicates the other player is much stronger.
		public float GetNormalizedRelativePower(int otherPlayerNum) {
			// The other player is looked up without a null check; an invalid number throws here.
			float strengthScore = GetTotalStrength();
			float enemyScore = AGame.Instance.GetPlayer(otherPlayerNum).GetTotalStrength();

			float strengthDelta = strengthScore - enemyScore;
			// The scale grows with our age. For example, with a delta limit of 100, in age index 2
			// the bound is 300, so a lead of 150 gives 0.5.
			float upperBoundThisAge = cMaximumRelativePowerDeltaPerAge * (GetAgeNumber(true) + 1);

			float normalizedResult = (strengthDelta / upperBoundThisAge);
			// The result is clamped to [-1, 1]; any lead beyond the age bound reads as fully
			// dominant.
			if (normalizedResult > 1.0f) {
				normalizedResult = 1.0f;
			}
			if (normalizedResult < -1.0f) {
				normalizedResult = -1.0f;
			}

			return normalizedResult;
		}
		//===================================================================================
		// MILITARU POWER: How powerful are our forces?
		//===================================================================================
		public float GetMilitaryPower() {
			// Add up the healthy combat power of our units
			float unitWorth = 0;
			// Sums healthy combat power, skipping units tagged cIgnoreForScoring, the same
			// exclusion strength scoring uses.
			foreach (AEntityCharacter c in GetUnits()) {
				if (!c.HasTag(cIgnoreForScoring)) {
					float thisWorth = c.GetHealthyCombatPower();
					unitWorth += thisWorth;
				}
			}

			return unitWorth;
		}


		// Rough economic power from our regions, vassals and outposts.
		public float GetEconomicPower() {
			float economicWorth = 0;
			// count buildings, locations, towns.
			foreach (ACity city in GetAllCities()) {
				if (city == null) {
					ALogger.LogWarning(string.Format("Player {0} has null city in all cities!", PlayerNum));
					continue;
				}

				// Vassals give half their population; outposts give their tile improvement count;
				// other subregions give nothing.
				if (city.IsSubregion()) {
					if (city.IsVassal()) {
						economicWorth += city.GetPopulation() * 0.5f; // half of the vassal's population
					} else if (city.IsOutpost()) {
						// count the outpost's tile improvements
						economicWorth += city.GetTileImprovementCount("");
					}
				} else {
					// regions start with a base of 3.0f
					economicWorth += 3.0f;
					// regions consider their buildings
					economicWorth += city.GetBuildings().Count() * 0.5f;
					economicWorth += city.GetPopulation();
					economicWorth += city.GetTownCount();
					economicWorth += city.GetTileImprovementCount("");
				}
			}
			return economicWorth;
		}


		//===================================================================================
		// FIND A SAFE LOCATION FOR ARMIES
		//===================================================================================
		public ALocation FindSafeArmyLocation(List<AEntityCharacter> armyUnits) {
			// An empty army has no reference unit for player, movement type or layer, so it
			// returns before indexing.
			if (armyUnits.Count == 0) {
				return null; // invalid army
			}
			
			// The first unit stands in for the whole army's owner, movement type and layer; mixed
			// armies are judged by it alone.
			int armyPlayerNum = armyUnits[0].PlayerNum;
			int maxBFSCost = 5; // number of map spaces to check near by

			// Check locations personally controlled for a valid stop option.
			List<ACity> playerCities = GetAllCities();
			// Cities are tried in GetAllCities order and the first valid stop wins; this is not
			// the nearest city to the army.
			foreach (ACity c in playerCities) {
				ALocation cityLoc = c.GetTile().CurrentLoc;
				AEntityCharacter refCharacter = armyUnits[0];
				// The search covers up to maxBFSCost steps around the city and needs room for the
				// whole unit count.
				ALocation stopLoc = cityLoc.GetClosestValid(armyPlayerNum, armyUnits.Count, maxBFSCost, refCharacter.GetMovementType(), refCharacter.UnitLayer);
				if (stopLoc != null) {
					return stopLoc;
				}
			}

			return null;
		}



		//===================================================================================
		// Transport Region ID stuff.
		// Each player has their own transport region ids on the map locations.
		//===================================================================================

		// Clears this player's transport region ids on all locations and restarts the id counter.
		public void ResetTransportRegionIDs() {
			List<ALocation> allLocations = AMapController.Instance.GetAllLocations();

			// we set next to 1
			this.NextFreeTransportRegionID = 1;

			// Tell all location to clear their tranport ids of this player
			foreach (ALocation loc in allLocations) {
				// Only this player's IDs are cleared; other players keep their own per-location
				// IDs.
				loc.ClearTransportRegion(this.PlayerNum);
			}

			// mark transport regions dirty for the AIs
			APlayerAI ai = GetComponent<APlayerAI>();
			if (ai != null) {
				ai.MarkTransportRegionDirty();
			}

			ANeutralAI nai = GetComponent<ANeutralAI>();
			if (nai != null) {
				nai.MarkTransportRegionDirty();
			}
		}

		// Returns the next free transport region id for this player
		// (note that the id will be different for different players)
		public int ClaimNextTransportRegionID() {
			int ret = NextFreeTransportRegionID;
			// IDs only grow until the next reset, so each one handed out is unique within this
			// player.
			this.NextFreeTransportRegionID++;

			return ret;
		}


		//===================================================================================
		// Movement type overrides:
		// Terrain types listed here are overridden for land movement.
		//===================================================================================
		public bool GetTerrainMovementOverride(string terrainID, MovementType moveTypeToCheck) {
			// Note:  We only support MT_Land overrides.
			if (moveTypeToCheck != MovementType.MT_Land) {
				return false;
			}

			// A linear scan; duplicates are kept out by AddMovementTypeOverride.
			for (int i = 0; i < this.MovementTypeOverrides.Count; i++) {
				if (this.MovementTypeOverrides[i] == terrainID) {
					return true;
				}
			}

			return false;
		}

		public void AddMovementTypeOverride(string terrainID, MovementType moveType) {
			// Note:  We only support MT_Land overrides.
			if (moveType != MovementType.MT_Land) {
				ALogger.LogWarning(string.Format("AddMovementTypeOverride requested for {0} but MT_Land only supported.", moveType));
				return;
			}

			// Adding an existing terrain a second time changes nothing.
			AGame.AddUniqueStringToList(this.MovementTypeOverrides, terrainID);
		}


		//===================================================================================
		// Terrain move cost adjustments
		//===================================================================================
		public float GetTerrainMoveCostAdjust(ATerrainType tt) {
			// First, try our shortcut cached value.
			float foundModVal;
            // Cached per terrain ID with no invalidation here, so later changes to the adjust
            // entries are not seen until the cache is cleared elsewhere.
            if (TerrainMoveCostAdjustCache.TryGetValue(tt.ID, out foundModVal)) {
                return foundModVal;
            }

			// Else, pull the list from our saved data system.

			// find all with prefix calls are expensive, so we cache the result.
			AGameData gd = GetComponent<AGameData>();
			// The shared temp list is filled by reference to avoid allocating on each cache miss.
			gd.FindAllWithPrefix(ref TempGameDataEntryList, cTerrainMoveCostAdjust);

			float toAdd = 0;
            foreach (AGameDataEntry entry in TempGameDataEntryList) {
				// The key ends with the terrain tag.
				AGame.Split(entry.Key, '-', out string _, out string keyTerrain);
				string testKey = keyTerrain;

				if (tt.HasTag(testKey)) {
                    toAdd += entry.Value;
				}
			}

			// Set cache so we don't have to do this again.
            TerrainMoveCostAdjustCache.Add(tt.ID, toAdd);

			return toAdd;
		}

		//===================================================================================
		// Closest settlement
		//===================================================================================
		// Finds the tile of our city or town closest to the given coordinate.
		public AEntityTile FindClosestSettlement(ATileCoord toCoord) {
			List<ACity> cities = GetAllCities();

			// Gather the coordinates of both towns and cities.
			List<ATileCoord> allOurCoords = new List<ATileCoord>();			
			// Both regions and their towns are candidates, so the nearest settlement of any size
			// is found.
			foreach (ACity c in cities) {
				allOurCoords.Add(c.GetTile().CurrentLoc.TileCoord);
				foreach (ATown t in c.GetTowns()) {
					allOurCoords.Add(t.GetTile().CurrentLoc.TileCoord);
				}
			}

			ATileCoord targetTileCoord = AMapController.GetClosestTileCoord(toCoord, allOurCoords);

			// The result is invalid when we have no settlements at all; that case returns null.
			if (!targetTileCoord.IsValid()) {
				return null;
			}

			AEntityTile targetTile = AMapController.Instance.GetTile(targetTileCoord);
			return targetTile;
		}


		//===================================================================================
		// Available Region Capacity - subtracts city count from region capacity
		//===================================================================================
		public int GetAvailableRegionCapacity() {
			AGameData gd = GetComponent<AGameData>();
			int maxRegions = GetGameValueInt(cGameValRegionLimit);
			int cityCount = GetCityCount();
			// This can go negative if the city count is above the limit; callers see the raw
			// difference.
			return maxRegions - cityCount;
		}
		
		//===================================================================================
		// Retrieve Unread Help Topics
		//===================================================================================
		public List<string> GetUnreadHelpTopics() {
			List<string> helpTopics = new List<string>();
			List<AGameDataEntry> allEntries = GetComponent<AGameData>().FindAllWithPrefix(cHelpTopic);
			foreach (AGameDataEntry e in allEntries) {
				// Rounded up, so any positive value counts as unread; read topics are stored as 0.
				if (Mathf.CeilToInt(e.Value) == 1) {  // 1 = unread
					// The key is "<cHelpTopic>-<topic>"; the part after the first separator is the
					// topic name.
					AGame.Split(e.Key, '-', out string _, out string helpTopic);
					helpTopics.Add(helpTopic);
				}
			}
			return helpTopics;
		}

		//===================================================================================
		// Clear Unread Help Topics
		//===================================================================================
		public void ClearUnreadHelpTopics() {
			foreach (string helpTopic in GetUnreadHelpTopics()) {
				MarkHelpTopicAsRead(helpTopic);
			}
		}

		//===================================================================================
		// Add a help topic (marked as unread)
		//===================================================================================
		public void AddHelpTopic(string topicKey, string infopediaLink) {
			// mark the topic as unread
			string key = cHelpTopic + "-" + topicKey;
			AGameData gd = GetComponent<AGameData>();
			// Setting 1 again on a topic that is already known marks it unread once more.
			gd.SetBaseValue(key, 1.0f);

			// add help topic infopedia link to player game data for easy access
			if (!string.IsNullOrEmpty(infopediaLink)) {
				// The link is stored as a string value under a separate prefix, so the read flag
				// and the link never share a key.
				string infopediaLinkKey = cHelpTopicInfopedia + "-" + topicKey;
				gd.SetBaseValue(infopediaLinkKey, infopediaLink);
			}
		}

		//===================================================================================
		// Mark help topic as read
		//===================================================================================
		public void MarkHelpTopicAsRead(string topicKey) {
			string key = cHelpTopic + "-" + topicKey;
			AGameData gd = GetComponent<AGameData>();
			gd.SetBaseValue(key, 0.0f);
		}

		//===================================================================================
		// Get infopedia link for a given help topic
		//===================================================================================
		public string GetHelpTopicInfopediaLink(string topicKey) {
			AGameData gd = GetComponent<AGameData>();
			string key = cHelpTopicInfopedia + "-" + topicKey;
			return gd.GetStringValue(key);
		}

		//===================================================================================
		//  Add Help Topic to History
		//===================================================================================
		public void AddHelpTopicToHistory(string topicKey) {
			// Keeps first-seen order; revisiting a topic does not move it.
			if (!this.HelpTopicHistory.Contains(topicKey)) 
				this.HelpTopicHistory.Add(topicKey);				
		}

		//===================================================================================
		//  Get an adjacent help topic if it exists
		//===================================================================================
		public string GetAdjacentHelpTopicHistory(string currentTopic, int cycleDir) {
			if (this.HelpTopicHistory.Count == 0) {
				return "";
			}

			int i;
			int currTopicIndex = -1;

			// find our current help topic in the sequence of his help topics
			for (i = 0; i < this.HelpTopicHistory.Count; i++) {
				// An ordinal compare finds the exact match.
				if (this.HelpTopicHistory[i].CompareTo(currentTopic) == 0) {
					currTopicIndex = i;
					break;
				}
			}

			// if we couldn't find our current help topic for some reason, assume it is 0
			if (currTopicIndex == -1)
				currTopicIndex = 0;

			// increment and check that the new help topic is valid
			int newIndex = currTopicIndex + cycleDir;

            // didn't work out
			if (newIndex < 0) {
				return "";
			}

			// didn't work out
			if (newIndex >= this.HelpTopicHistory.Count) {
				return "";
			}

			// return our new help topic
			return this.HelpTopicHistory[newIndex];
		}

		/// <summary>
		///   Checks to see if a help alert should be thrown up
		/// </summary>
		public bool CheckHelpAlert(string helpTopic)
		{
			// Only local players get help alerts; AI and remote players always return false.
			if (PlayerType != APlayerType.PT_Human)
			{
				return false; // only the local player
			}
			
			// Was this alert already triggered?
			string gamedataKey = cHelpAlertRoot + helpTopic;
			AGameData gd = GetComponent<AGameData>();
			if (gd.GetFloatValueAsBool(gamedataKey))
			{
				return false;
			}
			
			// Flag that the help alert has been triggered for this player
			gd.SetBaseValueAsBool(gamedataKey, true);
			
			// Trigger the help alert
			string helpDesc = "";
			ACommandManager.Instance.CommandHelpTopic(this, cHelpTopicCommandAdd, helpTopic, helpDesc);
			return true;
		}

		//===========================================================
		// Returns the bonus resources granted when consuming the given goods,
		// either matched by goods ID or by a "+" prefixed goods tag.
        //===========================================================
        public AResourceManifest GetGoodsConsumeBonus(string goodsID) {
            List<AGameDataEntry> applicableEntries = GetComponent<AGameData>().FindAllWithPrefix(cConsumeGoodBonus);
            if (applicableEntries == null || applicableEntries.Count == 0) {
                return null;
            }

            AResourceManifest ret = new AResourceManifest();
            AGoodsInfo grInfo = null;

            foreach (AGameDataEntry entry in applicableEntries) {
                // retrieve the data regarding which goods to apply this bonus to
                AGame.Split(entry.Key, '-', out string _, out string checkGoodsID, out string addValTo, out string subID);
                if (checkGoodsID.StartsWith("+")) {
                    // The goods info is looked up lazily, only once, and only when a tag entry is
                    // seen.
                    if (grInfo == null) {
                        grInfo = AGoodsManager.Instance.GetInfo(goodsID);
                    }

                    if (grInfo == null) {
                        ALogger.LogWarning("Cannot get goods tag info for invalid good " + goodsID);
                        continue;
                    }

                    // A leading "+" means match by tag; the tag is sanitized before the check.
                    string requiredTag = AGame.SanitizeTag(checkGoodsID);
                    if (!grInfo.Tags.HasTag(requiredTag)) {
                        continue;
                    }
                } else if (checkGoodsID != goodsID) {
                    continue;
                }

                // value may also have a subidentifier
                if (!string.IsNullOrEmpty(subID)) {
                    // The subID is rejoined so the resource entry matches the full key, like
                    // "<resource>-<subID>".
                    addValTo += "-" + subID;
                }

                // This allows us to add together amounts of bonus consumption given per goods type into one manifest.
                float value = entry.Value;
                AResourceEntry entryAdd = new AResourceEntry(addValTo, value);
                // Matching entries that target the same resource are summed into one manifest.
                ret.AddEntry(entryAdd);
            }

            // An empty manifest, not null, comes back when entries exist but none match.
            return ret;
        }

		//===========================================================
		// Region merges
		//===========================================================
		public void AddPendingMergeRegion(AEntityTile regionTile, ACity mergeToRegion) {
			ACity mergeFrom = regionTile.GetCityGatherTarget().GetComponent<ACity>();
			if (!mergeFrom.IsSubregion()) {
				ALogger.LogWarning("Cannot merge tile " + regionTile.CurrentLoc.TileCoord.ToString() + " because it is not a subregion!");
				return;
			}

			if (mergeFrom.IsVassal()) {
				ALogger.LogWarning("Cannot merge vassals!");
				return;
			}

			// Each source subregion is queued once; a second request with another target is
			// ignored, so the first target wins.
			if (!PendingRegionMergeFrom.Contains(mergeFrom)) {
				PendingRegionMergeFrom.Add(mergeFrom);
				// The two lists stay index-aligned, so they must only change together.
				PendingRegionMergeTo.Add(mergeToRegion);
			}
		}

		public void CheckPendingRegionMerges() {
			for (int i = 0; i < PendingRegionMergeFrom.Count; i++) {
				ACity mergeFrom = PendingRegionMergeFrom[i];
				// Merges run in the order they were queued; both lists are cleared afterwards even
				// when no merges ran.
				PendingRegionMergeTo[i].MergeSubregion(mergeFrom, true);
			}

			PendingRegionMergeFrom.Clear();
			PendingRegionMergeTo.Clear();
		}

		//===========================================================
		// Domains
		//===========================================================
		public void CheckDomainUnlocks() {
			ADomainManager dm = GetComponent<ADomainManager>();
			foreach (string domainType in dm.DomainXPTypes) {
				// Locked domains that have gained any XP unlock automatically.
				if (!dm.IsDomainUnlocked(domainType) && dm.GetDomainXP(domainType) > 0f) {
					dm.DoAutomaticDomainUnlock(domainType);
				}
			}
		}

		//===========================================================
		// Trade imports
		//===========================================================
		public HashSet<string> GetTradeImports() {
			HashSet<string> imports = new HashSet<string>();
			// The debug flag grants every goods name and skips diplomacy and discovery.
			if (AGame.Instance.DebugImportAllGoods) {
				foreach (string goods in AGoodsManager.Instance.GetAllGoodsNames()) {
					imports.Add(goods);
				}
				return imports;
			}

			bool respectDiplomacy = true;
			List<APlayer> allPlayers = AGame.Instance.Players;
			if (GetComponent<AGameData>().GetFloatValueAsBool(cTradeImportsIgnoreDiplomacy)) {
				respectDiplomacy = false;
			}

			foreach (APlayer p in allPlayers) {
				int metTurn;
				if (p.PlayerNum != PlayerNum && p.IsReal() && !p.GetIsEliminated() && HasDiscoveredPlayer(p.PlayerNum, out metTurn)) {
					DiplomaticRelationship dr = GetDiplomaticRelationship(p.PlayerNum);
					// With diplomacy respected, only partners at peace or better (per the LTE
					// compare) qualify, and diplomacy must also be enabled toward them.
					if (!respectDiplomacy || CompareRelationships(dr, DiplomaticRelationship.DR_Peace, EffectOperator.LTE)) {
						if (HasDiplomaticActionsFor(p.PlayerNum)) {
							// The other player's cached goods are used; that cache clears only
							// through ResetWorldMarketGoodsCache.
							HashSet<string> otherGoods = p.GetAvailableWorldMarketGoods();
							if (otherGoods != null) {
								foreach (string goods in otherGoods) {
									if (AGoodsManager.Instance.IsGoodsValidForTrade(goods) && !imports.Contains(goods)) {
										imports.Add(goods);
									}
								}
							}
						}
					}
				}
			}

			// Goods that are always available
			string[] alwaysAvailable = new string[] { "TradeGoods" };
			foreach (string goods in alwaysAvailable) {
				if (!imports.Contains(goods)) {
					imports.Add(goods);
				}
			}

			return imports;
		}

		public void ResetWorldMarketGoodsCache() {
			RawWorldMarketGoodsProvidedCache = null;
		}

		protected HashSet<string> GetAvailableWorldMarketGoods() {
			if (RawWorldMarketGoodsProvidedCache != null) {
				return RawWorldMarketGoodsProvidedCache;
			}

			// Built once and kept until reset, so city changes after that are not seen until the
			// reset.
			RawWorldMarketGoodsProvidedCache = new HashSet<string>();
			foreach (ACity city in GetAllCities()) {
				foreach (string goods in city.GetProvidedImportGoods()) {
					if (!RawWorldMarketGoodsProvidedCache.Contains(goods)) {
						RawWorldMarketGoodsProvidedCache.Add(goods);
					}
				}
			}

			return RawWorldMarketGoodsProvidedCache;
		}

		public bool HasTradeImportAccess(string goodsType) {
			// This rebuilds the whole import set on every call.
			if (GetTradeImports().Contains(goodsType)) {
				return true;
			}
			return false;
		}

		public int GetDeployedTradeCount(int otherPlayer) {
			int count = 0;
			foreach (ATradeSource ts in GetTradeImportSources().Values) {
				if (ts.SourcePlayer == otherPlayer) {
					count++;
				}
			}
			return count;
		}

		//===========================================================
		// Deployed units
		//===========================================================
		public int GetDeployedUnitCount(string deployUnitType, int toPlayerNum, bool earlyExitIfAnyFound) {
			int count = 0;
			List<ACity> cities = null;
			// -1 means all cities in the game rather than one player's.
			if (toPlayerNum == -1) {
				cities = AGame.Instance.GetAllCities();
			} else {
				cities = AGame.Instance.GetPlayer(toPlayerNum).GetAllCities();
			}

			foreach (ACity city in cities) {
				// Filtered by our player number, so only our deployed units of the type are
				// counted.
				List<AEntityCharacter> deployed = city.GetTile().CurrentLoc.GetDeployedUnits(PlayerNum);
				if (deployed != null) {
					foreach (AEntityCharacter unit in deployed) {
						if (unit.TypeID == deployUnitType) {
							count++;
							// For a yes/no check, this stops at the first hit and returns 1.
							if (earlyExitIfAnyFound) {
								return count;
							}
						}
					}
				}
			}

			return count;
		}

		public List<AEntityCharacter> GetAllDeployedUnits(int toPlayerNum) {
			List<AEntityCharacter> ret = new List<AEntityCharacter>();
			List<ACity> cities = null;
			if (toPlayerNum == -1) {
				cities = AGame.Instance.GetAllCities();
			} else {
				cities = AGame.Instance.GetPlayer(toPlayerNum).GetAllCities();
			}

			foreach (ACity city in cities) {
				// Like GetDeployedUnitCount, this filters by our player number, so only our
				// units are returned.
				List<AEntityCharacter> deployed = city.GetTile().CurrentLoc.GetDeployedUnits(PlayerNum);
				if (deployed != null) {
					foreach (AEntityCharacter unit in deployed) {
						ret.Add(unit);
					}
				}
			}

			return ret;
		}

		//===========================================================
		// Starting data
		//===========================================================
		public void ImportStartingData() {
			AEntityInfo info = AEntityInfoManager.Instance.Get(cCreepyFakeStartingDataEntity);
			AGameData gd = GetComponent<AGameData>();
			// The starting data comes from a fixed entity definition; the info lookup has no null
			// check.
			AEntity.ApplyStartingData(info.StartingData, gd, this, null, cCreepyFakeStartingDataEntity, false);
		}

		//===========================================================
		// Diplomacy lock
		//===========================================================
		public bool IsDiplomacyLocked() {
			// Any positive value counts as locked.
			if (GetComponent<AGameData>().GetFloatValue(cDiplomacyLocked, 0f) > 0f) {
				return true;
			}
			return false;
		}

		public void SetDiplomacyLocked(bool v) {
			GetComponent<AGameData>().SetBaseValueAsBool(cDiplomacyLocked, v);
			if (v) {
				// A locked player is at war with everyone
				foreach (APlayer p in AGame.Instance.Players) {
					if (!p.IsEliminated && p.IsReal()) {
						SetDiplomaticRelationship(p.PlayerNum, DiplomaticRelationship.DR_War, true, false);
					}
				}
			}
		}

		//===========================================================
		// Need satisfaction
		//===========================================================
		public float GetNeedSatisfactionMaximum(string needID) {
			float baseMax = GetGameValue(ACity.cGameValueMaxNeedSatisfaction);
			string needKey = ACity.cGameValueMaxNeedSatisfaction + "_" + needID;
			float needMax;
			// A per-need value is added to the base, not used instead of it.
			if (TryGetGameValue(needKey, out needMax)) {
				return needMax + baseMax;
			}
			return baseMax;
		}
		
        //===========================================================
        // Misc
        //===========================================================
        protected void CheckDataLinkActions(string dataName)
		{
			// Only entities registered through RegisterDataLink are notified.
			if (DataLinkEntities.ContainsKey(dataName))
			{
				foreach (AEntity e in DataLinkEntities[dataName])
				{
					e.OnPlayerDataLinkChange(this, dataName);
				}
			}
		}
		
		//===========================================================
		// Used by the entity decorator feature.
		//===========================================================
        public void RegisterDataLink(string dataName, AEntity e)
		{
			List<AEntity> linkedEntities;
			if (!DataLinkEntities.ContainsKey(dataName))
			{
				List<AEntity> newList = new List<AEntity>();
				DataLinkEntities.Add(dataName, newList);
			}
			linkedEntities = DataLinkEntities[dataName];
			
			// A second registration of the same entity is refused with a warning, so each entity
			// is notified once.
			if (linkedEntities.Contains(e))
			{
				ALogger.LogWarning("Duplicate data link registry for " + e.GetUniqueID() + "!");
				return;
			}
			
			// Add a data link
			linkedEntities.Add(e);
		}
		
		//===========================================================
		// Removes all registered events for the specified game data element.  Necessary when we destroy 
		// an entity.
		//===========================================================
        public void RemoveDataLinks(AEntity e)
		{
			List<string> markForDeletion = null;
			// Keys are collected and removed after the loop, since changing the dictionary while
			// enumerating its keys would throw.
			foreach (string dataName in DataLinkEntities.Keys)
			{
				if (DataLinkEntities[dataName].Contains(e))
				{
					DataLinkEntities[dataName].Remove(e);
					
					// We want to clean up empty data entries
					if (DataLinkEntities[dataName].Count == 0)
					{
						if (markForDeletion == null)
						{
							markForDeletion = new List<string>();
						}
						markForDeletion.Add(dataName);
					}
				}
			}
			
			// Do any pending data link deletions
			if (markForDeletion != null)
			{
				foreach (string s in markForDeletion)
				{
					DataLinkEntities.Remove(s);
				}
			}
		}

		public void OnGameDataStringChange(string dataName) {
			if (IsVisualized()) {
				if (dataName.StartsWith(cSpecialPower)) {
					AUIManager.Instance.SetupSpecialPowerPanel();
					AUIManager.Instance.ShowCulturePowerPicker(false);
				} else if (dataName.CompareTo(cCurrentAge) == 0) {
					// Transition age music after age change.
					AMusicManager.Instance.OnAgeEntered();
				}
			}

			// Achievement:  Check if this is a faction being joined.
			if (dataName.StartsWith(cFaction)) {
				AAchievementManager.Instance.OnFactionJoined(this);
			}
		}

		//===================================================================================
		// Called when a game data element changes (either base value or whole value)
		//===================================================================================
		public void OnGameDataChange(string dataName, float deltaVal) {
			// Notify any entities linked to dataName
			CheckDataLinkActions(dataName);

			// Re-check persistent actions if one of them watches this data.
			if (CheckPersistentActionDataTrigger(dataName)) {
				CheckPersistentActions();
			}

			if (dataName == cResSocialFabricWildcardPoints) {
				GenerateSocialFabricWildcardAlert();
			}

			if (dataName == cSocialFabricActive) {
				GenerateSocialFabricWildcardAlert();
				UpdateIncomeBuffs();
			}

			if (dataName == cAirUnitsUnlocked) {
				AMinimapPanel.Instance.ApplyFilterSettings();
			}

			// Compared with the internal name, because game-value changes arrive under that name.
			string cityPopIntervalGameValue = GetGameValueInternalName(ACity.cGameValueCityBonusWorkerPopulationInterval);
			if (dataName == cityPopIntervalGameValue) {
				// We must look up all cities and re-evaluate their bonus worker count
				foreach (ACity c in GetAllCities()) {
					// Only full regions have bonus workers.
					if (!c.IsSubregion()) {
						c.DetermineBonusWorkers();
					}
				}
			} else if (dataName.StartsWith(cSocialFabricValue)) {
				// Do a real time update so the track gives income on the very next turn.
				UpdateIncomeBuffs();
				// Unrest needs to be re-evaluated for cities.
				foreach (ACity city in GetAllCities()) {
					city.ComputeUnrest(true);
				}

				// Update the number of tracks that are complete.
				UpdateCompletedSocialFabricTrackCount();
			} else if (dataName.StartsWith(cEnabledDiplomacyCount)) {
				// All cities should redo their resource projections.
				UpdateResourceProjectionsInAllCities();

				// The visualized player should see the result instantly.
				if (IsVisualized()) {
					AUIManager.Instance.RefreshCommandColumn();
				}
			} else if (dataName.StartsWith(ANeutralAI.cSubtypeImmunity)) {
				if (base.GetComponent<AGameData>().GetFloatValueAsBool(dataName)) {
					// The key tail is parsed as a player number; values that are not numbers are
					// ignored.
					AGame.Split(dataName, '-', out string _, out string monsterSubtype);

					int attackingPlayerNum = -1;
                    if (int.TryParse(monsterSubtype, out attackingPlayerNum)) {
						// Reset the neutral player's attacks on us.
						AGame.Instance.GetPlayer(0).GetComponent<ANeutralAI>().ResetAllAttacksOnPlayer(PlayerNum);
					}
				}
			}

			if (dataName.StartsWith(AGame.cGameDataResourcePrefix)) {
				UpdateInterestBuff();

				if (dataName == cResCulture) {
					UpdateCultureCosts();
				}
			}

			// Call game value changed hook
			if (IsGameValueName(dataName)) {
                if (
					IsGameValueNameMatch(dataName, cGameValueFortifyAttackFactor) || 
					IsGameValueNameMatch(dataName, cGameValueFortifyDefenseFactor) ||
					IsGameValueNameMatch(dataName, cGameValueAmphibAttackFactor) ||
					IsGameValueNameMatch(dataName, cGameValueAmphibDefenseFactor)
				) {
					// Only the unit combat modifiers tied to fortify and amphibious factors are
					// rebuilt.
					List<AEntityCharacter> units = new List<AEntityCharacter>();
					units.Clear();
					GetUnits(units);

					foreach (AEntityCharacter unit in units) {
						unit.SetupCombatModifiers();
					}
				}
			}

			if (PlayerType == APlayerType.PT_Human) {
				// Income help alerts fire only on gains.
				if (deltaVal > 0f) {
					CheckForIncomeHelpAlerts(dataName);
				}

				// The upgrade and razed-building checks run only in the action phase.
				if (AGame.Instance.CurrentPhase == GamePhase.cPhasePlayerAction) {
					if (dataName.StartsWith(cResImprovementPoints) || dataName.StartsWith(cResSpecialists) || dataName.StartsWith(cResArcana)) {
						AImpUpgradeOverlay.CheckForPlayerBuildingUpgrades(this, false);
						AOverlayFixRazedButton.CheckForRazedBuildingsFixOpportunities(this, false);
					}
				}
			}

			CheckDataAlerts(dataName);

		}
	}
}
