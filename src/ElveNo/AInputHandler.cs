using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Map input, selection and the game camera: what is selected, what the pointer is over, the
	/// cursor mode, and conversions between screen, viewport and world positions.
	/// </summary>
	public class AInputHandler : MonoBehaviour
	{
		public static AInputHandler Instance;

		public static float cCameraStandardInterpolationTime = 0.5f;

		public Camera GameCamera;

		[HideInInspector] public AEntity SelectedEntity;
		[HideInInspector] public ALocation SelectedLocation;
		[HideInInspector] public GameObject CurrentMouseoverObject;
		[HideInInspector] public GameObject ControlledObj;

		[HideInInspector] public CursorMode CursorMode = CursorMode.CM_Normal;
		// The city whose attack is aimed (CM_AbilityTarget)
		protected ACity CityAttackSource;
		[HideInInspector] public string CursorBuildImprovementType;

		[HideInInspector] public Vector3 LastScreenPoint;

		/// <summary>
		/// True while a text field has the keyboard, so typed keys are not read as hotkeys.
		/// </summary>
		[HideInInspector] public bool IsEditingText;
		[HideInInspector] public bool ReturnIsFromTextEdit;

		/// <summary>
		/// Lets the map shift tiles across the wrap edge.
		/// </summary>
		[HideInInspector] public bool AllowWorldWrap;

		protected bool AllowCameraScrolling = true;

		// The camera heights of the closest and farthest zoom
		public float MinCameraHeight = 10f;
		public float MaxCameraHeight = 60f;

		// The object following the pointer in a targeting mode
		[HideInInspector] public GameObject CursorHoverObject;

		public void Awake()
		{
			Instance = this;
		}

		/// <summary>
		/// Per frame (from AGame.Update): the turn hotkeys of the local player in their action
		/// phase: next thing, end turn, undo. Nothing while typing, loading or locked.
		/// </summary>
		public void UpdateInput()
		{
			AGame game = AGame.Instance;
			if (game == null || game.CurrPlayer == null || IsEditingText || IsInputLocked())
			{
				return;
			}
			if (game.CurrentPhase != GamePhase.cPhasePlayerAction || game.CurrPlayer.PlayerType != APlayerType.PT_Human)
			{
				return;
			}
			AHotkeyManager hotkeys = AOptionsManager.GetHotkeyManager();
			if (hotkeys == null)
			{
				return;
			}
			// A dialog with the focus (research, a card event, a battle) takes the keys
			if (HasDialogFocus())
			{
				return;
			}
			if (hotkeys.GetHotkeyKeyCodePair(HotkeyType.InfopediaKey).GetKeyDown())
			{
				AUIManager.Instance.ShowInfopediaDialog("");
			}
			else if (hotkeys.GetHotkeyKeyCodePair(HotkeyType.TechDialogKey).GetKeyDown())
			{
				AUIManager.Instance.ToggleResearchDialog();
			}
			else if (hotkeys.GetHotkeyKeyCodePair(HotkeyType.LookAtSelectionKey).GetKeyDown())
			{
				CameraLookAt(SelectedLocation, GetDefaultCameraInterpolationTime());
			}
			else if (hotkeys.GetHotkeyKeyCodePair(HotkeyType.EndTurn).GetKeyDown())
			{
				game.DoNextThing(false, false, true);
			}
			else if (hotkeys.GetHotkeyKeyCodePair(HotkeyType.DoNextKey).GetKeyDown())
			{
				game.DoNextThing(false);
			}
			else if (hotkeys.GetHotkeyKeyCodePair(HotkeyType.UndoKey).GetKeyDown())
			{
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(game.GetVisualizedPlayer());
				if (undoMan != null && undoMan.CanPotentiallyUndo())
				{
					ACommandManager.Instance.CommandUndo();
				}
			}
			else if (hotkeys.GetHotkeyKeyCodePair(HotkeyType.UnitActionSkipKey).GetKeyDown())
			{
				PlaySelectedUnitAction(cUnitActionSkipCard);
			}
			else if (hotkeys.GetHotkeyKeyCodePair(HotkeyType.UnitActionGuardKey).GetKeyDown())
			{
				PlaySelectedUnitAction(cUnitActionGuardCard);
			}
		}

		public static string cUnitActionSkipCard = "UNITACTIONS-STANDARD_SKIP";
		public static string cUnitActionGuardCard = "UNITACTIONS-STANDARD_FORTIFY";

		/// <summary>
		/// A unit action hotkey: the selected unit of the current player plays the action, as its
		/// button in the army panel does (nothing when the unit lacks it).
		/// </summary>
		protected void PlaySelectedUnitAction(string cardID)
		{
			AEntity ent = GetSafeSelectedEntity();
			if (ent == null || !(ent is AEntityCharacter) || ent.PlayerNum != AGame.Instance.GetCurrentPlayerNum() || !ent.HasActionCard(cardID))
			{
				return;
			}
			AUIManager.Instance.ArmyPanel.GetComponent<AArmyPanel>().PlayUnitAction(ent, cardID);
		}

		/// <summary>
		/// A right click on the map: the selected army of the human player whose action phase it is
		/// is ordered toward the location, as the game's move path judges it. A step onto an enemy
		/// next to it is an attack (a move the combat follows); anything else goes as a move order,
		/// along the path as far as the moves last, the rest kept as the army's multi-turn target.
		/// </summary>
		public void OrderSelectedArmyTo(ALocation targetLoc)
		{
			AGame game = AGame.Instance;
			AEntityCharacter unit = GetSafeSelectedEntity() as AEntityCharacter;
			if (targetLoc == null || unit == null || unit.CurrentLoc == null || game == null || game.CurrPlayer == null || IsInputLocked() || HasDialogFocus()
				|| game.CurrentPhase != GamePhase.cPhasePlayerAction || game.CurrPlayer.PlayerType != APlayerType.PT_Human || unit.PlayerNum != game.GetCurrentPlayerNum())
			{
				return;
			}
			List<AEntityCharacter> army = unit.GetArmyUnits(false, false);
			MoveResult result = AEntityCharacter.ValidateGroupMove(army, targetLoc, false, false, true, false, false, false, false, true);
			int moveDist = unit.CurrentLoc.TileCoord.TileDistance(targetLoc.TileCoord);
			if (result == MoveResult.MV_Diplomacy)
			{
				// Units or borders of a player not at war bar the way: that player's diplomacy view opens
				int otherPlayerNum = targetLoc.PlayerNum;
				foreach (AEntityCharacter other in targetLoc.GetEntitiesWithComponent<AEntityCharacter>())
				{
					if (other.PlayerNum != unit.PlayerNum)
					{
						otherPlayerNum = other.PlayerNum;
					}
				}
				if (otherPlayerNum > 0 && otherPlayerNum != unit.PlayerNum && AUIManager.Instance != null)
				{
					AUIManager.Instance.OpenDiplomacyForPlayer(otherPlayerNum);
				}
				return;
			}
			if (result < MoveResult.MV_Allowed)
			{
				ALogger.LogFormat("Move of {0} to {1} refused: {2}", unit.GetUniqueID(), targetLoc.TileCoord, result);
				return;
			}
			if (result >= MoveResult.MV_BeginCombat && moveDist == 1)
			{
				ALogger.Log(GetAttackOddsText(targetLoc));
				ACommandManager.Instance.CommandMoveTo(new List<AEntity>(army), targetLoc, true, false, false, false, false, unit.PlayerNum);
			}
			else
			{
				AEntityCharacter.OrderGroupTowardsLocation(army, targetLoc, result, moveDist);
			}
			DoIdleCheck();
		}

		/// <summary>
		/// The odds preview of an attack of the selected army on the location next to it, from as
		/// many simulated combats as the tooltip runs; empty where the army can't attack.
		/// </summary>
		public string GetAttackOddsText(ALocation targetLoc)
		{
			AGame game = AGame.Instance;
			AEntityCharacter unit = GetSafeSelectedEntity() as AEntityCharacter;
			if (targetLoc == null || unit == null || unit.CurrentLoc == null || game == null || unit.PlayerNum != game.GetCurrentPlayerNum()
				|| unit.CurrentLoc.TileCoord.TileDistance(targetLoc.TileCoord) != 1)
			{
				return "";
			}
			List<AEntityCharacter> army = unit.GetArmyUnits(false, false);
			if (AEntityCharacter.ValidateGroupMove(army, targetLoc, false, false, true, false, false, false, false, true) < MoveResult.MV_BeginCombat)
			{
				return "";
			}
			ACombatSimulation odds = game.GetOrUpdateCachedCombatSimulation(unit.CurrentLoc, targetLoc, army, game.CombatSimIterationsTooltip);
			float winChance = ACombatSimulationResult.GetAttackerWinChance(odds, ACombatSimulationResult.GetResultKey(targetLoc));
			return string.Format("Attack on {0}: {1} ({2:0}% of {3} simulated combats won)", targetLoc.TileCoord, AGame.GetChanceDescriptor(winChance), winChance * 100f, game.CombatSimIterationsTooltip);
		}

		/// <summary>
		/// No map or turn input while a game is loading or the view is frozen (hotseat hand-over).
		/// </summary>
		public bool IsInputLocked()
		{
			if (AApplicationState.IsGameLoading())
			{
				return true;
			}
			return AGame.Instance != null && AGame.Instance.ViewFrozen;
		}

		/// <summary>
		/// True while a dialog that holds the focus is up: the map and turn keys wait for it.
		/// </summary>
		public bool HasDialogFocus()
		{
			return AUIManager.Instance != null && AUIManager.Instance.HasPopupActive();
		}

		// Whether a key bound to the hotkey (in the key mappings) is held.
		public static bool GetHotkey(HotkeyType hotkeyType)
		{
			return AOptionsManager.GetHotkeyManager().GetHotkeyKeyCodePair(hotkeyType).GetKey();
		}

		public static bool IsAltActive()
		{
			return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);
		}

		public void SetAllowCameraScrolling(bool v)
		{
			AllowCameraScrolling = v;
		}

		/// <summary>
		/// Selects a unit, a city or a tile: the old selection is let go, the camera looks at the
		/// selected location (unless skipped), and the panel for it shows: the army panel for a unit,
		/// the region panel for a city, the tile info panel for anything else. Null clears it.
		/// </summary>
		public void SetSelection(ASelectable selectable, bool skipSelectedLocationZoom = false, bool playsound = true, bool closeInfopanel = true, bool closeMenus = true)
		{
			AUIManager ui = AUIManager.Instance;
			if (closeMenus)
			{
				CloseAllDialogs();
			}
			if (SelectedEntity != null)
			{
				ASelectable oldSelectable = SelectedEntity.GetComponent<ASelectable>();
				if (oldSelectable != null && oldSelectable != selectable)
				{
					oldSelectable.IsSelected = false;
				}
			}
			if (selectable == null)
			{
				ClearSelection(closeInfopanel, false);
				if (ui != null)
				{
					ui.ShowArmyPanel(false, null, true);
					ui.SetSelected(null);
				}
				return;
			}
			HideAirOverlayOfSelection();

			selectable.IsSelected = true;
			AEntity ent = selectable.GetComponent<AEntity>();
			SelectedEntity = ent;
			SelectedLocation = (ent != null) ? ent.CurrentLoc : selectable.GetComponent<ALocation>();
			if (!skipSelectedLocationZoom && SelectedLocation != null)
			{
				CameraLookAt(SelectedLocation, GetDefaultCameraInterpolationTime());
			}
			if (ui == null)
			{
				return;
			}

			AEntityTile tile = ent as AEntityTile;
			if (ent is AEntityCharacter && ent.PlayerNum == AGame.Instance.GetVisualizedPlayerNum())
			{
				ui.ShowArmyPanel(true, SelectedLocation, true);
				// An air army shows the air overlay: the ranges of the air units and where it may fly
				AEntityCharacter unit = (AEntityCharacter)ent;
				if (unit.UseAirMovement())
				{
					AAirCombatOverlay.Instance.CreateAirOverlayForSelectedUnits(unit.GetArmyUnits(false, false));
				}
			}
			else
			{
				ui.ShowArmyPanel(false, null, true);
				if (tile != null && tile.IsCity(true))
				{
					ui.RegionInfoPanel2.GetComponent<ARegionInfoPanel2>().SetCurrentRegion(tile.GetCity(false), true);
				}
				if (ent is AEntityCharacter)
				{
					// Another player's unit: its name and owner, not an army of ours
					ui.ShowUnitInfoPanel(true, ent.gameObject);
				}
				else if (ent != null)
				{
					ui.SelectedInfoPanel.GetComponent<ATileInfoPanel>().SetTile(SelectedLocation);
					ui.SelectedInfoPanel.SetActive(true);
				}
				else if (closeInfopanel)
				{
					ui.SelectedInfoPanel.SetActive(false);
				}
			}
			ui.SetSelected(selectable);
		}

		// The air overlay an air army's selection shows goes with the selection
		protected void HideAirOverlayOfSelection()
		{
			AEntityCharacter unit = SelectedEntity as AEntityCharacter;
			if (unit != null && unit.UseAirMovement())
			{
				AAirCombatOverlay.Instance.SetIsEnabled(false);
			}
		}

		/// <summary>
		/// Nothing selected any more; the selected info panel closes with closeInfopanel, the pop-up
		/// menu with closeMenus (the dialogs stay: the timeline clears the selection once it is open).
		/// </summary>
		public void ClearSelection(bool closeInfopanel = false, bool closeMenus = false)
		{
			if (SelectedEntity != null)
			{
				ASelectable selectable = SelectedEntity.GetComponent<ASelectable>();
				if (selectable != null)
				{
					selectable.IsSelected = false;
				}
			}
			HideAirOverlayOfSelection();
			SelectedEntity = null;
			SelectedLocation = null;
			if (closeInfopanel && AUIManager.Instance != null && AUIManager.Instance.SelectedInfoPanel != null)
			{
				AUIManager.Instance.SelectedInfoPanel.SetActive(false);
			}
			if (closeMenus && AUIManager.Instance != null)
			{
				AUIManager.Instance.CloseActiveMenu();
			}
		}

		/// <summary>
		/// The selected entity, or null when there is none or it has been destroyed.
		/// </summary>
		public AEntity GetSafeSelectedEntity()
		{
			if (SelectedEntity == null)
			{
				return null;
			}
			return SelectedEntity;
		}

		/// <summary>
		/// A destroyed entity lets go of the selection and the pointer when it held them.
		/// </summary>
		public void UpdateFromDestroyedEntity(AEntity e)
		{
			if (e == null)
			{
				return;
			}
			if (CurrentMouseoverObject == e.gameObject)
			{
				CurrentMouseoverObject = null;
			}
			if (ControlledObj == e.gameObject)
			{
				ControlledObj = null;
			}
			if (SelectedEntity == e)
			{
				SetSelection(null, true, false, true, false);
			}
		}

		/// <summary>
		/// Selects the city's tile and opens its city view on the given tab.
		/// </summary>
		public void DoCitySelection(AEntityTile cityTile, ACityPanelTabMode tabMode)
		{
			if (cityTile == null)
			{
				return;
			}
			ASelectable selectable = cityTile.GetComponent<ASelectable>();
			if (selectable != null)
			{
				SetSelection(selectable, false, true, true, true);
			}
			else
			{
				CloseAllDialogs();
				SelectedEntity = cityTile;
				SelectedLocation = cityTile.CurrentLoc;
				CameraLookAt(SelectedLocation, GetDefaultCameraInterpolationTime());
			}
			AUIManager ui = AUIManager.Instance;
			ui.OnCitySelected(cityTile);
			if (ui.CityPanel.activeSelf)
			{
				ui.CityPanel.GetComponent<ACityPanel>().SetTabMode(tabMode);
				ui.CityPanel.GetComponent<ACityPanel>().Refresh();
			}
		}

		/// <summary>
		/// After the selected unit acted: when it is no longer idle, the next button points on (to
		/// the next idle unit or the end of the turn) and the selection panels refresh.
		/// </summary>
		public void DoIdleCheck()
		{
			AEntity ent = GetSafeSelectedEntity();
			if (ent == null || AUIManager.Instance == null)
			{
				return;
			}
			if (!ent.IsArmyIdle())
			{
				AUIManager.Instance.RefreshAllPanels(UIRefreshType.cUIRefreshSelection);
				AUIManager.Instance.UpdateNextTurnButton();
			}
		}

		/// <summary>
		/// Closes every dialog that is open (a dialog may refuse, see ADialogBase.AllowClose).
		/// </summary>
		public void CloseAllDialogs()
		{
			foreach (ADialogBase dialog in FindObjectsOfType<ADialogBase>())
			{
				if (dialog != null && dialog.IsDialogOpen() && dialog.AllowClose())
				{
					dialog.CloseDialog();
				}
			}
		}

		/// <summary>
		/// The city's attack is aimed: its card waits as the player's pending action, and the next
		/// click on the map picks the enemy it strikes.
		/// </summary>
		public void BeginCityAttack(ACity city)
		{
			APlayer plr = city.GetPlayer();
			plr.PendingAction = city.GetTile().GetActionCard(ACity.cCityAttackCardName);
			CityAttackSource = city;
			SetCursorMode(CursorMode.CM_AbilityTarget);
		}

		/// <summary>
		/// The aimed city attack on the clicked entity: played when it is an enemy unit beside the
		/// city and the card can be played; the aim ends either way.
		/// </summary>
		public void UseCityAttack(AEntity target)
		{
			ACity city = CityAttackSource;
			CityAttackSource = null;
			SetCursorMode(CursorMode.CM_Normal);
			APlayer plr = city.GetPlayer();
			AEntityCharacter unit = target as AEntityCharacter;
			bool strikes = unit != null && city.GetCityAttackTargets().Contains(unit) && plr.CheckAction(city.GetTile(), unit.gameObject) == CanPlayResult.CPR_CanPlay;
			if (strikes)
			{
				ACommandManager.Instance.CommandPlayCard(city.GetTile(), plr.PendingAction, unit.gameObject);
				AGame.Instance.ExecuteCommands();
			}
			plr.ClearPendingAction();
			if (strikes)
			{
				city.SetCityAttackUsed();
			}
			plr.GenerateCityAttackAlerts();
			AUIManager.Instance.RefreshAlertPanel();
			AUIManager.Instance.UpdateNextTurnButton();
		}

		public void SetCursorMode(CursorMode mode)
		{
			CursorMode = mode;
			if (mode == CursorMode.CM_Normal)
			{
				CursorBuildImprovementType = null;
			}
			AUIManager.Instance.SetTargetingMode(mode);
		}

		/// <summary>
		/// The object that follows the pointer in a targeting mode, made from the prefab (by its
		/// Resources path); an empty name only removes the old one.
		/// </summary>
		public void SetCursorModeHoverPrefab(string prefabName)
		{
			if (CursorHoverObject != null)
			{
				Destroy(CursorHoverObject);
				CursorHoverObject = null;
			}
			if (string.IsNullOrEmpty(prefabName))
			{
				return;
			}
			GameObject prefab = Resources.Load<GameObject>(prefabName);
			if (prefab == null)
			{
				ALogger.LogWarning("Cursor hover prefab not found: " + prefabName);
				return;
			}
			CursorHoverObject = Instantiate(prefab);
		}

		public float GetDefaultCameraInterpolationTime()
		{
			return cCameraStandardInterpolationTime * AUIManager.UIAnimationScalar;
		}

		/// <summary>
		/// Moves the game camera so it looks at the location from where it looks now (same height and
		/// angle). There is no interpolation headless: the move is made at once.
		/// </summary>
		public void CameraLookAt(ALocation loc, float interpTime = 0.0f)
		{
			if (loc == null || GameCamera == null)
			{
				return;
			}
			Transform cam = GameCamera.transform;
			Vector3 forward = cam.forward;
			Vector3 offset;
			if (forward.y < -0.01f)
			{
				// The camera's offset from the ground point it looks at is kept.
				Vector3 lookPoint = cam.position + forward * (cam.position.y / -forward.y);
				offset = cam.position - lookPoint;
			}
			else
			{
				offset = new Vector3(0f, cam.position.y, 0f);
			}
			cam.position = loc.transform.position + offset;
		}

		/// <summary>
		/// How far the camera is zoomed out: 0 at its lowest height, 1 at its highest.
		/// </summary>
		public float GetZoomPercent(Camera cam)
		{
			if (cam == null)
			{
				return 0f;
			}
			return Mathf.InverseLerp(MinCameraHeight, MaxCameraHeight, cam.transform.position.y);
		}

		/// <summary>
		/// Moves the game camera to look at worldPos, handing back its pose before the move so
		/// RestoreGameCamera can put it back.
		/// </summary>
		public void TempJumpGameCamera(Vector3 worldPos, out Vector3 prevPosition, out Quaternion prevRotation, float interpTime)
		{
			Transform cam = GameCamera.transform;
			prevPosition = cam.position;
			prevRotation = cam.rotation;
			cam.position = worldPos + (cam.position - GetWorldPosFromViewport(new Vector3(0.5f, 0.5f, 0f), false));
		}

		public void RestoreGameCamera(Vector3 position, Quaternion rotation)
		{
			GameCamera.transform.position = position;
			GameCamera.transform.rotation = rotation;
		}

		/// <summary>
		/// The ground point (height 0) seen at a viewport point, by the camera's headless projection
		/// (viewport x and y span the screen size across the camera's right and up axes).
		/// </summary>
		public Vector3 GetWorldPosFromViewport(Vector3 viewportPos, bool useFixedZ, Vector3? referencePositionIfForestHidden = null)
		{
			Transform cam = GameCamera.transform;
			Vector3 across = cam.right * ((viewportPos.x - 0.5f) * Screen.width) + cam.up * ((viewportPos.y - 0.5f) * Screen.height);
			Vector3 start = cam.position + across;
			Vector3 forward = cam.forward;
			if (Mathf.Abs(forward.y) < 0.0001f)
			{
				return new Vector3(start.x, 0f, start.z);
			}
			Vector3 ground = start + forward * (start.y / -forward.y);
			ground.y = 0f;
			return ground;
		}

		public Vector3 GetWorldPosFromScreen(Vector3 screenPos)
		{
			return GetWorldPosFromViewport(new Vector3(screenPos.x / Screen.width, screenPos.y / Screen.height, 0f), false);
		}
	}
}
