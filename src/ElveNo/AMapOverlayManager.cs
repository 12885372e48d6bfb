/*
 * Keeps map overlays (economy, religion, air, expansion region and AI) per player and shows those
 * of one visualized player at a time. The singleton AMapOverlayManager, created by StartUp, maps
 * each APlayer to an AOverlayPlayerData and forwards mode, refresh and per-city or per-player
 * update calls to the active one. SetVisualizedPlayer must run before those calls have any effect;
 * it cleans up the previous player's overlays and refreshes the new player's. Each
 * AOverlayPlayerData dispatches Refresh on its mode and tracks the overlay objects it creates in
 * dictionaries, so ClearActiveOverlays can destroy them.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace ElveNo
{
	/// <summary>
	/// Overlay state for one player: the selected mode and the live overlay objects. Economy
	/// overlays are keyed by location, religion overlays by the city's Unity instance ID, and AI
	/// overlays by player number.
	/// </summary>
	public class AOverlayPlayerData
	{
		public APlayer ActivePlayer;
		public AMapOverlayMode ActiveMode;
		protected AOverlayLocSelectionType ActiveLocSelectionRule;
		public Dictionary<ALocation, AEconOverlay> LocToEconOverlayDict = new Dictionary<ALocation, AEconOverlay>();
		public Dictionary<int, AReligionOverlay> CityToReligionOverlayDict = new Dictionary<int, AReligionOverlay>();
		public Dictionary<int, AAIOverlay> PlayerToAIOverlayDict = new Dictionary<int, AAIOverlay>();

		public void CleanUp()
		{
			// Clears this player's overlays, then calls Reset on the AReligionOverlay type itself.
			ClearActiveOverlays();
			AReligionOverlay.Reset();
		}

		public void Refresh()
		{
			// Economy overlays are rebuilt from scratch on every Refresh, while religion and AI
			// overlays are only generated when their dictionaries are empty.
			switch(ActiveMode)
			{
				case AMapOverlayMode.MOM_Economy:
					GenerateEconomicOverlays();		
					break;
				case AMapOverlayMode.MOM_Religion:
					UpdateReligionOverlays();
					break;
				case AMapOverlayMode.MOM_Air:
					UpdateAirOverlay();
					break;
				case AMapOverlayMode.MOM_Expansion:
					UpdateExpansionOverlay();
					break;
				case AMapOverlayMode.MOM_AI:
					UpdateAIOverlays();
					break;
				case AMapOverlayMode.MOM_Normal:
					ClearActiveOverlays();
					break;
				default:
					break;
			}
		}
		public bool IsReligionOverlayVisible()
		{
			return (ActiveMode == AMapOverlayMode.MOM_Religion);
		}
		public bool IsAirOverlayVisible()
		{
			return (ActiveMode == AMapOverlayMode.MOM_Air);
		}
		public bool IsAIOverlayVisible()
		{
			return (ActiveMode == AMapOverlayMode.MOM_AI);
		}		
		public bool IsExpansionOverlayVisible()
		{
			return (ActiveMode == AMapOverlayMode.MOM_Expansion);
		}		
		public void UpdateReligionOverlays()
		{
			// An existing set is kept; single cities are updated through
			// UpdateReligionOverlayForCity.
			if(IsReligionOverlayVisible() && CityToReligionOverlayDict.Count == 0)
			{
				GenerateReligionOverlays();
			}
		}
		public void UpdateAirOverlay()
		{
			if(IsAirOverlayVisible())
			{
				// The air overlay is a shared instance outside the dictionaries;
				// ClearActiveOverlays clears it directly.
				AAirCombatOverlay.Instance.CreateAirOverlayForFilter();
			}
		}
		public void UpdateExpansionOverlay()
		{
			bool bNewDisplayState = IsExpansionOverlayVisible();
			// Passes false when another mode is active, which switches the region overlay off.
			ActivePlayer.SetRegionOverlayIsActive(bNewDisplayState);
		}		
		public void UpdateReligionOverlayForCity(ACity city)
		{
			if(IsReligionOverlayVisible())
			{
				int cityID = city.GetInstanceID();
				AReligionOverlay myOverlay;
				// A city seen for the first time gets a new overlay, so cities added after
				// generation still appear.
				if(CityToReligionOverlayDict.TryGetValue(cityID, out myOverlay))
				{
					myOverlay.Refresh(false);
				}
				else
				{
					CreateReligionOverlayForCity(city);
				}
			}
		}
		public void UpdateAIOverlays()
		{
			if(IsAIOverlayVisible() && PlayerToAIOverlayDict.Count == 0)
			{
				GenerateAIOverlays();
			}
		}
		public void UpdateAIOverlayForPlayer(APlayer plr)
		{
			if(IsAIOverlayVisible())
			{
				int plrNum = plr.PlayerNum;
				AAIOverlay myOverlay;
				if(PlayerToAIOverlayDict.TryGetValue(plrNum, out myOverlay))
				{
					myOverlay.Refresh();
				}
				else
				{
					CreateAIOverlayForPlayer(plr);
				}
			}
		}
		public void SetAIOverlayPlayer(int plrNum)
		{
			// Make sure to hide all others
			foreach(int curKey in PlayerToAIOverlayDict.Keys)
			{
				// Overlays of other players are cleaned up but stay in the dictionary, so a later
				// call with their number can show them again.
				AAIOverlay curOverlay = PlayerToAIOverlayDict[curKey];
				if(curKey != plrNum)
				{
					curOverlay.Cleanup();
				}
				else
				{
					curOverlay.UpdateDisplayToMatchAIState();
				}
			}
		}
		public void SetOverlayMode(AMapOverlayMode mode)
		{
			// Choosing the active mode again toggles back to Normal. Example: Religion active and
			// Religion chosen gives Normal, and Refresh then clears all overlays. Economy active
			// and Religion chosen clears the overlays here, then Refresh generates religion
			// overlays because that dictionary is now empty.
			bool bIsNewMode = mode != ActiveMode;
			AMapOverlayMode oldMode = ActiveMode;
			if(bIsNewMode)
			{
				ActiveMode = mode;
			}
			else
			{
				ActiveMode = AMapOverlayMode.MOM_Normal;
			}
			// Only change if it is a new mode, not to Normal if the button was pressed twice.
			if(bIsNewMode && oldMode != AMapOverlayMode.MOM_Normal)
			{
				ClearActiveOverlays();
			}
			Refresh();
		}
		/// <summary>
		/// Destroys every overlay object in all three dictionaries and empties them, and always
		/// clears the air overlay and the player's region overlay, whatever the mode.
		/// </summary>
		public void ClearActiveOverlays()
		{
			if(LocToEconOverlayDict.Count > 0)
			{
				foreach(AEconOverlay curOverlay in LocToEconOverlayDict.Values)
				{
					// Unity's overloaded null check also skips overlays whose objects were already
					// destroyed.
					if(curOverlay != null)
					{
						UnityEngine.Object.Destroy(curOverlay.gameObject);
					}
				}
				LocToEconOverlayDict.Clear();
			}
			if(CityToReligionOverlayDict.Count > 0)
			{
				foreach(AReligionOverlay curOverlay in CityToReligionOverlayDict.Values)
				{
					if(curOverlay != null)
					{
						UnityEngine.Object.Destroy(curOverlay.gameObject);
					}
				}
				CityToReligionOverlayDict.Clear();
			}
			if(PlayerToAIOverlayDict.Count > 0)
			{
				foreach(AAIOverlay curOverlay in PlayerToAIOverlayDict.Values)
				{
					curOverlay.Cleanup();
					if(curOverlay != null)
					{
						UnityEngine.Object.Destroy(curOverlay.gameObject);
					}
				}
				PlayerToAIOverlayDict.Clear();
			}
			AAirCombatOverlay.Instance.ClearOverlay(false);
			ActivePlayer.SetRegionOverlayIsActive(false);
		}

		public void GenerateEconomicOverlays()
		{
			// Locations come from the game's visualized player, not from ActivePlayer.
			int visPlayerID = AGame.Instance.GetVisualizedPlayer().PlayerNum;
			ClearActiveOverlays();
			List<ALocation> locations = new List<ALocation>();
			AddLocationsAccordingToSelectionRule(visPlayerID, ActiveLocSelectionRule, locations);
			// The offset follows the 2D/3D option, so a refresh after that option changes rebuilds
			// the overlays at the new offset.
			Vector3 overlayOffset = AMapOverlayManager.ShowEconOverlayIn2D ? AEconOverlay.EconLocOffset2D : AEconOverlay.EconLocOffset3D; 
			foreach(ALocation curLoc in locations)
			{
				AEconOverlay newOverlay = curLoc.CreateEconOverlay(AEconOverlay.ActiveEconPrefab, AUIManager.Instance.WorldOverlayPanel.transform, overlayOffset, AMapOverlayManager.ShowEconOverlayIn2D);
				// Locations for which no overlay is created are left out of the dictionary.
				if(newOverlay != null)
				{
					LocToEconOverlayDict.Add(curLoc, newOverlay);
				}
			}
		}
		public void GenerateReligionOverlays()
		{
			int visPlayerID = AGame.Instance.GetVisualizedPlayer().PlayerNum;
			ClearActiveOverlays();
			List<ACity> cities = new List<ACity>();
			AGame.Instance.GetAllCities(cities);
			foreach(ACity city in cities)
			{
				CreateReligionOverlayForCity(city);
			}
		}
		public AReligionOverlay CreateReligionOverlayForCity(ACity city)
		{
			AReligionOverlay result = AReligionOverlay.CreateForCity(city);
			// Instance IDs are unique per object while it exists, so each city maps to one
			// overlay.
			int cityID = city.GetInstanceID();  
			if(result != null)
			{
				CityToReligionOverlayDict.Add(cityID, result);
			}
			return result;
		}
		public void GenerateAIOverlays()
		{
			ClearActiveOverlays();
			// AI overlays are created only for the remaining players of type PT_AI.
			foreach(APlayer plr in AGame.Instance.GetRemainingPlayers(false, true, APlayerType.PT_AI))
			{
				CreateAIOverlayForPlayer(plr);
			}
		}
		public AAIOverlay CreateAIOverlayForPlayer(APlayer plr)
		{
			AAIOverlay result = AAIOverlay.CreateForPlayer(plr);
			int plrNum = plr.PlayerNum;
			if(result != null)
			{
				PlayerToAIOverlayDict.Add(plrNum, result);
			}
			return result;
		}
		public void AddLocationsAccordingToSelectionRule(int playerNum, AOverlayLocSelectionType selectionRule, List<ALocation> locations)
		{
			// Only OLS_PlayerOwned adds locations, namely the tiles of every city the player owns;
			// any other rule leaves the list as it was.
			switch(selectionRule)
			{
				case AOverlayLocSelectionType.OLS_PlayerOwned:
					List<ACity> playerCities = AGame.Instance.GetPlayer(playerNum).GetAllCities();
					foreach(ACity curCity in playerCities)
					{
						List<AEntityTile> allTiles = curCity.GetAllTiles();
						foreach(AEntityTile curTile in allTiles)
						{
							locations.Add(curTile.CurrentLoc);
						}
					}
					break;
			}
		}
	}
	/// <summary>
	/// Manages map overlays - notably the economic type
	/// </summary>
	public class AMapOverlayManager
	{
		/// <summary>
		/// Single shared manager, replaced by StartUp and set to null by Shutdown.
		/// </summary>
		public static AMapOverlayManager Instance = null;
		public static bool ShowEconOverlayIn2D = true;
		/// <summary>
		/// Null until SetVisualizedPlayer runs; every forwarding method checks it, so before then
		/// they do nothing and the mode reads as Normal.
		/// </summary>
		protected AOverlayPlayerData ActivePlayerData;
		/// <summary>
		/// One overlay state per player, kept after switching away, so the player's chosen mode
		/// returns with them.
		/// </summary>
		protected Dictionary<APlayer, AOverlayPlayerData> PlayerToMapOverlayDict = new Dictionary<APlayer, AOverlayPlayerData>();

		public static void StartUp()
		{
			// An existing manager is cleaned up first, so its overlays are destroyed before the
			// replacement is created.
			if(Instance != null)
			{
				Shutdown();
			}
			Instance = new AMapOverlayManager();
		}
		public static void Shutdown()
		{
			if(Instance != null)
			{
				Instance.CleanUp();
			}
			Instance = null;
		}
		public static void SetOption_ShowEconOverlayIn2D(bool is2D)
		{
			// The static flag is stored even when there is no manager, and a manager created later
			// applies it in its constructor.
			ShowEconOverlayIn2D = is2D;
			AEconOverlay.SetOption_ShowOverlayIn2D(ShowEconOverlayIn2D);
			if(Instance != null)
			{
				Instance.Refresh();
			}
		}
		// The map overlay manager is a singleton
		protected AMapOverlayManager()
		{
			if(Instance != null)
			{
				ALogger.LogWarning("Re-creating AMapOverlayManager when it already exists");
			}
			// Set up the initial state of the econ overlay.
			AEconOverlay.SetOption_ShowOverlayIn2D(ShowEconOverlayIn2D);
		}
		public void CleanUp()
		{
			// Clears overlays for every stored player, not just the active one, and then forgets
			// all of them.
			foreach(AOverlayPlayerData cur in PlayerToMapOverlayDict.Values)
			{
				cur.CleanUp();
			}
			PlayerToMapOverlayDict.Clear();
		}
		public AMapOverlayMode GetActiveMapOverlayMode()
		{
			if(ActivePlayerData != null)
			{
				return ActivePlayerData.ActiveMode;
			}
			return AMapOverlayMode.MOM_Normal;
		}
		public bool IsReligionOverlayVisible()
		{
			return (ActivePlayerData != null && ActivePlayerData.IsReligionOverlayVisible());
		}
		public void UpdateReligionOverlayForCity(ACity city)
		{
			if(ActivePlayerData != null)
			{
				ActivePlayerData.UpdateReligionOverlayForCity(city);
			}
		}
		public bool IsAIOverlayVisible()
		{
			return (ActivePlayerData != null && ActivePlayerData.IsAIOverlayVisible());
		}
		public void UpdateAIOverlayForPlayer(APlayer plr)
		{
			if(ActivePlayerData != null)
			{
				ActivePlayerData.UpdateAIOverlayForPlayer(plr);
			}
		}
		public void SetAIOverlayPlayer(int plrNum)
		{
			if(ActivePlayerData != null)
			{
				ActivePlayerData.SetAIOverlayPlayer(plrNum);
			}
		}
		public bool IsAirOverlayVisible()
		{
			return (ActivePlayerData != null && ActivePlayerData.IsAirOverlayVisible());
		}
		/// <summary>
		/// Sets the player whose data will be visualized.  This doesn't matter for most display items, but econ items
		/// only show stuff they have vision of and such.  
		/// </summary>
		public void SetVisualizedPlayer(APlayer player)
		{
			// When switching players, clean up and purge the overlay for the player being departed from
			if(ActivePlayerData != null && player != ActivePlayerData.ActivePlayer)
			{
				// CleanUp destroys the departing player's overlays, but the state stays in
				// PlayerToMapOverlayDict with its mode, so returning to that player rebuilds the
				// overlays for that mode through Refresh.
				ActivePlayerData.CleanUp();
				ActivePlayerData = null;
			}
			// Build up the player's overlay if it doesn't exist
			if(ActivePlayerData == null && !PlayerToMapOverlayDict.TryGetValue(player, out ActivePlayerData))
			{
				ActivePlayerData = new AOverlayPlayerData();
				ActivePlayerData.ActivePlayer = player;
				ActivePlayerData.ActiveMode = AMapOverlayMode.MOM_Normal;
				PlayerToMapOverlayDict.Add(player, ActivePlayerData);
			}
			AMinimapPanel.Instance.LoadFilterSettings(player);
			ActivePlayerData.Refresh();
		}
		public void Refresh()
		{
			if(ActivePlayerData != null)
			{
				ActivePlayerData.Refresh();
			}
		}
		public void SetOverlayMode(AMapOverlayMode mode)
		{
			if(ActivePlayerData != null)
			{
				ActivePlayerData.SetOverlayMode(mode);
			}
		}
		public void WrapUpdate()
		{
			if(ActivePlayerData == null)
			{
				return;
			}
			// Only in Expansion mode is the region overlay flag reapplied, once per call; other
			// modes are left untouched.
			if(ActivePlayerData.ActiveMode == AMapOverlayMode.MOM_Expansion)
			{
				ActivePlayerData.UpdateExpansionOverlay();
			}
		}
	}
}
