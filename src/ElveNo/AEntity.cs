using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Root component of every game object on the map (units, tiles, buildings). Identified by
    /// TypeID (its AEntityInfo) and InstanceID; GetUniqueID combines both.
    /// </summary>
    public class AEntity : MonoBehaviour
    {
        public static string cTagCheckIdle = "CheckIdle";
        public static string cTagTrackBySpawnRegion = "TrackBySpawnRegion";
        public static string cTagRoadAnchor = "RoadAnchor";
        public static string cAttachmentDeck = "AttachmentDeck";
        public static string cTagPrefixGameDataTooltip = "GameDataTooltip-";
        public static string cTagPrefixActionCardTooltip = "ActionCardTooltip-";
        public static string cTagPrefixGameDataKillAtZero = "GameDataKillAtZero-";
        public static string cTagPrefixGameDataMeter = "GameDataMeter-";
        public static string cSpawnRegion = "SpawnRegion";
        public static string cEntityName = "EntityName";

        public string TypeID;
        public int InstanceID;
        public int PlayerNum;
        public ALocation CurrentLoc;
        public bool IsRemoved;
        public ATagDict TagDict = new ATagDict();
        public ADeck Attachments;
        public float UpdatePriority;
        public bool AllowedToHaveNoLocation;
        public bool AttachToSocket;
        public Sprite IconSprite;

        public string GetUniqueID()
        {
            return TypeID + "_" + InstanceID;
        }

        public bool HasTag(string tagName, bool checkAttachments = false)
        {
            if (TagDict != null && TagDict.HasTag(tagName))
            {
                return true;
            }
            if (checkAttachments)
            {
                throw new NotImplementedException("unwritten: AEntity.HasTag");
            }
            return false;
        }

        public bool IsEliminated(bool checkPlayer = true)
        {
            throw new NotImplementedException("unwritten: AEntity.IsEliminated");
        }

        public APlayer GetPlayer()
        {
            return AGame.Instance.GetPlayer(PlayerNum);
        }

        public int GetPlayerNum()
        {
            return PlayerNum;
        }

        public string GetDisplayName()
        {
            throw new NotImplementedException("unwritten: AEntity.GetDisplayName");
        }

        public string GetEntityName()
        {
            throw new NotImplementedException("unwritten: AEntity.GetEntityName");
        }

        public AEntityInfo GetEntityInfo()
        {
            return AEntityInfoManager.Instance.Get(TypeID);
        }

        public bool IsOnMap()
        {
            return CurrentLoc != null;
        }

        public ALocation GetLocation(bool includeContainer = false, bool includeDeployed = false)
        {
            throw new NotImplementedException("unwritten: AEntity.GetLocation");
        }

        public bool IsContained()
        {
            throw new NotImplementedException("unwritten: AEntity.IsContained");
        }

        public bool IsContaining()
        {
            throw new NotImplementedException("unwritten: AEntity.IsContaining");
        }

        public bool IsDeployed()
        {
            throw new NotImplementedException("unwritten: AEntity.IsDeployed");
        }

        public bool IsTemporaryUnit()
        {
            throw new NotImplementedException("unwritten: AEntity.IsTemporaryUnit");
        }

        public bool IsPooled()
        {
            throw new NotImplementedException("unwritten: AEntity.IsPooled");
        }

        public bool IsArmyIdle()
        {
            throw new NotImplementedException("unwritten: AEntity.IsArmyIdle");
        }

        public virtual void OnGameDataChange(string dataName, float deltaVal)
        {
        }

        public void DestroyEntity(bool p0 = false, bool p1 = false, bool p2 = false, bool p3 = false)
        {
            throw new NotImplementedException("unwritten: AEntity.DestroyEntity");
        }

        public void DoPhaseUpdate(GamePhase phase, bool isStart)
        {
            throw new NotImplementedException("unwritten: AEntity.DoPhaseUpdate");
        }

        public void SetPlayer(int playerNum, bool updateVisuals)
        {
            throw new NotImplementedException("unwritten: AEntity.SetPlayer");
        }

        public void ValidateLocation(ALocation loc)
        {
            throw new NotImplementedException("unwritten: AEntity.ValidateLocation");
        }

        public void OnAddToLocation(ALocation loc, bool isMove)
        {
            throw new NotImplementedException("unwritten: AEntity.OnAddToLocation");
        }

        public void OnRemoveFromLocation(ALocation loc)
        {
            throw new NotImplementedException("unwritten: AEntity.OnRemoveFromLocation");
        }

        public Quaternion GetLocationAnchorRotation()
        {
            throw new NotImplementedException("unwritten: AEntity.GetLocationAnchorRotation");
        }

        public AttachAnchorType GetAttachAnchorType()
        {
            throw new NotImplementedException("unwritten: AEntity.GetAttachAnchorType");
        }

        public ACard GetActionCard(string cardID)
        {
            throw new NotImplementedException("unwritten: AEntity.GetActionCard");
        }

        public List<ACard> GetActionCardsByTag(string tag)
        {
            throw new NotImplementedException("unwritten: AEntity.GetActionCardsByTag");
        }

        public bool HasActionCard(string cardID)
        {
            throw new NotImplementedException("unwritten: AEntity.HasActionCard");
        }

        public ACard FindPlayerCard(string cardID)
        {
            throw new NotImplementedException("unwritten: AEntity.FindPlayerCard");
        }

        public void CardEffectMessage(string payload)
        {
            throw new NotImplementedException("unwritten: AEntity.CardEffectMessage");
        }

        public void AddAttachment(ACard card)
        {
            throw new NotImplementedException("unwritten: AEntity.AddAttachment");
        }

        public string ApplyResourceKeySpecialNotation(string resKey)
        {
            throw new NotImplementedException("unwritten: AEntity.ApplyResourceKeySpecialNotation");
        }

        public void OnPlayerDataLinkChange(APlayer player, string dataName)
        {
            throw new NotImplementedException("unwritten: AEntity.OnPlayerDataLinkChange");
        }

        public void CaptureState(AEntityState state)
        {
            throw new NotImplementedException("unwritten: AEntity.CaptureState");
        }

        public static AEntity CreateEntity(AEntityState state)
        {
            throw new NotImplementedException("unwritten: AEntity.CreateEntity");
        }

        public static AEntity CreateEntity(string prefabName, string typeID, ALocation loc, int playerNum, bool isLoading)
        {
            throw new NotImplementedException("unwritten: AEntity.CreateEntity");
        }

        public static void ApplyStateToObject(AEntityState state, GameObject obj)
        {
            throw new NotImplementedException("unwritten: AEntity.ApplyStateToObject");
        }

        public static void ApplyStartingData(List<string> startingData, AGameData gameData, APlayer player, AEntity entity, string sourceName, bool isUpdate)
        {
            throw new NotImplementedException("unwritten: AEntity.ApplyStartingData");
        }

        public static string GetPrefabNameForEntityType(AEntityInfo info, APlayer player, ALocation loc)
        {
            throw new NotImplementedException("unwritten: AEntity.GetPrefabNameForEntityType");
        }
    }
}
