/*
 * Loads the game rule setting definitions from an XML asset on Awake and keeps them as the live,
 * mutable set of active values, reachable through the static Instance. Values change by ID through
 * SetGameSetting, return to defaults through ResetActiveGameSettingsToDefaults, or are replaced as
 * a whole by Apply. CloneActiveGameSettings copies the active values out as AGameSetting records.
 * The same AOptionConfig objects serve as both definitions and current values, so any caller of
 * GetGameSettingConfigs or GetGameSetting sees, and can change, the live state. Entries of type
 * OptionHeader are skipped wherever values are copied, compared or described.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using TMPro;

namespace ElveNo
{
    /// <summary>
    /// The game rule settings of a match: their definitions (from GameSettingsXML) and the active
    /// value of each, which the game settings dialog edits and a new game copies.
    /// </summary>
    public class AGameSettingsManager : MonoBehaviour
    {
        public static AGameSettingsManager Instance;

        /// <summary>
        /// Prefix for the string table keys used for setting labels, tooltips and dropdown choices.
        /// </summary>
        public static string cGameSettingsLocPrefix = "UI-GameSettings-";

        /// <summary>
        /// The setting definitions: an XML list of AOptionConfig (&lt;ArrayOfAOptionConfig&gt;).
        /// </summary>
        public TextAsset GameSettingsXML;

        /// <summary>
        /// Kept in file order, which is also the order used by cloning and by the text description.
        /// </summary>
        protected List<AOptionConfig> GameSettingConfigs = new List<AOptionConfig>();

        void Awake()
        {
            Instance = this;
            LoadGameSettingConfigs();
        }

        protected void LoadGameSettingConfigs()
        {
            GameSettingConfigs.Clear();
            if (GameSettingsXML == null)
            {
                return;
            }

            XmlSerializer serializer = new XmlSerializer(typeof(List<AOptionConfig>));
            List<AOptionConfig> configs;
            using (Stream stream = AGame.GenerateStreamFromString(GameSettingsXML.text))
            {
                configs = serializer.Deserialize(stream) as List<AOptionConfig>;
            }
            // A document whose root does not cast to the list type leaves no settings loaded.
            if (configs == null)
            {
                return;
            }

            foreach (AOptionConfig config in configs)
            {
                // Applies the value format rules and starts the value at its default.
                config.CopyLeavingCallbacksAsIs(config);
                GameSettingConfigs.Add(config);
            }
        }

        public List<AOptionConfig> GetGameSettingConfigs()
        {
            // Returns the live list, not a copy, so changing its entries changes the active
            // settings.
            return GameSettingConfigs;
        }

        public AOptionConfig GetGameSetting(string settingID, bool warnIfMissing)
        {
            // Linear search by key. If two definitions share a key, the first one in file order
            // always wins.
            foreach (AOptionConfig config in GameSettingConfigs)
            {
                if (config.Key == settingID)
                {
                    return config;
                }
            }
            if (warnIfMissing)
            {
                ALogger.LogWarning("Unknown game setting: " + settingID);
            }
            return null;
        }

        public void SetGameSetting(string settingID, string value)
        {
            AOptionConfig config = GetGameSetting(settingID, true);
            if (config != null)
            {
                // The value is stored as given. Nothing here checks it against the option type or
                // its choices.
                config.Value = value;
            }
        }

        public void ResetActiveGameSettingsToDefaults()
        {
            foreach (AOptionConfig config in GameSettingConfigs)
            {
                config.Value = config.DefaultValue;
            }
        }

        /// <summary>
        /// Fills the list with a copy of every active setting (headers excepted).
        /// </summary>
        public static void CloneActiveGameSettings(ref List<AGameSetting> gameSettings)
        {
            // The ref parameter lets a caller pass null and receive a new list back.
            if (gameSettings == null)
            {
                gameSettings = new List<AGameSetting>();
            }
            gameSettings.Clear();
            // Without an instance the caller still gets an empty list, never null.
            if (Instance == null)
            {
                return;
            }

            foreach (AOptionConfig config in Instance.GameSettingConfigs)
            {
                if (config.OptionType == AOptionType.OptionHeader)
                {
                    continue;
                }
                AGameSetting setting = new AGameSetting();
                setting.SettingID = config.Key;
                setting.SettingValue = config.Value;
                setting.DeckID = config.DeckID;
                setting.CardID = config.CardID;
                gameSettings.Add(setting);
            }
        }

        /// <summary>
        /// Makes the given settings (those of the match being started or loaded) the active ones;
        /// settings the list doesn't name go back to their defaults.
        /// </summary>
        public void Apply(List<AGameSetting> gameSettings)
        {
            // Resetting first means that any setting absent from the given list takes its default,
            // instead of keeping the value from the previous match.
            ResetActiveGameSettingsToDefaults();
            if (gameSettings == null)
            {
                return;
            }
            foreach (AGameSetting setting in gameSettings)
            {
                if (setting == null || string.IsNullOrEmpty(setting.SettingID))
                {
                    continue;
                }
                // Unknown IDs are skipped silently here, unlike SetGameSetting, which warns about
                // them.
                AOptionConfig config = GetGameSetting(setting.SettingID, false);
                if (config != null)
                {
                    config.Value = setting.SettingValue;
                }
            }
        }

        public bool HasNonDefaultRules()
        {
            foreach (AOptionConfig config in GameSettingConfigs)
            {
                if (config.OptionType == AOptionType.OptionHeader)
                {
                    continue;
                }
                // Null counts as empty, and the comparison ignores case, so a value "True" against
                // a default "true" does not count as a changed rule.
                if (!string.Equals(config.Value ?? "", config.DefaultValue ?? "", System.StringComparison.OrdinalIgnoreCase))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The settings as text, one "name: value" line per setting.
        /// </summary>
        public string GetTextDescription()
        {
            StringBuilder sb = new StringBuilder();
            foreach (AOptionConfig config in GameSettingConfigs)
            {
                // Settings hidden from the options are left out of the description as well.
                if (config.OptionType == AOptionType.OptionHeader || !config.ShowInOptions)
                {
                    continue;
                }
                string tooltip, hotKey;
                string label = config.GetLocalizedLabelAndTooltip(cGameSettingsLocPrefix, out tooltip, out hotKey);
                string value = config.Value;
                int choiceIndex;
                // A dropdown value holding an index is shown as its localized choice. For example,
                // "2" with choices [Low, Medium, High] shows "High". Non-numeric or out-of-range
                // values are shown raw.
                if (config.OptionType == AOptionType.OptionDropdown && int.TryParse(value, out choiceIndex))
                {
                    List<string> choices = new List<string>();
                    config.GetLocalizedDropdownChoices(cGameSettingsLocPrefix, choices);
                    if (choiceIndex >= 0 && choiceIndex < choices.Count)
                    {
                        value = choices[choiceIndex];
                    }
                }
                sb.AppendLine(string.Format("{0}: {1}", label, value));
            }
            return sb.ToString().TrimEnd();
        }

        /// <summary>
        /// Puts the tooltip of the chosen entry on the dropdown's caption.
        /// </summary>
        public void SetDropdownCaptionTooltip(TMP_Dropdown dropdown, string settingID, int entryIndex)
        {
            if (dropdown == null)
            {
                return;
            }
            AOptionConfig config = GetGameSetting(settingID, false);
            if (config == null)
            {
                return;
            }
            // The tooltip must be a component on the dropdown object itself; without one the call
            // does nothing.
            ATooltip captionTooltip = dropdown.GetComponent<ATooltip>();
            if (captionTooltip == null)
            {
                return;
            }
            string tooltipText;
            if (config.GetLocalizedDropdownEntryTooltip(entryIndex, cGameSettingsLocPrefix, out tooltipText))
            {
                captionTooltip.RawText = tooltipText;
            }
            else
            {
                // Cleared when the entry has no tooltip, so the text of a previously chosen entry
                // does not linger.
                captionTooltip.RawText = "";
            }
        }
    }
}
