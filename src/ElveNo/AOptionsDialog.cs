/*
 * Shows the user options as rows built at run time from the tab and option definitions held by
 * AOptionsManager. Opening the dialog calls PopulateOptions, which destroys the rows of the last
 * opening, finds each tab's panel and makes one row per shown option through the static Add*Option
 * builders. It then wires the key binding buttons and hides rows that do not belong where the
 * dialog is open. The builders share CreateRow and CreateEntry and set each control's starting
 * value before hooking its listener; the instance handlers save every change to the options file
 * at once.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
    /// <summary>
    /// The user options dialog. Its static Add*Option builders make one row per option and are
    /// also used by the game settings dialog.
    /// </summary>
    public class AOptionsDialog : ADialogBase
    {
        /// <summary>
        /// Set both on wake and on each opening, so it points at the dialog opened last.
        /// </summary>
        public static AOptionsDialog Instance;

        public GameObject ValueSliderPrefab;
        public GameObject DropdownPrefab;
        public GameObject TogglePrefab;
        public GameObject ButtonPrefab;
        public GameObject HeaderPrefab;
        public GameObject HotKeyMappingPrefab;

        /// <summary>
        /// Button that saves changed key bindings; only interactable while there are changes.
        /// </summary>
        public GameObject ApplyHotkeyMappingsObj;
        /// <summary>
        /// Button that puts the key bindings back to their defaults.
        /// </summary>
        public GameObject ResetHotkeyMappingsObj;

        /// <summary>
        /// Whether the dialog was made for the main menu (or for a running game); rows only for
        /// the other place are hidden.
        /// </summary>
        public bool IsMainMenu = true;

        /// <summary>
        /// Keyed by option tab name and kept between openings: the panel a tab is bound to is
        /// chosen the first time, while its rows are rebuilt every time.
        /// </summary>
        protected Dictionary<string, AOptionUITab> Tabs = new Dictionary<string, AOptionUITab>();

        void Awake()
        {
            Instance = this;
        }

        public override bool OpenDialog(GameObject target, float visualDelay = 0.0f)
        {
            // A dialog that was made hidden has not woken yet; the rows it makes (the key mapping
            // rows) look it up through Instance.
            Instance = this;
            PopulateOptions();
            return base.OpenDialog(target, visualDelay);
        }

        /// <summary>
        /// Makes the rows of every tab from the option definitions.
        /// </summary>
        public void PopulateOptions()
        {
            // Rows of an earlier opening are removed, so opening again does not stack them.
            foreach (AOptionUITab tab in Tabs.Values)
            {
                // Null entries and rows already destroyed elsewhere are skipped.
                foreach (AOptionEntry entry in tab.DynamicEntries)
                {
                    if (entry != null && entry.EntryObj != null)
                    {
                        Destroy(entry.EntryObj);
                    }
                }
                tab.DynamicEntries.Clear();
            }

            // Each tab's rows go under the tab panel (AOptionTabPanel) named after it.
            Dictionary<string, AOptionTabPanel> panels = new Dictionary<string, AOptionTabPanel>();
            // Inactive panels are included, so tabs not on show still get their rows; if two
            // panels share a name, the one found later wins.
            foreach (AOptionTabPanel panel in GetComponentsInChildren<AOptionTabPanel>(true))
            {
                panels[panel.gameObject.name] = panel;
            }

            bool hasHotkeyTab = false;
            foreach (AOptionTab optionTab in AOptionsManager.GetOptionTabs())
            {
                AOptionUITab uiTab;
                // Only a tab name not seen before gets a new entry and a panel lookup.
                if (!Tabs.TryGetValue(optionTab.name, out uiTab))
                {
                    uiTab = new AOptionUITab();
                    // A tab without a panel of its own has its rows under the dialog.
                    uiTab.DynPanel = gameObject;
                    AOptionTabPanel panel;
                    if (panels.TryGetValue(optionTab.name, out panel))
                    {
                        // The panel's DynamicContent holds the rows when it is set; otherwise the
                        // panel object itself does.
                        uiTab.DynPanel = (panel.DynamicContent != null) ? panel.DynamicContent : panel.gameObject;
                    }
                    Tabs[optionTab.name] = uiTab;
                }
                // The apply and reset key binding buttons show if any one tab asks for them.
                hasHotkeyTab |= optionTab.EnableHotkeyButtons;
                if (optionTab.Options == null)
                {
                    continue;
                }

                foreach (AOptionConfig config in optionTab.Options)
                {
                    // Options hidden from the dialog, made by other code, or gated on content that
                    // is not available and enabled get no row.
                    if (!config.ShowInOptions || !config.AutoCreate || !ShouldShowContentOption(config.RequiredContentID))
                    {
                        continue;
                    }

                    string tooltip, hotkeyText;
                    string label = config.GetLocalizedLabelAndTooltip(cOptionLocPrefix, out tooltip, out hotkeyText);

                    AOptionEntry newEntry = null;
                    switch (config.OptionType)
                    {
                        case AOptionType.OptionHeader:
                            newEntry = AddHeaderOption(HeaderPrefab, uiTab, config, label, tooltip, true);
                            break;
                        case AOptionType.OptionToggle:
                            newEntry = AddToggleOption(TogglePrefab, uiTab, config, label, tooltip, true, OnToggleValueChanged);
                            break;
                        case AOptionType.OptionSlider:
                            newEntry = AddSliderOption(ValueSliderPrefab, uiTab, config, label, tooltip, true, OnSliderValueChanged);
                            break;
                        case AOptionType.OptionDropdown:
                            // No created callback or caption tooltip is given here, and the
                            // dropdown choices use the same prefix as the row labels.
                            newEntry = AddDropdownOption(DropdownPrefab, uiTab, config, label, tooltip, true, OnDropdownValueChanged, null, null, cOptionLocPrefix);
                            break;
                        case AOptionType.OptionButton:
                            newEntry = AddButtonOption(ButtonPrefab, uiTab, config, label, tooltip);
                            break;
                        case AOptionType.OptionKeyMapping:
                        case AOptionType.OptionConfigurableKeyMapping:
                            // Both key mapping types are built by AHotkeyManager from the hotkey
                            // text, not by the builders here.
                            newEntry = AHotkeyManager.CreateOptionEntry(uiTab, config, hotkeyText, label, tooltip);
                            break;
                        default:
                            // An unknown type gets a warning and no row.
                            ALogger.LogWarning(string.Format("Unsupported option {0} of type {1}", config.Key, config.OptionType));
                            break;
                    }

                    // A builder returns null when its prefab is not assigned, so such options are
                    // left out without error.
                    if (newEntry != null)
                    {
                        uiTab.DynamicEntries.Add(newEntry);
                    }
                }
            }

            SetHotkeyButtonsActive(hasHotkeyTab);
            // Listeners are replaced, not added, so repeated openings do not make one click save
            // or reset twice.
            SetButtonAction(ApplyHotkeyMappingsObj, OnApplyHotkeysClicked);
            SetButtonAction(ResetHotkeyMappingsObj, OnResetHotkeysClicked);
            // This runs after every row exists, since it walks the entries of all tabs.
            UpdateOptionVisibility(Tabs);
        }

        /// <summary>
        /// Prefix for the localisation keys of the labels and dropdown choices this dialog makes.
        /// </summary>
        public static string cOptionLocPrefix = "UI-Options-";

        protected static AOptionEntry AddButtonOption(GameObject prefab, AOptionUITab tab, AOptionConfig config, string label, string tooltip)
        {
            if (prefab == null)
            {
                return null;
            }
            GameObject obj = CreateRow(prefab, tab, label, tooltip);
            Button button = obj.GetComponentInChildren<Button>(true);
            if (button != null)
            {
                // The callbacks object is fetched once, when the row is made; each click then
                // invokes its OnButtonClick.
                AOptionCallbacks callbacks = AOptionsManager.GetOrCreateOption(config.Key).Callbacks;
                button.onClick.AddListener(delegate
                {
                    callbacks.OnButtonClick.Invoke();
                });
            }
            // A prefab without a Button still gives a row, with no control recorded.
            return CreateEntry(obj, button, config);
        }

        // Each change is kept in the options file at once.
        public void OnToggleValueChanged(Toggle toggle, string optionKey)
        {
            // The new state is read from the control, not from the listener's argument.
            AOptionsManager.Instance.SetValue(optionKey, toggle.isOn);
            AOptionsManager.Instance.SaveValues();
        }

        public void OnSliderValueChanged(GameObject parentObj, Slider slider, string optionKey, string valueFormat)
        {
            // The shown number uses the same format string the row was built with, so it matches
            // the first display.
            AUIHelpers.SetChildText(parentObj.transform, "ValueText", string.Format(valueFormat, slider.value));
            AOptionsManager.Instance.SetValue(optionKey, slider.value);
            AOptionsManager.Instance.SaveValues();
        }

        public void OnDropdownValueChanged(GameObject parentObj, TMP_Dropdown dropdown, string optionKey)
        {
            // The value of a dropdown option is the index of its choice.
            AOptionsManager.Instance.SetValue(optionKey, dropdown.value.ToString(CultureInfo.InvariantCulture));
            AOptionsManager.Instance.SaveValues();
        }

        protected static void SetButtonAction(GameObject buttonObj, UnityEngine.Events.UnityAction action)
        {
            Button button = (buttonObj != null) ? buttonObj.GetComponent<Button>() : null;
            if (button != null)
            {
                // RemoveAllListeners clears only listeners added in code; ones set in the
                // inspector stay.
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(action);
            }
        }

        public void OnApplyHotkeysClicked()
        {
            AOptionsManager.GetHotkeyManager().SaveHotkeyFile();
        }

        public void OnResetHotkeysClicked()
        {
            AOptionsManager.GetHotkeyManager().ResetHotkeyMappings();
        }

        public void SetHotkeyButtonsActive(bool active)
        {
            if (ApplyHotkeyMappingsObj != null)
            {
                ApplyHotkeyMappingsObj.SetActive(active);
            }
            if (ResetHotkeyMappingsObj != null)
            {
                ResetHotkeyMappingsObj.SetActive(active);
            }
        }

        /// <summary>
        /// Content-gated options are shown only when the content is owned and enabled.
        /// </summary>
        public static bool ShouldShowContentOption(string contentID)
        {
            // An option with no content ID is always shown; one with a content ID is hidden while
            // no content manager exists.
            if (string.IsNullOrEmpty(contentID))
            {
                return true;
            }
            return AContentManager.Instance != null && AContentManager.Instance.IsAvailableAndEnabled(contentID);
        }

        /// <summary>
        /// Shows or hides each row for where the dialog is open: rows only for the main menu are
        /// hidden in a running game and rows only for a running game are hidden in the main menu.
        /// </summary>
        public static void UpdateOptionVisibility(Dictionary<string, AOptionUITab> tabs)
        {
            // Where the dialog is open is decided by whether AGame.Instance exists at call time.
            bool inMainMenu = (AGame.Instance == null);
            foreach (AOptionUITab tab in tabs.Values)
            {
                foreach (AOptionEntry entry in tab.DynamicEntries)
                {
                    if (entry == null || entry.EntryObj == null)
                    {
                        continue;
                    }
                    // A row with neither flag is always shown. OnlyInMainMenu hides a row while a
                    // game runs, OnlyInGame hides it in the main menu, and a row with both flags
                    // is never shown.
                    bool visible = !(entry.OnlyInMainMenu && !inMainMenu) && !(entry.OnlyInGame && inMainMenu);
                    entry.EntryObj.SetActive(visible);
                }
            }
        }

        protected static GameObject CreateRow(GameObject prefab, AOptionUITab tab, string label, string tooltip)
        {
            // With no tab or panel, the row is made at the scene root.
            Transform parent = (tab != null && tab.DynPanel != null) ? tab.DynPanel.transform : null;
            GameObject obj = Instantiate(prefab, parent);

            // The first text found, inactive ones included, takes the label, so the label text
            // must come first in the prefab's hierarchy.
            TMP_Text labelText = obj.GetComponentInChildren<TMP_Text>(true);
            if (labelText != null)
            {
                labelText.text = label;
            }

            ATooltip rowTooltip = obj.GetComponent<ATooltip>();
            if (rowTooltip != null)
            {
                if (!string.IsNullOrEmpty(tooltip))
                {
                    rowTooltip.RawText = tooltip;
                }
                else
                {
                    // With no tooltip text, the row keeps no tooltip component at all, rather than
                    // one holding the prefab's text.
                    Destroy(rowTooltip);
                }
            }
            return obj;
        }

        protected static AOptionEntry CreateEntry(GameObject obj, Selectable interactive, AOptionConfig config)
        {
            // The row's visibility flags are copied from the config now, and
            // UpdateOptionVisibility reads these copies.
            AOptionEntry entry = new AOptionEntry();
            entry.EntryObj = obj;
            entry.Interactive = interactive;
            entry.OnlyInMainMenu = config.OnlyForMainMenu;
            entry.OnlyInGame = config.OnlyForInGame;
            return entry;
        }

        protected static string GetCurrentValue(AOptionConfig config)
        {
            // A null or empty saved value falls back to the default, and a missing default falls
            // back to an empty string, so the parsers below always get a string.
            return string.IsNullOrEmpty(config.Value) ? (config.DefaultValue ?? "") : config.Value;
        }

        public static AOptionEntry AddHeaderOption(GameObject prefab, AOptionUITab tab, AOptionConfig config, string label, string tooltip, bool isInteractive)
        {
            if (prefab == null)
            {
                return null;
            }
            GameObject obj = CreateRow(prefab, tab, label, tooltip);
            return CreateEntry(obj, null, config);
        }

        public static AOptionEntry AddToggleOption(GameObject prefab, AOptionUITab tab, AOptionConfig config, string label, string tooltip, bool isInteractive, Action<Toggle, string> onValueChanged)
        {
            if (prefab == null)
            {
                return null;
            }
            GameObject obj = CreateRow(prefab, tab, label, tooltip);
            Toggle toggle = obj.GetComponentInChildren<Toggle>(true);
            if (toggle != null)
            {
                bool isOn;
                // An unparsable or empty value leaves isOn false; the parse ignores case, so
                // "True" and "true" both give true.
                bool.TryParse(GetCurrentValue(config), out isOn);
                // Setting isOn raises onValueChanged, so doing it after the listener was added
                // would save the value just loaded.
                toggle.isOn = isOn; // set before the listener is added
                toggle.interactable = isInteractive;
                string key = config.Key;
                toggle.onValueChanged.AddListener(delegate (bool v)
                {
                    onValueChanged?.Invoke(toggle, key);
                });
            }
            return CreateEntry(obj, toggle, config);
        }

        public static AOptionEntry AddSliderOption(GameObject prefab, AOptionUITab tab, AOptionConfig config, string label, string tooltip, bool isInteractive, Action<GameObject, Slider, string, string> onValueChanged)
        {
            if (prefab == null)
            {
                return null;
            }
            GameObject obj = CreateRow(prefab, tab, label, tooltip);
            Slider slider = obj.GetComponentInChildren<Slider>(true);
            if (slider != null)
            {
                // The range is set before the value because the slider clamps its value into the
                // range: with a range of 0 to 1, a saved 1.5 shows as 1.
                slider.minValue = config.MinValue;
                slider.maxValue = config.MaxValue;
                float value;
                // Invariant culture keeps "0.5" readable under any locale, and an unparsable value
                // leaves the prefab's slider value.
                if (float.TryParse(GetCurrentValue(config), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    slider.value = value; // set before the listener is added
                }
                slider.interactable = isInteractive;

                // This format is used both here and in every later update of the value text.
                string valueFormat = string.IsNullOrEmpty(config.ValueFormat) ? AOptionsManager.cDefaultFloatValueFormat : config.ValueFormat;
                // Only a direct child named ValueText is found here.
                Transform valueTextTransform = obj.transform.Find("ValueText");
                if (valueTextTransform != null)
                {
                    TMP_Text valueText = valueTextTransform.GetComponent<TMP_Text>();
                    if (valueText != null)
                    {
                        valueText.text = string.Format(valueFormat, slider.value);
                    }
                }

                string key = config.Key;
                slider.onValueChanged.AddListener(delegate (float v)
                {
                    onValueChanged?.Invoke(obj, slider, key, valueFormat);
                });
            }
            return CreateEntry(obj, slider, config);
        }

        public static AOptionEntry AddDropdownOption(GameObject prefab, AOptionUITab tab, AOptionConfig config, string label, string tooltip, bool isInteractive, Action<GameObject, TMP_Dropdown, string> onValueChanged, OnDropdownCreated onDropdownCreated, SetDropdownCaptionTooltip setCaptionTooltip, string locPrefix)
        {
            if (prefab == null)
            {
                return null;
            }
            GameObject obj = CreateRow(prefab, tab, label, tooltip);
            TMP_Dropdown dropdown = obj.GetComponentInChildren<TMP_Dropdown>(true);
            if (dropdown != null)
            {
                List<string> choices = new List<string>();
                // Choices are localized with the given prefix and replace whatever the prefab's
                // dropdown held.
                config.GetLocalizedDropdownChoices(locPrefix, choices);
                dropdown.ClearOptions();
                dropdown.AddOptions(choices);

                int index;
                string current = GetCurrentValue(config);
                // A stored index such as "2" selects choice 2 directly; other text is looked up in
                // CommaDelimitedChoices, giving -1 if absent.
                if (!int.TryParse(current, NumberStyles.Integer, CultureInfo.InvariantCulture, out index))
                {
                    // A default may name its choice (defaultValue="1920x1080") rather than give its index
                    index = AGame.Split(config.CommaDelimitedChoices).IndexOf(current);
                }
                // An index outside the choices leaves the dropdown on whatever value it has after
                // the choices were replaced.
                if (index >= 0 && index < choices.Count)
                {
                    dropdown.value = index; // set before the listener is added
                }
                dropdown.interactable = isInteractive;

                string key = config.Key;
                if (setCaptionTooltip != null)
                {
                    // The caption tooltip is set for the starting choice only; the listener does
                    // not call it again.
                    setCaptionTooltip(dropdown, key, dropdown.value);
                }
                // The handler gets the row, dropdown and key, and reads the new index from the
                // dropdown itself.
                dropdown.onValueChanged.AddListener(delegate (int v)
                {
                    onValueChanged?.Invoke(obj, dropdown, key);
                });
            }
            return CreateEntry(obj, dropdown, config);
        }
    }
}
