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

        protected Dictionary<string, AOptionUITab> Tabs = new Dictionary<string, AOptionUITab>();

        void Awake()
        {
            Instance = this;
        }

        public override bool OpenDialog(GameObject target, float visualDelay = 0.0f)
        {
            PopulateOptions();
            return base.OpenDialog(target, visualDelay);
        }

        /// <summary>
        /// Makes the rows of every tab from the option definitions.
        /// </summary>
        public void PopulateOptions()
        {
            throw new NotImplementedException("unwritten: AOptionsDialog.PopulateOptions");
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
            bool inMainMenu = (AGame.Instance == null);
            foreach (AOptionUITab tab in tabs.Values)
            {
                foreach (AOptionEntry entry in tab.DynamicEntries)
                {
                    if (entry == null || entry.EntryObj == null)
                    {
                        continue;
                    }
                    bool visible = !(entry.OnlyInMainMenu && !inMainMenu) && !(entry.OnlyInGame && inMainMenu);
                    entry.EntryObj.SetActive(visible);
                }
            }
        }

        protected static GameObject CreateRow(GameObject prefab, AOptionUITab tab, string label, string tooltip)
        {
            Transform parent = (tab != null && tab.DynPanel != null) ? tab.DynPanel.transform : null;
            GameObject obj = Instantiate(prefab, parent);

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
                    Destroy(rowTooltip);
                }
            }
            return obj;
        }

        protected static AOptionEntry CreateEntry(GameObject obj, Selectable interactive, AOptionConfig config)
        {
            AOptionEntry entry = new AOptionEntry();
            entry.EntryObj = obj;
            entry.Interactive = interactive;
            entry.OnlyInMainMenu = config.OnlyForMainMenu;
            entry.OnlyInGame = config.OnlyForInGame;
            return entry;
        }

        protected static string GetCurrentValue(AOptionConfig config)
        {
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
                bool.TryParse(GetCurrentValue(config), out isOn);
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
                slider.minValue = config.MinValue;
                slider.maxValue = config.MaxValue;
                float value;
                if (float.TryParse(GetCurrentValue(config), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                {
                    slider.value = value; // set before the listener is added
                }
                slider.interactable = isInteractive;

                string valueFormat = string.IsNullOrEmpty(config.ValueFormat) ? AOptionsManager.cDefaultFloatValueFormat : config.ValueFormat;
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
                config.GetLocalizedDropdownChoices(locPrefix, choices);
                dropdown.ClearOptions();
                dropdown.AddOptions(choices);

                int index;
                if (int.TryParse(GetCurrentValue(config), NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && index >= 0 && index < choices.Count)
                {
                    dropdown.value = index; // set before the listener is added
                }
                dropdown.interactable = isInteractive;

                string key = config.Key;
                if (setCaptionTooltip != null)
                {
                    setCaptionTooltip(dropdown, key, dropdown.value);
                }
                dropdown.onValueChanged.AddListener(delegate (int v)
                {
                    onValueChanged?.Invoke(obj, dropdown, key);
                });
            }
            return CreateEntry(obj, dropdown, config);
        }
    }
}
