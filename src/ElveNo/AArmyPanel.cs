using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// The panel listing the units at the selected location, with split selection and unit actions.
	/// </summary>
	public class AArmyPanel : MonoBehaviour
	{
		public TextMeshProUGUI TitleText;
		public GameObject UnitListContainer;
		public GameObject UnitEntryPrefab;
		public GameObject ActionContainer;
		public GameObject ActionEntryPrefab;
		// The buffs on the selected unit, with the turns they have left
		public ABuffPanel BuffPanel;

		[HideInInspector] public ALocation CurrentLocation;
		[HideInInspector] public bool IsLocked;

		// The units picked out of the stack to move apart
		protected List<AEntity> SplitSelection = new List<AEntity>();
		protected List<AEntity> ShownUnits = new List<AEntity>();
		protected List<GameObject> UnitEntries = new List<GameObject>();

		public void SetLocation(ALocation loc, bool resetArmySelection)
		{
			if (resetArmySelection || loc != CurrentLocation)
			{
				SplitSelection.Clear();
			}
			CurrentLocation = loc;
			Refresh();
		}

		public bool GetArmySplitSelectStatus(AEntity e)
		{
			return SplitSelection.Contains(e);
		}

		/// <summary>
		/// Toggles a unit in or out of the split selection (a click on its entry).
		/// </summary>
		public void ToggleSplitSelect(AEntity e)
		{
			if (IsLocked || e == null)
			{
				return;
			}
			if (!SplitSelection.Remove(e))
			{
				SplitSelection.Add(e);
			}
			Refresh();
		}

		/// <summary>
		/// One entry per unit at the location (the visualized player's own), the selected unit
		/// and the split selection marked.
		/// </summary>
		public void Refresh()
		{
			foreach (GameObject entry in UnitEntries)
			{
				Destroy(entry);
			}
			UnitEntries.Clear();
			ShownUnits = GetUnits();
			SplitSelection.RemoveAll(e => e == null || !ShownUnits.Contains(e));
			if (TitleText != null)
			{
				TitleText.text = (CurrentLocation == null) ? "" : string.Format(AStringTable.Instance.GetString("UI-ArmyPanel-TitleFormat"), ShownUnits.Count);
			}
			AEntity selected = (AInputHandler.Instance != null) ? AInputHandler.Instance.GetSafeSelectedEntity() : null;
			// The selected unit's own actions
			AEntity actionUnit = (selected != null && ShownUnits.Contains(selected)) ? selected : null;
			SetActionsSingleUnit(GetUnitActionNames(actionUnit), (actionUnit != null) ? actionUnit.gameObject : null);
			if (BuffPanel != null)
			{
				BuffPanel.gameObject.SetActive(actionUnit != null);
				if (actionUnit != null)
				{
					BuffPanel.SetData(actionUnit.GetComponent<AGameData>());
				}
			}
			if (UnitListContainer == null || UnitEntryPrefab == null)
			{
				return;
			}
			for (int i = 0; i < ShownUnits.Count; i++)
			{
				AEntity unit = ShownUnits[i];
				string mark = (unit == selected) ? "> " : (GetArmySplitSelectStatus(unit) ? "+ " : "");
				GameObject entry = AUIHelpers.CreateUIPrefabFromObj(UnitEntryPrefab, UnitListContainer, i, null, mark + unit.GetDisplayName());
				entry.name = unit.name;
				Button button = entry.GetComponent<Button>();
				if (button != null)
				{
					button.interactable = !IsLocked;
					button.onClick.AddListener(() => ToggleSplitSelect(unit));
				}
				UnitEntries.Add(entry);
			}
		}

		/// <summary>
		/// Per frame from the UI manager: units that came or went (or died) redo the list.
		/// </summary>
		public void DoUpdate()
		{
			if (!gameObject.activeInHierarchy || CurrentLocation == null || IsLocked)
			{
				return;
			}
			List<AEntity> now = GetUnits();
			bool changed = now.Count != ShownUnits.Count;
			for (int i = 0; !changed && i < now.Count; i++)
			{
				changed = now[i] != ShownUnits[i];
			}
			if (changed)
			{
				Refresh();
			}
		}

		/// <summary>
		/// While a unit moves, the panel takes no clicks.
		/// </summary>
		public void SetLocked(bool locked)
		{
			IsLocked = locked;
			foreach (GameObject entry in UnitEntries)
			{
				Button button = entry.GetComponent<Button>();
				if (button != null)
				{
					button.interactable = !locked;
				}
			}
		}

		/// <summary>
		/// The actions of a single unit, one entry each, named after the action.
		/// </summary>
		public void SetActionsSingleUnit(List<string> actionNames, GameObject actionTarget)
		{
			if (ActionContainer == null)
			{
				return;
			}
			foreach (Transform child in ActionContainer.transform)
			{
				Destroy(child.gameObject);
			}
			if (actionNames == null || ActionEntryPrefab == null)
			{
				return;
			}
			for (int i = 0; i < actionNames.Count; i++)
			{
				GameObject entry = AUIHelpers.CreateUIPrefabFromObj(ActionEntryPrefab, ActionContainer, i, null, AStringTable.Instance.GetString("UI-UnitAction-" + actionNames[i]));
				entry.name = actionNames[i];
				Button button = entry.GetComponent<Button>();
				if (button != null && actionTarget != null)
				{
					string cardID = actionNames[i];
					AEntity unit = actionTarget.GetComponent<AEntity>();
					ACard card = unit.GetActionCard(cardID);
					button.interactable = !IsLocked && card != null && unit.PlayerNum == AGame.Instance.GetCurrentPlayerNum()
						&& card.CanPlay(unit, false, null, true, unit.GetPlayer(), false, true) == CanPlayResult.CPR_CanPlay;
					button.onClick.AddListener(() => PlayUnitAction(unit, cardID));
				}
			}
		}

		/// <summary>
		/// The action cards of the unit's entity info, the hidden ones left out (none without a unit).
		/// </summary>
		protected List<string> GetUnitActionNames(AEntity unit)
		{
			AEntityInfo info = (unit != null) ? unit.GetEntityInfo() : null;
			if (info == null)
			{
				return null;
			}
			List<string> names = new List<string>();
			foreach (string cardID in info.ActionCards)
			{
				ACard card = unit.GetActionCard(cardID);
				if (card != null && !card.HasTag(APlayer.cCardTagHiddenAction))
				{
					names.Add(cardID);
				}
			}
			return names;
		}

		/// <summary>
		/// An action button: the card is played by the unit (by every shown unit for a card that
		/// affects the group, by the split selection for one that applies to all selected).
		/// </summary>
		public void PlayUnitAction(AEntity unit, string cardID)
		{
			ACard card = (unit != null) ? unit.GetActionCard(cardID) : null;
			if (IsLocked || card == null)
			{
				return;
			}
			List<AEntity> players = new List<AEntity>();
			if (card.HasTag(AEntityCharacter.cCardTagUnitActionAffectsGroup))
			{
				players.AddRange(ShownUnits);
			}
			else if (card.HasTag(AEntityCharacter.cCardTagUnitActionApplyToAllSelected))
			{
				players.AddRange(SplitSelection.Count > 0 ? SplitSelection : ShownUnits);
			}
			if (!players.Contains(unit))
			{
				players.Insert(0, unit);
			}
			foreach (AEntity e in players)
			{
				ACard own = e.GetActionCard(cardID);
				if (own != null)
				{
					ACommandManager.Instance.CommandPlayCard(e, own);
				}
			}
			// The played cards run now, then the panel and the next-turn button show the result
			AGame.Instance.ExecuteCommands();
			AUIManager.Instance.RefreshAllPanels(UIRefreshType.cUIRefreshSelection);
		}

		// The units at the location the visualized player sees as its own
		protected List<AEntity> GetUnits()
		{
			List<AEntity> units = new List<AEntity>();
			if (CurrentLocation == null)
			{
				return units;
			}
			int playerNum = AGame.Instance.GetVisualizedPlayerNum();
			foreach (AEntity e in CurrentLocation.GetEntities(playerNum))
			{
				if (e is AEntityCharacter && e != null)
				{
					units.Add(e);
				}
			}
			return units;
		}
	}
}
