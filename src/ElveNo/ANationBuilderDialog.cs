using System.Collections.Generic;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine.UI;

namespace ElveNo
{
    /// <summary>
    /// Dialog for building a custom nation, opened from the new-game settings: a name and the
    /// built-in nation it starts from (flag, name collections, personality). The nation is kept
    /// as a file in the custom nations folder (APlayerConfigManager.AddConfig).
    /// </summary>
    public class ANationBuilderDialog : ADialogBase
    {
        public static string cCustomConfigIDPrefix = "custom-";

        public TMP_InputField NationNameInput;
        public TMP_Dropdown BaseNationDropdown;
        public Button CreateButton;
        public Button CancelButton;

        // Config IDs of the built-in nations, in the order of the dropdown
        protected List<string> BaseConfigIDs = new List<string>();

        public void OpenDialog()
        {
            SetupControls();
            OpenDialog(null, 0.0f);
        }

        protected void SetupControls()
        {
            BaseConfigIDs = APlayerConfigManager.Instance.GetPossibleConfigIDs(new List<string>(), true, false);
            // "Random" is no nation to start from: it has no flag or names of its own
            BaseConfigIDs.RemoveAll(APlayerConfigManager.Instance.IsTheRandomSetting);
            if (BaseNationDropdown != null)
            {
                List<string> names = new List<string>();
                foreach (string configID in BaseConfigIDs)
                {
                    names.Add(APlayerConfigManager.GetLocalizedNationName(APlayerConfigManager.Instance.GetSetupState(configID)));
                }
                BaseNationDropdown.ClearOptions();
                BaseNationDropdown.AddOptions(names);
                BaseNationDropdown.value = 0;
            }
            if (NationNameInput != null)
            {
                NationNameInput.text = "";
            }
            if (CreateButton != null)
            {
                CreateButton.onClick.RemoveAllListeners();
                CreateButton.onClick.AddListener(OnCreateClicked);
            }
            if (CancelButton != null)
            {
                CancelButton.onClick.RemoveAllListeners();
                CancelButton.onClick.AddListener(delegate { CloseDialog(); });
            }
        }

        /// <summary>
        /// Makes the nation from the entered name and the chosen built-in nation and saves it;
        /// without a name the user is told and nothing is made.
        /// </summary>
        public void OnCreateClicked()
        {
            string nationName = (NationNameInput != null) ? NationNameInput.text.Trim() : "";
            if (nationName.Length == 0 || BaseConfigIDs.Count == 0)
            {
                AUIHelpers.OpenMessageDialog(AStringTable.Instance.GetString("UI-NationBuilder-NameMissing"));
                return;
            }

            int baseIndex = (BaseNationDropdown != null) ? BaseNationDropdown.value : 0;
            if (baseIndex < 0 || baseIndex >= BaseConfigIDs.Count)
            {
                baseIndex = 0;
            }
            APlayerSetupState nation = new APlayerSetupState();
            APlayerConfigManager.Instance.SetupFromPlayerConfig(nation, BaseConfigIDs[baseIndex]);
            nation.NationName = nationName;
            nation.ConfigID = MakeConfigID(nationName);
            nation.IsCustomNation = true;

            if (APlayerConfigManager.Instance.AddConfig(nationName, nation))
            {
                AAchievementManager.Instance.OnCustomNationCreated();
                // The new-game players can pick the new nation at once
                if (ANewGameSettingsPanel.Instance != null)
                {
                    ANewGameSettingsPanel.Instance.UpdateNationSetupsList();
                }
                CloseDialog();
            }
        }

        // A lower-case ID (the config lookup is by lower case) no nation has yet.
        protected static string MakeConfigID(string nationName)
        {
            StringBuilder sb = new StringBuilder(cCustomConfigIDPrefix);
            foreach (char c in nationName.ToLower(CultureInfo.InvariantCulture))
            {
                if (char.IsLetterOrDigit(c))
                {
                    sb.Append(c);
                }
            }
            string baseID = sb.ToString();
            string configID = baseID;
            for (int i = 2; APlayerConfigManager.Instance.DoesNationExist(configID); ++i)
            {
                configID = baseID + i.ToString(CultureInfo.InvariantCulture);
            }
            return configID;
        }
    }
}
