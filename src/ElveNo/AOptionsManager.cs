using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Events;

namespace ElveNo
{
    /// <summary>
    /// The user's options: their definitions (from OptionsXML), their values (saved to the
    /// options file in the persistent data folder) and the listeners told when a value changes.
    /// The listener registry and the values are static, so other components can register and
    /// read during their Awake, before this component has woken.
    /// </summary>
    public class AOptionsManager : MonoBehaviour
    {
        public static AOptionsManager Instance;

        public static string cDefaultFloatValueFormat = "{0:0.00}";
        public static string cDefaultIntValueFormat = "{0:0}";

        public static string cOptionMasterVolume = "MasterVolume";
        public static string cOptionMusicVolume = "MusicVolume";
        public static string cOptionEffectVolume = "EffectVolume";
        public static string cOptionAmbientVolume = "AmbientVolume";
        public static string cOptionLanguage = "Language";
        public static string cOptionShowHelpAlerts = "ShowHelpAlerts";
        public static string cOptionAutosaveFrequency = "AutosaveFrequency";
        public static string cOptionVideo_WindowRes = "Video_WindowRes";
        public static string cOptionTechBenefitsStayVisible = "TechBenefitsStayVisible";
        public static string cOptionCombatViewerAttackShow = "CombatViewerAttackShow";

        /// <summary>
        /// Raw values are stored and saved like options but have no definition.
        /// </summary>
        public static string cRawValuePrevLobbyIP = "RawValue-PrevLobbyIP";

        /// <summary>
        /// File name of the saved option values, in the persistent data folder.
        /// </summary>
        public static string cOptionsFileName = "Options.xml";

        /// <summary>
        /// The option definitions: an XML list of AOptionTab (&lt;ArrayOfAOptionTab&gt;).
        /// </summary>
        public TextAsset OptionsXML;

        /// <summary>
        /// The options dialog made by GetOrCreateOptionsDialog.
        /// </summary>
        public GameObject OptionsDialogPrefab;

        protected static List<AOptionTab> OptionTabs = new List<AOptionTab>();

        protected static Dictionary<string, AOptionConfig> Options = new Dictionary<string, AOptionConfig>();

        protected static Dictionary<string, string> RawValues = new Dictionary<string, string>();

        protected static AHotkeyManager HotkeyManager;

        void Awake()
        {
            Instance = this;
            LoadOptionConfigs();
            LoadValues();
        }

        void Start()
        {
            // The values read in Awake reach the listeners that registered during Awake.
            foreach (string key in new List<string>(Options.Keys))
            {
                if (HasValue(key))
                {
                    Invoke(key);
                }
            }
        }

        #region Definitions

        protected void LoadOptionConfigs()
        {
            if (OptionsXML == null)
            {
                return;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(List<AOptionTab>));
            List<AOptionTab> tabs;
            using (Stream stream = AGame.GenerateStreamFromString(OptionsXML.text))
            {
                tabs = serializer.Deserialize(stream) as List<AOptionTab>;
            }
            if (tabs == null)
            {
                return;
            }

            OptionTabs = tabs;
            foreach (AOptionTab tab in tabs)
            {
                if (tab.Options == null)
                {
                    continue;
                }
                for (int i = 0; i < tab.Options.Count; ++i)
                {
                    AOptionConfig loaded = tab.Options[i];
                    AOptionConfig existing;
                    if (Options.TryGetValue(loaded.Key, out existing))
                    {
                        // Listeners registered before the definitions were loaded are kept.
                        string currentValue = existing.Value;
                        existing.CopyLeavingCallbacksAsIs(loaded);
                        if (!string.IsNullOrEmpty(currentValue))
                        {
                            existing.Value = currentValue;
                        }
                        tab.Options[i] = existing;
                    }
                    else
                    {
                        loaded.CopyLeavingCallbacksAsIs(loaded);
                        loaded.Callbacks = new AOptionCallbacks();
                        Options[loaded.Key] = loaded;
                    }
                }
            }
        }

        public static List<AOptionTab> GetOptionTabs()
        {
            return OptionTabs;
        }

        /// <summary>
        /// Returns the definition of an option, creating an empty one (no default) when none is
        /// known yet so that listeners can be attached to it.
        /// </summary>
        public static AOptionConfig GetOrCreateOption(string key)
        {
            AOptionConfig config;
            if (!Options.TryGetValue(key, out config))
            {
                config = new AOptionConfig();
                config.Key = key;
                config.ShowInOptions = false;
                config.AutoCreate = false;
                config.Callbacks = new AOptionCallbacks();
                Options[key] = config;
            }
            if (config.Callbacks == null)
            {
                config.Callbacks = new AOptionCallbacks();
            }
            return config;
        }

        public static AOptionConfig GetOption(string key)
        {
            AOptionConfig config;
            Options.TryGetValue(key, out config);
            return config;
        }

        #endregion

        #region Listeners

        public static void AddOptionChangedListener(string key, UnityAction listener, bool invokeNow = false)
        {
            GetOrCreateOption(key).Callbacks.OnOptionChanged.AddListener(listener);
            if (invokeNow)
            {
                listener();
            }
        }

        public static void AddFloatChangedListener(string key, UnityAction<float> listener)
        {
            GetOrCreateOption(key).Callbacks.OnFloatChanged.AddListener(listener);
        }

        public static void AddIntChangedListener(string key, UnityAction<int> listener)
        {
            GetOrCreateOption(key).Callbacks.OnIntChanged.AddListener(listener);
        }

        public static void AddStringChangedListener(string key, UnityAction<string> listener)
        {
            GetOrCreateOption(key).Callbacks.OnStringChanged.AddListener(listener);
        }

        public static void AddNamedBoolChangedListener(string key, UnityAction<string, bool> listener)
        {
            GetOrCreateOption(key).Callbacks.OnNamedBoolChanged.AddListener(listener);
        }

        public static void AddOptionChoiceCallback(string key, OptionChoicesDelegate choicesCallback)
        {
            GetOrCreateOption(key).Callbacks.OptionChoicesCallback = choicesCallback;
        }

        public static void AddOptionChoiceLocalizedCallback(string key, OptionChoicesDelegate choicesCallback)
        {
            GetOrCreateOption(key).Callbacks.OptionChoicesLocalizedCallback = choicesCallback;
        }

        /// <summary>
        /// Tells the option's listeners its current value: the typed listeners whose type the
        /// value parses as, then the plain changed listeners.
        /// </summary>
        public static void Invoke(string key)
        {
            AOptionConfig config = GetOption(key);
            if (config == null || config.Callbacks == null)
            {
                return;
            }

            AOptionCallbacks callbacks = config.Callbacks;
            string value = GetStringValueStatic(key);

            callbacks.OnNamedStringChanged.Invoke(key, value);
            callbacks.OnStringChanged.Invoke(value);

            float floatValue;
            if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
            {
                callbacks.OnNamedFloatChanged.Invoke(key, floatValue);
                callbacks.OnFloatChanged.Invoke(floatValue);
                callbacks.OnIntChanged.Invoke(Mathf.RoundToInt(floatValue));
            }

            bool boolValue;
            if (bool.TryParse(value, out boolValue))
            {
                callbacks.OnNamedBoolChanged.Invoke(key, boolValue);
                callbacks.OnBoolChanged.Invoke(boolValue);
            }

            callbacks.OnOptionChanged.Invoke();
        }

        #endregion

        #region Values

        protected static string GetStringValueStatic(string key)
        {
            AOptionConfig config = GetOption(key);
            if (config != null)
            {
                return string.IsNullOrEmpty(config.Value) ? (config.DefaultValue ?? "") : config.Value;
            }
            string rawValue;
            if (RawValues.TryGetValue(key, out rawValue))
            {
                return rawValue;
            }
            return "";
        }

        protected static bool HasValue(string key)
        {
            AOptionConfig config = GetOption(key);
            if (config != null)
            {
                return !string.IsNullOrEmpty(config.Value) || !string.IsNullOrEmpty(config.DefaultValue);
            }
            return RawValues.ContainsKey(key);
        }

        public string GetStringValue(string key)
        {
            return GetStringValueStatic(key);
        }

        /// <summary>
        /// The value as a number; 0 when it is missing or not a number.
        /// </summary>
        public float GetValue(string key)
        {
            float value;
            if (float.TryParse(GetStringValueStatic(key), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return 0.0f;
        }

        /// <summary>
        /// The value as a bool; defaultValue when it is missing or not a bool.
        /// </summary>
        public bool GetBoolValue(string key, bool defaultValue)
        {
            if (!HasValue(key))
            {
                return defaultValue;
            }
            bool value;
            if (bool.TryParse(GetStringValueStatic(key), out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Sets an option's value (or a raw value when the key has no definition) and, unless told
        /// otherwise, tells its listeners.
        /// </summary>
        public void SetValue(string key, string value, bool invokeCallbacks = true)
        {
            SetValueInternal(key, value, invokeCallbacks);
        }

        public void SetValue(string key, bool value, bool invokeCallbacks = true)
        {
            SetValueInternal(key, value.ToString(), invokeCallbacks);
        }

        public void SetValue(string key, float value, bool invokeCallbacks = true)
        {
            SetValueInternal(key, value.ToString(CultureInfo.InvariantCulture), invokeCallbacks);
        }

        /// <summary>
        /// Stores a value without a definition and without telling listeners.
        /// </summary>
        public void SetRawValue(string key, bool value)
        {
            RawValues[key] = value.ToString();
        }

        protected static void SetValueInternal(string key, string value, bool invokeCallbacks)
        {
            AOptionConfig config = GetOption(key);
            if (config == null)
            {
                RawValues[key] = value;
                return;
            }

            config.Value = value;
            if (invokeCallbacks && config.InvokeCallbacksOnChange)
            {
                Invoke(key);
            }
        }

        /// <summary>
        /// Removes the raw values whose key starts with the given text.
        /// </summary>
        public void ClearMatching(string keyStart)
        {
            List<string> toRemove = new List<string>();
            foreach (string key in RawValues.Keys)
            {
                if (key.StartsWith(keyStart, StringComparison.Ordinal))
                {
                    toRemove.Add(key);
                }
            }
            foreach (string key in toRemove)
            {
                RawValues.Remove(key);
            }
        }

        /// <summary>
        /// Puts every option back to its default value and tells the listeners.
        /// </summary>
        public void ResetToDefaults()
        {
            foreach (AOptionConfig config in Options.Values)
            {
                config.Value = config.DefaultValue ?? "";
            }
            foreach (string key in new List<string>(Options.Keys))
            {
                Invoke(key);
            }
        }

        public static string GetOptionsFilePath()
        {
            return Application.persistentDataPath + "/" + cOptionsFileName;
        }

        /// <summary>
        /// Writes the set option values and the raw values to the options file.
        /// </summary>
        public void SaveValues()
        {
            AOptionsValuesWrapper wrapper = new AOptionsValuesWrapper();
            wrapper.OptionsValues = new List<AOptionsValueEntry>();
            foreach (AOptionConfig config in Options.Values)
            {
                if (string.IsNullOrEmpty(config.Value))
                {
                    continue;
                }
                AOptionsValueEntry entry = new AOptionsValueEntry();
                entry.Key = config.Key;
                entry.Value = config.Value;
                wrapper.OptionsValues.Add(entry);
            }
            foreach (KeyValuePair<string, string> pair in RawValues)
            {
                AOptionsValueEntry entry = new AOptionsValueEntry();
                entry.Key = pair.Key;
                entry.Value = pair.Value;
                wrapper.OptionsValues.Add(entry);
            }

            string path = GetOptionsFilePath();
            try
            {
                Directory.CreateDirectory(Application.persistentDataPath);
                AApplicationState.WriteSerializedFile(path, wrapper, SaveSerializationType.Xml);
            }
            catch (IOException exc)
            {
                ALogger.LogWarning("Unable to save options to " + path + ": " + exc.Message);
            }
        }

        /// <summary>
        /// Reads the options file, if there is one, without telling listeners.
        /// </summary>
        public void LoadValues()
        {
            string path = GetOptionsFilePath();
            if (!File.Exists(path))
            {
                return;
            }

            AOptionsValuesWrapper wrapper = null;
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(AOptionsValuesWrapper));
                using (FileStream stream = File.OpenRead(path))
                {
                    wrapper = serializer.Deserialize(stream) as AOptionsValuesWrapper;
                }
            }
            catch (Exception exc) when (exc is IOException || exc is InvalidOperationException)
            {
                ALogger.LogWarning("Unable to read options from " + path + ": " + exc.Message);
            }

            if (wrapper == null || wrapper.OptionsValues == null)
            {
                return;
            }
            foreach (AOptionsValueEntry entry in wrapper.OptionsValues)
            {
                if (!string.IsNullOrEmpty(entry.Key))
                {
                    SetValueInternal(entry.Key, entry.Value, false);
                }
            }
        }

        #endregion

        #region Dialog and hotkeys

        /// <summary>
        /// Returns the options dialog under the given parent, making it from OptionsDialogPrefab
        /// when there is none; null when there is no prefab.
        /// </summary>
        public static GameObject GetOrCreateOptionsDialog(Transform parent, bool isMainMenu = true)
        {
            if (AOptionsDialog.Instance != null && AOptionsDialog.Instance.transform.parent == parent)
            {
                AOptionsDialog.Instance.IsMainMenu = isMainMenu;
                return AOptionsDialog.Instance.gameObject;
            }

            // A dialog made earlier that has not been opened yet has not woken, so Instance does
            // not point at it: look for it under the parent before making another.
            if (parent != null)
            {
                foreach (Transform child in parent)
                {
                    AOptionsDialog existing = child.GetComponent<AOptionsDialog>();
                    if (existing != null)
                    {
                        existing.IsMainMenu = isMainMenu;
                        return existing.gameObject;
                    }
                }
            }

            if (Instance == null || Instance.OptionsDialogPrefab == null)
            {
                return null;
            }

            GameObject dialogObj = Instantiate(Instance.OptionsDialogPrefab, parent);
            AOptionsDialog dialog = dialogObj.GetComponent<AOptionsDialog>();
            if (dialog != null)
            {
                dialog.IsMainMenu = isMainMenu;
            }
            return dialogObj;
        }

        /// <summary>
        /// The key bindings, read from the key mappings file the first time they are asked for.
        /// </summary>
        public static AHotkeyManager GetHotkeyManager()
        {
            if (HotkeyManager == null)
            {
                HotkeyManager = new AHotkeyManager();
                HotkeyManager.LoadHotkeysFromFile(false);
                BindDefaultHotkeys(HotkeyManager);
            }
            return HotkeyManager;
        }

        // Hotkeys the key mappings file doesn't bind get the default keys of their options, so
        // they work before the options dialog was ever opened.
        protected static void BindDefaultHotkeys(AHotkeyManager hotkeyManager)
        {
            foreach (AOptionConfig config in Options.Values)
            {
                if (config.OptionType != AOptionType.OptionKeyMapping && config.OptionType != AOptionType.OptionConfigurableKeyMapping)
                {
                    continue;
                }
                HotkeyType hotkey;
                if (string.IsNullOrEmpty(config.DefaultValue) || !Enum.TryParse(config.Key, out hotkey) || hotkeyManager.IsHotkeyBound(hotkey))
                {
                    continue;
                }
                string primary, secondary;
                AHotkeyManager.GetKeyCodeFromString(config.DefaultValue, out primary, out secondary);
                KeyCode primaryKey, secondaryKey;
                Enum.TryParse(primary, out primaryKey);
                Enum.TryParse(secondary, out secondaryKey);
                hotkeyManager.SetHotkey(hotkey, new AKeyCodePair(primaryKey, secondaryKey), false, false, false);
            }
        }

        public static void SetHotkey(HotkeyType hotkeyType, KeyCode keyCode, bool forPrimaryKey, bool validateBinding)
        {
            GetHotkeyManager().SetHotkey(hotkeyType, keyCode, forPrimaryKey, validateBinding, true, true);
        }

        public static void ReloadHotkeyMappings()
        {
            GetHotkeyManager().ReloadHotkeysFromFile();
        }

        /// <summary>
        /// Fills the "{0}" of the string table text with the key bound to the hotkey.
        /// </summary>
        public static string GetFormatedStringForHotkey(string locKey, HotkeyType hotkeyType)
        {
            string format = (AStringTable.Instance != null) ? AStringTable.Instance.GetString(locKey) : locKey;
            return string.Format(format, GetHotkeyManager().GetStringForHotkey(hotkeyType));
        }

        /// <summary>
        /// Runs onContinue at once when the key bindings have no unsaved changes; otherwise the
        /// user is asked whether to drop them first.
        /// </summary>
        public static void OpenYorNReloadHotkeyDialog(Action onContinue)
        {
            if (!GetHotkeyManager().IsHotkeyMappingDirty)
            {
                onContinue?.Invoke();
                return;
            }
            string query = (AStringTable.Instance != null) ? AStringTable.Instance.GetString("UI-Options-DiscardHotkeyChanges") : "";
            AUIHelpers.DialogYorN(query, () =>
            {
                ReloadHotkeyMappings();
                onContinue?.Invoke();
            }, null);
        }

        #endregion
    }
}
