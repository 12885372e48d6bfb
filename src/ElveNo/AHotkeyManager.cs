/*
 * Holds the game's hotkey bindings in three dictionaries keyed by hotkey: a default key pair
 * parsed from option config, the current key pair, and the options-dialog row that shows it.
 * CreateOptionEntry builds each row, seeding the default and, when needed, the current binding.
 * Clicking a row's key button starts a coroutine that waits for a key press and writes it back
 * through AOptionsManager.SetHotkey. Changes raise a dirty flag that also drives the Apply
 * button's interactable state. SaveHotkeyFile writes the current bindings as XML under the
 * persistent data path, and LoadHotkeysFromFile or ReloadHotkeysFromFile read them back, falling
 * back to defaults when no file loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.UI;
using Ceras;
using TMPro;

namespace ElveNo
{
	public class AHotkeyManager
	{
		public static string cHotkeyFilePath = "KeyMappings.xml";

		/// <summary>
		/// Filled once per hotkey by SetDefaultHotkeyBinding. SetHotkey with validation indexes
		/// this directly, so validating a hotkey with no default throws KeyNotFoundException, and
		/// ResetHotkeyMappings only restores hotkeys present here.
		/// </summary>
		private Dictionary<HotkeyType, AKeyCodePair> HotkeyDefaultBindings = new Dictionary<HotkeyType, AKeyCodePair>();

		/// <summary>
		/// Current bindings; an entry is created the first time either slot of a hotkey is bound.
		/// </summary>
		private Dictionary<HotkeyType, AKeyCodePair> HotkeyBindings = new Dictionary<HotkeyType, AKeyCodePair>();

		/// <summary>
		/// Rows registered by CreateOptionEntry, used to refresh key labels and to reach the
		/// buttons of a running capture.
		/// </summary>
		private Dictionary<HotkeyType, AHotKeyMappingEntry> HotkeyOptionEntry = new Dictionary<HotkeyType, AHotKeyMappingEntry>();

		/// <summary>
		/// Invalid means no key capture is running; KeyInputListener ignores clicks while it holds
		/// any other value.
		/// </summary>
		public HotkeyType HotkeySelectingFor = HotkeyType.Invalid;

		public bool IsHotkeyMappingDirty = false;

		public Coroutine HotkeySelectionCoroutine = null;

		/// <summary>
		/// Static cache of Enum.GetValues for KeyCode, filled lazily on the first capture and
		/// shared by every manager.
		/// </summary>
		private static Array KeyCodeArray = null;

		private static string FullKeyMappingsFilePath = null;

        /// <summary>
        /// Keys a capture may not bind; pressing one plays the cancel sound and leaves the slot
        /// unchanged.
        /// </summary>
        private static List<KeyCode> InvalidKeyCodeBindings = new List<KeyCode>()
        {
            KeyCode.Mouse0,
            KeyCode.Mouse1,
            KeyCode.Escape,
            KeyCode.LeftWindows,
            KeyCode.RightWindows,
            KeyCode.LeftApple,
            KeyCode.RightApple,
            KeyCode.LeftCommand,
            KeyCode.RightCommand,
            KeyCode.Print,
            KeyCode.SysReq
        };

        /// <summary>
        /// Always stores the flag, but only syncs the Apply button when the options dialog exists
        /// and its apply object carries a Button.
        /// </summary>
        protected void MarkHotkeyMappingDirty(bool isDirty)
		{
			IsHotkeyMappingDirty = isDirty;

			if(AOptionsDialog.Instance == null)
			{
				return;
			}
			else
            {
				GameObject applyObj = AOptionsDialog.Instance.ApplyHotkeyMappingsObj;
				if(applyObj != null && applyObj.TryGetComponent(out Button button))
				{
					button.interactable = IsHotkeyMappingDirty;
				}
			}
		}

		/// <summary>
		/// Tests whether the hotkey being bound is new (not previously-bound to that key).
		/// </summary>
		/// <param name="hotkeyType">The hotkey type being changed.</param>
		/// <param name="keyToBind">The new <see cref="KeyCode"/> being assigned.</param>
		/// <param name="isForPrimary">Whether the new <see cref="KeyCode"/> being assigned is the primary key.</param>
		/// <returns>True if the hotkey is being assigned to new <see cref="KeyCode"/>; otherwise false.</returns>
		protected bool IsHotkeyBindingNew(HotkeyType hotkeyType, KeyCode keyToBind, bool isForPrimary)
        {
			// A hotkey with no pair yet counts as new, so its first binding marks the mappings
			// dirty.
			if(!HotkeyBindings.TryGetValue(hotkeyType, out AKeyCodePair currentKeyCodePair))
            {
				return true;
            }
			else if(currentKeyCodePair.GetKeyCode(isForPrimary) != keyToBind)
            {
				return true;
            }
			
			return false;
        }

		/// <summary>
		/// Snapshots one mapping per hotkey in HotkeyBindings, with both slots read from the
		/// current pair, in the dictionary's enumeration order.
		/// </summary>
		public AKeyMappings CaptureHotkeys()
		{
			AKeyMappings hotkeyMappings = new AKeyMappings();
			foreach (HotkeyType hk in HotkeyBindings.Keys)
			{
				AKeyBindMapping mapping = new AKeyBindMapping();
				mapping.Hotkey = hk;
				mapping.PrimaryKey = HotkeyBindings[hk].GetKeyCode();
				mapping.SecondaryKey = HotkeyBindings[hk].GetKeyCode(false);
				hotkeyMappings.KeyMappings.Add(mapping);
			}

			return hotkeyMappings;
		}

		public void SaveHotkeyFile()
		{
			// Saving clean mappings does nothing, and the flag is cleared after the write, so a
			// repeated save does not rewrite the file.
			if(!IsHotkeyMappingDirty)
			{
				return;
			}

			string fullPath = GetKeyBindingsFilePath();
			AKeyMappings hotkeyMappings = CaptureHotkeys();

			AApplicationState.WriteSerializedFile(fullPath, hotkeyMappings, SaveSerializationType.Xml);
			MarkHotkeyMappingDirty(false);
		}

		/// <summary>
		/// Returns false when the file is missing or deserializes to null. Loaded pairs bypass
		/// validation and dirty marking, and existing bindings are not cleared, so callers wanting
		/// a fresh load clear HotkeyBindings first.
		/// </summary>
		public bool LoadHotkeysFromFile(bool doEntryUpdate = false)
		{
			string fullPath = AHotkeyManager.GetKeyBindingsFilePath();
			if(!File.Exists(fullPath))
			{
				return false;
			}

			FileStream fileStream = File.OpenRead(fullPath);
			if(fileStream == null)
			{
				ALogger.LogWarningFormat("Error loading Key Mappings from {0}", fullPath);
				return false;
			}

			// DTDs are ignored and no resolver is set, so the reader fetches no external documents
			// while parsing.
			XmlReaderSettings readerSettings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore, XmlResolver = null };
			XmlSerializer deserializer = new XmlSerializer(typeof(AKeyMappings));
			AKeyMappings keyMappings = (AKeyMappings)deserializer.Deserialize(XmlReader.Create(fileStream, readerSettings));
			fileStream.Close();
			
			if(keyMappings == null)
            {
				return false;
            }

			foreach (AKeyBindMapping keyMapping in keyMappings.KeyMappings)
			{
				// A hotkey that is already bound, including one repeated inside the file, keeps
				// its first pair and only logs a warning.
				if(HotkeyBindings.ContainsKey(keyMapping.Hotkey))
				{
					ALogger.LogWarningFormat("Hotkey {0} is already bound", keyMapping.Hotkey);
				}
				else
				{
					AKeyCodePair keyCodePair = new AKeyCodePair(keyMapping.PrimaryKey, keyMapping.SecondaryKey);
					SetHotkey(keyMapping.Hotkey, keyCodePair, false, doEntryUpdate, false);					
				}				
			}

			// Load leaves the mappings clean because what is in memory now matches the file.
			MarkHotkeyMappingDirty(false);
			return true;
		}

		/// <summary>
		/// Clearing first lets the load bind every hotkey without hitting the already-bound
		/// warning.
		/// </summary>
		public void ReloadHotkeysFromFile()
        {
			HotkeyBindings.Clear();
			if(!LoadHotkeysFromFile(true))
            {
				// Resetting after the clear marks every changed slot dirty, so the flag is cleared
				// again: defaults count as unsaved-free state.
				ResetHotkeyMappings();
				MarkHotkeyMappingDirty(false);
			}
        }

		/// <summary>
		/// Each default is rebound with validation and a row label refresh, and any slot that
		/// differs marks the mappings dirty.
		/// </summary>
		public void ResetHotkeyMappings()
		{
			foreach (HotkeyType hk in HotkeyDefaultBindings.Keys)
			{
				ResetToDefaultKeyMapping(hk);
			}
		}

		public bool IsKeyCodeAssigned(KeyCode keyCodeToCompare, HotkeyContext hotkeyContext, bool isForPrimaryKey = true)
        {
			return IsKeyCodeAssigned(keyCodeToCompare, hotkeyContext, out HotkeyType _, isForPrimaryKey);
        }
		
		/// <summary>
		/// Linear scan that compares only the requested slot (primary against primary) among pairs
		/// matching the context, returning the first hit in dictionary order or Invalid when none
		/// match.
		/// </summary>
		public bool IsKeyCodeAssigned(KeyCode keyCodeToCompare, HotkeyContext hotkeyContext, out HotkeyType assignedToHotkey, bool isForPrimaryKey = true)
		{
			assignedToHotkey = HotkeyType.Invalid;

			foreach (HotkeyType hk in HotkeyBindings.Keys)
			{
				AKeyCodePair keyCodePair = HotkeyBindings[hk];
				if(!keyCodePair.IsMatchingContext(hotkeyContext))
                {
					continue;
                }
				KeyCode keyCode = keyCodePair.GetKeyCode(isForPrimaryKey);
				if (keyCodeToCompare == keyCode)
				{
					assignedToHotkey = hk;
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Splits into two single-slot calls, primary first, so each slot is checked for dirtiness
		/// and each call refreshes the row when asked.
		/// </summary>
		public void SetHotkey(HotkeyType hotkeyType, AKeyCodePair keyCodePair, bool validateBinding = true, bool updateOptionEntry = false, bool markAsDirty = true)
		{
			SetHotkey(hotkeyType, keyCodePair.Primary, true, validateBinding, updateOptionEntry, markAsDirty);
			SetHotkey(hotkeyType, keyCodePair.Secondary, false, validateBinding, updateOptionEntry, markAsDirty);
		}

		public void SetHotkey(HotkeyType hotkeyType, KeyCode keyCode, bool isForPrimaryKey = true, bool validateBinding = true, bool updateOptionEntry = false, bool markAsDirty = true)
		{
			// Load and dialog-building paths pass markAsDirty false; this method can only raise
			// the flag, never clear it.
			if(markAsDirty && IsHotkeyBindingNew(hotkeyType, keyCode, isForPrimaryKey))
            {
				MarkHotkeyMappingDirty(true);
			}

			HotkeyType boundHotkey = HotkeyType.Invalid;
			// Validation reads the hotkey's default context, so it requires a default binding to
			// exist.
			if(validateBinding)
            {
				HotkeyContext hotkeyContext = HotkeyDefaultBindings[hotkeyType].Context;
				IsKeyCodeAssigned(keyCode, hotkeyContext, out boundHotkey, isForPrimaryKey);
			}

			BindHotkey(hotkeyType, keyCode, isForPrimaryKey);

			// The row label refresh reads the stored pair after binding, so it shows the new key.
			if(updateOptionEntry)
            {
				UpdateOptionEntry(hotkeyType);
			}
		}

		/// <summary>
		/// A later entry for the same hotkey replaces the earlier one.
		/// </summary>
		public void SetHotkeyEntry(HotkeyType hotkeyType, AHotKeyMappingEntry hotkeyEntry)
		{
			if (HotkeyOptionEntry.ContainsKey(hotkeyType))
			{
				HotkeyOptionEntry[hotkeyType] = hotkeyEntry;
			}
			else
			{
				HotkeyOptionEntry.Add(hotkeyType, hotkeyEntry);
			}
		}

		public bool IsHotkeyBound(HotkeyType hotkeyType)
		{
			if (HotkeyBindings.TryGetValue(hotkeyType, out AKeyCodePair keyPair))
			{				
				return keyPair.IsBound();
			}			
			return false;
		}

		/// <summary>
		/// A hotkey with no binding yields a fresh empty pair that is not stored in HotkeyBindings.
		/// </summary>
		public AKeyCodePair GetHotkeyKeyCodePair(HotkeyType hotkeyType)
		{
			if (HotkeyBindings.TryGetValue(hotkeyType, out AKeyCodePair keyPair))
			{
				return keyPair;
			}

			return new AKeyCodePair();
		}

		/// <summary>
		/// Updates only the requested slot of an existing pair; a new hotkey gets a pair built from
		/// just that slot.
		/// </summary>
		private void BindHotkey(HotkeyType hotkeyToBind, KeyCode keyCodeToAssign, bool isForPrimaryKey = true)
		{		
			if (HotkeyBindings.ContainsKey(hotkeyToBind))
			{
				HotkeyBindings[hotkeyToBind].SetKeyCode(keyCodeToAssign, isForPrimaryKey);
			}
			else
			{
				HotkeyBindings.Add(hotkeyToBind, new AKeyCodePair(keyCodeToAssign, isForPrimaryKey));
			}
		}

		/// <summary>
		/// Clears one slot to KeyCode.None; an unknown hotkey gets an empty pair added.
		/// </summary>
		private void UnbindHotkey(HotkeyType hotkeyToUnbind, bool isForPrimaryKey = true)
		{		
			if (HotkeyBindings.ContainsKey(hotkeyToUnbind))
			{
				HotkeyBindings[hotkeyToUnbind].SetKeyCode(KeyCode.None, isForPrimaryKey);
			}
			else
			{
				HotkeyBindings.Add(hotkeyToUnbind, new AKeyCodePair());
			}
		}

		public void UpdateOptionEntry(HotkeyType hotkey)
		{
			// Missing or null rows are logged and skipped, so binding a hotkey whose row is not
			// built is harmless.
			if (!HotkeyOptionEntry.TryGetValue(hotkey, out AHotKeyMappingEntry optionEntry))
			{
				ALogger.LogWarning(string.Format("Could not find option entry for {0}", hotkey));
				return;
			}

			if (optionEntry == null)
			{
				ALogger.LogWarning(string.Format("Option entry for {0} is null", hotkey));
				return;
			}

			AKeyCodePair keyPair = GetHotkeyKeyCodePair(hotkey);
			KeyCode primaryKey = keyPair.GetKeyCode();
			KeyCode secondaryKey = keyPair.GetKeyCode(false);

			optionEntry.PrimaryKeyLabel.text = GetKeyCodeText(primaryKey);
			optionEntry.SecondaryKeyLabel.text = GetKeyCodeText(secondaryKey);
		}

		private void ResetToDefaultKeyMapping(HotkeyType hotkeyType)
		{
			// A hotkey without a default is left as it is.
			if (HotkeyDefaultBindings.TryGetValue(hotkeyType, out AKeyCodePair bindPair))
			{
				SetHotkey(hotkeyType, bindPair, true, true);
			}
		}

		public void StopSelectionCoroutine()
		{
			// Returns early only when both the capture target and coroutine are cleared; otherwise
			// it re-enables the row's buttons if the row exists and always resets both fields.
			if (HotkeySelectingFor == HotkeyType.Invalid && HotkeySelectionCoroutine == null)
			{
				return;
			}

			if (HotkeyOptionEntry.TryGetValue(HotkeySelectingFor, out AHotKeyMappingEntry hotkeyButton))
			{
				hotkeyButton.StopCoroutine(HotkeySelectionCoroutine);
				hotkeyButton.PrimaryKeyButton.interactable = true;
				hotkeyButton.SecondaryKeyButton.interactable = true;
			}

			HotkeySelectionCoroutine = null;
			HotkeySelectingFor = HotkeyType.Invalid;
		}

		public string GetStringForHotkey(HotkeyType hotkey)
		{
			KeyCode currentCode = KeyCode.None;
			if (HotkeyBindings.TryGetValue(hotkey, out AKeyCodePair codePair))
			{
				// A hotkey with no binding falls through to the text for KeyCode.None.
				currentCode = codePair.GetKeyCode(true, true);
			}
			return GetKeyCodeText(currentCode);
		}

		#region Option Constructor
		private AKeyCodePair SetDefaultHotkeyBinding(HotkeyType hotkey, AOptionConfig optionConfig)
		{
			// Defaults are parsed once per hotkey; later calls return the cached pair and ignore
			// the config passed in.
			if(HotkeyDefaultBindings.ContainsKey(hotkey))
            {
				return HotkeyDefaultBindings[hotkey];
            }
			
			AKeyCodePair keyPair = new AKeyCodePair();
			GetKeyCodeFromString(optionConfig.DefaultValue, out string primaryText, out string secondaryText);

			if (!string.IsNullOrEmpty(primaryText))
			{
				// Enum.Parse is case-sensitive and throws on a name that is not a KeyCode.
				KeyCode primaryKey = (KeyCode)Enum.Parse(typeof(KeyCode), primaryText);
				keyPair.SetKeyCode(primaryKey);
			}

			if (!string.IsNullOrEmpty(secondaryText))
			{
				KeyCode secondaryKey = (KeyCode)Enum.Parse(typeof(KeyCode), secondaryText);
				keyPair.SetKeyCode(secondaryKey, false);
			}

			HotkeyDefaultBindings.Add(hotkey, keyPair);
			return keyPair;
		}
		
		public void KeyInputListener(Button keybindButton, HotkeyType hotkeyType, bool forPrimaryKey)
		{
			// Only one capture at a time: a second click anywhere is dropped until the running
			// capture finishes or is stopped.
			if (HotkeySelectingFor != HotkeyType.Invalid)
			{
				return;
			}
			
			ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXBasicButton);
			// The clicked button is disabled so it cannot start another capture for itself.
			keybindButton.interactable = false;
			HotkeySelectingFor = hotkeyType;
			HotkeySelectionCoroutine = keybindButton.StartCoroutine(KeyInputCoroutine(keybindButton, hotkeyType, forPrimaryKey));
		}

		private IEnumerator KeyInputCoroutine(Button keybindButton, HotkeyType hotkeyType, bool forPrimaryKey)
		{
			if (KeyCodeArray == null)
			{
				KeyCodeArray = Enum.GetValues(typeof(KeyCode));
			}

			// Waits for the first frame with any key or button pressed.
			yield return new WaitUntil(() => Input.anyKeyDown);

			KeyCode newKeyCode = KeyCode.None;
			foreach (KeyCode keyCode in KeyCodeArray)
			{
				// Values are checked in enum order and the scan stops at the first value at or
				// above Joystick1Button0, so those inputs are never captured and leave newKeyCode
				// as None.
				if ((int)keyCode >= (int)KeyCode.Joystick1Button0)
				{
					break;
				}

				if (Input.GetKeyDown(keyCode))
				{
					newKeyCode = keyCode;
					break;
				}
			}

			// Escape clears the slot: it becomes None, which is not in the invalid list, so None
			// is bound.
			if (newKeyCode == KeyCode.Escape)
            {
				newKeyCode = KeyCode.None;
            }

			if (InvalidKeyCodeBindings.Contains(newKeyCode))
			{
				ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXUICancel);
			}
			else
			{
				AOptionsManager.SetHotkey(hotkeyType, newKeyCode, forPrimaryKey, true);
				ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXDialogClose);
			}

			// These resets mirror StopSelectionCoroutine for a capture that ends normally.
			keybindButton.interactable = true;
			HotkeySelectingFor = HotkeyType.Invalid;
			HotkeySelectionCoroutine = null;
			yield return null;
		}

		/// <summary>
		/// Splits on '|': for example "Q|W" gives primary "Q" and secondary "W", while "Q" gives
		/// primary "Q" and secondary "". Parts after the second are ignored.
		/// </summary>
		public static void GetKeyCodeFromString(string optionHotkeys, out string primary, out string secondary)
		{
			secondary = "";
			primary = "";
			List<string> keyList = AGame.Split(optionHotkeys, '|');
			if (keyList.Count >= 1)
			{
				primary = keyList[0];
			}

			if (keyList.Count >= 2)
			{
				secondary = keyList[1];
			}
		}

		/// <summary>
		/// Returns null when there is no hotkey manager or the dialog has no mapping prefab. The
		/// row shows the current binding if one exists, for example one loaded from file; otherwise
		/// it shows the default.
		/// </summary>
		public static AOptionEntry CreateOptionEntry(AOptionUITab tab, AOptionConfig optionConfig, string optionHotkey, string optionText, string optionTooltip)
		{
			AHotkeyManager optionsHotkeyManager = AOptionsManager.GetHotkeyManager();

			if(optionsHotkeyManager == null)
            {
				return null;
            }

			HotkeyType hotkey = (HotkeyType)Enum.Parse(typeof(HotkeyType), optionConfig.Key);

			AKeyCodePair keyPair = optionsHotkeyManager.SetDefaultHotkeyBinding(hotkey, optionConfig);			
			if (optionsHotkeyManager.HotkeyBindings.ContainsKey(hotkey))
			{
				keyPair = optionsHotkeyManager.GetHotkeyKeyCodePair(hotkey); 
			}
			else
			{
				// The default is copied into the current bindings without validation or dirty
				// marking, so building the dialog does not enable Apply.
				optionsHotkeyManager.SetHotkey(hotkey, keyPair, false, false, false);
			}

			AOptionEntry buttonOption = null;
			if (AOptionsDialog.Instance.HotKeyMappingPrefab != null)
			{
				GameObject obj = GameObject.Instantiate(AOptionsDialog.Instance.HotKeyMappingPrefab, tab.DynPanel.transform);
				
				AHotKeyMappingEntry hotkeyEntry = obj.GetComponent<AHotKeyMappingEntry>();
				if(hotkeyEntry != null)
                {
					hotkeyEntry.Description.text = optionText;
					hotkeyEntry.PrimaryKeyLabel.text = GetKeyCodeText(keyPair.Primary);
					hotkeyEntry.SecondaryKeyLabel.text = GetKeyCodeText(keyPair.Secondary);

					// Each listener captures this row's hotkey and button, so every row starts
					// captures only for itself.
					hotkeyEntry.PrimaryKeyButton.onClick.AddListener(() =>
					{
						optionsHotkeyManager.KeyInputListener(hotkeyEntry.PrimaryKeyButton, hotkey, true);
					});

					hotkeyEntry.SecondaryKeyButton.onClick.AddListener(() =>
					{
						optionsHotkeyManager.KeyInputListener(hotkeyEntry.SecondaryKeyButton, hotkey, false);
					});

					hotkeyEntry.ResetDefaultButton.onClick.AddListener(() =>
					{
						optionsHotkeyManager.ResetToDefaultKeyMapping(hotkey);
					});
				}
				
				ATooltip tooltip = obj.GetComponent<ATooltip>();
				if (tooltip != null)
				{
					if (!string.IsNullOrEmpty(optionTooltip))
					{
						tooltip.RawText = optionTooltip;
					}
					else
					{
						// An empty tooltip removes the tooltip component instead of showing blank
						// text.
						GameObject.Destroy(tooltip);
					}
				}

				buttonOption = new AOptionEntry();
				buttonOption.EntryObj = obj;
				buttonOption.Interactive = null;
				buttonOption.OnlyInMainMenu = optionConfig.OnlyForMainMenu;
				buttonOption.OnlyInGame = optionConfig.OnlyForInGame;

				// Registered even when the prefab lacks the entry component; UpdateOptionEntry
				// then logs the null row instead of failing.
				optionsHotkeyManager.SetHotkeyEntry(hotkey, hotkeyEntry);
			}

			return buttonOption;
		}
		#endregion

		public static string GetKeyBindingsFilePath()
		{
			// Built once from Application.persistentDataPath and cached in a static field for
			// every later call.
			if (string.IsNullOrEmpty(FullKeyMappingsFilePath))
			{
				FullKeyMappingsFilePath = Application.persistentDataPath + "/" + cHotkeyFilePath;
			}			
			return FullKeyMappingsFilePath;
		}
		
		public static string GetKeyCodeText(KeyCode keyCode)
		{
			// Keys strictly between Space and Delete map straight to characters, so KeyCode.A
			// casts to 'a' and returns "A". Space, Delete and every other key go through the
			// string table as "UI-KeyCode-" plus the enum name, for example "UI-KeyCode-F1".
			if (keyCode > KeyCode.Space && keyCode < KeyCode.Delete)
			{
				char letter = (char)keyCode;
				return (letter.ToString().ToUpper());
			}
			else
			{
				return AStringTable.Instance.GetString(string.Concat("UI-KeyCode-", keyCode));
			}
		}
	}
}
