/*
 * Binds one APlayerConfigEntry to a row of player setting controls and links the entry back to the
 * row. Initialize fills the player type, name and starting bonus controls and wires their
 * handlers. Colour and nation options come later from UpdateColorDropdown and
 * UpdateNationDropdowns, which record lists mapping dropdown positions to colour indices and
 * config IDs. Each handler converts a dropdown position and passes the value to
 * ANewGameSettingsPanel instead of changing the entry itself. The static helpers look up starting
 * bonuses by position or name in the bonus lists of APlayerConfigManager.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ElveNo
{
	public class ACustomPlayerEntry : MonoBehaviour
	{
		[Header("UI Components")]
		public TMP_Text Position;
		public TMP_Dropdown ColorDropdown, HumanOrAIDropdown;
		public TMP_InputField HumanName;
		public Image NameEditIcon;
		public TMP_Dropdown AIDifficulty, NationDropdown, BonusDropdown;
		public Sprite ColorSprite;

		[HideInInspector]
		public APlayerConfigEntry Entry;

		/// <summary>
		/// True when the type dropdown holds the AI-only list; OnPlayerTypeChanged reads it to undo
		/// the same index offset that Initialize applied.
		/// </summary>
		protected bool PlayerTypesIsAIOnly = false;

		public void Initialize(APlayerConfigEntry entry, bool constrainHumanPlayers, bool isPopulatingExternally)
		{
			if (entry == null) 
			{
				ALogger.LogWarning("CustomPlayerEntry given null PlayerConfigEntry");
				return;
			}

			Entry = entry;
			Entry.CustomPlayerEntry = this;

			// Assign order in list
			transform.SetSiblingIndex(Entry.IndexNum);

			Position.text = Entry.Position.ToString();

			// Color dropdown.
			ColorDropdown.onValueChanged.RemoveAllListeners();
			// Listeners are cleared before being added, here and for the other controls, so
			// calling Initialize again on the same row does not stack duplicate handlers.
			ColorDropdown.onValueChanged.AddListener(OnColorChanged);
			ColorDropdown.interactable = Entry.IsEditable;
			// The ATmproDropdown hook runs OnColorDropdownCreated when the option list is built,
			// so each item can be tinted.
			ATmproDropdown aColorDropdown = ColorDropdown.GetComponent<ATmproDropdown>();
			if (aColorDropdown != null)
			{
				aColorDropdown.DropdownCreatedCallback = OnColorDropdownCreated;
			}

			// Human or AI Dropdown.
			List<string> playerTypes = ANewGameSettingsPanel.PlayerTypes;
			bool canChangePlayerType = Entry.IsEditable;
			// Offset from AILevel to dropdown position: the full list has one extra leading
			// option, so AILevel -1 shows as position 0 and AILevel 2 as position 3; the AI-only
			// list has no such option and uses the AILevel as the position.
			int addition = 1;
			// With human players constrained, human rows are locked, and AI rows may only switch
			// between AI levels unless their AILevel is -1, which locks them too.
			if (constrainHumanPlayers)
			{
				if (!Entry.IsHuman) // if entry is not a human, can't be changed.
				{
					PlayerTypesIsAIOnly = true;
					if (Entry.AILevel == -1)
					{
						canChangePlayerType = false;
					}
					playerTypes = ANewGameSettingsPanel.AIOnlyTypes;
					addition = 0;
				}
				else
				{
					canChangePlayerType = false;
				}
			}
			HumanOrAIDropdown.ClearOptions();
			HumanOrAIDropdown.AddOptions(playerTypes);
			// SetValueWithoutNotify keeps this initial selection from firing OnPlayerTypeChanged
			// and sending a change back to the settings panel.
			HumanOrAIDropdown.SetValueWithoutNotify(Entry.AILevel + addition);
			HumanOrAIDropdown.onValueChanged.RemoveAllListeners();
			HumanOrAIDropdown.onValueChanged.AddListener(OnPlayerTypeChanged);
			HumanOrAIDropdown.interactable = canChangePlayerType;

			// Disable Human/AI dropdown if it's player 1 (the host).
			if (entry.Position == 1) {
				HumanOrAIDropdown.interactable = false;
			}

			UpdatePlayerNameAccordingToPlayerType(isPopulatingExternally);

			if (BonusDropdown != null)
			{
				// A result of -1 means the stored BonusName did not resolve;
				// PopulateStartingBonusDropdown then leaves the selection and tooltip as they are.
				int bonusIndex = APlayerConfigManager.Instance.FindIndexOfStartingBonusByName(Entry.BonusName);
				PopulateStartingBonusDropdown(BonusDropdown,
					bonusIndex,
					OnStartingBonusChanged,
					Entry.IsEditable,
					OnStartingBonusDropdownCreated);

				// An unresolved bonus is replaced: human rows get the random-bonus index, and AI
				// rows take the first bonus listed for their nation through
				// UpdateBonusToMatchNation.
				if (bonusIndex == -1)
				{
					if (Entry.IsHuman)
					{
						ANewGameSettingsPanel.Instance.ChangeEntryByBonusIndex(Entry, APlayerConfigManager.cRandomStartingBonusIndex);
					}
					else
					{
						UpdateBonusToMatchNation();
					}
				}
			}

			if (NationDropdown != null)
			{
				// Only the handler and interactivity are set here; the options and NationConfigs
				// come from UpdateNationDropdowns.
				NationDropdown.onValueChanged.RemoveAllListeners();
				NationDropdown.onValueChanged.AddListener(OnNationChanged);
				NationDropdown.interactable = Entry.IsEditable;
			}
		}

		public void OnColorChanged(int index)
		{
			// The index is a dropdown position; ColorIndices turns it into the colour's index
			// across all colours, and positions outside that list are ignored.
			if (index >= 0 && index < ColorIndices.Count)
			{
				int actualColorIndex = ColorIndices[index];
				ANewGameSettingsPanel.Instance.ChangeEntryColor(Entry, actualColorIndex);
			}
		}

		protected void OnPlayerNameChanged(string newValue)
		{
			ANewGameSettingsPanel.Instance.ChangeEntryName(Entry, newValue);
		}

		protected void OnPlayerTypeChanged(int dropdownIndex)
		{
			int addition = PlayerTypesIsAIOnly ? 0 : 1;
			// Reverses the offset from Initialize; for example, position 3 in the full list
			// becomes AILevel 2.
			int aiLevel = dropdownIndex - addition;
			ANewGameSettingsPanel.Instance.ChangeEntryByAILevel(Entry, aiLevel);
		}

		protected void OnNationChanged(int dropdownIndex)
		{
			// NationConfigs runs parallel to the options built in UpdateNationDropdowns, so the
			// position selects a ConfigID; out-of-range positions are ignored.
			if (dropdownIndex >= 0 && dropdownIndex < NationConfigs.Count)
			{
				string newValue = NationConfigs[dropdownIndex];
				ANewGameSettingsPanel.Instance.ChangeEntryByNationName(Entry, newValue);
			}
		}


		protected void OnStartingBonusChanged(int dropdownIndex)
		{
			ANewGameSettingsPanel.Instance.ChangeEntryByBonusIndex(Entry, dropdownIndex);
		}

		public void UpdatePlayerNameAccordingToPlayerType(bool isPopulatingExternally)
		{
			// An empty stored name falls back to the localized player label, with Entry.Position
			// as format argument {0}.
			string playerName = Entry.HumanName;
			if (string.IsNullOrEmpty(playerName))
			{
				playerName = string.Format(AStringTable.Instance.GetString("UI-MainMenu-Player"), Entry.Position);
			}

			// The listener is removed while the text is assigned, so setting it from code does not
			// report a name change, and is then added back.
			HumanName.onValueChanged.RemoveAllListeners();
			HumanName.text = playerName;
			// The field is hidden for AI rows. It is editable only for editable entries that are
			// not being filled externally; in that external case the edit icon is hidden as well.
			HumanName.gameObject.SetActive(Entry.IsHuman);
			HumanName.interactable = Entry.IsEditable && !isPopulatingExternally;
			HumanName.onValueChanged.AddListener(OnPlayerNameChanged);
			HumanName.onValidateInput = delegate (string text, int charOffset, char addedChar) { return AUIHelpers.SanitizeNameInput(text, addedChar); };
			if (NameEditIcon != null) { NameEditIcon.gameObject.SetActive(!isPopulatingExternally); }
		}

		// Called when we want to set the bonus union to a specific nation.
		public void UpdateBonusByIndex(int bonusIndex)
		{
			UpdateNationBonusDropdownToIndex(BonusDropdown, bonusIndex);
		}

		// Called when the nation is changed, so the Bonus should reset.
		public void UpdateBonusToMatchNation()
		{
			if ((Entry != null) && (Entry.NationSetup != null))
			{
				if (Entry.NationSetup.StartupBonuses.Count > 0)
				{
					// The first startup bonus of the nation is treated as its default; an unknown
					// name resolves to index 0 here, not -1.
					string bonus = Entry.NationSetup.StartupBonuses[0];
					int index = FindIndexOfBonusDisplayNameFromBonusName(bonus);

					// Only call change event if value has actually changed. Otherwise we get an infinite loop here.
					if (Entry.BonusName == null || (Entry.BonusName.Equals(bonus) == false))
					{
						ANewGameSettingsPanel.Instance.ChangeEntryByBonusIndex(Entry, index);
					}

					UpdateNationBonusDropdownToIndex(BonusDropdown, index);
				}
			}
		}

		public void UpdateNationDropdowns(List<APlayerSetupState> availableSetups)
		{
			NationConfigs.Clear();
			List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();

			// Unless the entry uses the random setting, its current nation becomes option 0,
			// followed by each available setup in order. With current nation N and setups A and B,
			// positions 0, 1 and 2 map to N, A and B.
			if (!APlayerConfigManager.Instance.IsTheRandomSetting(Entry.ConfigID))
			{
				NationConfigs.Add(Entry.ConfigID);
				TMP_Dropdown.OptionData currentData = new TMP_Dropdown.OptionData(APlayerConfigManager.GetLocalizedNationName(Entry.NationSetup), Entry.NationSetup.GetFlagSprite());
				options.Add(currentData);
			}
			foreach (APlayerSetupState config in availableSetups)
			{
				NationConfigs.Add(config.ConfigID);
				TMP_Dropdown.OptionData option = new TMP_Dropdown.OptionData(APlayerConfigManager.GetLocalizedNationName(config), config.GetFlagSprite());
				options.Add(option);
			}

			NationDropdown.ClearOptions();
			NationDropdown.AddOptions(options);
			NationDropdown.SetValueWithoutNotify(0);
		}

		public void UpdateColorDropdown(List<APlayerColorEntry> availableColors)
		{
			// Must init these.
			if (ColorSprite == null || ColorDropdown == null || Entry.ColorProfileIndex == -1)
			{
				// Nothing is rebuilt until the sprite, the dropdown and a colour profile index are
				// all set.
				return;
			}

			ColorIndices.Clear();

			List<TMP_Dropdown.OptionData> newEntries = new List<TMP_Dropdown.OptionData>();
			Color primaryColor = ANewGameSettingsPanel.Instance.GetPrimaryColorFromProfileIndex(Entry.ColorProfileIndex);

			// The caption is tinted with the entry's own colour, while each option carries an
			// untinted sprite.
			ColorDropdown.captionImage.color = primaryColor;
			foreach (APlayerColorEntry colorEntry in availableColors)
			{
				// Each option gets its own copy of ColorSprite, and ColorIndices records at the
				// same position which colour that option stands for.
				TMP_Dropdown.OptionData colorData = new TMP_Dropdown.OptionData(Instantiate(ColorSprite));
				newEntries.Add(colorData);
				ColorIndices.Add(colorEntry.IndexAcrossAllColors);
			}

			ColorDropdown.ClearOptions();
			ColorDropdown.AddOptions(newEntries);
			ColorDropdown.SetValueWithoutNotify(Entry.ColorProfileIndex);
		}

		public void OnColorDropdownCreated(List<GameObject> colorListItems, string contextID)
		{
			for (int i = 0; i < colorListItems.Count; ++i)
			{
				GameObject colorListItem = colorListItems[i];
				// Items are matched to colours by position through ColorIndices and tinted with
				// the profile's primary colour; items past the end of that list are left as they
				// are.
				if (i < ColorIndices.Count)
				{
					int actualColorIndex = ColorIndices[i];
					APlayerColorEntry colorEntry = ANewGameSettingsPanel.PlayerColorEntries[actualColorIndex];
					ASimpleDisplayElement simpleDisplayElement = colorListItem.GetComponent<ASimpleDisplayElement>();

					if (simpleDisplayElement != null)
					{
						// assumes the icon sprite is a white circle
						// sadly it means if we change this icon to something else, that we'd have to change this as well
						simpleDisplayElement.SetIconSpriteColor(colorEntry.Profile.PrimaryColor);
					}
				}
			}
		}

		public static int GenerateRandomNationBonusIndex()
		{
			// Random.Range with ints excludes its upper bound, so the result lies strictly above
			// cRandomStartingBonusIndex and below the display-name count.
			return Random.Range(APlayerConfigManager.cRandomStartingBonusIndex + 1, APlayerConfigManager.StartupBonusDisplayNames.Count);
		}

		public static bool FetchBonusNameFromIndex( int bonusIndex, out string bonusName )
		{
			bonusName = "";

			// Index 0 is rejected here, unlike in ValidateNationBonusIndex; a rejected index or an
			// empty stored name returns false with bonusName set to "".
			if (bonusIndex > 0 && bonusIndex < APlayerConfigManager.StartupBonusNames.Count )
			{
				bonusName = APlayerConfigManager.StartupBonusNames[bonusIndex];
			}

			return string.IsNullOrEmpty(bonusName) == false;
		}

		public static void PopulateStartingBonusDropdown(TMP_Dropdown dropdown, int bonusIndex, UnityAction<int> onNationBonusChangedHandler, bool isEditable, OnDropdownCreated onNationBonusDropdownCreated)
		{
			dropdown.ClearOptions();
			dropdown.AddOptions(APlayerConfigManager.StartupBonusDisplayNames);
			dropdown.interactable = isEditable;

			if (onNationBonusChangedHandler != null)
			{
				dropdown.onValueChanged.RemoveAllListeners();
				dropdown.onValueChanged.AddListener(onNationBonusChangedHandler);
			}

			ATmproDropdown aDropdown = dropdown.GetComponent<ATmproDropdown>();
			if (aDropdown != null)
			{
				aDropdown.DropdownCreatedCallback = onNationBonusDropdownCreated;
			}

			// if the Nation has a random bonus, then we want to be able to lookup a
			//	tooltip for that setting, too.
			if (bonusIndex >= 0)
			{
				UpdateNationBonusDropdownToIndex(dropdown, bonusIndex);
			}
		}

		public static void UpdateNationBonusDropdownToIndex(TMP_Dropdown dropdown, int bonusIndex)
		{
			if (dropdown == null) 
			{
				ALogger.LogWarning("Attempt to set Nation Bonus index on a null dropdown.");
				return;
			}

			// The range check uses StartupBonusNames, but the same index then reads
			// StartupBonusTooltips, so the tooltip list must cover every valid name index.
			if (bonusIndex < 0 || bonusIndex >= APlayerConfigManager.StartupBonusNames.Count)
			{
				ALogger.LogWarning(string.Format("Invalid Nation Bonus Index {0}", bonusIndex));
				return;
			}

			dropdown.SetValueWithoutNotify(bonusIndex);

			string tooltip = APlayerConfigManager.StartupBonusTooltips[bonusIndex];

			if (dropdown.captionText != null)
			{
				ATooltip aTooltip = dropdown.captionText.GetComponent<ATooltip>();
				if (aTooltip != null)
				{
					aTooltip.RawText = tooltip;
				}
			}
		}

		public static bool ValidateNationBonusIndex(int bonusIndex, out string newBonusName)
		{
			newBonusName = "";
			// Accepts 0 through Count-1; an out-of-range index logs a warning and returns false
			// with "".
			if (bonusIndex >= 0 && bonusIndex < APlayerConfigManager.StartupBonusNames.Count)
			{
				newBonusName = APlayerConfigManager.StartupBonusNames[bonusIndex];
			}
			else
			{
				ALogger.LogWarning($"Invalid index for nation bonus: {bonusIndex}");
				return false;
			}
			return true;
		}

		public static int FindIndexOfBonusName(string bonusName)
        {
			for (int i = 0; i < APlayerConfigManager.StartupBonusNames.Count; ++i)
			{
				// bonusName must not be null, because Equals is called on it; a miss logs a
				// warning and returns -1.
				if (bonusName.Equals(APlayerConfigManager.StartupBonusNames[i]))
				{
					return i;
				}
			}
			ALogger.LogWarning("Unable to resolve bonus name " + bonusName);
			return -1;
		}

		public static bool FetchNationBonusFromByBonusName(string bonusName, out string bonusDisplayName, out string bonusTooltip)
        {
			bonusDisplayName = "";
			bonusTooltip = "";
			int index = FindIndexOfBonusName(bonusName);
			
			if (index == -1)
            {
				return false;
			}
			bonusDisplayName = APlayerConfigManager.StartupBonusDisplayNames[index];
			bonusTooltip = APlayerConfigManager.StartupBonusTooltips[index];

			return true;
		}

		public static bool FetchBonusNameFromDropdown(TMP_Dropdown dropdown, out string bonusName)
		{
			if (dropdown == null) 
			{
				ALogger.LogWarning("Attempt to set Nation Bonus index on a null dropdown.");
				bonusName = "";
				return false;
			}

			if (ValidateNationBonusIndex(dropdown.value, out bonusName))
            {
				return true;
            }

			return false;
		}

		public static int FindIndexOfBonusDisplayNameFromBonusName(string bonusNameToFind)
		{
			for (int i = 0; i < APlayerConfigManager.StartupBonusNames.Count; ++i)
			{
				if (APlayerConfigManager.StartupBonusNames[i].Equals(bonusNameToFind))
				{
					return i;
				}
			}
			return 0;
		}

		public static void OnStartingBonusDropdownCreated(List<GameObject> items, string contextID)
		{
			for (int i = 0; i < items.Count; ++i)
			{
				if (i < APlayerConfigManager.StartupBonusTooltips.Count)
				{
					ATooltip aTooltip = items[i].GetComponent<ATooltip>();
					if (aTooltip != null)
					{
						aTooltip.RawText = APlayerConfigManager.StartupBonusTooltips[i];
					}
				}
			}
		}

		/// <summary>
		/// Maps colour dropdown positions to colour indices across all colours; filled by
		/// UpdateColorDropdown.
		/// </summary>
		protected List<int> ColorIndices = new List<int>();
		protected List<string> NationConfigs = new List<string>();
	}
}
