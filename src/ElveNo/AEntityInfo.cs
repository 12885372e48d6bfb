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
                if (tag.StartsWith(root))
                {
                    result.Add(tag.Substring(root.Length));
                }
            }
            return result;
        }

        public static Sprite LoadPortrait(string portraitName)
        {
            throw new NotImplementedException("unwritten: AEntityInfo.LoadPortrait");
        }

        public Dictionary<string, float> GetStartingDataFloatFromRoot(string root, bool stripRoot, Dictionary<string, float> results)
        {
            throw new NotImplementedException("unwritten: AEntityInfo.GetStartingDataFloatFromRoot");
        }

        public int GetStartingDataValueAsInt(string key, APlayer player)
        {
            throw new NotImplementedException("unwritten: AEntityInfo.GetStartingDataValueAsInt");
        }

        public bool HasRelevantGoodsChain(string goodsID, APlayer player, List<string> chain, bool checkInputs, bool checkOutputs)
        {
            throw new NotImplementedException("unwritten: AEntityInfo.HasRelevantGoodsChain");
        }

        public void GetRelatedGoods(List<string> results, APlayer player, bool p2, bool p3, bool includeInputs, bool includeOutputs)
        {
            throw new NotImplementedException("unwritten: AEntityInfo.GetRelatedGoods");
        }

        public bool IsInUpgradeLine(out string upgradeLine, out int upgradeLevel)
        {
            throw new NotImplementedException("unwritten: AEntityInfo.IsInUpgradeLine");
        }

        public float GetConstructionCost(APlayer player, string costKey, ACity forCity)
        {
            throw new NotImplementedException("unwritten: AEntityInfo.GetConstructionCost");
        }

        public MovementType GetMovementType()
        {
            throw new NotImplementedException("unwritten: AEntityInfo.GetMovementType");
        }

        public string GetDisplayName(APlayer player = null)
        {
            throw new NotImplementedException("unwritten: AEntityInfo.GetDisplayName");
        }

        public void GetDisplayInfo(int playerNum, APlayer player, bool p2, out Sprite sprite, out string displayName, out string tooltip)
        {
            throw new NotImplementedException("unwritten: AEntityInfo.GetDisplayInfo");
        }

        public void GetDisplayDetails(ACity city, APlayer player, out Sprite sprite, out Color color, out string name, out string text, out ACanBuildResult canBuild)
        {
            throw new NotImplementedException("unwritten: AEntityInfo.GetDisplayDetails");
        }

        public string GetInfopediaContentCode()
        {
            throw new NotImplementedException("unwritten: AEntityInfo.GetInfopediaContentCode");
        }

        public bool HasConstructionCost(APlayer player)
        {
            throw new NotImplementedException("unwritten: AEntityInfo.HasConstructionCost");
        }

        public void PayCost(APlayer player, float scale, string reason, ACity forCity)
        {
            throw new NotImplementedException("unwritten: AEntityInfo.PayCost");
        }

        public string GetSourceOverlayImageName()
        {
            throw new NotImplementedException("unwritten: AEntityInfo.GetSourceOverlayImageName");
        }

        public string GetSourceOverlayTooltipText()
        {
            throw new NotImplementedException("unwritten: AEntityInfo.GetSourceOverlayTooltipText");
        }

        public int GetFilterAge()
        {
            throw new NotImplementedException("unwritten: AEntityInfo.GetFilterAge");
        }
    }
}
