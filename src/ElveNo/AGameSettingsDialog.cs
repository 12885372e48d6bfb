/*
 * Shows a dialog of game settings whose rows are built at runtime from the configs held by
 * AGameSettingsManager. SafeSetup runs once, from Start or the first OpenDialog, wiring the two
 * buttons and registering a single "Game" tab over the panel's dynamic content. Each OpenDialog
 * rebuilds the rows through PopulateSettings, and the value-changed handlers write every edit
 * straight back to the manager as a string. Closing passes the active settings to the callback
 * stored at open time, and reset restores defaults, then rebuilds the rows.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
	public class AGameSettingsDialog : ADialogBase
	{
		/// <summary>
		/// Assigned in Start, so it stays null until this component's Start has run.
		/// </summary>
		public static AGameSettingsDialog Instance;

		public GameObject ValueSliderPrefab;
		public GameObject DropdownPrefab;
		public GameObject TogglePrefab;
		public GameObject ButtonPrefab;
		public GameObject HeaderPrefab;

		public UnityEngine.UI.Button CloseButton;
		public UnityEngine.UI.Button ResetToDefaultsButton;

		public GameObject GameSettingsPanel;	// transform from outside contains 'DynamicContent'
		public AOptionUITab GameSettingsTab;

		public override void Start ()
		{
			base.Start ();
			Instance = this;

			SafeSetup ();
		}

		protected Dictionary <string, AOptionUITab > Tabs = new Dictionary<string, AOptionUITab> ();

		/// <summary>
		/// Guards SafeSetup so Tabs.Add("Game") runs only once; a second Add with the same key
		/// would throw.
		/// </summary>
		protected bool HasDoneSetup;

		protected Action<List<AGameSetting>> OnCloseCallback;

		protected static int DebugLevel;

		/// <summary>
		/// Set on every open: when false the reset button is hidden, the content filter in
		/// PopulateSettings is skipped, and each row is built with this flag.
		/// </summary>
		protected bool IsInteractive = true;

		public void SafeSetup ()
		{
			if (HasDoneSetup)
				return;

			HasDoneSetup = true;

			GameSettingsPanel.SetActive (true);
			GameSettingsTab = new AOptionUITab ();
			GameSettingsTab.DynPanel = GameSettingsPanel.GetComponent<AOptionTabPanel> ().DynamicContent;
			Tabs.Add ("Game", GameSettingsTab);

			if (ResetToDefaultsButton != null)
			{
				// Clearing first means only this handler fires on click, even if listeners were
				// already attached to the button.
				ResetToDefaultsButton.onClick.RemoveAllListeners ();
				ResetToDefaultsButton.onClick.AddListener (delegate
				{
					OnResetButtonClicked ();
				});
			}

			if (CloseButton != null)
			{
				CloseButton.onClick.RemoveAllListeners ();
				CloseButton.onClick.AddListener( delegate
				{
					OnCloseButtonClicked();
				});
			}
		}

		public bool OpenDialog (Action<List<AGameSetting>> onCloseCallback, bool isInteractive)
		{
			SafeSetup ();

			IsInteractive = isInteractive;

			if (ResetToDefaultsButton != null)
			{
				ResetToDefaultsButton.gameObject.SetActive (isInteractive);
			}

			PopulateSettings ();

			// Runs after PopulateSettings so visibility is applied to the freshly built rows.
			AOptionsDialog.UpdateOptionVisibility (Tabs);
			OnCloseCallback = onCloseCallback;
			return base.OpenDialog (null, 0.0f);
		}

		protected void ClearDynamicElements()
		{
			// Each row's GameObject is destroyed before the list is cleared, so a rebuild leaves
			// no orphaned widgets behind.
			foreach (AOptionEntry entry in GameSettingsTab.DynamicEntries)
			{
				UnityEngine.Object.Destroy (entry.EntryObj);
			}
			GameSettingsTab.DynamicEntries.Clear ();
		}

		public void PopulateSettings()
		{
			ClearDynamicElements ();

			List<AOptionConfig> gameSettingConfigs = AGameSettingsManager.Instance.GetGameSettingConfigs ();

			foreach( AOptionConfig config in gameSettingConfigs )
			{
				if (!config.ShowInOptions || !config.AutoCreate)
					continue;

				// Content-gated options are hidden only in interactive mode; a read-only view
				// lists them regardless.
				if (IsInteractive && !string.IsNullOrEmpty (config.RequiredContentID) && !AOptionsDialog.ShouldShowContentOption (config.RequiredContentID))
					continue;

				string headerString, tooltip, keyToFind;
				headerString = config.GetLocalizedLabelAndTooltip ("UI-GameSettings-", out tooltip, out keyToFind);
				SetDropdownCaptionTooltip dropdownCaption = AGameSettingsManager.Instance.SetDropdownCaptionTooltip;

				AOptionEntry newEntry = null;
				switch (config.OptionType)
				{
				case AOptionType.OptionHeader:
					newEntry = AOptionsDialog.AddHeaderOption (HeaderPrefab, GameSettingsTab, config, headerString, tooltip, IsInteractive);					
					break;
				case AOptionType.OptionToggle:
					newEntry = AOptionsDialog.AddToggleOption (TogglePrefab, GameSettingsTab, config, headerString, tooltip, IsInteractive, OnToggleValueChanged);					
					break;
				case AOptionType.OptionSlider:
					newEntry = AOptionsDialog.AddSliderOption (ValueSliderPrefab, GameSettingsTab, config, headerString, tooltip, IsInteractive, OnSliderValueChanged);					
					break;
				case AOptionType.OptionDropdown:
					newEntry = AOptionsDialog.AddDropdownOption (DropdownPrefab, GameSettingsTab, config, headerString, tooltip, IsInteractive, OnDropdownValueChanged, OnDropdownListCreated, dropdownCaption, "UI-GameSettings-");					
					break;
				default:
					// Unsupported types only log; newEntry stays null, so no row is recorded for
					// them.
					ALogger.LogWarning (string.Format ("Unsupported option {0} of type {1}", config.Key, config.OptionType));
					break;
				}

				if (newEntry != null)
					GameSettingsTab.DynamicEntries.Add (newEntry);
			}

			// Forces layout now so the new rows are sized and placed in the same frame.
			Canvas.ForceUpdateCanvases ();
		}

		public void OnDropdownListCreated(List<GameObject> entries, string settingID)
		{
			AOptionConfig setting = AGameSettingsManager.Instance.GetGameSetting (settingID, false);
			if (setting == null)
			{
				return;
			}
			if (setting.OptionType != AOptionType.OptionDropdown)
			{
				return;
			}

			for (int optionIndex = 0; optionIndex < entries.Count; optionIndex++)
			{
				ATooltip entryTooltip = entries [optionIndex].GetComponentInChildren<ATooltip> ();
				if (entryTooltip == null)
				{
					// Stops at the first entry without a tooltip, leaving all later entries
					// untouched.
					break;
				}

				string tooltipInfo;
				// The tooltip text is replaced only when a localized entry tooltip is found for
				// this index.
				if (setting.GetLocalizedDropdownEntryTooltip (optionIndex, "UI-GameSettings-", out tooltipInfo))
				{
					entryTooltip.RawText = tooltipInfo;
				}
			}
		}

		public void OnDropdownValueChanged (GameObject parentObj, TMP_Dropdown dropdown, string settingKey)
		{
			// The stored value is the selected index as text, e.g. picking the third item stores
			// "2".
			AGameSettingsManager.Instance.SetDropdownCaptionTooltip (dropdown, settingKey, dropdown.value);

			// For these simple ones, the data value matches the enum value (e.g. 0, 1, 2...)
			AGameSettingsManager.Instance.SetGameSetting (settingKey, dropdown.value.ToString ());
		}

		/// <summary>
		/// bool.ToString stores the value as "True" or "False".
		/// </summary>
		public void OnToggleValueChanged (Toggle toggle, string optionKey)
		{
			// Set the data value 
			AGameSettingsManager.Instance.SetGameSetting (optionKey, toggle.isOn.ToString());
		}

		public void OnSliderValueChanged (GameObject parentObj, Slider slider, string optionKey, string valueFormat)
		{
			// Update the text
			string valueText = string.Format (valueFormat, slider.value);

			AUIHelpers.SetChildText (parentObj.transform, "ValueText", valueText);

			// Set the data value 
			AGameSettingsManager.Instance.SetGameSetting (optionKey, valueText);
		}
		
		public void OnCloseButtonClicked ()
		{
			// The dialog closes before the settings list is gathered and handed on.
			CloseDialog ();
			List<AGameSetting> gameSettingsClone = new List<AGameSetting> ();
			// The list is filled even when no callback was given at open time.
			AGameSettingsManager.CloneActiveGameSettings (ref gameSettingsClone);
			if (OnCloseCallback != null)
			{
				OnCloseCallback (gameSettingsClone);
			}
		}

		public void OnResetButtonClicked ()
		{
			ASoundManager.Instance.PlaySoundForEvent (ASoundManager.cFXBasicButton, 0f);
			AGameSettingsManager.Instance.ResetActiveGameSettingsToDefaults ();
			// Rebuilding the rows makes the widgets show the restored defaults.
			PopulateSettings ();
		}
	}
}
