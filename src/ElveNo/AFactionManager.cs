using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// A game manager that oversees all things regarding factions: assigning faction points,
    /// checking for new leaders, seeing what factions have rewards unlocked for them, etc.
    /// </summary>
    public class AFactionManager : MonoBehaviour
    {
        public static AFactionManager Instance;
        /// <summary>
        /// Maps faction ID to its reward card costs. The shown code never clears it, and the cached
        /// dictionary itself is handed to callers.
        /// </summary>
        private Dictionary<string, Dictionary<string, float>> RewardsCache = new Dictionary<string, Dictionary<string, float>>();

        /// <summary>
        /// Game data keys starting with this plus the faction ID hold the reward card IDs.
        /// </summary>
        public static string cFactionRewardRoot = "FactionReward-";
        /// <summary>
        /// Card tag whose float parameter is the reward's point threshold.
        /// </summary>
        public static string cFactionRewardCost = "FactionThreshold";

        /// <summary>
        /// Prefixed to a card ID to form the per-player flag recording that the reward was granted.
        /// </summary>
        public static string cRewardGrantedRoot = "FactionRewardGranted-";

        /// <summary>
        /// Used both as the per-player status flag and, with "-factionID" appended, as the key of
        /// the reward card ID.
        /// </summary>
        public static string cFactionRankLeaderBonusActive = "FactionRankLeaderBonusActive";
        public static string cFactionRankPersonalBonusActive = "FactionRankPersonalBonusActive";

        public void Awake()
        {
            Instance = this;
        }

        #region Local player internal API
        /// <summary>
        /// Returns the real, non-eliminated players for the faction.
        /// </summary>
        public List<APlayer> GetPlayersForFaction(string factionID)
        {
            List<APlayer> allPlayers = AGame.Instance.Players;
            List<APlayer> retVal = new List<APlayer>();
            foreach (APlayer plr in allPlayers)
            {
                if (plr.IsReal() == false)
                {
                    continue;
                }

                if (plr.GetIsEliminated())
                {
                    continue;
                }

                if (plr.GetFaction().CompareTo(factionID) != 0)
                {
                    continue;
                }

                retVal.Add(plr);
            }

            return retVal;
        }

        /// <summary>
        /// Return the rank of the given player amongst the other players sharing its faction, sorted in descending order
        /// by their faction contribution value.
        /// </summary>
        public int GetPersonalRank(string factionID, APlayer plr, bool zeroBased = false)
        {
            List<APlayer> playersForFaction = GetPlayersForFaction(factionID);

            // Sorts descending by contribution. List.Sort is unstable, so tied players have no
            // fixed order.
            playersForFaction.Sort((a, b) =>
            {
                var valA = a.GetFactionContribution(factionID);
                var valB = b.GetFactionContribution(factionID);
                if (valA < valB)
                {
                    return 1;
                }
                if (valA > valB)
                {
                    return -1;
                }
                return 0;
            });

            for (int i = 0; i < playersForFaction.Count; i++)
            {
                // Players are matched by PlayerNum, not by reference.
                if (playersForFaction[i].PlayerNum == plr.PlayerNum)
                {
                    if(zeroBased)
                    {
                        return i;
                    }
                    return i + 1;
                }
            }
            // Returns -1 when the player is not real, is eliminated, or is not in the faction.
            return -1;
        }

        /// <summary>
        /// Ranks a faction among active factions by standing, 1-based unless zeroBased. For
        /// example, standings A=10 and B=30 give B rank 1 and A rank 2. Returns -1 for a faction
        /// with no active players.
        /// </summary>
        public int GetFactionRank(string factionID, bool zeroBased = false)
        {
            Dictionary<string, float> factions = GetFactionStandings();
            List<string> factionIds = new List<string>();
            factionIds.AddRange(factions.Keys);

            factionIds.Sort((a, b) =>
            {
                var valA = factions[a];
                var valB = factions[b];
                if (valA < valB)
                {
                    return 1;
                }
                if (valA > valB)
                {
                    return -1;
                }
                return 0;
            });

            for (int i = 0; i < factionIds.Count; i++)
            {
                if (factionIds[i] == factionID)
                {
                    if (zeroBased)
                    {
                        return i;
                    }
                    return i + 1;
                }
            }
            return -1;
        }

        /// <summary>
        /// Return the combined scoring of faction members' faction points for the given faction
        /// </summary>
        public float GetFactionStanding(string factionID)
        {
            List<APlayer> players = GetPlayersForFaction(factionID);

            if(players.Count == 0)
            {
                return 0;
            }

            float longTerm = 0;

            foreach(APlayer plr in players)
            {
                float factionContribution = plr.GetFactionContribution(factionID);
                longTerm += factionContribution;
            }

            return longTerm;
        }

        /// <summary>
        /// Returns the key/value dictionary of the faction ID and the faction standing for it, for each faction in the game.
        /// </summary>
        public Dictionary<string, float> GetFactionStandings()
        {
            // First, build up a dictionary of faction -> player array
            var factionPlayers = GetActiveFactions();

            var factionVals = new Dictionary<string, float>();

            // Now, fill out the retVal
            foreach(string factionID in factionPlayers.Keys)
            {
                float totalVal = 0;

                foreach(APlayer plr in factionPlayers[factionID])
                {
                    float plrVal = plr.GetFactionContribution(factionID);
                    totalVal += plrVal;
                }

                // Keys are unique because GetActiveFactions already groups players by faction.
                factionVals.Add(factionID, totalVal);
            }

            return factionVals;
        }

        /// <summary>
        /// Returns a key/value array of the factions being played in this game, linking the faction name to the array of players it contains.
        /// </summary>
        public Dictionary<string, List<APlayer>> GetActiveFactions()
        {
            List<APlayer> allPlayers = AGame.Instance.Players;
            Dictionary<string, List<APlayer>> ret = new Dictionary<string, List<APlayer>>();

            foreach(APlayer plr in allPlayers)
            {
                if(plr.IsReal() == false)
                {
                    continue;
                }

                if(plr.GetIsEliminated())
                {
                    continue;
                }

                string playerFaction = plr.GetFaction();
                if(string.IsNullOrEmpty(playerFaction))
                {
                    continue;
                }

                if(ret.ContainsKey(playerFaction) == false)
                {
                    ret.Add(playerFaction, new List<APlayer>());
                }

                ret[playerFaction].Add(plr);
            }

            return ret;
        }
        #endregion Local player internal API

        #region Local player reward API

        /// <summary>
        /// Returns the rewards available for a given faction, returning a list of card IDs and the 
        /// cost of the associated reward.
        /// </summary>
        public Dictionary<string, float> GetFactionRewards(string factionID)
        {
            if(RewardsCache.ContainsKey(factionID))
            {
                // The cached dictionary is returned, so a caller that edits it changes the cache.
                return RewardsCache[factionID];
            }
            
            Dictionary<string, float> retVal = new Dictionary<string, float>();
            AGameData gd = AGame.Instance.GetComponent<AGameData>();

            string rewardKeyBase = cFactionRewardRoot + factionID;

            var rewardEntries = gd.FindAllStringsWithPrefix(rewardKeyBase);

            if(rewardEntries.Count == 0)
            {
                // An empty result is not cached, so the lookup runs again on every call.
                return retVal;
            }

            foreach (AGameDataStringEntry entry in rewardEntries)
            {
                string cardID = entry.Value;

                ACard rewardCard = ADeckManager.Instance.FindCardAuto(cardID, DeckZone.DZ_Definition);

                if(rewardCard == null)
                {
                    ALogger.LogWarning("Could not find reward card " + cardID + " for faction " + factionID + "!");
                    continue;
                }

                // The parse result is ignored, so a card missing the tag gets whatever value the
                // out parameter holds.
                rewardCard.CardTags.GetTagParamAsFloat(cFactionRewardCost, out float cost);

                // Add throws if two entries name the same card ID.
                retVal.Add(rewardCard.ID, cost);
            }

            RewardsCache.Add(factionID, retVal);

            return retVal;
        }

        /// <summary>
        /// Returns the single most expensive faction reward cost for the given faction.
        /// </summary>
        public float GetFactionMaxRewardCost(string factionID)
        {
            var rewards = GetFactionRewards(factionID);
            // Starts at 0, so a faction with no rewards, or only negative costs, returns 0.
            float maxValue = 0;
            foreach(string cardID in rewards.Keys)
            {
                float cost = rewards[cardID];

                if(cost > maxValue)
                {
                    maxValue = cost;
                }
            }

            return maxValue;
        }

        /// <summary>
        /// Returns the sprite used to display for the given faction. Loads it from the file
        /// path "FACTION-factionID".
        /// </summary>
        public Sprite GetFactionSprite(string factionID)
        {
		    string path = "FACTION-" + factionID;
            
            return AGame.LoadIcon(path);
        }

        /// <summary>
        /// For the given player, grants all cards from faction rewards whose cost is covered by the given faction points.
        /// </summary>
        /// <param name="toPlayer"></param>
        public void ApplyFactionRewards(APlayer toPlayer, string factionID, float totalFactionPts)
        {
            var rewards = GetFactionRewards(factionID);
            var plrGD = toPlayer.GetComponent<AGameData>();

            foreach (string cardID in rewards.Keys)
            {
                float cost = rewards[cardID];

                // The threshold is inclusive: 50 points grants a reward costing 50.
                if(totalFactionPts < cost)
                {
                    continue;
                }

                string plrEarnedKey = cRewardGrantedRoot + cardID;

                // If we've already granted this key, don't grant it again.
                if(plrGD.GetFloatValueAsBool(plrEarnedKey) == true)
                {
                    continue;
                }

                ACard rewardCard = ADeckManager.Instance.FindCardAuto(cardID, DeckZone.DZ_Definition);

                if(rewardCard == null)
                {
                    ALogger.LogWarning("ApplyFactionRewards has invalid card " + cardID + "!");
                    continue;
                }

                // The flag is set before the card plays, so a nested call during Play will not
                // grant it twice.
                plrGD.SetBaseValueAsBool(plrEarnedKey, true);

                // Finally! Actually grant the card by playing it from the definition zone.
                rewardCard.Play(null, null, toPlayer);
            }
        }

        /// <summary>
        /// In the event a player has become the first ranked person in their faction, or the faction
        /// they are a part of is ranked first amongst other factions, grant them a reward.
        /// </summary>
        /// <param name="plr"></param>
        /// <param name="factionID"></param>
        public void ApplyRankRewards(APlayer plr, string factionID)
        {
            // Both ranks are checked on every call, and each flag toggles independently.
            int factionRank = GetFactionRank(factionID);
            DoRankRewardInternal(plr, factionID, factionRank, cFactionRankLeaderBonusActive);

            int personalRank = GetPersonalRank(factionID, plr);
            DoRankRewardInternal(plr, factionID, personalRank, cFactionRankPersonalBonusActive);
        }

        /// <summary>
        /// Applies a rank reward to the given key based on the rank given in its passive effect, to the given player.
        /// </summary>
        /// <param name="plr"></param>
        /// <param name="factionID"></param>
        protected void DoRankRewardInternal(APlayer plr, string factionID, int rankValue, string plrRankStatusKey)
        {
            var plrGD = plr.GetComponent<AGameData>();

            bool keyActive = plrGD.GetFloatValueAsBool(plrRankStatusKey);
            bool demanded = false;

            // Only rank 1 earns the bonus. A rank of -1 counts as not earned.
            if (rankValue == 1)
            {
                demanded = true;
            }

            // Nothing happens while the flag already matches, so passives fire only when the rank
            // status changes.
            if(keyActive == demanded)
            {
                return;
            }

            ACard rankReward = GetRankRewardCard(plr, factionID, plrRankStatusKey);

            if(rankReward == null)
            {
                ALogger.LogWarning($"Could not get rank reward card for [{factionID}], rank {rankValue} [{plrRankStatusKey}]");
                return;
            }

            // If we no longer are awarded the rank, run the EXIT passive, otherwise run enter.
            bool demand = false;

            // demand is the inverse of demanded: true when the rank was lost and the exit passive
            // should run.
            if(demanded == false)
            {
                demand = true;
            }

            // Apply the effects
            rankReward.PlayPassive(null, plr, demand);
            // The flag is written only after the passive runs. If the card is missing, the flag
            // stays unchanged and the change is retried on the next call.
            plrGD.SetBaseValueAsBool(plrRankStatusKey, demanded);
        }

        public ACard GetRankRewardCard(APlayer plr, string factionID, string plrRankStatusKey)
        {
            var plrGD = plr.GetComponent<AGameData>();

            // For example, "FactionRankLeaderBonusActive-" followed by the faction ID.
            string rewardKey = $"{plrRankStatusKey}-{factionID}";
            string rewardCardID = plrGD.GetStringValue(rewardKey);

            ACard rewardCard = ADeckManager.Instance.FindCardAuto(rewardCardID, DeckZone.DZ_Definition);

            if(rewardCard == null)
            {
                ALogger.LogWarning("Could not parse rank reward card [" + rewardCardID + "] from key [" + rewardKey + "]");
                return null;
            }

            return rewardCard;
        }
#endregion
    }
}
