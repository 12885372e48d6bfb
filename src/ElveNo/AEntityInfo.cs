/*
 * Holds the static definition of one entity type, mostly as string lists, and answers game
 * questions about it by parsing those strings on each call. Most queries go through
 * GetTagsFromRoot, which turns "Root:Value" tags into values. Other queries read the "Key,Value"
 * entries in StartingData. The results feed display text, icons, build availability, construction
 * cost, upgrade line, movement type and goods matching. The only state changed outside the object
 * is the player's production resource in PayCost, and the static tag roots are shared by every
 * instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Static definition of an entity type, read from the "EntityInfo" XML elements
    /// (AEntityInfoListWrapper) and stored in the save. Fields in the order of AEntityInfoFormatter.
    /// </summary>
    [Serializable]
    public class AEntityInfo
    {
        public EntityFaction Faction;
        public TileSpriteType SpriteType;
        public bool ImportResolved;
        /// <summary>
        /// The lists start empty rather than null; StartingData is iterated without a null check,
        /// so it must stay non-null, while Tags is null-checked.
        /// </summary>
        public List<string> ActionCards = new List<string>();
        public List<string> ActionCardsTurnStart = new List<string>();
        public List<string> Attachments = new List<string>();
        public List<string> PlacementData = new List<string>();
        public List<string> RevealHiddenData = new List<string>();
        public List<string> StartingData = new List<string>();
        public List<string> Tags = new List<string>();
        public int SpriteVariations;
        public int UnitLayer;
        public int UpdatePriority;
        public float MapScale = 1f;
        public string ID;
        public string Icon;
        public string IconName;
        public string Import;
        public string Portrait;
        public string TileSpriteName;

        public bool HasTag(string tag)
        {
            return Tags != null && Tags.Contains(tag);
        }

        /// <summary>
        /// The tags that start with root, with the root removed.
        /// </summary>
        public List<string> GetTagsFromRoot(string root)
        {
            List<string> result = new List<string>();
            if (Tags == null)
            {
                return result;
            }
            foreach (string tag in Tags)
            {
                // Only matching tags are returned, with the root cut off: Tags {"GoodsInput:Wood",
                // "FilterAge:2"} with root "GoodsInput:" gives {"Wood"}; an empty root returns
                // every tag unchanged.
                if (tag.StartsWith(root))
                {
                    result.Add(tag.Substring(root.Length));
                }
            }
            return result;
        }

        public static Sprite LoadPortrait(string portraitName)
        {
            // A null or empty name returns null without touching Resources; "Knight" loads
            // "Portraits/Knight-Portrait".
            if (string.IsNullOrEmpty(portraitName))
            {
                return null;
            }
            return Resources.Load<Sprite>(string.Format("Portraits/{0}-Portrait", portraitName));
        }

        public Dictionary<string, float> GetStartingDataFloatFromRoot(string root, bool stripRoot, Dictionary<string, float> results)
        {
            // StartingData entries are "Key,Value"; the numeric ones whose key starts with root
            if (results == null)
            {
                // A caller's dictionary is filled in place, so results from several roots can be
                // gathered into one map.
                results = new Dictionary<string, float>();
            }
            foreach (string entry in StartingData)
            {
                string key, valText;
                if (AGame.Split(entry, ',', out key, out valText) < 2 || !key.StartsWith(root))
                {
                    continue;
                }
                float val;
                if (float.TryParse(valText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
                {
                    // A later entry with the same key overwrites an earlier one; "MoveBonus,1.5"
                    // with root "Move" and stripRoot gives "Bonus" = 1.5. Values that fail to
                    // parse are skipped.
                    results[stripRoot ? key.Substring(root.Length) : key] = val;
                }
            }
            return results;
        }

        public int GetStartingDataValueAsInt(string key, APlayer player)
        {
            foreach (string entry in StartingData)
            {
                string entryKey, valText;
                if (AGame.Split(entry, ',', out entryKey, out valText) < 2 || entryKey != key)
                {
                    continue;
                }
                float val;
                // A game value ("#NAME") is read for the player
                if (valText.StartsWith("#") && player != null && player.GetAsFloatOrGameValue(valText, false, out val))
                {
                    return Mathf.RoundToInt(val);
                }
                if (float.TryParse(valText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out val))
                {
                    // "3.6" gives 4; the first matching entry that yields a number wins, and 0 is
                    // returned when none does.
                    return Mathf.RoundToInt(val);
                }
            }
            return 0;
        }

        public bool HasRelevantGoodsChain(string goodsID, APlayer player, List<string> chain, bool checkInputs, bool checkOutputs)
        {
            // The entity takes the good in (checkInputs) or puts it out (checkOutputs); "+Tag" entries match goods with the tag
            List<string> related = new List<string>();
            GetRelatedGoods(related, player, false, false, checkInputs, checkOutputs);
            foreach (string g in related)
            {
                if (g == goodsID)
                {
                    return true;
                }
                // A "+Tag" entry such as "+Food" matches when the goods manager lists goodsID
                // among goods with that tag; with no manager instance only exact IDs match.
                if (g.StartsWith("+") && AGoodsManager.Instance != null && AGoodsManager.Instance.GetGoodsWithTag(g).Contains(goodsID))
                {
                    return true;
                }
            }
            return false;
        }

        public void GetRelatedGoods(List<string> results, APlayer player, bool p2, bool p3, bool includeInputs, bool includeOutputs)
        {
            // The caller's list is cleared first, then inputs are added before outputs; duplicates
            // are kept.
            results.Clear();
            if (includeInputs)
            {
                results.AddRange(GetTagsFromRoot(cTagGoodsInput));
            }
            if (includeOutputs)
            {
                results.AddRange(GetTagsFromRoot(cTagGoodsOutput));
            }
        }

        public bool IsInUpgradeLine(out string upgradeLine, out int upgradeLevel)
        {
            // Tag "UpgradeLine:<line>,<tier>"
            upgradeLine = "";
            // The out values are set before the early return, so callers get "" and 0 when there
            // is no upgrade tag.
            upgradeLevel = 0;
            List<string> lines = GetTagsFromRoot(cTagUpgradeLine);
            if (lines.Count == 0)
            {
                return false;
            }
            string tierText;
            // Only the first tag counts: "UpgradeLine:Farm,2" gives "Farm" and 2. A missing or
            // non-integer tier leaves the level at 0 but still returns true.
            AGame.Split(lines[0], ',', out upgradeLine, out tierText);
            int.TryParse(tierText, out upgradeLevel);
            return true;
        }

        public float GetConstructionCost(APlayer player, string costKey, ACity forCity)
        {
            // Tags "ConstructionCost:<resource>,<n>" (the data's form) or "ConstructionCost:<n>";
            // costKey picks the resource when given
            float cost;
            foreach (string entry in GetTagsFromRoot(cTagConstructionCost))
            {
                string[] parts = entry.Split(',');
                string valueText = parts[parts.Length - 1];
                // "ConstructionCost:ResProduction,40" is skipped when costKey is "ResGold" but
                // used when costKey is null or empty; single-value entries match any key, and
                // entries with three or more parts use their last part whatever the key.
                if (parts.Length == 2 && !string.IsNullOrEmpty(costKey) && parts[0] != costKey)
                {
                    continue;
                }
                if (float.TryParse(valueText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out cost))
                {
                    // The first entry that parses wins, so with no costKey only the first
                    // resource's cost is seen; player and forCity do not affect the result.
                    return cost;
                }
            }
            return 0f;
        }

        public MovementType GetMovementType()
        {
            // Tag "MovementType:<MovementType>"
            List<string> types = GetTagsFromRoot(cTagMovementType);
            MovementType mt;
            // Enum.TryParse is case-sensitive here, so "MovementType:land" does not match a member
            // named "Land"; only the first tag is tried.
            if (types.Count > 0 && Enum.TryParse(types[0], out mt))
            {
                return mt;
            }
            return MovementType.MT_Unspecified;
        }

        public string GetDisplayName(APlayer player = null)
        {
            string overrideName;
            // An override that is empty falls back to the string-table name
            // "Game-Entity-<ID>-DisplayName".
            if (player != null && player.GetDisplayNameOverrideForEntityType(this, out overrideName) && !string.IsNullOrEmpty(overrideName))
            {
                return overrideName;
            }
            return AStringTable.Instance.GetString(string.Format("Game-Entity-{0}-DisplayName", ID));
        }

        public void GetDisplayInfo(int playerNum, APlayer player, bool p2, out Sprite sprite, out string displayName, out string tooltip)
        {
            // An explicit player takes precedence over playerNum.
            APlayer usePlayer = player != null ? player : AGame.Instance.GetPlayer(playerNum);
            // The icon falls back to the ID when IconName is empty.
            sprite = AGame.LoadIcon(string.IsNullOrEmpty(IconName) ? ID : IconName);
            displayName = GetDisplayName(usePlayer);
            tooltip = AStringTable.Instance.GetString(string.Format("Game-Entity-{0}-Tooltip", ID));
        }

        public void GetDisplayDetails(ACity city, APlayer player, out Sprite sprite, out Color color, out string name, out string text, out ACanBuildResult canBuild)
        {
            sprite = AGame.LoadIcon(string.IsNullOrEmpty(IconName) ? ID : IconName);
            color = Color.white;
            name = GetDisplayName(player);
            text = AStringTable.Instance.GetString(string.Format("Game-Entity-{0}-Tooltip", ID));
            // Techs unlock a type by setting the player's "Available<ID>"
            bool available = player != null && player.GetComponent<AGameData>().GetFloatValue(cAvailablePrefix + ID, 0f) > 0f;
            canBuild = available ? ACanBuildResult.CBR_CanBuild : ACanBuildResult.CBR_Locked;
        }

        public string GetInfopediaContentCode()
        {
            return "Entity-" + ID;
        }

        public bool HasConstructionCost(APlayer player)
        {
            // This mirrors GetConstructionCost with no key, so only the first parsable cost entry
            // decides; a zero there gives false even if later entries are positive.
            return GetConstructionCost(player, null, null) > 0f;
        }

        public void PayCost(APlayer player, float scale, string reason, ACity forCity)
        {
            // The cost is taken from the city's production when building in a city, else from the player's production resource
            float cost = GetConstructionCost(player, null, forCity) * scale;
            // A cost of 40 with scale 0.5 takes 20; zero or negative costs, or a null player,
            // change nothing.
            if (cost <= 0f || player == null)
            {
                return;
            }
            // The amount is subtracted from the player's cConstructionCostResource value.
            player.GetComponent<AGameData>().AdjustBaseValue(cConstructionCostResource, -cost, true);
            ALogger.LogStatus(string.Format("Player {0} paid {1} for {2} ({3})", player.PlayerNum, cost, ID, reason));
        }

        public string GetSourceOverlayImageName()
        {
            List<string> src = GetTagsFromRoot(cTagSourceOverlay);
            return src.Count > 0 ? src[0] : "";
        }

        public string GetSourceOverlayTooltipText()
        {
            string src = GetSourceOverlayImageName();
            // A source overlay "Foo" shows the string "Foo-CardTitle"; no tag gives "".
            return string.IsNullOrEmpty(src) ? "" : AStringTable.Instance.GetString(src + "-CardTitle");
        }

        public int GetFilterAge()
        {
            // Tag "FilterAge:<n>"; without one the entity belongs to the first age
            List<string> ages = GetTagsFromRoot(cTagFilterAge);
            int age;
            // A tag whose value is not an integer also falls back to 1.
            if (ages.Count > 0 && int.TryParse(ages[0], out age))
            {
                return age;
            }
            return 1;
        }

        // Parameter tags ("Root:Value")
        public static string cTagMovementType = "MovementType:";
        /// <summary>
        /// These roots are public mutable statics; changing one changes tag parsing for every
        /// entity type.
        /// </summary>
        public static string cTagConstructionCost = "ConstructionCost:";
        public static string cTagGoodsInput = "GoodsInput:";
        public static string cTagGoodsOutput = "GoodsOutput:";
        public static string cTagUpgradeLine = "UpgradeLine:";
        public static string cTagSourceOverlay = "SourceOverlay:";
        public static string cTagFilterAge = "FilterAge:";
        public static string cAvailablePrefix = "Available";
        // Player resource construction costs are paid from
        public static string cConstructionCostResource = "ResProduction";
    }
}
