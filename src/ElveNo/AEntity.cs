/*
 * Root component shared by map entities, holding identity, owner, location, tags and an attachment
 * deck, and answering questions about them through its game data. Creation runs
 * CreateEntity(state) to pick the location and prefab. CreateEntity(prefab, ...) then builds the
 * object, chooses the entity subclass from the type's tags, applies starting data and attachments,
 * and registers it with the registry, owner and location. ApplyStateToObject then overwrites it
 * with the saved state, and CaptureState is the save side of that pair. DoPhaseUpdate refills
 * per-turn values at turn start, and DestroyEntity undoes the registrations before destroying the
 * object.
 */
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

        /// <summary>
        /// For example, type "Archer" with instance 3 gives "Archer_3"; GetNextInstanceID numbers
        /// instances per type, so the pair doesn't repeat among registered entities.
        /// </summary>
        public string GetUniqueID()
        {
            return TypeID + "_" + InstanceID;
        }

        public bool HasTag(string tagName, bool checkAttachments = false)
        {
            // Own tags are checked first; attachments are checked only when checkAttachments is
            // set.
            if (TagDict != null && TagDict.HasTag(tagName))
            {
                return true;
            }
            if (checkAttachments && Attachments != null)
            {
                // An attached card carrying the tag counts as the entity having it
                foreach (ACard c in Attachments.Current)
                {
                    if (c.HasTag(tagName))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public bool IsEliminated(bool checkPlayer = true)
        {
            // Removed, or dead and waiting in the graveyard
            if (IsRemoved || (CurrentLoc != null && AGame.Instance != null && CurrentLoc == AGame.Instance.Graveyard))
            {
                return true;
            }
            // The owner's elimination counts only for owned entities (PlayerNum above 0); a
            // missing player object counts as not eliminated.
            if (checkPlayer && PlayerNum > 0)
            {
                APlayer player = GetPlayer();
                return player != null && player.GetIsEliminated();
            }
            return false;
        }

        public APlayer GetPlayer()
        {
            // Goes through AGame.Instance, so it needs a running game.
            return AGame.Instance.GetPlayer(PlayerNum);
        }

        public int GetPlayerNum()
        {
            return PlayerNum;
        }

        public string GetDisplayName()
        {
            // An own name (named units, cities) first, then the owner's name for the type, then the type's name
            string ownName = GetEntityName();
            if (!string.IsNullOrEmpty(ownName))
            {
                return ownName;
            }
            APlayer player = GetPlayer();
            string overrideName;
            // An override counts only when the player returns true and the name is not empty.
            if (player != null && player.GetDisplayNameOverrideForEntity(this, out overrideName) && !string.IsNullOrEmpty(overrideName))
            {
                return overrideName;
            }
            return AEntityInfoManager.Instance.GetEntityInfoDisplayName(TypeID);
        }

        public string GetEntityName()
        {
            AGameData gd = GetComponent<AGameData>();
            return gd != null ? gd.GetStringValue(cEntityName) : null;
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
            // Order: own location, then the deployed tile's location, then the container's
            // location; the flags matter only when the entity itself is off the map.
            if (CurrentLoc != null)
            {
                return CurrentLoc;
            }
            AEntityCharacter ch = GetComponent<AEntityCharacter>();
            if (ch != null && includeDeployed && IsDeployed())
            {
                AEntityTile tile = ch.GetDeployedTile();
                if (tile != null)
                {
                    return tile.CurrentLoc;
                }
            }
            if (ch != null && includeContainer && IsContained())
            {
                AEntityCharacter container = ch.GetContainerUnit();
                if (container != null)
                {
                    return container.CurrentLoc;
                }
            }
            return null;
        }

        public bool IsContained()
        {
            AGameData gd = GetComponent<AGameData>();
            // These three checks rest on a non-empty string value in game data; an entity without
            // AGameData is none of them.
            return gd != null && !string.IsNullOrEmpty(gd.GetStringValue(cContainerUnit));
        }

        public bool IsContaining()
        {
            AGameData gd = GetComponent<AGameData>();
            return gd != null && !string.IsNullOrEmpty(gd.GetStringValue(cContainedUnit));
        }

        public bool IsDeployed()
        {
            AGameData gd = GetComponent<AGameData>();
            return gd != null && !string.IsNullOrEmpty(gd.GetStringValue(cDeployedTile));
        }

        public bool IsTemporaryUnit()
        {
            return HasTag(cTagTemporaryUnit);
        }

        public bool IsPooled()
        {
            // Spawn pool entities are kept apart from the owner's counts until they are really placed
            AGameData gd = GetComponent<AGameData>();
            return gd != null && gd.GetFloatValueAsBool(cIsPooled);
        }

        public bool IsArmyIdle()
        {
            // An army waiting for orders: units that report idleness, with moves left and no multi-turn move, or a multi-turn move they can go on with
            AEntityCharacter ch = GetComponent<AEntityCharacter>();
            // Only characters tagged CheckIdle and not removed can be idle.
            if (ch == null || IsRemoved || !HasTag(cTagCheckIdle))
            {
                return false;
            }
            ATileCoord target;
            foreach (AEntityCharacter unit in ch.GetArmyUnits(false, false))
            {
                AGameData unitData = unit.GetComponent<AGameData>();
                if (unitData != null && unitData.GetFloatValueAsBool(AEntityCharacter.cMarkedAsNotIdle))
                {
                    continue;
                }
                if (unit.CanContinueMultiTurnMove() || (unit.GetMoveStat() > 0f && !unit.GetMultiTurnMoveTarget(out target)))
                {
                    return true;
                }
            }
            return false;
        }

        public virtual void OnGameDataChange(string dataName, float deltaVal)
        {
            // A region's income follows its data (an event's food...); its own projections are the refresh's
            ACity city = GetComponent<ACity>();
            if (city != null && !dataName.StartsWith(AGame.cProjectedResource))
            {
                city.CheckRefreshEconomy();
            }
        }

        public void DestroyEntity(bool p0 = false, bool p1 = false, bool p2 = false, bool p3 = false)
        {
            // p0..p3 are passed on by callers for combat deaths and silent removals; the removal is the same
            if (IsRemoved)
            {
                return;
            }
            // An AI player's army groups let go of the unit while it still stands in its stack
            APlayerAI ai = (GetPlayer() != null && GetPlayer().PlayerType == APlayerType.PT_AI) ? GetPlayer().GetComponent<APlayerAI>() : null;
            if (this is AEntityCharacter && ai != null)
            {
                ai.OnUnitDestroyed((AEntityCharacter)this);
            }
            // From here on IsEliminated reports true for this entity.
            IsRemoved = true;
            if (CurrentLoc != null)
            {
                // Location, owner and registry are left in that order, and the GameObject is
                // destroyed last.
                CurrentLoc.RemoveEntity(this, false);
                CurrentLoc = null;
            }
            APlayer player = GetPlayer();
            if (player != null)
            {
                player.RemoveEntity(this, true, false);
                player.RemoveDataLinks(this);
            }
            if (AGame.Instance != null)
            {
                AGame.Instance.EntityRegistry.Unregister(this);
            }
            Destroy(gameObject);
        }

        public void DoPhaseUpdate(GamePhase phase, bool isStart)
        {
            // Only the turn-start phase does anything, and removed entities are left alone.
            if (IsRemoved || phase != GamePhase.cPhaseTurnStart)
            {
                return;
            }
            // Turn start: action points and card uses come back, then the turn-start action cards play
            AGameData gd = GetComponent<AGameData>();
            if (gd != null && gd.HasBaseValue(AEntityCharacter.cStatMovement + AGameData.cCapMax))
            {
                // Movement refills only when a max exists; a max of 2 sets movement to 2 whatever
                // was left.
                gd.SetBaseValue(AEntityCharacter.cStatMovement, gd.GetFloatValue(AEntityCharacter.cStatMovement + AGameData.cCapMax, 0f));
            }
            if (gd != null)
            {
                // A new turn: the unit has not moved in it yet (an air army that moved can't fly again)
                gd.SetBaseValueAsBool(AEntityCharacter.cMovedThisTurn, false);
            }
            if (gd != null && gd.HasBaseValue(ACard.cActionPoints + AGameData.cCapMax))
            {
                gd.SetBaseValue(ACard.cActionPoints, gd.GetFloatValue(ACard.cActionPoints + AGameData.cCapMax, 0f));
                // A city centre's frame shows its attack by this action point; the city's turn drew it before the refill
                ACity city = GetComponent<ACity>();
                if (city != null)
                {
                    city.UpdateFrame();
                }
            }
            // Buffs whose time has run out end
            if (gd != null)
            {
                gd.UpdateBuffs();
            }
            // A skip lasts one turn; a fortified unit stays out of the idle cycle
            if (gd != null && gd.HasBaseValue(AEntityCharacter.cMarkedAsNotIdle) && !gd.GetFloatValueAsBool(ACombatManager.cDataIsFortified))
            {
                gd.RemoveBaseValue(AEntityCharacter.cMarkedAsNotIdle);
            }
            if (Attachments != null)
            {
                foreach (ACard c in Attachments.Current)
                {
                    if (c.RefreshUseCountEachTurn)
                    {
                        // Cards flagged to refresh have their use count reset to the refresh value
                        // each turn.
                        c.UseCount = c.RefreshUseCountValue;
                    }
                }
            }
            AEntityInfo info = GetEntityInfo();
            if (info == null)
            {
                return;
            }
            foreach (string cardID in info.ActionCardsTurnStart)
            {
                ACard card = GetActionCard(cardID);
                // Only cards that can be played right now are played; the others are skipped
                // silently.
                if (card != null && card.CanPlay(this, false, null, true, GetPlayer(), false, true) == CanPlayResult.CPR_CanPlay)
                {
                    card.Play(this, null, GetPlayer());
                }
            }
        }

        public void SetPlayer(int playerNum, bool updateVisuals)
        {
            // The same owner is a no-op, so the entity is never removed and added back to one
            // player.
            if (PlayerNum == playerNum)
            {
                return;
            }
            APlayer oldPlayer = GetPlayer();
            if (oldPlayer != null)
            {
                oldPlayer.RemoveEntity(this, true, false);
                oldPlayer.RemoveDataLinks(this);
            }
            PlayerNum = playerNum;
            APlayer newPlayer = GetPlayer();
            if (newPlayer != null)
            {
                // The pooled flag is passed on, so a pooled entity stays out of the new owner's
                // counts.
                newPlayer.AddEntity(this, false, IsPooled(), true);
            }
        }

        public void ValidateLocation(ALocation loc)
        {
            if (loc == null)
            {
                // Only logs; the caller goes on with the placement either way.
                ALogger.LogWarningFormat("Entity {0} placed on a null location", GetUniqueID());
            }
            else if (CurrentLoc != null && CurrentLoc != loc && CurrentLoc.Entities.Contains(this))
            {
                ALogger.LogWarningFormat("Entity {0} added to {1} while still at {2}", GetUniqueID(), loc.TileCoord, CurrentLoc.TileCoord);
            }
        }

        public void OnAddToLocation(ALocation loc, bool isMove)
        {
            transform.position = loc.transform.position;
            // Entities with a unit layer keep it in their game data so stacks can be told apart
            AEntityCharacter ch = GetComponent<AEntityCharacter>();
            if (ch != null)
            {
                // For characters, the tile coord text is written under cLocationData and removed
                // again in OnRemoveFromLocation.
                GetComponent<AGameData>().SetBaseValue(cLocationData, loc.TileCoord.ToString());
            }
        }

        public void OnRemoveFromLocation(ALocation loc)
        {
            AEntityCharacter ch = GetComponent<AEntityCharacter>();
            if (ch != null)
            {
                GetComponent<AGameData>().RemoveStringValue(cLocationData);
            }
        }

        public Quaternion GetLocationAnchorRotation()
        {
            return transform.rotation;
        }

        public AttachAnchorType GetAttachAnchorType()
        {
            // Only the default anchor exists
            return AttachAnchorType.AT_Default;
        }

        public ACard GetActionCard(string cardID)
        {
            AEntityInfo info = GetEntityInfo();
            // Listed IDs are resolved from the definition zone; an unlisted or unresolved ID falls
            // through to the attachments' current cards.
            bool listed = info != null && (info.ActionCards.Contains(cardID) || info.ActionCardsTurnStart.Contains(cardID));
            if (listed)
            {
                ACard card = ADeckManager.Instance.FindCardAuto(cardID, DeckZone.DZ_Definition);
                if (card != null)
                {
                    return card;
                }
            }
            // Attached cards act as action cards too
            if (Attachments != null)
            {
                return Attachments.FindFirstCardByName(cardID, DeckZone.DZ_Current);
            }
            return null;
        }

        public List<ACard> GetActionCardsByTag(string tag)
        {
            List<ACard> found = new List<ACard>();
            AEntityInfo info = GetEntityInfo();
            if (info != null)
            {
                // Only the normal action card list is searched, not the turn-start cards or the
                // attachments.
                foreach (string cardID in info.ActionCards)
                {
                    ACard card = ADeckManager.Instance.FindCardAuto(cardID, DeckZone.DZ_Definition);
                    if (card != null && card.HasTag(tag))
                    {
                        found.Add(card);
                    }
                }
            }
            return found;
        }

        public bool HasActionCard(string cardID)
        {
            return GetActionCard(cardID) != null;
        }

        public ACard FindPlayerCard(string cardID)
        {
            APlayer player = GetPlayer();
            // The owner's definition copy is preferred, then the global deck.
            ACard card = player != null ? player.FindCard(cardID, DeckZone.DZ_Definition) : null;
            if (card == null)
            {
                card = ADeckManager.Instance.FindCardAuto(cardID, DeckZone.DZ_Definition);
            }
            return card;
        }

        public void CardEffectMessage(string payload)
        {
            // "Key,Value" sets that string data on the entity; a bare message is logged
            string key, val;
            // Split returns the part count; "Key,Value" with two or more parts stores Value as a
            // string under Key.
            if (AGame.Split(payload, ',', out key, out val) >= 2)
            {
                GetComponent<AGameData>().SetBaseValue(key, val);
                return;
            }
            ALogger.LogStatus(string.Format("Entity {0} message: {1}", GetUniqueID(), payload));
        }

        public void AddAttachment(ACard card)
        {
            // The attachment deck is made on first use.
            if (Attachments == null)
            {
                Attachments = new ADeck();
                Attachments.DeckName = cAttachmentDeck;
            }
            // A card without AllowDuplicates is never attached twice; a repeat is ignored
            // silently.
            if (!card.AllowDuplicates && Attachments.FindFirstCardByName(card.ID, DeckZone.DZ_Current) != null)
            {
                return;
            }
            Attachments.AddCardCopy(card, DeckZone.DZ_Current);
            // A passive attachment applies while attached
            if (card.ExecutionType == CardEffectExecutionType.CX_Passive)
            {
                card.PlayPassive(this, GetPlayer(), false, false);
            }
        }

        public string ApplyResourceKeySpecialNotation(string resKey)
        {
            // "%PLAYER%" in a key stands for the owner's number
            if (string.IsNullOrEmpty(resKey))
            {
                return resKey;
            }
            // For example, "Gold_%PLAYER%" on player 2 gives "Gold_2".
            return resKey.Replace("%PLAYER%", PlayerNum.ToString());
        }

        public void OnPlayerDataLinkChange(APlayer player, string dataName)
        {
            // The linked player value changed: entity game data named like it follows it
            AGameData gd = GetComponent<AGameData>();
            // Only a value the entity already holds is updated; other names are ignored.
            if (gd != null && gd.HasBaseValue(dataName))
            {
                gd.SetBaseValue(dataName, player.GetComponent<AGameData>().GetFloatValue(dataName, 0f));
            }
        }

        /// <summary>
        /// Copies what makes the entity again on load: its type, place, owner, tags,
        /// attachments, game data and a tile's state.
        /// </summary>
        public void CaptureState(AEntityState state)
        {
            state.TypeID = TypeID;
            state.InstanceID = InstanceID;
            // Off-map entities save an empty location, which CreateEntity(state) reads back as no
            // location.
            state.Location = (CurrentLoc != null) ? CurrentLoc.TileCoord.ToString() : "";
            state.PlayerNum = PlayerNum;
            state.IsRemoved = IsRemoved;
            // Tags are copied into a new list, so later tag changes don't alter the saved state.
            state.Tags = new List<string>(TagDict.Tags);
            state.Attachments = Attachments;
            AGameData gameData = GetComponent<AGameData>();
            if (gameData != null)
            {
                state.GameDataState = new AGameDataState();
                gameData.CaptureState(state.GameDataState);
            }
            // A tile: its slots' workers, its region's centre and (on a centre) the free workers
            AEntityTile tile = this as AEntityTile;
            if (tile != null)
            {
                state.TileState = new ATileState();
                state.TileState.CityCenter = (tile.CityCenter != null) ? tile.CityCenter.GetUniqueID() : null;
                // Slot states are added in slot order, so index i on load matches slot i.
                for (int i = 0; tile.TileSlots != null && i < tile.TileSlots.Count; i++)
                {
                    state.TileState.TileSlotStates.Add(new ATileSlotState());
                    tile.TileSlots[i].Capture(state.TileState.TileSlotStates[i]);
                }
                AWorkerManager workers = GetComponent<AWorkerManager>();
                if (workers != null)
                {
                    workers.CaptureState(state.TileState.WorkerPoolInfo, state.TileState.WorkerPoolData);
                }
            }
        }

        /// <summary>
        /// Makes a saved entity again at its saved place (none when it had no place) and gives it
        /// its saved state.
        /// </summary>
        public static AEntity CreateEntity(AEntityState state)
        {
            ALocation loc = string.IsNullOrEmpty(state.Location) ? null : AMapController.Instance.GetLocation(new ATileCoord(state.Location));
            // The prefab follows from the type, owner and place unless the save names one.
            string prefabName = !string.IsNullOrEmpty(state.PrefabName) ? state.PrefabName : GetPrefabNameForEntityType(AEntityInfoManager.Instance.Get(state.TypeID), AGame.Instance.GetPlayer(state.PlayerNum), loc);
            // isLoading is true here; the saved state then overwrites the type, instance ID,
            // owner, tags, attachments and game data set up during creation.
            AEntity entity = CreateEntity(prefabName, state.TypeID, loc, state.PlayerNum, true);
            if (entity != null)
            {
                ApplyStateToObject(state, entity.gameObject);
            }
            return entity;
        }

        public static AEntity CreateEntity(string prefabName, string typeID, ALocation loc, int playerNum, bool isLoading)
        {
            AEntityInfo info = AEntityInfoManager.Instance.Get(typeID);
            // An unknown type logs a warning and returns null without making an object.
            if (info == null)
            {
                ALogger.LogWarningFormat("CreateEntity: unknown entity type {0}", typeID);
                return null;
            }
            GameObject obj = null;
            // An empty name or a prefab not found under Resources falls back to an empty
            // GameObject named after the type.
            GameObject prefab = string.IsNullOrEmpty(prefabName) ? null : Resources.Load<GameObject>(prefabName);
            if (prefab != null)
            {
                obj = Instantiate(prefab);
                obj.name = typeID;
            }
            else
            {
                obj = new GameObject(typeID);
            }
            // Every entity gets AGameData, since the starting data below and many checks read it.
            if (obj.GetComponent<AGameData>() == null)
            {
                obj.AddComponent<AGameData>();
            }
            AEntity ent = obj.GetComponent<AEntity>();
            if (ent == null)
            {
                // A prefab that already has an AEntity keeps it; otherwise the first matching tag
                // decides: unit, then the tile kinds, then building, else a plain AEntity.
                if (info.HasTag(cTagUnit))
                {
                    ent = obj.AddComponent<AEntityCharacter>();
                }
                else if (info.HasTag(AEntityTile.cTagTileImprovement) || info.HasTag(cTagCityCenter) || info.HasTag(cTagTown) || info.HasTag(cTagMapTile))
                {
                    ent = obj.AddComponent<AEntityTile>();
                }
                else if (info.HasTag(cTagBuilding))
                {
                    ent = obj.AddComponent<AEntityBuilding>();
                }
                else
                {
                    ent = obj.AddComponent<AEntity>();
                }
            }
            ent.TypeID = typeID;
            ent.PlayerNum = playerNum;
            // The instance ID is taken before registering, so the scan doesn't count the new
            // entity.
            ent.InstanceID = GetNextInstanceID(typeID);
            ent.UpdatePriority = info.UpdatePriority;
            ent.TagDict.AddTags(info.Tags);
            AEntityCharacter ch = ent as AEntityCharacter;
            if (ch != null)
            {
                ch.UnitLayer = info.UnitLayer;
                ch.MoveType = info.GetMovementType();
            }
            AGameData gd = obj.GetComponent<AGameData>();
            APlayer player = AGame.Instance.GetPlayer(playerNum);
            ApplyStartingData(info.StartingData, gd, player, ent, typeID, false);
            // A starting movement of 3 gives a max of 3 and records the spawn turn; loading skips
            // this, as saved game data is applied afterward.
            if (ch != null && !isLoading)
            {
                // A unit's starting movement is its per-turn amount, refilled each turn start
                gd.SetBaseValue(AEntityCharacter.cStatMovement + AGameData.cCapMax, gd.GetFloatValue(AEntityCharacter.cStatMovement, 0f));
                gd.SetBaseValue(AEntityCharacter.cSpawnTurn, AGame.Instance.TurnCount);
            }
            foreach (string attachID in info.Attachments)
            {
                // Missing attachment cards are logged and skipped; the rest still attach.
                ACard card = ACard.FindFromText(attachID);
                if (card == null)
                {
                    ALogger.LogWarningFormat("CreateEntity {0}: attachment {1} not found", typeID, attachID);
                    continue;
                }
                ent.AddAttachment(card);
            }
            AGame.Instance.EntityRegistry.Register(ent);
            if (player != null)
            {
                player.AddEntity(ent, isLoading, false, true);
            }
            if (loc != null)
            {
                loc.AddEntity(ent, isLoading);
            }
            else if (!ent.AllowedToHaveNoLocation)
            {
                ALogger.LogWarningFormat("CreateEntity: {0} created without a location", ent.GetUniqueID());
            }
            return ent;
        }

        public static void ApplyStateToObject(AEntityState state, GameObject obj)
        {
            AEntity entity = obj.GetComponent<AEntity>();
            if (entity != null)
            {
                entity.TypeID = state.TypeID;
                entity.InstanceID = state.InstanceID;
                entity.PlayerNum = state.PlayerNum;
                entity.IsRemoved = state.IsRemoved;
                // Tags are replaced by the saved ones, not merged with the type's tags set during
                // creation.
                entity.TagDict.Clear();
                entity.TagDict.AddTags(state.Tags);
                entity.Attachments = state.Attachments;
            }
            AGameData gameData = obj.GetComponent<AGameData>();
            if (gameData != null && state.GameDataState != null)
            {
                gameData.ApplyState(state.GameDataState);
            }
            // A tile: its region's centre (made again before it: a region claims tiles once it exists),
            // its slots' workers and (on a centre) the free workers
            AEntityTile tile = obj.GetComponent<AEntityTile>();
            if (tile != null && state.TileState != null)
            {
                // The centre is looked up by unique ID, so it must already exist; an ID that finds
                // no tile leaves the field null.
                tile.CityCenter = string.IsNullOrEmpty(state.TileState.CityCenter) ? null : AGame.Instance.FindEntityByID(state.TileState.CityCenter) as AEntityTile;
                // The loop is bounded by both counts, so when slot counts differ only the overlap
                // is applied.
                for (int i = 0; tile.TileSlots != null && i < tile.TileSlots.Count && i < state.TileState.TileSlotStates.Count; i++)
                {
                    tile.TileSlots[i].Apply(state.TileState.TileSlotStates[i]);
                }
                AWorkerManager workers = obj.GetComponent<AWorkerManager>();
                if (workers != null)
                {
                    workers.ApplyState(state.TileState.WorkerPoolInfo, state.TileState.WorkerPoolData);
                }
            }
        }

        public static void ApplyStartingData(List<string> startingData, AGameData gameData, APlayer player, AEntity entity, string sourceName, bool isUpdate)
        {
            // Each entry is "Key,Value": a number sets (or, on an update, adds to) that game data value; other
            // text is stored as a string value. Entries without a value are skipped with a warning.
            foreach (string entry in startingData)
            {
                if (string.IsNullOrEmpty(entry))
                {
                    continue;
                }
                int comma = entry.IndexOf(',');
                // comma <= 0 catches both no comma (-1) and an empty key (comma first).
                if (comma <= 0)
                {
                    ALogger.LogWarning(string.Format("Starting data of {0}: no value in [{1}]", sourceName, entry));
                    continue;
                }
                string key = entry.Substring(0, comma).Trim();
                string valueText = entry.Substring(comma + 1).Trim();
                float value;
                // Invariant culture makes "1.5" parse the same under any locale. "Health,10" sets
                // 10, or adds 10 on an update, while a non-number value is stored as text even on
                // an update.
                if (float.TryParse(valueText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
                {
                    if (isUpdate)
                    {
                        gameData.AdjustBaseValue(key, value);
                    }
                    else
                    {
                        gameData.SetBaseValue(key, value);
                    }
                }
                else
                {
                    gameData.SetBaseValue(key, valueText);
                }
            }
        }

        public static string GetPrefabNameForEntityType(AEntityInfo info, APlayer player, ALocation loc)
        {
            // Entities/<kind>/<type ID>; the owner and place don't change the model here
            if (info == null)
            {
                return null;
            }
            // A unit type with ID X gives "Entities/Units/X"; the unit tag wins when both unit and
            // building tags are set.
            string kind = info.HasTag(cTagUnit) ? "Units" : (info.HasTag(cTagBuilding) ? "Buildings" : "Misc");
            return string.Format("Entities/{0}/{1}", kind, info.ID);
        }

        // Kinds of entity by info tag
        public static string cTagUnit = "Unit";
        public static string cTagBuilding = "Building";
        public static string cTagCityCenter = "CityCenter";
        public static string cTagTown = "Town";
        public static string cTagMapTile = "MapTile";
        public static string cTagTemporaryUnit = "TemporaryUnit";
        // Entity string data: the unit holding this one, the unit it holds, the tile it is deployed to, its tile coord
        public static string cContainerUnit = "ContainerUnit";
        public static string cContainedUnit = "ContainedUnit";
        public static string cDeployedTile = "DeployedTile";
        public static string cLocationData = "LocationCoord";
        public static string cIsPooled = "IsPooled";

        /// <summary>
        /// One more than the highest instance ID of that type in the entity registry.
        /// </summary>
        public static int GetNextInstanceID(string typeID)
        {
            // Scans the whole registry, so the cost grows with the entity count. With instances 1
            // and 4 of a type it returns 5; gaps are not reused, and a type with no instances gets
            // 1.
            int maxID = 0;
            foreach (HashSet<AEntity> set in AGame.Instance.EntityRegistry.Registry.Values)
            {
                foreach (AEntity e in set)
                {
                    if (e != null && e.TypeID == typeID && e.InstanceID > maxID)
                    {
                        maxID = e.InstanceID;
                    }
                }
            }
            return maxID + 1;
        }
    }
}
