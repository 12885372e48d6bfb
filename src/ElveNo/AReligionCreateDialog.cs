/*
 * Runs a modal dialog that lets the player found a religion for a target tile, either by picking a
 * default religion from a dropdown or by building a custom one from a typed name, a temple name
 * and a cycled icon. OpenDialog rewires every widget and resets the selection state, and
 * CreateNewReligion sets the target and shows the prompt view. Each edit handler then updates the
 * shared ReligionSettings and AnySelected fields and calls Refresh, which redraws the widgets and
 * shows Create only once AnySelected is true. Closing issues a cancel command unless Create has
 * already sent the create command.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace ElveNo
{
    public class AReligionCreateDialog : ADialogBase
    {
        /// <summary>
        /// Caps both the religion name (through AGame.EnforceLength) and the temple name (by plain
        /// truncation) in characters.
        /// </summary>
        public static int cMaximumReligionTextLength = 50;

        /// <summary>
        /// Null while the prompt is shown; otherwise it holds either a default religion's info or a
        /// custom one built lazily by SafeCreateReligionSettings.
        /// </summary>
        private AReligionInfo ReligionSettings;

        protected ATileCoord TargetRegion;

        /// <summary>
        /// Maps a dropdown option to a default religion key, offset by one: key 0 is the option at
        /// index 1, because index 0 is the prompt.
        /// </summary>
        private Dictionary<int, string> ReligionDropdownContents = new Dictionary<int, string>();

        public GameObject ReligionNameText;
        public GameObject ReligionIcon;
        public GameObject PickerDropdown;
        public GameObject CustomNameInput;
        public GameObject Building1NameInput;
        public GameObject IconCycleButtonNext;
        public GameObject IconCycleButtonPrev;
        public GameObject CreateButton;
        public GameObject CancelButton;
        public GameObject CloseButton;

        /// <summary>
        /// Index into the religion icon set, always kept in the range 0 to AGame.cReligionIconCount
        /// minus 1.
        /// </summary>
        protected int ReligionCycleIconIndex;

        /// <summary>
        /// When true, CloseDialog sends the cancel-religion command; it is cleared after that
        /// command or a successful create so that only one of the two is sent.
        /// </summary>
        protected bool CancelOnClose;

        /// <summary>
        /// Gates the Create button and OnCreateButtonPressed. It is set by a valid dropdown pick or
        /// by edits that pass HasValidNames, and cleared by choosing the prompt option again.
        /// </summary>
        private bool AnySelected;

        public override bool OpenDialog(GameObject target, float visualDelay = 0)
        {
            bool baseRet = base.OpenDialog(target, visualDelay);

            // Listeners are removed before they are added because the dialog can be reopened;
            // without this each open would stack another handler, and one click would send several
            // commands.
            CancelButton.GetComponent<Button>().onClick.RemoveAllListeners();
            CloseButton.GetComponent<Button>().onClick.RemoveAllListeners();
            CreateButton.GetComponent<Button>().onClick.RemoveAllListeners();

            CancelButton.GetComponent<Button>().onClick.AddListener(() => { OnCancelButtonPressed(); });
            CloseButton.GetComponent<Button>().onClick.AddListener(() => { OnCancelButtonPressed(); });
            CreateButton.GetComponent<Button>().onClick.AddListener(() => { OnCreateButtonPressed(); });

            CancelOnClose = true;
            ReligionSettings = null;
            AnySelected = false;

            TMP_Dropdown dropMenu = PickerDropdown.GetComponent<TMP_Dropdown>();

            dropMenu.onValueChanged.RemoveAllListeners();

            // The lambda discards the index, because OnPickerDropdownChanged reads the dropdown's
            // value itself.
            dropMenu.onValueChanged.AddListener((int a) => { OnPickerDropdownChanged(); });
            dropMenu.ClearOptions();

            List<string> fillOptions = new List<string>();

            // The prompt goes in first so that it sits at option 0, which is why
            // ReligionDropdownContents is keyed from 0 for option 1.
            string promptString = AStringTable.Instance.GetString("UI-Religion-SelectCreate");
            fillOptions.Add(promptString);

            int i = 0;
            ReligionDropdownContents.Clear();

            List<string> defaultReligionInfos = AGame.Instance.GetAvailableDefaultReligions();

            foreach (string reviewType in defaultReligionInfos)
            {
                AReligionInfo rInfo;
                AGame.Instance.GetDefaultReligionInfo(reviewType, out rInfo);

                fillOptions.Add(rInfo.DisplayName);
                ReligionDropdownContents.Add(i, reviewType);
                ++i;
            }

            dropMenu.AddOptions(fillOptions);

            TMP_InputField customNameInput = CustomNameInput.GetComponent<TMP_InputField>();

            customNameInput.onEndEdit.RemoveAllListeners();

            customNameInput.onEndEdit.AddListener((string a) => { OnCustomNameEndEdit(); });
            customNameInput.onValidateInput = delegate (string text, int charIndex, char addedChar) { return AUIHelpers.SanitizeNameInput(text, addedChar); };
            customNameInput.text = AStringTable.Instance.GetString("UI-Religion-CustomNameInputDefault");

            TMP_InputField buildingNameInput = Building1NameInput.GetComponent<TMP_InputField>();

            buildingNameInput.onEndEdit.RemoveAllListeners();

            buildingNameInput.onEndEdit.AddListener((string a) => { OnBuildingNameEndEdit(); });
            buildingNameInput.text = AStringTable.Instance.GetString("UI-Religion-BuildingNameInputDefault");
            buildingNameInput.onValidateInput = delegate (string text, int charIndex, char addedChar) { return AUIHelpers.SanitizeNameInput(text, addedChar); };

            IconCycleButtonNext.GetComponent<Button>().onClick.RemoveAllListeners();
            IconCycleButtonPrev.GetComponent<Button>().onClick.RemoveAllListeners();

            IconCycleButtonNext.GetComponent<Button>().onClick.AddListener(() => { OnIconCycleButtonPressed(1); });
            IconCycleButtonPrev.GetComponent<Button>().onClick.AddListener(() => { OnIconCycleButtonPressed(-1); });

            return baseRet;
        }
        /// <summary>
        /// Clears any selection and binds the dialog to the given tile; Init then calls Refresh
        /// through SetDisplay.
        /// </summary>
        public void CreateNewReligion(ATileCoord cityCoord)
        {
            Init(null, cityCoord);
        }

        protected void SetDisplay(AReligionInfo r)
        {
            ReligionSettings = r;
            Refresh();
        }

        protected void Init(AReligionInfo r, ATileCoord forCity)
        {
            TargetRegion = forCity;
            SetDisplay(r);
        }

        public void Refresh()
        {
            // With no settings, it picks the first free icon searching upward from 0 and puts the
            // prompt text into both the label and the name field.
            if (ReligionSettings == null)
            {
                ReligionCycleIconIndex = FindNextAvailableIconIndex(0, 1);

                string religionTextString = AStringTable.Instance.GetString("UI-Religion-SelectCreate");
                ReligionNameText.GetComponent<TextMeshProUGUI>().text = religionTextString;
                CustomNameInput.GetComponent<TMP_InputField>().text = religionTextString;
                Building1NameInput.GetComponent<TMP_InputField>().text = AStringTable.Instance.GetString("UI-Religion-BuildingNameInputDefault");

                string iconFilename = AGame.cReligionIconNameRoot + ReligionCycleIconIndex.ToString();
                Sprite iconSprite = AGame.LoadIcon(iconFilename);
                ReligionIcon.GetComponent<Image>().sprite = iconSprite;
            }
            else
            {
                ReligionNameText.GetComponent<TextMeshProUGUI>().text = ReligionSettings.DisplayName;
                CustomNameInput.GetComponent<TMP_InputField>().text = ReligionSettings.DisplayName;

                // The temple field is overwritten only when the religion has a non-empty B_TEMPLE
                // override; otherwise it keeps its current text.
                string buildingName = "";
                ReligionSettings.EntityTypeDisplayNameOverrides.TryGetValue("B_TEMPLE", out buildingName);
                if (!string.IsNullOrEmpty(buildingName))
                {
                    Building1NameInput.GetComponent<TMP_InputField>().text = buildingName;
                }

                Sprite iconSprite = ReligionSettings.LoadSprite();
                ReligionIcon.GetComponent<Image>().sprite = iconSprite;
            }

            if (AnySelected)
            {
                CreateButton.SetActive(true);
            }
            else
            {
                CreateButton.SetActive(false);
            }
        }

        public void OnPickerDropdownChanged()
        {
            int selectedValue = PickerDropdown.GetComponent<TMP_Dropdown>().value;

            if (selectedValue == 0)
            {
                // Prompt state, require a selection to proceed
                ReligionSettings = null;
                AnySelected = false;
                Refresh();
                return;
            }

            // For example, dropdown option 3 becomes key 2, the third default religion added in
            // OpenDialog.
            selectedValue--; // Account for prompt entry

            if (!ReligionDropdownContents.ContainsKey(selectedValue))
            {
                ALogger.LogWarning(string.Format("OnPickerDropdownChanged has unregistered index {0}!", selectedValue));
                return;
            }

            string religionKey = ReligionDropdownContents[selectedValue];

            AReligionInfo r;
            AGame.Instance.GetDefaultReligionInfo(religionKey, out r);

            if (r == null)
            {
                ALogger.LogWarning("OnPickerDropdownChanged has invalid religion " + religionKey);
                return;
            }

            AnySelected = true;
            SetDisplay(r);
        }
        /// <summary>
        /// The create command is sent with the current settings and tile, then CancelOnClose is
        /// cleared before CloseDialog runs, so closing does not also send a cancel.
        /// </summary>
        public void OnCreateButtonPressed()
        {
            if (AnySelected)
            {
                ACommandManager.Instance.CommandCreateReligion(ReligionSettings, TargetRegion, false);
                CancelOnClose = false;
                ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXReligionCreated, 0f);

                CloseDialog();
            }
        }

        public void OnCancelButtonPressed()
        {
            CloseDialog();
        }

        /// <summary>
        /// Every close path goes through here, so the cancel and close buttons both notify the
        /// command manager once, unless a create already happened.
        /// </summary>
        public override bool CloseDialog()
        {
            if (CancelOnClose)
            {
                ACommandManager.Instance.CommandCancelCreateReligion();
                CancelOnClose = false;
            }

            return base.CloseDialog();
        }

        /// <summary>
        /// Assumes ReligionSettings is non-null; both callers call SafeCreateReligionSettings
        /// first. The name is valid only when the display name is non-empty and at least one entity
        /// name override exists.
        /// </summary>
        protected bool HasValidNames()
        {
            if (string.IsNullOrEmpty(ReligionSettings.DisplayName))
            {
                return false;
            }

            if (ReligionSettings.EntityTypeDisplayNameOverrides.Count == 0)
            {
                return false;
            }

            return true;
        }

        public void OnCustomNameEndEdit()
        {
            // The custom religion is created before validation, so even a rejected name leaves
            // ReligionSettings non-null and stops the prompt view from showing.
            SafeCreateReligionSettings();

            string customName = CustomNameInput.GetComponent<TMP_InputField>().text;

            string sanitizedString = AGame.EnforceLength(customName, cMaximumReligionTextLength, true, out bool isValid);

            // When EnforceLength reports the text as invalid, the previous name and selection
            // state stay as they were and nothing is redrawn.
            if (!isValid)
            {
                return;
            }

            ReligionSettings.DisplayName = sanitizedString;

            if (HasValidNames())
            {
                AnySelected = true;
            }

            Refresh();
        }

        public void OnBuildingNameEndEdit()
        {
            SafeCreateReligionSettings();

            string buildingName = Building1NameInput.GetComponent<TMP_InputField>().text;

            // Unlike the religion name, an overlong temple name is cut to the limit rather than
            // rejected.
            if (buildingName.Length > cMaximumReligionTextLength)
            {
                buildingName = buildingName.Substring(0, cMaximumReligionTextLength);
            }

            // An empty field leaves the existing overrides unchanged, so HasValidNames can still
            // pass if an earlier edit set them.
            if (!string.IsNullOrEmpty(buildingName))
            {
                AGame.Instance.SetupReligionNameOverrides(ReligionSettings, buildingName);
            }

            if (HasValidNames())
            {
                AnySelected = true;
            }

            Refresh();
        }

        /// <summary>
        /// Creates the custom religion only once, for the player currently shown; later edits
        /// change the same object.
        /// </summary>
        protected void SafeCreateReligionSettings()
        {
            if (ReligionSettings == null)
            {
                APlayer player = AGame.Instance.GetVisualizedPlayer();
                ReligionSettings = AGame.Instance.CreateNewCustomReligion(player);
            }
        }

        /// <summary>
        /// Tests each index exactly once, stepping by checkDir and wrapping. For example, with 8
        /// icons, start 2 and direction -1 the order is 2, 1, 0, 7, 6, 5, 4, 3. It returns 0 with a
        /// warning when none is available.
        /// </summary>
        protected int FindNextAvailableIconIndex(int startIndex, int checkDir)
        {
            int iconCount = AGame.cReligionIconCount;

            for (int i = 0; i < iconCount; i++)
            {
                int currIdx = startIndex + (i * checkDir);

                // Wrap around until we find an icon that is still available
                if (currIdx < 0)
                {
                    // Since startIndex lies within the icon range and i is less than iconCount,
                    // one addition is enough to make a negative step non-negative.
                    currIdx += iconCount;
                }
                currIdx %= iconCount;

                if (AGame.Instance.IsReligionIconIndexAvailable(currIdx))
                {
                    return currIdx;
                }
            }

            ALogger.LogWarning("Could not find unique religion icon to use!");
            return 0;
        }

        public void OnIconCycleButtonPressed(int cycleDir)
        {
            SafeCreateReligionSettings();

            int iconCount = AGame.cReligionIconCount;

            // The step is applied and wrapped first, then the search moves further in the same
            // direction past unavailable icons. For example, with 8 icons, pressing previous at
            // index 0 gives 7 before the availability search.
            ReligionCycleIconIndex += cycleDir;

            if (ReligionCycleIconIndex < 0)
            {
                ReligionCycleIconIndex += iconCount;
            }
            ReligionCycleIconIndex %= iconCount;

            ReligionCycleIconIndex = FindNextAvailableIconIndex(ReligionCycleIconIndex, cycleDir);

            // Refresh shows this icon through ReligionSettings.LoadSprite, because the settings
            // are non-null from this point on.
            ReligionSettings.IconName = "ReligionIcon-" + ReligionCycleIconIndex.ToString();
            Refresh();
        }
    }
}
