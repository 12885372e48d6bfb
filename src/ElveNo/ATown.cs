/*
 * Provides a town component on a building entity. It reaches its tile through the
 * AEntityBuilding's location, the linked ACity through that tile's CityCenter, and its
 * specialization as the building tagged TownSpec at the same location. LinkToCity and RemoveTown
 * register and unregister the town with that city; RemoveTown also clears this town's influence
 * from the same player's tiles and destroys the specialization building. Other methods read the
 * specialization's game data for enabled tile improvements, the promotion target and the level.
 * ApplyLooting turns region size and level into coin for a conquering player.
 */
using System;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	[Serializable]
	public class ATownState
	{
		public string EntityID;
	}

    public class ATown : MonoBehaviour
	{
		public static string cDefaultSpecialization = "DefaultSpecialization";
		public static string cEnableTileImprovement = "EnableTileImprovement";
		public static string cTownInfluence = "TownInfluence";
		public static string cTagTownSpecialization = "TownSpec";
		public static string cSpecLevel = "SpecLevel";
		public static string cTagSpecPromote = "SpecPromote";
		/// <summary>
		/// Read only in RemoveTown, where it silences the missing-city warning.
		/// </summary>
		protected bool PendingRevert = false;

		public static string cTownRuinsEntityID = "B_TILEIMP_TOWNRUINS";

		// Only call after Name & Coord are set
		public void LinkToCity()
		{
			AEntityTile tile = GetTile();
			AEntityTile cityTile = tile.CityCenter;
			ACity acity = cityTile.GetComponent<ACity>();
			acity.AddLinkedTown(this);
		}

		// Must link a city before calling this
		public void RemoveTown()
		{
			AEntityTile tile = GetTile();
			int plrNum = tile.PlayerNum;

			// Remove all tiles that this town influences
			List<AEntityTile> allInfTiles = GetAllInfluencedTiles();
			foreach(var tinfTile in allInfTiles)
			{
				// Tiles owned by another player keep this town's influence.
				if(tinfTile.PlayerNum != plrNum)
				{
					continue;
				}
				tinfTile.SetTownInfluence(this, false);
			}

			ACity linkedCity = GetLinkedCity();
			if (linkedCity == null)
			{
				if(!PendingRevert)
				{
					ALogger.LogWarningFormat("RemoveTown {0} at {1}, does not have a linked city", GetComponent<AEntity>().GetUniqueID(), tile.CityCenter);
				}
				// When reverting, it's possible the city was removed first, so don't sweat that we're not able to remove from city
			}
			else
			{
				linkedCity.RemoveLinkedTown(this);
			}

			AEntityBuilding town = GetTownSpecializationBuilding();
			if(town != null)
			{
				town.DestroyEntity(false, false, true, false);
			}
		}

		// Performs all necessary sanity checks, returns true if all good
		public bool PerformSanityCheck()
		{
			// Each link in the chain (building, location, tile, linked city) is checked in order,
			// and the first missing one logs a warning and returns false.
			AEntityBuilding town = GetComponent<AEntityBuilding>();
			if(town == null)
			{
				ALogger.LogWarningFormat("Town {0} does not have an EntityBuilding", gameObject.name);
				return false;
			}

			if(town.CurrentLoc == null)
			{
				ALogger.LogWarningFormat("Town {0} EntityBuilding does not have a Location", gameObject.name);
				return false;
			}

			AEntityTile tile = town.CurrentLoc.GetTile();
			if(tile == null)
			{
				ALogger.LogWarningFormat("Town {0} Location {1} does not have an EntityTile", gameObject.name, town.CurrentLoc.TileCoord);
				return false;
			}

			string entName = tile.GetDisplayName();

			ACity city = GetLinkedCity();
			if(city == null)
			{
				ALogger.LogWarningFormat("Town {0} Location {1} is not linked to a City", gameObject.name, town.CurrentLoc.TileCoord);
				return false;
			}

			return true;
		}

		public AEntityTile GetTile()
		{
			// No null checks here: this needs both the building component and its location.
			// GetLinkedCity's tile check therefore only catches a location without a tile.
			AEntityBuilding eb = GetComponent<AEntityBuilding>();
			return eb.CurrentLoc.GetTile();
		}

		public ATileCoord GetTileCoord()
		{
			return GetTile().CurrentLoc.TileCoord;
		}

		public ALocation GetLocation()
		{
			AEntityBuilding eb = GetComponent<AEntityBuilding>();
			return eb.CurrentLoc;
		}

		public APlayer GetPlayer()
		{
			AEntityTile et = GetTile();
			return AGame.Instance.GetPlayer(et.PlayerNum);
		}

		public void DoTurnMechanics()
		{
		}

		public void SetSelected(bool v)
		{
			AEntityTile tileEntity = GetTile();
			ALogger.LogFormat("Town select {0} = {1}", tileEntity.GetEntityName(), v);
			if(!v)
			{
				tileEntity = null;
			}
		}

		public ACity GetLinkedCity()
		{
			AEntityTile myTile = GetTile();
			if(myTile == null)
			{
				ALogger.LogWarning("Town has no valid tile!");
				return null;
			}

			AEntityTile cityTile = myTile.CityCenter;
			if(cityTile == null)
			{
				ALogger.LogWarning(string.Format("tile at {0} has no city!", myTile.CurrentLoc.TileCoord));
				return null;
			}

			ACity myCity = cityTile.GetComponent<ACity>();
			return myCity;
		}

		public bool Validate()
		{
			// Logs a warning when there is no linked city but still returns true.
			ACity myCity = GetLinkedCity();
			if(myCity == null)
			{
				ALogger.LogWarningFormat("Town {0} has no linked city!", gameObject);
			}
			return true;
		}

		public string GetTooltipText()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendLine(GetComponent<AEntity>().GetEntityName());
			return sb.ToString();
		}

		public void CreateDefaultSpecialization()
		{
			string defaultSpecialization = GetComponent<AGameData>().GetStringValue(ATown.cDefaultSpecialization);

			AEntityTile myTile = GetTile();
			AEntity newTown = myTile.CreateImprovement(defaultSpecialization, false, false);

			APlayer myPlayer = GetPlayer();
			myPlayer.CheckTrigger(APlayer.cTriggerOnTownBuild, newTown, true);
		}

		// Get the AEntityTypeInfo string for the current specialization
		public string GetTownSpecialization()
		{
			AEntityBuilding tsb = GetTownSpecializationBuilding();
			if(tsb == null)
			{
				return "";
			}

			return tsb.TypeID;
		}

		// Get the entity building component that is the town spec
		public AEntityBuilding GetTownSpecializationBuilding(bool warnIfNoSpec = true)
		{
			AEntityTile myTile = GetTile();
			if(myTile == null)
			{
				ALogger.LogWarningFormat("Town {0} does not have an EntityTile", gameObject.name);
				return null;
			}

			List<AEntity> specs = myTile.CurrentLoc.GetEntitiesWithTag(ATown.cTagTownSpecialization, false);
			// More than one specialization only logs a warning; the first one found is still used.
			if(specs.Count > 1)
			{
				ALogger.LogWarningFormat("Town {0} has too many specializations! {1}", gameObject.name, specs.Count);
			}
			if(specs.Count < 1)
			{
				if(warnIfNoSpec)
				{
					ALogger.LogWarningFormat("Town {0} has no specialization (should have default)", gameObject.name);
				}

				return null;
			}

			return specs[0].GetComponent<AEntityBuilding>();
		}

		public List<string> GetPossibleSpecializations(APlayer plr, bool includeCurrent)
		{
			List<string> outList = new List<string>();

			AEntity entThis = GetComponent<AEntity>();
			if(entThis == null)
			{
				ALogger.LogWarningFormat("Town {0} does not have an entity", gameObject.name);
			}
			if(entThis.CurrentLoc == null)
			{
				ALogger.LogWarningFormat("Town {0} does not have CurrentLoc", gameObject.name);
			}
			else
			{
				List<AEntityInfoCollectionEntry> possibleSpecs = plr.GetPossibleBuilds(
					ATown.cTagTownSpecialization, includeCurrent, entThis.CurrentLoc, 
					UpgradeFilterType.UFT_None, ProductionFilter.PF_None,
					false, false, false, true);
				foreach(var spec in possibleSpecs)
				{
					outList.Add(spec.EntityInfo.ID);
				}
			}
			return outList;
		}

		// Tile building types used by this town spec
		public List<string> GetEnabledTileImprovements(APlayer plr, bool techFilter)
		{
			List<string> outlist = new List<string>();

			AEntityBuilding specBuilding = GetTownSpecializationBuilding(true);
			if(specBuilding == null)
			{
				return outlist;
			}
			List<string> allEnab = specBuilding.GetComponent<AGameData>().GetMultiValString(cEnableTileImprovement);
			foreach(var enab in allEnab)
			{
				// With techFilter set, improvements the player has not unlocked are skipped;
				// otherwise every listed improvement is returned.
				if(techFilter && !plr.CheckUnlock(enab))
				{
					continue;
				}
				outlist.Add(enab);
			}
			return outlist;
		}

		public string GetTownSpecializationPromotionSpec()
		{
			AEntityBuilding tsp = GetTownSpecializationBuilding(false);
			if(tsp == null)
			{
				return "";
			}

			List<string> allPromo = tsp.TagDict.FindTagsStartingWith(cTagSpecPromote);
			if(allPromo.Count == 0)
			{
				return "";
			}
			if(allPromo.Count > 1)
			{
				ALogger.LogWarningFormat("Town spec {0} has {1} promote tags, only one supported", tsp.TypeID, allPromo.Count);
			}

			// The value after the single '-' is returned. A tag that does not split into exactly
			// two parts is rejected with a warning and gives "".
			List<string> allSplit = AGame.Split(allPromo[0], '-');
			if(allSplit.Count != 2)
			{
				ALogger.LogWarningFormat("Town spec {0} has invalid promotion tag {1}", tsp.TypeID, allPromo[0]);
				return "";
			}

			return allSplit[1];
		}

		public int GetSpecializationLevel()
		{
			AEntityBuilding tsp = GetTownSpecializationBuilding();
			if(tsp == null)
			{
				return 0;
			}

			// A missing SpecLevel value reads as 0.
			return tsp.GetComponent<AGameData>().GetFloatValueAsInt(cSpecLevel, 0);
		}

		public ACity GetRegion()
		{
			// Reaches the same city as GetLinkedCity but through the AEntity component and without
			// null checks or warnings.
			return GetComponent<AEntity>().CurrentLoc.GetTile().CityCenter.GetComponent<ACity>();
		}

		public void SetIsRevealed(bool isRevealed)
		{
			AEntityBuilding tsp = GetTownSpecializationBuilding();
			if (tsp != null)
			{
				tsp.SetRevealed(isRevealed);
				
				string myName = GetComponent<AGameData>().GetStringValue(AEntity.cEntityName);

				tsp.UpdateNameFrame(isRevealed, myName);
				tsp.UpdateNameFrameState();
			}
		}

		public List<AEntityTile> GetAllInfluencedTiles()
		{
			List<AEntityTile> infList = new List<AEntityTile>();
			// Scans every tile on the map, so the cost grows with map size rather than with town
			// size.
			List<AEntityTile> allTiles = AMapController.Instance.GetAllTilesGlobal();
			foreach(AEntityTile eTile in allTiles)
			{
				if(!eTile.HasTownInfluence(this))
				{
					continue;
				}
				infList.Add(eTile);
			}
			return infList;
		}

		public void ApplyLooting(int attackerPlayerNum)
		{
			APlayer attPlr = AGame.Instance.GetPlayer(attackerPlayerNum);
			// Only a player that exists and is real receives loot.
			if(attPlr == null || !attPlr.IsReal())
			{
				return;
			}

			ACity linkedCity = GetLinkedCity();
			if(linkedCity == null)
			{
				return;
			}

			// Example: with 10 per level, 2 per region size, 5 controlled locations and level 3,
			// baseValue is 30 and the size part is 10, so 40 coin is added. The dialog shows 30
			// and 10 separately.
			int rsize = linkedCity.GetControlledLocations().Count;
			int tsize = GetSpecializationLevel();

			float baseValuePerLevel = attPlr.GetGameValue(APlayer.cGameValTownLootPerTownLevel, false, true, 0);
			float baseValuePerSize = attPlr.GetGameValue(APlayer.cGameValTownLootPerRegionSize, false, true, 0) * rsize;
			float baseValue = baseValuePerLevel * tsize;

			string resToAdd = APlayer.cResCoin;

			AGameData gd = attPlr.GetComponent<AGameData>();
			gd.AdjustBaseValue(resToAdd, baseValue + baseValuePerSize, true);
			if(attPlr.IsVisualized())
			{
				AUIHelpers.OpenMessageDialog(string.Format(AStringTable.Instance.GetString("Game-Misc-TownConquerPopup"), baseValue, baseValuePerSize));
			}
		}

		/// <summary>
		/// Only the entity ID is saved, and Apply restores nothing from it.
		/// </summary>
		public void Capture(ATownState st)
		{
			st.EntityID = GetComponent<AEntity>().GetUniqueID();
		}

		public void Apply(ATownState st)
		{
		}
	}
}
