using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A player's culture powers (on the player object): the definitions loaded from XML and the
	/// effect functions that carry them out.
	/// </summary>
	public class ACulturePowerManager : MonoBehaviour
	{
		// Power params
		public static string cExpirationAge = "ExpirationAge";
		public static string cPowerParamShowHelpAlert = "ShowHelpAlert";
		public static string cParamTargetingPrefab = "TargetingPrefab";
		public static string cTargetImmediate = "TargetImmediate";

		// XML files, each a list of culture powers
		public List<TextAsset> CulturePowerXMLs = new List<TextAsset>();

		protected Dictionary<string, ACulturePower> CulturePowers = new Dictionary<string, ACulturePower>();

		/// <summary>
		/// Replaces the loaded powers with the ones in CulturePowerXMLs.
		/// </summary>
		public void LoadXMLs()
		{
			CulturePowers.Clear();
			XmlSerializer serializer = new XmlSerializer(typeof(List<ACulturePower>));
			foreach (TextAsset xml in CulturePowerXMLs)
			{
				if (xml == null)
				{
					continue;
				}
				List<ACulturePower> powers;
				using (StringReader reader = new StringReader(xml.text))
				{
					powers = serializer.Deserialize(reader) as List<ACulturePower>;
				}
				if (powers == null)
				{
					continue;
				}
				foreach (ACulturePower power in powers)
				{
					if (CulturePowers.ContainsKey(power.ID))
					{
						ALogger.LogWarningFormat("Duplicate culture power {0} in {1}", power.ID, xml.name);
						continue;
					}
					power.ParamHelper.ParseParams(power.Params, true);
					CulturePowers.Add(power.ID, power);
				}
			}
		}

		/// <summary>
		/// Adds the loaded powers to the list (for the save).
		/// </summary>
		public void Capture(List<ACulturePower> powers)
		{
			powers.AddRange(CulturePowers.Values);
		}

		/// <summary>
		/// Replaces the loaded powers with the saved ones.
		/// </summary>
		public void Apply(List<ACulturePower> powers)
		{
			CulturePowers.Clear();
			foreach (ACulturePower power in powers)
			{
				CulturePowers[power.ID] = power;
			}
		}

		public ACulturePower GetCulturePower(string powerID)
		{
			ACulturePower power;
			if (powerID != null && CulturePowers.TryGetValue(powerID, out power))
			{
				return power;
			}
			return null;
		}

		public void SetupEffectFuncs()
		{
			EffectFuncs.Clear();
			EffectFuncs[CultureEffectType.CET_AddResource] = DoEffectAddResource;
			EffectFuncs[CultureEffectType.CET_AddBuff] = DoEffectAddBuff;
			EffectFuncs[CultureEffectType.CET_SpawnUnit] = DoEffectSpawnEntity;
			EffectFuncs[CultureEffectType.CET_SpawnTown] = DoEffectSpawnEntity;
			EffectFuncs[CultureEffectType.CET_PlayCard] = DoEffectPlayCard;
			EffectFuncs[CultureEffectType.CET_PlayEventCard] = DoEffectPlayCard;
			EffectFuncs[CultureEffectType.CET_ReligionCreate] = DoEffectPlayCard;
			EffectFuncs[CultureEffectType.CET_AdjustPopulation] = DoEffectAdjustPopulation;
		}

		public void GetUnlockedCulturePowers(List<string> powerList, string forDomain, CulturePowerType typeFilter, CulturePowerType typeFilter2)
		{
			powerList.Clear();
			AGameData gd = GetComponent<AGameData>();
			foreach (ACulturePower power in CulturePowers.Values)
			{
				if (!MatchesFilter(power, forDomain, typeFilter, typeFilter2))
				{
					continue;
				}
				// Starting powers are always unlocked; others once the player's unlock value is set
				if (power.Tags.Contains(cTagStartingPower) || (gd != null && gd.GetFloatValue(cPowerUnlockedPrefix + power.ID, 0f) > 0f))
				{
					powerList.Add(power.ID);
				}
			}
		}

		public void GetUsablePowers(List<string> powerList, string forDomain, APlayer forPlayer, string withParam, CulturePowerType typeFilter, CulturePowerType typeFilter2)
		{
			GetUnlockedCulturePowers(powerList, forDomain, typeFilter, typeFilter2);
			powerList.RemoveAll(powerID =>
			{
				ACulturePower power = GetCulturePower(powerID);
				if (!string.IsNullOrEmpty(withParam) && power.ParamHelper.GetStringParam(withParam) == null)
				{
					return true;
				}
				string reason;
				return !CanUsePower(power, forPlayer, out reason);
			});
		}

		public bool GetCostsForCulturePower(string powerID, APlayer forPlayer, out List<AResourceEntry> costs)
		{
			ACulturePower power = GetCulturePower(powerID);
			if (power == null)
			{
				costs = new List<AResourceEntry>();
				return false;
			}
			costs = power.GetCosts(forPlayer);
			return true;
		}

		public Sprite GetIconForPower(string powerID)
		{
			ACulturePower power = GetCulturePower(powerID);
			if (power == null || string.IsNullOrEmpty(power.IconName))
			{
				return null;
			}
			return Resources.Load<Sprite>("UI/Icons/CulturePowers/" + power.IconName);
		}

		// Tag of powers every player has from the start; player data "PowerUnlocked-<ID>" unlocks others
		public static string cTagStartingPower = "Starting";
		public static string cPowerUnlockedPrefix = "PowerUnlocked-";
		// Player data: the turn a power was last used (for its cooldown)
		public static string cPowerLastUsedPrefix = "PowerLastUsed-";

		public delegate bool CulturePowerEffectFunc(ACulturePower power, APlayer forPlayer, GameObject target);

		protected Dictionary<CultureEffectType, CulturePowerEffectFunc> EffectFuncs = new Dictionary<CultureEffectType, CulturePowerEffectFunc>();

		protected static bool MatchesFilter(ACulturePower power, string forDomain, CulturePowerType typeFilter, CulturePowerType typeFilter2)
		{
			if (!string.IsNullOrEmpty(forDomain) && power.Domain != forDomain && AGame.cGameDataResourcePrefix + power.Domain != forDomain)
			{
				return false;
			}
			if (typeFilter == CulturePowerType.CPT_All || typeFilter2 == CulturePowerType.CPT_All)
			{
				return true;
			}
			return power.PowerType == typeFilter || power.PowerType == typeFilter2;
		}

		protected static bool CanAfford(List<AResourceEntry> costs, APlayer forPlayer)
		{
			AGameData gd = forPlayer.GetComponent<AGameData>();
			foreach (AResourceEntry cost in costs)
			{
				if (gd.GetFloatValue(cost.ID, 0f) < cost.Count)
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Turns left until the power can be used again (0: ready).
		/// </summary>
		public int GetCooldownRemaining(ACulturePower power, APlayer forPlayer)
		{
			AGameData gd = forPlayer.GetComponent<AGameData>();
			string key = cPowerLastUsedPrefix + power.ID;
			if (power.Cooldown <= 0 || !gd.HasBaseValue(key))
			{
				return 0;
			}
			int remaining = gd.GetFloatValueAsInt(key) + power.Cooldown - AGame.Instance.TurnCount;
			return remaining > 0 ? remaining : 0;
		}

		/// <summary>
		/// Unlocked, off cooldown and affordable; reason names the failure's string key.
		/// </summary>
		public bool CanUsePower(ACulturePower power, APlayer forPlayer, out string reason)
		{
			reason = "";
			AGameData gd = forPlayer.GetComponent<AGameData>();
			if (!power.Tags.Contains(cTagStartingPower) && gd.GetFloatValue(cPowerUnlockedPrefix + power.ID, 0f) <= 0f)
			{
				reason = "UI-CulturePower-Locked";
				return false;
			}
			if (GetCooldownRemaining(power, forPlayer) > 0)
			{
				reason = "UI-CulturePower-OnCooldown";
				return false;
			}
			if (!CanAfford(power.GetCosts(forPlayer), forPlayer))
			{
				reason = "UI-CulturePower-CannotAfford";
				return false;
			}
			return true;
		}

		/// <summary>
		/// Uses the power on the target for the player: checks it can be used, pays its costs,
		/// carries out its effect and starts its cooldown. False when it could not be used.
		/// </summary>
		public bool UsePower(string powerID, APlayer forPlayer, GameObject target)
		{
			ACulturePower power = GetCulturePower(powerID);
			if (power == null)
			{
				ALogger.LogWarningFormat("UsePower: unknown power {0}", powerID);
				return false;
			}
			string reason;
			if (!CanUsePower(power, forPlayer, out reason))
			{
				ALogger.LogWarningFormat("UsePower: {0} cannot be used by player {1} ({2})", powerID, forPlayer.PlayerNum, reason);
				return false;
			}
			CulturePowerEffectFunc func;
			if (!EffectFuncs.TryGetValue(power.EffectType, out func))
			{
				ALogger.LogWarningFormat("UsePower: effect {0} of {1} is not supported", power.EffectType, powerID);
				return false;
			}
			if (!func(power, forPlayer, target))
			{
				return false;
			}
			AGameData gd = forPlayer.GetComponent<AGameData>();
			foreach (AResourceEntry cost in power.GetCosts(forPlayer))
			{
				gd.AdjustBaseValue(cost.ID, -cost.Count, true);
			}
			gd.SetBaseValue(cPowerLastUsedPrefix + power.ID, AGame.Instance.TurnCount);
			return true;
		}

		// The location a power is aimed at: the target location, or the target entity's location
		protected static ALocation GetTargetLocation(GameObject target)
		{
			if (target == null)
			{
				return null;
			}
			ALocation loc = target.GetComponent<ALocation>();
			if (loc == null)
			{
				AEntity e = target.GetComponent<AEntity>();
				loc = e != null ? e.CurrentLoc : null;
			}
			return loc;
		}

		// Params Resource and Amount: added to the player
		protected bool DoEffectAddResource(ACulturePower power, APlayer forPlayer, GameObject target)
		{
			string resource = power.ParamHelper.GetStringParam("Resource");
			if (string.IsNullOrEmpty(resource))
			{
				ALogger.LogWarningFormat("Culture power {0} has no Resource param", power.ID);
				return false;
			}
			float amount = power.ParamHelper.GetFloatParamAsInt("Amount");
			forPlayer.GetComponent<AGameData>().AdjustBaseValue(resource, amount, true);
			return true;
		}

		// Params Key, Amount and Duration: a buff on the target (the player without one)
		protected bool DoEffectAddBuff(ACulturePower power, APlayer forPlayer, GameObject target)
		{
			string key = power.ParamHelper.GetStringParam("Key");
			if (string.IsNullOrEmpty(key))
			{
				ALogger.LogWarningFormat("Culture power {0} has no Key param", power.ID);
				return false;
			}
			GameObject buffTarget = target != null && target.GetComponent<AGameData>() != null ? target : forPlayer.gameObject;
			AGameData gd = buffTarget.GetComponent<AGameData>();
			string buffID = string.Format("{0}-{1}", power.ID, forPlayer.PlayerNum);
			gd.CreateOrRefreshBuff(buffID, power.GetDisplayName(), power.ParamHelper.GetFloatParamAsInt("Duration"), key, GameDataModifierType.GDMT_Add, power.ParamHelper.GetFloatParamAsInt("Amount"), 0f);
			return true;
		}

		// Param Unit or Entity: created for the player at the target location
		protected bool DoEffectSpawnEntity(ACulturePower power, APlayer forPlayer, GameObject target)
		{
			string typeID = power.ParamHelper.GetStringParam(power.EffectType == CultureEffectType.CET_SpawnUnit ? "Unit" : "Entity");
			AEntityInfo info = AEntityInfoManager.Instance.Get(typeID);
			ALocation loc = GetTargetLocation(target);
			if (info == null || loc == null)
			{
				ALogger.LogWarningFormat("Culture power {0}: no entity type or target location", power.ID);
				return false;
			}
			string terrainTag = power.ParamHelper.GetStringParam("Placement-TerrainTag");
			// Param Placement-LocationFilter: the targets the power takes (ALocationFilter), refused before anything is created or paid
			ALocationFilter locationFilter = new ALocationFilter();
			locationFilter.ParseParams(power.ParamHelper.GetStringParam("Placement-LocationFilter"));
			if ((!string.IsNullOrEmpty(terrainTag) && (loc.GetTerrainType() == null || !loc.GetTerrainType().HasTag(terrainTag))) || !locationFilter.CheckFilter(loc))
			{
				return false;
			}
			AEntity created = AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(info, forPlayer, loc), info.ID, loc, forPlayer.PlayerNum, false);
			AUndoManager undoManager = AUndoManager.GetUndoManagerForPlayer(forPlayer);
			if (undoManager != null)
			{
				undoManager.CaptureUndoEntityCreate(created);
			}
			// A town is named from its owner's town names, as a city is from its city names
			if (created != null && power.EffectType == CultureEffectType.CET_SpawnTown)
			{
				created.GetComponent<AGameData>().SetBaseValue(AEntity.cEntityName, AGame.Instance.GetRandomName(forPlayer.GetTownNameCollection()));
				// Named and placed, it joins the town list of the region it stands in and gets its default specialization
				ATown town = created.GetComponent<ATown>();
				if (town.GetTile().CityCenter != null)
				{
					town.LinkToCity();
				}
				town.CreateDefaultSpecialization();
				// Its name, its place in the town list and its specialization can't be taken back:
				// the founding is not offered for undo
				if (undoManager != null)
				{
					undoManager.Clear();
				}
			}
			return created != null;
		}

		// Param Card: played for the player on the target (an event card goes through the card queue; CET_ReligionCreate plays the card that founds a religion)
		protected bool DoEffectPlayCard(ACulturePower power, APlayer forPlayer, GameObject target)
		{
			ADeck fromDeck;
			ACard card = ACard.FindFromText(power.ParamHelper.GetStringParam("Card"), out fromDeck);
			if (card == null)
			{
				ALogger.LogWarningFormat("Culture power {0}: card not found", power.ID);
				return false;
			}
			AEntity targetEnt = target != null ? target.GetComponent<AEntity>() : null;
			if (power.EffectType == CultureEffectType.CET_PlayEventCard)
			{
				AQueuedCard queued = new AQueuedCard();
				queued.Card = card;
				queued.PlayerNum = forPlayer.PlayerNum;
				queued.Entity = targetEnt;
				queued.FromDeck = fromDeck;
				queued.PlayType = CardPlayType.CPT_Event;
				AGame.Instance.AddToCardQueue(queued);
				return true;
			}
			if (card.CanPlay(targetEnt, false, target, true, forPlayer) != CanPlayResult.CPR_CanPlay)
			{
				return false;
			}
			card.Play(targetEnt, target, forPlayer);
			return true;
		}

		// Param Amount: added to the population of the target's city
		protected bool DoEffectAdjustPopulation(ACulturePower power, APlayer forPlayer, GameObject target)
		{
			ALocation loc = GetTargetLocation(target);
			AEntityTile tile = loc != null ? loc.GetTile() : null;
			AEntityTile cityTile = tile != null ? (tile.CityCenter != null ? tile.CityCenter : tile) : null;
			if (cityTile == null || cityTile.GetComponent<ACity>() == null)
			{
				return false;
			}
			cityTile.GetComponent<AGameData>().AdjustBaseValue(ACity.cPopulation, power.ParamHelper.GetFloatParamAsInt("Amount"), true);
			return true;
		}
	}
}
