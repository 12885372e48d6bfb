/*
 * Changes who owns a map location, computes and caches per-player move costs, searches nearby
 * locations for displaced armies or owned land, filters buildings, and picks representative or
 * target units. Several members share state on the location. CachedMoveCostPerPlayer is filled by
 * GetMoveCost and emptied by ResetMoveCostCache. The per-layer army caches and their dirty flags
 * are reset by ClearArmyUnitCache and refilled lazily by GetArmyUnits through GetArmyUnitsSlow.
 * MoveTypeCached holds the terrain move types for a single player. The scratch lists
 * TempGetEntities, TempUnitCountList and TempArmyListCheckSubset are reused, so a count or
 * filtered result stays valid only until the next call that uses the same list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	public partial class ALocation : MonoBehaviour, IToolTipText, IGameEventTargetable, IPhaseUpdater, ISelectable
	{
		/// <summary>
		/// Fake neutral players are rejected with a warning. Otherwise the steps are: reassign
		/// buildings, clear city and town links or rival influence, move the tile between player
		/// registries, move unit tracking counts, refresh borders and hidden data, and mark the
		/// minimap tile dirty. oldVisRadiusOverride is only forwarded to
		/// RemoveBorderVisionRadiusForPlayer.
		/// </summary>
		public void SetPlayer(int toPlayer, bool allowClearEmptyTiles = true, bool ignoreOutposts = false, int oldVisRadiusOverride = -1)
		{
			if (AGame.Instance.IsFakeNeutralPlayer(toPlayer))
			{
				ALogger.LogWarning(string.Format("Cannot SetPlayer to fake player {0}!", toPlayer));
				return;
			}
			// The previous owner is kept before PlayerNum is overwritten, because border vision
			// removal, the registry transfer and the tracking counts all need both owners.
			int oldPlayerNum = PlayerNum;
			PlayerNum = toPlayer;
			RemoveBorderVisionRadiusForPlayer(oldPlayerNum, PlayerNum, oldVisRadiusOverride);
			// The pooled list is returned at the end of the loop. The three-argument GetBuildings
			// clears it before filling it, so leftovers from earlier users of the pool do not
			// matter.
			List<AEntity> buildings = AObjectPoolManager.EntityListPool.Get();
			GetBuildings(buildings, "");
			foreach (AEntity current in buildings)
			{
				if (current.PlayerNum != toPlayer)
				{
					current.SetPlayer(toPlayer, true);
				}
			}
			AObjectPoolManager.EntityListPool.Return(buildings);
			AEntityTile tile = GetTile();
			bool tileDestroyed = false;
			// An owner of zero or less counts as unowned. The tile is detached from its city
			// centre, and every town influence on it is switched off.
			if (PlayerNum <= 0)
			{
				if (tile != null)
				{
					if (tile.CityCenter != null)
					{
						tile.CityCenter.GetComponent<ACity>().RemoveControlledLocation(TileCoord, true);
						tile.CityCenter = null;
					}
					foreach (ATown aTown in tile.GetTownInfluence())
					{
						tile.SetTownInfluence(aTown, false);
					}
				}
				// The empty settled tile is destroyed only when the caller allows it. With
				// ignoreOutposts set, a tile tagged as an outpost survives. tileDestroyed keeps
				// the registry transfer below from touching the destroyed tile.
				if (allowClearEmptyTiles && tile != null && tile.TypeID == AMapController.Instance.EmptySettledTileID && (!ignoreOutposts || !tile.HasTag(ACity.cTagOutpostTile, false)))
				{
					tileDestroyed = true;
					tile.DestroyEntity(false, false, true, false);
				}
			}
			else
			{
				List<ACity> influencingCities = GetInfluencingCities();
				RemoveAllInfluence(influencingCities);
			}
			// wasPooled is read before removal and passed on. A negative or fake-neutral old owner
			// falls back to player 0's registry, so the tile is always removed from some registry.
			if (PlayerNum != oldPlayerNum && tile != null && !tileDestroyed)
			{
				bool wasPooled = tile.IsPooled();
				if (oldPlayerNum >= 0 && !AGame.Instance.IsFakeNeutralPlayer(oldPlayerNum))
				{
					AGame.Instance.GetPlayer(oldPlayerNum).RemoveEntity(tile, true, wasPooled);
				}
				else
				{
					AGame.Instance.GetPlayer(0).RemoveEntity(tile, true, wasPooled);
				}
				tile.PlayerNum = PlayerNum;
				// A negative new owner gets no registry entry, so the tile is removed above and
				// never re-added.
				if (PlayerNum >= 0 && PlayerNum != oldPlayerNum)
				{
					AGame.Instance.GetPlayer(PlayerNum).AddEntity(tile, false, false, true);
				}
				if (PlayerNum <= 0)
				{
					tile.UpdateWorkerSlots(true, false);
				}
			}
			if (PlayerNum > 0)
			{
				if (tile == null)
				{
					// A newly owned location with no tile gets an empty settled tile for the new
					// owner. The local tile variable stays null for the rest of this call.
					AMapController.Instance.CreateMapTile(AMapController.Instance.EmptySettledTileID, TileCoord, toPlayer);
				}
				if (PlayerNum != oldPlayerNum)
				{
					// This block runs only when the new owner is positive and differs from the old
					// one. For each unit here that is not pooled, its type count moves from the
					// old owner to the new one, and fake players and missing players are skipped.
					// For example, two units of type T: old owner −2 for T, new owner +2 for T.
					foreach (AEntityCharacter aentityCharacter in GetArmy(AGame.cUnitLayerAll, false))
					{
						if (!aentityCharacter.IsPooled())
						{
							if (!AGame.Instance.IsFakeNeutralPlayer(oldPlayerNum))
							{
								APlayer oldOwner = AGame.Instance.GetPlayer(oldPlayerNum);
								if (oldOwner != null)
								{
									oldOwner.AdjustEntityTrackingCount(aentityCharacter.TypeID, -1);
								}
							}
							if (!AGame.Instance.IsFakeNeutralPlayer(PlayerNum))
							{
								APlayer newOwner = AGame.Instance.GetPlayer(PlayerNum);
								if (newOwner != null)
								{
									newOwner.AdjustEntityTrackingCount(aentityCharacter.TypeID, 1);
								}
							}
						}
					}
				}
			}
			// The border between this location and each neighbour depends on both owners, so this
			// location and every adjacent one recompute their border tiles.
			UpdateBorderTiles();
			List<ALocation> adjacentLocations = AMapController.Instance.GetAdjacentLocations(TileCoord);
			foreach (ALocation alocation in adjacentLocations)
			{
				alocation.UpdateBorderTiles();
			}
			// Reveal data for a hidden-until-revealed tile is reapplied only when the old and new
			// owners differ in whether the tile is hidden from them. The old owner's state is
			// passed in.
			if (tile != null && tile.HasTag(AEntityTile.cTagHiddenUntilRevealed, false))
			{
				bool hiddenToNewOwner = tile.IsHiddenTo(PlayerNum);
				bool hiddenToOldOwner = tile.IsHiddenTo(oldPlayerNum);
				if (hiddenToNewOwner != hiddenToOldOwner)
				{
					tile.ApplyRevealHiddenData(hiddenToOldOwner);
				}
			}
			AMinimapPanel.Instance.SetMinimapTileAsDirty(TileCoord);
		}

		/// <summary>
		/// Nothing happens in any of these cases: the location is unowned, it is empty, every unit
		/// has the enter-peaceful tag (unless forced), or the army's owner may enter
		/// diplomatically. The army's owner, movement type and layer all come from army[0].
		/// Destinations are tried in order: a valid location within 5 rings, then the owner's
		/// FindSafeArmyLocation, and finally each unit's ReturnHome.
		/// </summary>
		public void DisplacePeacefulArmies(bool forceDisplacement)
		{
			if (PlayerNum <= 0)
			{
				return;
			}
			List<AEntityCharacter> army = GetArmy(AGame.cUnitLayerAll, false);
			if (army == null || army.Count == 0)
			{
				return;
			}
			if (!forceDisplacement && AEntityCharacter.HasTagForAllInGroup(army, AEntityCharacter.cTagEnterPeacefulTerritory, true))
			{
				return;
			}
			AEntityCharacter firstUnit = army[0];
			int playerNum = firstUnit.PlayerNum;
			if (CanEnterDiplomatically(playerNum, true))
			{
				return;
			}
			int maxSearchRadius = 5;
			ALocation closestValid = GetClosestValid(playerNum, army.Count, maxSearchRadius, firstUnit.GetMovementType(), firstUnit.UnitLayer);
			APlayer player = AGame.Instance.GetPlayer(playerNum);
			if (closestValid == null)
			{
				closestValid = player.FindSafeArmyLocation(army);
			}
			if (closestValid == null)
			{
				foreach (AEntityCharacter unit in army)
				{
					unit.ReturnHome();
				}
				return;
			}
			// An AI owner is told about the forced move before any unit moves, passing the first
			// unit and the destination.
			if (player.PlayerType == APlayerType.PT_AI)
			{
				player.GetComponent<APlayerAI>().NotifyForcedMovement(firstUnit, closestValid);
			}
			// Every unit is sent to the same destination one at a time, and each move result is
			// discarded.
			foreach (AEntityCharacter unit in army)
			{
				MoveResult moveResult;
				unit.MoveTo(closestValid, false, false, false, true, false, out moveResult, true);
			}
		}

		/// <summary>
		/// Searches rings at distances 1 to maxSearchRadius around this location, never distance 0,
		/// and returns the first acceptable location in the order each ring is listed. Acceptable
		/// means: diplomatic entry is allowed, no units fail the PRQ_NotMatch relationship test,
		/// there is space for spaceRequired units on the layer, and the terrain allows moveType. A
		/// tile owned by someone else is accepted only if it has no possible defenders. A radius of
		/// 0 or less returns null immediately.
		/// </summary>
		public ALocation GetClosestValid(int forPlayer, int spaceRequired, int maxSearchRadius, MovementType moveType, int unitLayer)
		{
			List<ALocation> list = new List<ALocation>();
			for (int i = 1; i <= maxSearchRadius; i++)
			{
				// One list is reused for every ring, so it is cleared before each ring is filled.
				list.Clear();
				AMapController.Instance.GetAllLocationsAtDistance(list, TileCoord, i);
				foreach (ALocation alocation in list)
				{
					if (alocation.CanEnterDiplomatically(forPlayer, true) && !alocation.HasAnyUnits(PlayerRelationshipQuery.PRQ_NotMatch, forPlayer, false, false, PlayerRelationshipQuery.PRQ_Default, false, false) && alocation.HasSpaceFor(spaceRequired, forPlayer, unitLayer) && alocation.CanMoveToByType(moveType, forPlayer))
					{
						AEntityTile tile = alocation.GetTile();
						if (!(tile != null) || tile.PlayerNum == forPlayer)
						{
							return alocation;
						}
						List<AUnitStatus> possibleDefenders = tile.GetPossibleDefenders(false);
						if (possibleDefenders == null || possibleDefenders.Count <= 0)
						{
							return alocation;
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// An ownedByPlayer of −1 means any positive owner. Subregion tiles are skipped when their
		/// city is a vassal or an outpost and that kind is not allowed. The nearest tile wins, and
		/// the strict less-than keeps the first one found on a tie: distances 3, 2, 2 give the
		/// first tile at 2. Returns null when nothing qualifies.
		/// </summary>
		public ALocation GetClosestPlayerOwned(int ownedByPlayer, int maxTilesToCheck, bool allowVassal, bool allowOutpost)
		{
			List<AEntityTile> tilesInArea = AMapController.Instance.GetTilesInArea(TileCoord, maxTilesToCheck);
			int closestDistance = int.MaxValue;
			ALocation result = null;
			foreach (AEntityTile aentityTile in tilesInArea)
			{
				if (ownedByPlayer != -1 && aentityTile.PlayerNum != ownedByPlayer)
				{
					continue;
				}
				if (ownedByPlayer == -1 && aentityTile.PlayerNum <= 0)
				{
					continue;
				}
				if ((!allowOutpost || !allowVassal) && aentityTile.IsSubregion())
				{
					ACity city = aentityTile.GetCity(false);
					if ((!allowVassal && city.IsVassal()) || (!allowOutpost && city.IsOutpost()))
					{
						continue;
					}
				}
				int distance = aentityTile.CurrentLoc.DistanceTo(this, true);
				if (distance < closestDistance)
				{
					closestDistance = distance;
					result = aentityTile.CurrentLoc;
				}
			}
			return result;
		}

		public ATerrainType GetTerrainType()
		{
			return AMapController.Instance.GetTerrain(TerrainType);
		}

		/// <summary>
		/// −1 recurses once for each player. The cost is computed with black map treated as empty
		/// and stored in the player's table under the TileCoord hash. The whole local cache is then
		/// cleared, so later queries recompute instead of reading values cached before the change.
		/// </summary>
		public void UpdateMoveCostForPlayer(int playerNum)
		{
			if (playerNum == -1)
			{
				foreach (APlayer aplayer in AGame.Instance.Players)
				{
					UpdateMoveCostForPlayer(aplayer.PlayerNum);
				}
				return;
			}
			int hashCode = TileCoord.GetHashCode();
			float moveCost = GetMoveCost(playerNum, null, true);
			AGame.Instance.GetPlayer(playerNum).UpdateMoveCost(hashCode, moveCost);
			ResetMoveCostCache();
		}

		public float GetMoveCost(AEntityCharacter forEntity, bool treatBlackmapAsEmpty)
		{
			return GetMoveCost(forEntity.PlayerNum, forEntity, treatBlackmapAsEmpty);
		}

		public float GetMoveCost(int entityPlayer, AEntityCharacter forEntity, bool treatBlackmapAsEmpty)
		{
			// Fake neutral players always get 0. A non-null forEntity overrides entityPlayer with
			// its own owner.
			if (AGame.Instance.IsFakeNeutralPlayer(entityPlayer))
			{
				return 0f;
			}
			if (forEntity != null)
			{
				entityPlayer = forEntity.PlayerNum;
			}
			if (entityPlayer == -1)
			{
				ALogger.LogWarning(string.Format("EntityPlayer is {0}, forEntity {1}", entityPlayer, forEntity));
			}
			float baseMoveCost = 10f;
			// When the location is unrevealed to a player other than 0, the flat base cost of 10
			// is returned, and it is not cached. A player of −1 is treated as revealed.
			if (treatBlackmapAsEmpty)
			{
				bool isRevealed = true;
				if (entityPlayer != -1)
				{
					isRevealed = GetIsRevealed(entityPlayer, false);
				}
				if (!isRevealed && entityPlayer != 0)
				{
					return baseMoveCost;
				}
			}
			// The key is known to be absent after a failed TryGetValue, so the Add at the end
			// cannot throw on a duplicate.
			if (CachedMoveCostPerPlayer.TryGetValue(entityPlayer, out float cachedCost))
			{
				return cachedCost;
			}
			// The terrain's move cost data defaults to 10, and the owner's terrain adjustment is
			// added unless the player is −1.
			float moveCost = GetTerrainType().GetData(ATerrainType.cTerrainMoveCost, baseMoveCost);
			if (entityPlayer != -1)
			{
				float terrainMoveCostAdjust = AGame.Instance.GetPlayer(entityPlayer).GetTerrainMoveCostAdjust(GetTerrainType());
				moveCost += terrainMoveCostAdjust;
			}
			// A road caps a cost above 10 at 10. Any cost of 10 or less becomes exactly 5, even a
			// lower one: terrain 4 with a road gives 5. Example: 15 − 2 = 13, then the road makes
			// it 10.
			if (HasAnyRoad())
			{
				if (moveCost > baseMoveCost)
				{
					moveCost = baseMoveCost;
				}
				else
				{
					moveCost = 0.5f * baseMoveCost;
				}
			}
			// Lower bound: without a road, terrain cost 2 becomes 2.5.
			if (moveCost < 2.5f)
			{
				moveCost = 2.5f;
			}
			CachedMoveCostPerPlayer.Add(entityPlayer, moveCost);
			return moveCost;
		}

		public void ResetMoveCostCache()
		{
			CachedMoveCostPerPlayer.Clear();
		}

		/// <summary>
		/// Targets are chosen in this order: the first living character whose owner the attacker is
		/// hostile to, then the first hostile entity that is a city tile, then a random hostile
		/// entity drawn with the game's random stream. infoParams is not read. An invalid attacker
		/// or no hostile entities gives null.
		/// </summary>
		public AEntity SelectBestEntity(int attackerPlayer, ASplitTargetInfoParams infoParams)
		{
			APlayer player = AGame.Instance.GetPlayer(attackerPlayer);
			if (player == null)
			{
				ALogger.LogWarning(string.Format("SelectBestEntity: player {0} is invalid!", attackerPlayer));
				return null;
			}
			List<AEntityCharacter> entitiesWithComponent = this.GetEntitiesWithComponent<AEntityCharacter>();
			if (entitiesWithComponent != null && entitiesWithComponent.Count > 0)
			{
				foreach (AEntityCharacter aentityCharacter in entitiesWithComponent)
				{
					if (aentityCharacter == null)
					{
						ALogger.LogWarning("SelectBestEntity - skipping null entity in ecList");
					}
					else if (aentityCharacter.IsAlive(false) && player.IsHostileTo(aentityCharacter.PlayerNum, false))
					{
						return aentityCharacter;
					}
				}
			}
			List<AEntity> entitiesHostileToPlayer = GetEntitiesHostileToPlayer(attackerPlayer, false);
			if (entitiesHostileToPlayer == null || entitiesHostileToPlayer.Count == 0)
			{
				return null;
			}
			foreach (AEntity aentity in entitiesHostileToPlayer)
			{
				if (aentity == null)
				{
					ALogger.LogWarning("SelectBestEntity - skipping null entity in allLocEnts / hostile player");
				}
				else
				{
					AEntityTile component = aentity.GetComponent<AEntityTile>();
					if (!(component == null) && component.IsCity(true))
					{
						return aentity;
					}
				}
			}
			// The random draw uses AGame.Instance.GameRand, so picks follow the game's shared
			// random sequence.
			int randomRangeInt = AMath.GetRandomRangeInt(AGame.Instance.GameRand, 0, entitiesHostileToPlayer.Count);
			return entitiesHostileToPlayer[randomRangeInt];
		}

		/// <summary>
		/// The count is read from the shared TempGetEntities list, which the next filtered query
		/// overwrites.
		/// </summary>
		public int GetEntityCount(string entityTypeID)
		{
			GetEntitiesOfType(TempGetEntities, entityTypeID, false);
			return TempGetEntities.Count;
		}

		public int GetEntityCountByTag(string entityTag)
		{
			GetEntitiesWithTag(TempGetEntities, entityTag, false);
			return TempGetEntities.Count;
		}

		public int GetBuildingCount()
		{
			GetBuildings(TempGetEntities);
			return TempGetEntities.Count;
		}

		/// <summary>
		/// This base query collects every entity tagged as a building, razed or not. The other
		/// overloads build on it.
		/// </summary>
		public void GetBuildings(List<AEntity> retval)
		{
			GetEntitiesWithTag(retval, ACity.cTagBuilding, false);
		}

		/// <summary>
		/// retval must be a different list from TempGetEntities, because that scratch list is
		/// refilled here. With no extra tag and razed buildings included, everything is copied in
		/// directly. Otherwise razed buildings are dropped unless includeRazed is set, and a
		/// non-empty tag must be present.
		/// </summary>
		public void GetBuildings(List<AEntity> retval, string additionalTag = "", bool includeRazed = true)
		{
			retval.Clear();
			GetBuildings(TempGetEntities);
			if (string.IsNullOrEmpty(additionalTag) && includeRazed)
			{
				retval.AddRange(TempGetEntities);
				return;
			}
			foreach (AEntity aentity in TempGetEntities)
			{
				if (includeRazed || !aentity.GetComponent<AEntityBuilding>().IsRazed())
				{
					if (string.IsNullOrEmpty(additionalTag) || aentity.HasTag(additionalTag, false))
					{
						retval.Add(aentity);
					}
				}
			}
		}

		/// <summary>
		/// Returns a new list the caller owns. Rejected buildings, meaning razed ones when excluded
		/// or ones missing the required tag, are gathered in list2, allocated only on the first
		/// reject, and removed afterwards so the list is not changed while it is enumerated.
		/// </summary>
		public List<AEntity> GetBuildings(string additionalTag = "", bool includeRazed = true)
		{
			List<AEntity> list = new List<AEntity>();
			GetEntitiesWithTag(list, ACity.cTagBuilding, false);
			if (includeRazed && string.IsNullOrEmpty(additionalTag))
			{
				return list;
			}
			List<AEntity> list2 = null;
			foreach (AEntity aentity in list)
			{
				if (!includeRazed && aentity.GetComponent<AEntityBuilding>().IsRazed())
				{
					if (list2 == null)
					{
						list2 = new List<AEntity>();
					}
					list2.Add(aentity);
				}
				else if (!string.IsNullOrEmpty(additionalTag) && !aentity.HasTag(additionalTag, false))
				{
					if (list2 == null)
					{
						list2 = new List<AEntity>();
					}
					list2.Add(aentity);
				}
			}
			if (list2 != null)
			{
				foreach (AEntity item in list2)
				{
					list.Remove(item);
				}
			}
			return list;
		}

		/// <summary>
		/// The entities are copied into a separate list first because each destroy may change the
		/// location's entity collection during the loop. Only buildings owned by this location's
		/// owner are destroyed.
		/// </summary>
		public void RemoveBuildings()
		{
			List<AEntity> list = new List<AEntity>();
			list.AddRange(GetEntities(-1));
			foreach (AEntity aentity in list)
			{
				if (aentity.PlayerNum == PlayerNum && aentity.GetComponent<AEntityBuilding>() != null)
				{
					aentity.DestroyEntity(false, false, true, false);
				}
			}
		}

		public void ConfigureTerrain()
		{
		}

		public void UpdateTerrainDecals()
		{
			// Road data and every child decal are reset, using the shared TempTerrainDecals list
			// as the buffer.
			Roads.Reset();
			base.GetComponentsInChildren<ATerrainDecal>(TempTerrainDecals);
			foreach (ATerrainDecal aterrainDecal in TempTerrainDecals)
			{
				aterrainDecal.Reset();
			}
		}

		/// <summary>
		/// Snaps the location to the grid line height and unit scale, drops cached terrain
		/// positions, and queues a decor rebuild without clearing decor. It then lowers or raises
		/// each character to the terrain before aligning meshes. fromTerrainResculpt is not read.
		/// </summary>
		public void AdjustToTerrain(bool fromTerrainResculpt)
		{
			Vector3 localPosition = base.transform.localPosition;
			localPosition.y = AMapController.Instance.GridLineHeight;
			base.transform.localPosition = localPosition;
			float z = 1f;
			base.transform.localScale = new Vector3(z, z, z);
			TerrainLocCache.Clear();
			MarkForDecorRebuild(false);
			List<AEntityCharacter> entitiesWithComponent = this.GetEntitiesWithComponent<AEntityCharacter>();
			foreach (AEntityCharacter aentityCharacter in entitiesWithComponent)
			{
				aentityCharacter.AdjustForTerrainHeight();
			}
			AlignMeshesToTerrain();
		}

		public bool HasDecor()
		{
			return HasSpawnedDecor;
		}

		public void MarkForDecorRebuild(bool doesClearDecor)
		{
			AMapController.Instance.AddDecorRebuildLocation(this, doesClearDecor);
		}

		public List<ALocation> GetAdjacentLocations()
		{
			// Filled lazily from the map controller. A location whose list stays empty queries it
			// again on every call.
			if (AdjacentLocations == null || AdjacentLocations.Count == 0)
			{
				ATileCoord tileCoord = TileCoord;
				AMapController.Instance.GetAdjacentLocations(tileCoord, AdjacentLocations);
			}
			return AdjacentLocations;
		}

		public List<ALocation> GetAdjacentLocationsWithTerrainType(string terrainTypeToCheck)
		{
			List<ALocation> adjacentLocations = GetAdjacentLocations();
			List<ALocation> list = new List<ALocation>();
			foreach (ALocation alocation in adjacentLocations)
			{
				if (alocation.TerrainType == terrainTypeToCheck)
				{
					list.Add(alocation);
				}
			}
			return list;
		}

		/// <summary>
		/// The horizontal extents are 0.55 of the hex dimensions, so the box is 1.1 hexes across.
		/// For example, a width of 2 gives an extent of 1.1 and a full size of 2.2. The vertical
		/// half-height is a fixed 10.
		/// </summary>
		public Bounds GetBounds()
		{
			Bounds result = default(Bounds);
			result.center = base.transform.position;
			AMapController.Instance.GetHexDims(out float hexWidth, out float hexLength);
			result.extents = new Vector3(hexWidth * 0.55f, 10f, hexLength * 0.55f);
			return result;
		}

		public AEntity GetArmyRepByLayerPreference(bool filterSelected, bool checkAlive, bool invertLayerOrder)
		{
			// The primary UI unit layer is tried first and the secondary is the fallback.
			// invertLayerOrder swaps them.
			int firstLayer = AUIManager.Instance.PrimaryUnitLayer;
			int secondLayer = AUIManager.Instance.SecondaryUnitLayer;
			if (invertLayerOrder)
			{
				secondLayer = AUIManager.Instance.PrimaryUnitLayer;
				firstLayer = AUIManager.Instance.SecondaryUnitLayer;
			}
			AEntity armyRep = GetArmyRep(firstLayer, filterSelected, checkAlive);
			if (armyRep == null)
			{
				armyRep = GetArmyRep(secondLayer, filterSelected, checkAlive);
			}
			return armyRep;
		}

		public AEntity GetArmyRep(int unitLayer, bool filterSelected = false, bool checkAlive = false)
		{
			// The pooled list is returned on both exit paths. With filterSelected, checkAlive is
			// ignored, because the split selection logic only skips removed units.
			List<AEntityCharacter> list = AObjectPoolManager.EntityCharacterListPool.Get();
			this.GetEntitiesWithComponent<AEntityCharacter>(list);
			if (list.Count == 0)
			{
				AObjectPoolManager.EntityCharacterListPool.Return(list);
				return null;
			}
			AEntityCharacter result;
			if (filterSelected)
			{
				result = GetSplitArmyRep(list, unitLayer);
			}
			else
			{
				result = GetAliveArmyRep(list, unitLayer, checkAlive);
			}
			AObjectPoolManager.EntityCharacterListPool.Return(list);
			return result;
		}

		/// <summary>
		/// Returns the first unit on the layer, or on any layer for cUnitLayerAll, that is alive
		/// when doIsAliveCheck is set. Otherwise returns null.
		/// </summary>
		private AEntityCharacter GetAliveArmyRep(List<AEntityCharacter> armyUnits, int unitLayer, bool doIsAliveCheck)
		{
			for (int i = 0; i < armyUnits.Count; i++)
			{
				AEntityCharacter aentityCharacter = armyUnits[i];
				if (!doIsAliveCheck || aentityCharacter.IsAlive(false))
				{
					if (unitLayer == AGame.cUnitLayerAll || unitLayer == aentityCharacter.UnitLayer)
					{
						return aentityCharacter;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Units marked in the army panel's split selection are preferred. Without one, the first
		/// unit on the layer that is not removed is used.
		/// </summary>
		private AEntityCharacter GetSplitArmyRep(List<AEntityCharacter> armyUnits, int unitLayer)
		{
			AArmyPanel component = AUIManager.Instance.ArmyPanel.GetComponent<AArmyPanel>();
			foreach (AEntityCharacter aentityCharacter in armyUnits)
			{
				if (!aentityCharacter.IsRemoved && component.GetArmySplitSelectStatus(aentityCharacter) && (unitLayer == AGame.cUnitLayerAll || unitLayer == aentityCharacter.UnitLayer))
				{
					return aentityCharacter;
				}
			}
			for (int i = 0; i < armyUnits.Count; i++)
			{
				AEntityCharacter aentityCharacter2 = armyUnits[i];
				if (!aentityCharacter2.IsRemoved && (unitLayer == AGame.cUnitLayerAll || aentityCharacter2.UnitLayer == unitLayer))
				{
					return aentityCharacter2;
				}
			}
			return null;
		}

		/// <summary>
		/// Recomputes the power-level marker of the army on the triggering unit's layer.
		/// </summary>
		public void UpdateArmyPowerLevel(AEntityCharacter triggeringUnit)
		{
			// With no triggering unit, the normal unit layer is used.
			int unitLayer = (triggeringUnit != null) ? triggeringUnit.UnitLayer : AGame.cUnitLayerNormal;
			List<AEntityCharacter> army = GetArmy(unitLayer, false);
			UpdateArmyPowerLevel(army, unitLayer);
		}

		protected void UpdateArmyPowerLevel(List<AEntityCharacter> units, int unitLayer)
		{
			if (units == null || units.Count == 0)
			{
				return;
			}
			// Only the normal or air layer feeds the summary tooltip, so any other layer passes
			// null for both. Every unit receives the same count and text, and only the first is
			// flagged.
			List<AEntityCharacter> normalUnits = (unitLayer == AGame.cUnitLayerNormal) ? units : null;
			List<AEntityCharacter> airUnits = (unitLayer == AGame.cUnitLayerAir) ? units : null;
			int count;
			string unitsTooltipTextInternal = GetUnitsTooltipTextInternal(ToolTipFormat.TTF_Summary, normalUnits, airUnits, out count);
			for (int i = 0; i < units.Count; i++)
			{
				units[i].UpdateArmyMarkerPowerLevel(count, unitsTooltipTextInternal, i == 0);
			}
		}

		/// <summary>
		/// Only the normal, air and all layers are marked dirty. GetArmyUnits treats a layer with
		/// no dirty entry as clean, and since it also has no cache list, that layer returns an
		/// empty army.
		/// </summary>
		public void ClearArmyUnitCache()
		{
			ArmyUnitCacheDirty.Clear();
			ArmyUnitCacheDirty.Add(AGame.cUnitLayerNormal, true);
			ArmyUnitCacheDirty.Add(AGame.cUnitLayerAir, true);
			ArmyUnitCacheDirty.Add(AGame.cUnitLayerAll, true);
			ArmyUnitCaches.Clear();
			ArmyUnitSelectedCacheDirty.Clear();
			ArmyUnitSelectedCacheDirty.Add(AGame.cUnitLayerNormal, true);
			ArmyUnitSelectedCacheDirty.Add(AGame.cUnitLayerAir, true);
			ArmyUnitSelectedCacheDirty.Add(AGame.cUnitLayerAll, true);
			ArmyUnitSelectedCaches.Clear();
		}

		/// <summary>
		/// Only the counts are compared. Any difference from the full army on the first unit's
		/// layer counts as a substack, but a group of the same size with other members does not.
		/// </summary>
		public bool IsGroupArmySubstack(List<AEntityCharacter> armyGroup)
		{
			if (armyGroup == null)
			{
				return false;
			}
			if (armyGroup.Count == 0)
			{
				return false;
			}
			int unitLayer = armyGroup[0].UnitLayer;
			List<AEntityCharacter> army = GetArmy(unitLayer, false);
			bool result = false;
			if (army.Count != armyGroup.Count)
			{
				result = true;
			}
			return result;
		}

		/// <summary>
		/// Returns a new copy of the cached army, so callers may change it without affecting the
		/// cache.
		/// </summary>
		public List<AEntityCharacter> GetArmy(int unitLayer, bool selectedOnly = false)
		{
			List<AEntityCharacter> list = new List<AEntityCharacter>();
			GetArmyUnits(unitLayer, list, selectedOnly);
			return list;
		}

		/// <summary>
		/// This query bypasses the caches, returns null instead of an empty list, and always
		/// includes contained units for the first character on the layer.
		/// </summary>
		public List<AEntityCharacter> GetArmySlowDebug(int unitLayer, bool selectedOnly)
		{
			List<AEntityCharacter> entitiesWithComponent = this.GetEntitiesWithComponent<AEntityCharacter>();
			if (entitiesWithComponent.Count == 0)
			{
				return null;
			}
			for (int i = 0; i < entitiesWithComponent.Count; i++)
			{
				AEntityCharacter aentityCharacter = entitiesWithComponent[i];
				if (unitLayer == AGame.cUnitLayerAll || unitLayer == aentityCharacter.UnitLayer)
				{
					List<AEntityCharacter> list = new List<AEntityCharacter>();
					aentityCharacter.GetArmyUnits(list, selectedOnly, true);
					return list;
				}
			}
			return null;
		}

		/// <summary>
		/// Rebuilds the cache for a layer through GetArmyUnitsSlow only while its dirty flag is
		/// set, then copies the cache into retval. Selected-only queries keep their own caches and
		/// flags.
		/// </summary>
		public void GetArmyUnits(int unitLayer, List<AEntityCharacter> retval, bool selectedOnly = false)
		{
			retval.Clear();
			if (selectedOnly)
			{
				bool selectedCacheDirty;
				ArmyUnitSelectedCacheDirty.TryGetValue(unitLayer, out selectedCacheDirty);
				if (selectedCacheDirty)
				{
					if (!ArmyUnitSelectedCaches.ContainsKey(unitLayer))
					{
						ArmyUnitSelectedCaches.Add(unitLayer, new List<AEntityCharacter>());
					}
					GetArmyUnitsSlow(unitLayer, ArmyUnitSelectedCaches[unitLayer], selectedOnly);
					ArmyUnitSelectedCacheDirty[unitLayer] = false;
				}
				if (ArmyUnitSelectedCaches.ContainsKey(unitLayer))
				{
					retval.AddRange(ArmyUnitSelectedCaches[unitLayer]);
					return;
				}
			}
			else
			{
				bool cacheDirty;
				ArmyUnitCacheDirty.TryGetValue(unitLayer, out cacheDirty);
				if (cacheDirty)
				{
					if (!ArmyUnitCaches.ContainsKey(unitLayer))
					{
						ArmyUnitCaches.Add(unitLayer, new List<AEntityCharacter>());
					}
					GetArmyUnitsSlow(unitLayer, ArmyUnitCaches[unitLayer], selectedOnly);
					ArmyUnitCacheDirty[unitLayer] = false;
				}
				if (ArmyUnitCaches.ContainsKey(unitLayer))
				{
					retval.AddRange(ArmyUnitCaches[unitLayer]);
				}
			}
		}

		/// <summary>
		/// The army comes from the first character on the layer, or on any layer, that yields
		/// units, because each character lists its whole army. Contained units are included except
		/// for cUnitLayerAll queries. Null entries are logged and skipped.
		/// </summary>
		public void GetArmyUnitsSlow(int unitLayer, List<AEntityCharacter> retval, bool selectedOnly = false)
		{
			retval.Clear();
			List<AEntityCharacter> entitiesWithComponent = this.GetEntitiesWithComponent<AEntityCharacter>();
			if (entitiesWithComponent.Count == 0)
			{
				return;
			}
			for (int i = 0; i < entitiesWithComponent.Count; i++)
			{
				if (entitiesWithComponent[i] == null)
				{
					ALogger.LogWarning(string.Format("null local entity (index {0}) found at location {1}!", i, TileCoord.ToString()));
				}
				else if (unitLayer == AGame.cUnitLayerAll || unitLayer == entitiesWithComponent[i].UnitLayer)
				{
					bool includeContained = unitLayer != AGame.cUnitLayerAll;
					entitiesWithComponent[i].GetArmyUnits(retval, selectedOnly, includeContained);
					if (retval.Count != 0)
					{
						break;
					}
				}
			}
		}

		/// <summary>
		/// Null or empty input counts as partial. The result is true when any unit of the full army
		/// on the first unit's layer is missing from checkUnits, so extra units in checkUnits do
		/// not matter.
		/// </summary>
		public bool IsArmyPartial(List<AEntityCharacter> checkUnits)
		{
			if (checkUnits == null || checkUnits.Count == 0)
			{
				return true;
			}
			int unitLayer = checkUnits[0].UnitLayer;
			GetArmyUnits(unitLayer, TempArmyListCheckSubset, false);
			foreach (AEntityCharacter item in TempArmyListCheckSubset)
			{
				if (!checkUnits.Contains(item))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Includes every living character here, whatever its layer or owner.
		/// </summary>
		public List<AEntityCharacter> GetDefenderArmy()
		{
			List<AEntityCharacter> entitiesWithComponent = this.GetEntitiesWithComponent<AEntityCharacter>();
			List<AEntityCharacter> list = new List<AEntityCharacter>();
			foreach (AEntityCharacter aentityCharacter in entitiesWithComponent)
			{
				if (aentityCharacter.IsAlive(false))
				{
					list.Add(aentityCharacter);
				}
			}
			return list;
		}

		/// <summary>
		/// A location that can spawn defenders is never routed. Non-combat units are split off
		/// first, and an army with no combatants is not routed. It is routed only when no combatant
		/// is unbroken.
		/// </summary>
		public bool IsArmyRouted(int unitLayer)
		{
			if (CanSpawnDefenders(true))
			{
				return false;
			}
			List<AEntityCharacter> combatants = new List<AEntityCharacter>();
			GetArmyUnits(unitLayer, combatants, false);
			List<AEntityCharacter> nonCombatants = new List<AEntityCharacter>();
			ACombatManager.ExtractNonCombatUnits(combatants, nonCombatants);
			if (combatants.Count == 0)
			{
				return false;
			}
			foreach (AEntityCharacter aentityCharacter in combatants)
			{
				if (aentityCharacter.IsUnbroken(false))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// True only when no defenders can spawn, no combatants remain after the split, and at
		/// least one non-combatant exists. An empty army gives false.
		/// </summary>
		public bool IsArmyAllNonCombatants(int unitLayer, bool checkIsDefendedTag = true)
		{
			if (CanSpawnDefenders(checkIsDefendedTag))
			{
				return false;
			}
			List<AEntityCharacter> combatants = new List<AEntityCharacter>();
			List<AEntityCharacter> nonCombatants = new List<AEntityCharacter>();
			GetArmyUnits(unitLayer, combatants, false);
			ACombatManager.ExtractNonCombatUnits(combatants, nonCombatants);
			return combatants.Count == 0 && nonCombatants.Count > 0;
		}

		public int GetArmyUnitCount(int unitLayer, bool includeNonCombatants)
		{
			// Excluding non-combatants moves them out of TempUnitCountList into TempUnitList
			// before counting.
			GetArmyUnits(unitLayer, TempUnitCountList, false);
			if (!includeNonCombatants)
			{
				TempUnitList.Clear();
				ACombatManager.ExtractNonCombatUnits(TempUnitCountList, TempUnitList);
			}
			return TempUnitCountList.Count;
		}

		/// <summary>
		/// The cache covers one player at a time, so asking for another player recomputes and
		/// overwrites it. MT_None means not cached, which makes terrain that is neither water nor
		/// land recompute on every call.
		/// </summary>
		public void GetMoveTypes(int forPlayer, out MovementType mt1, out MovementType mt2)
		{
			mt1 = MoveTypeCached;
			mt2 = MoveTypeCached2;
			if (MoveTypeCached != MovementType.MT_None && forPlayer == MoveTypeCachePlayer)
			{
				return;
			}
			MoveTypeCached = MovementType.MT_None;
			MoveTypeCached2 = MovementType.MT_None;
			MoveTypeCachePlayer = forPlayer;
			ATerrainType terrainType = GetTerrainType();
			// Water takes priority over land. Shallow-water terrain also reports MT_ShallowWater
			// as the second type.
			if (terrainType.CheckMovementType(MovementType.MT_Water, forPlayer))
			{
				MoveTypeCached = MovementType.MT_Water;
				if (terrainType.HasTag(AEntityCharacter.cTerrainTagShallowWater))
				{
					MoveTypeCached2 = MovementType.MT_ShallowWater;
				}
			}
			else if (terrainType.CheckMovementType(MovementType.MT_Land, forPlayer))
			{
				MoveTypeCached = MovementType.MT_Land;
			}
			mt1 = MoveTypeCached;
			mt2 = MoveTypeCached2;
		}

		public bool HasAdjacentMoveType(MovementType mt, int playerNum)
		{
			foreach (ALocation adjacentLocation in GetAdjacentLocations())
			{
				if (adjacentLocation.CanMoveToByType(mt, playerNum))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// With no transport type given, any destination that would need transport is rejected.
		/// </summary>
		public bool CanMoveToByType(MovementType mtPrimary, int forPlayer)
		{
			bool requiresTransport;
			bool result = CanMoveToByType(mtPrimary, MovementType.MT_None, forPlayer, out requiresTransport);
			if (requiresTransport)
			{
				return false;
			}
			return result;
		}

		/// <summary>
		/// Air movement always passes, even on a blocked location. Other types pass when they match
		/// either cached terrain type. When only the transport type matches, the result is true
		/// with requiresTransport set: a land unit carried by water transport onto a water tile.
		/// </summary>
		public bool CanMoveToByType(MovementType mtPrimary, MovementType mtTransport, int forPlayer, out bool requiresTransport)
		{
			requiresTransport = false;
			if (mtPrimary == MovementType.MT_Air)
			{
				return true;
			}
			if (BlockMovement)
			{
				return false;
			}
			MovementType movementType;
			MovementType movementType2;
			GetMoveTypes(forPlayer, out movementType, out movementType2);
			if (movementType == mtPrimary || movementType2 == mtPrimary)
			{
				return true;
			}
			if (mtTransport == MovementType.MT_None)
			{
				return false;
			}
			if (movementType == mtTransport || movementType2 == mtTransport)
			{
				requiresTransport = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Requires all of these: the location is not blocked, it is visible to forPlayer, the path
		/// moves by water or shallow water, the target is land, the location has HasAnyUnits(0)
		/// units or can spawn defenders, and it holds units that are enemies of the path's player.
		/// </summary>
		public bool CanAmphibiousAssault(APathParams pathParams, int forPlayer, APathLocContents locContents = null)
		{
			if (BlockMovement)
			{
				return false;
			}
			if (!GetIsVisible(forPlayer))
			{
				return false;
			}
			if (pathParams.MoveType != MovementType.MT_Water && pathParams.MoveType != MovementType.MT_ShallowWater)
			{
				return false;
			}
			MovementType movementType;
			MovementType movementType2;
			GetMoveTypes(forPlayer, out movementType, out movementType2);
			return movementType == MovementType.MT_Land && (HasAnyUnits(0) || CanSpawnDefenders(true)) && HasUnitsWithRelationship(PlayerRelationshipQuery.PRQ_Enemy, pathParams.PlayerNum, false, true);
		}

		public bool HasAdjacentFriendlyLocation(int comparePlayerNum, bool requireNeutral)
		{
			// With requireNeutral, the location itself must be unowned (0 or less). Then any
			// neighbour owned by comparePlayerNum qualifies.
			if (requireNeutral && PlayerNum > 0)
			{
				return false;
			}
			foreach (ALocation alocation in GetAdjacentLocations())
			{
				if (alocation.PlayerNum == comparePlayerNum)
				{
					return true;
				}
			}
			return false;
		}
	}
}
