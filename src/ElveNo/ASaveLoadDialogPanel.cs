/*
 * Drives a save/load dialog that lists save games from local storage or Steam Cloud, newest first,
 * and saves, loads or deletes the chosen one. OpenDialog picks the source from where the most
 * recent save lives and starts RefreshSaveGameList, which rebuilds the slot container through
 * ClearSlots and fills it through ShowGames. SlotEntries and SaveGameInfos are appended in step,
 * so a slot index handed back by a row addresses both, and a null info marks a row holding no
 * save. Saving is deferred: SaveToFile records a pending filename and time, and Update then opens
 * a wait overlay, performs the save and closes the dialog once NewlyCreatedSGI is set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using UnityEngine.UI;
using Ceras;
using TMPro;
using UnityEngine.Events;

/*
 * UI state-machine for displaying save-slot entries
 * and performing save/load/delete with an optional secondary state to browse for Steam Cloud save slots
 */

namespace ElveNo
{ 
    public class ASaveLoadDialogPanel : ADialogBase
    {
        /// <summary>
        /// Static, so it is shared by every instance; it gates the extra logging in OpenDialog and
        /// DeleteSaveFile and is passed on to ASaveGameHelper.IsMostRecentSaveLocal.
        /// </summary>
        public static bool ShowDebugInfo = false;

        // we have logic associated with entry panel prefab instances
        public float cSlotSpacing = 5.0f;

        // keep track of all the games and slots
        protected List<GameObject> SlotEntries = new List<GameObject>();
        /// <summary>
        /// Row-for-row partner of SlotEntries at the same index; a null entry is the new-save slot
        /// or a deleted save, and GetNumUsedSlots skips nulls.
        /// </summary>
        protected List<ASaveGameInfo> SaveGameInfos = new List<ASaveGameInfo>();
        protected Dictionary<string, bool> PreviousGameStatus = new Dictionary<string, bool>();
        protected List<UnityAction> NotificationDelegates = new List<UnityAction>();

        // string asset keys
        protected static int cMaxSteamCloudSaveSlots = 20;
        /// <summary>
        /// Slot limits: 20 for Steam Cloud, 2000 for local storage. The save count is checked
        /// against the limit to decide whether to offer a new-save slot and to turn the slot count
        /// red.
        /// </summary>
        protected static int cMaxLocalSaveSlots = 2000;
        /// <summary>
        /// String-table keys; the 0 and 1 in a key's name match the {0} and {1} arguments its
        /// format expects, as UpdateSlotsMessage and UpdateCloudSaveToggle pass them.
        /// </summary>
        protected static string cSaveLoadSlotsMessage_NumUsed_NumTotal                  = "UI-SaveLoad-SlotsMessage-0NumUsed-1NumTotal";
        protected static string cSaveLoadSteamQuota_MBsUsed_MBsTotal                    = "UI-SaveLoad-SteamQuota-0MBsUsed-1MBsTotal";
        protected static string cSaveLoadUseSteamToggle                                 = "UI-SaveLoad-UseSteamToggle";
        protected static string cSaveLoadSlotDeleted                                    = "UI-SaveLoad-Deleted";
        protected static string cSaveLoadNewSaveGame                                    = "UI-SaveLoad-NewSaveGame";
        protected static string cSaveLoadSavingGameMessage                              = "UI-SaveLoad-SavingGameMessage";
        protected static string cSaveLoadCloudSaveFailed                                = "UI-SaveLoad-CloudSaveFailed";
        public GameObject MainPanel;
        public GameObject TitleText;
        public GameObject SlotPrefab;
        public GameObject SteamCloudToggle;
        public GameObject CloudStorageLabel;
        public GameObject SlotsMessageLabel;
        public GameObject ScanningLabel;
        public Button CancelButton;
        /// <summary>
        /// Built at runtime by ClearSlots as a clone of TemplateContent and replaced on every
        /// refresh, so it is hidden from the inspector.
        /// </summary>
        [HideInInspector]
        public GameObject SlotContainerPanel;
        /// <summary>
        /// Row added at the top of the list in saving mode; while it is unassigned, no new-save
        /// slot appears.
        /// </summary>
        public GameObject NewSaveGamePrefab;
        /// <summary>
        /// Never filled itself; each refresh clones it under the same parent and fills the clone.
        /// </summary>
        public GameObject TemplateContent;
        public ScrollRect ScrollList;

        protected bool IsOnline = false;                    // set when we have hosted/joined an online session
        protected bool IsUsingSteamCloud = false;            // false - default to local saves
        protected bool IsInitialized = false;               // false - until we successfully set everything up

        // save-states
        protected ASaveLoadState SaveLoadState = ASaveLoadState.SLS_Saving;

        /// <summary>
        /// A PendingSaveTime of 0 means no save is waiting; any other value is a Time.fixedTime
        /// deadline that Update acts on once it has passed.
        /// </summary>
        protected string PendingSaveFilename = null;
        protected float PendingSaveTime = 0.0f;
        /// <summary>
        /// Wait overlay opened by PopupSaveOverlay; Update uses its presence to tell the overlay
        /// stage apart from the save stage.
        /// </summary>
        protected AMessageDialog PopupDialog = null;

        /// <summary>
        /// Set by a successful SaveToFileInternal; Update's next check sees it non-null, closes the
        /// overlay and the dialog, and resets it.
        /// </summary>
        protected ASaveGameInfo NewlyCreatedSGI = null;

        public override void Start()
        {
            SafeInit();
        }

        /// <summary>
        /// Runs from Start and again on every ShowGames call, so it must be repeatable: the cancel
        /// button's listeners are removed before the single handler is added back, and TitleText is
        /// looked up only while it is unset.
        /// </summary>
        protected void SafeInit()
        {
            ActivateUponOpen = false;
            string titleText;

            // fix-up title text field
            if (TitleText == null)
            {
                Transform target = transform.Find("InternalPanel/TitleText");
                if (target != null)
                {
                    TitleText = target.gameObject;
                }
            }

            // validate the panel layout
            if (ScrollList == null)
            {
                ALogger.LogWarning("Unable to find container for game slots.");
            }
            if (TemplateContent == null)
            {
                ALogger.LogWarning("Unable to find template container.");
            }

            // titleText here holds the cancel button caption, not the dialog title.
            titleText = AStringTable.Instance.GetString("UI-SaveLoad-CancelButton");
            if (CancelButton != null)
            {
                CancelButton.onClick.RemoveAllListeners();
                CancelButton.onClick.AddListener(() => { OnCancelButtonClicked(); });
                AUIHelpers.SetUIText(CancelButton.gameObject, titleText);
            }
            else
            {
                // With no CancelButton assigned, the button is looked up by name under
                // InternalPanel.
                AUIHelpers.SetupButton(transform.Find("InternalPanel").gameObject, "CancelButton", titleText, () => { OnCancelButtonClicked(); } );
            }

            // OnSteamCloudToggleClicked refuses to refresh the list until this is set.
            IsInitialized = true;
        }

        public override void Update()
        {
            base.Update();

            // Two-stage save. The first time the deadline passes, the overlay opens and the
            // deadline moves 0.25 s on so the overlay can draw; the second time, the save runs.
            // With the 0.25 s set in SaveToFile, a save starts at least 0.5 s after the click.
            if ( PendingSaveTime > 0.0f && Time.fixedTime > PendingSaveTime)
            {
                if (PopupDialog == null)
                {
                    // put up the please wait overlay
                    PopupSaveOverlay(PendingSaveFilename);

                    // delay a bit until the popup is up and visible
                    PendingSaveTime = Time.fixedTime + 0.25f;
                }
                else
                {
                    // Cleared before the save so a save that throws is not retried on later
                    // frames; the exception is logged and then rethrown.
                    PendingSaveTime = 0.0f;

                    try
                    {
                        SaveToFileInternal(PendingSaveFilename);
                    }
                    catch (Exception e)
                    {
                        ALogger.LogException(e);
                        throw;
                    }
                    
                    PendingSaveFilename = null;

                }

            }

            // Success path only: a failed save leaves NewlyCreatedSGI null, and SaveToFileInternal
            // has already closed the overlay and shown the panel again.
            if (NewlyCreatedSGI != null)
            {
                CloseSaveOverlay();
                CloseDialog();
                PopupDialog = null;
                NewlyCreatedSGI = null;
            }

        }

        /// <summary>
        /// Chooses the local or cloud listing from where the newest save is and mirrors that choice
        /// on the toggle. It hides the list until the refresh coroutine fills it again, and returns
        /// what the base dialog returned.
        /// </summary>
        public override bool OpenDialog(GameObject target = null, float visualDelay = 0.0f)
        {
            ActivateUponOpen = false;
            bool retVal = base.OpenDialog(target, visualDelay);

            // show local saves until refresh is called
            SetMainPanelVisibility(true);
            bool showLocal = ASaveGameHelper.IsMostRecentSaveLocal(ShowDebugInfo);
            Toggle toggle = GetSteamCloudToggle();
            if (toggle != null)
            {
                toggle.isOn = !showLocal;
                IsUsingSteamCloud = toggle.isOn;

                if (ShowDebugInfo)
                {
                    ALogger.Log(LogType.LT_SUPPRESSED, string.Format("SaveLoadDialog: Most recent save is from Steam.  IsUsingSteamCloud = {0}", IsUsingSteamCloud));
                }
            }
            if (ScrollList != null)
            {
                ScrollList.gameObject.SetActive(false);
            }

            // The GameObject must be active before StartCoroutine, since Unity won't start a
            // coroutine on an inactive object.
            gameObject.SetActive(true);
            
            // make sure latest cloud status is seen
            StartCoroutine(RefreshSaveGameList(showLocal));

            return retVal;
        }

        /// <summary>
        /// Coroutine: hides the list and shows the scanning label, then waits 0.05 s before
        /// clearing, before reloading and before revealing, about 0.15 s in all, so the label gets
        /// frames to appear. A showLocal of true reads default local saves; false reads Steam Cloud
        /// single-player saves.
        /// </summary>
        protected IEnumerator RefreshSaveGameList(bool showLocal)
        {
            WaitForSeconds delay = new WaitForSeconds(0.05f);

            // put this ui in a clean state
            if (ScanningLabel != null)
            {
                ScanningLabel.SetActive(true);
            }

            if (ScrollList.gameObject.activeSelf)
            {
                ScrollList.gameObject.SetActive(false);
            }

            if (SlotsMessageLabel != null)
            {
                SlotsMessageLabel.SetActive(false);
            }

            yield return delay;
            // ClearSlots must run before ShowGames, since it empties both bookkeeping lists and
            // creates the SlotContainerPanel that ShowGames fills.
            ClearSlots();
            yield return delay;

            if (showLocal)
            {
                ShowLocalSaves(ASaveDirectoryType.SDT_Default);
            }
            else
            {
                ShowSteamCloudSaves();
            }

            yield return delay;

            if (ScanningLabel != null)
            {
                ScanningLabel.SetActive(false);
            }

            ScrollList.gameObject.SetActive(true);

        }

        public void ShowLocalSaves(ASaveDirectoryType saveType)
        {
            // saveType is passed by ref so the helper can change it; the value isn't read again
            // here.
            var listLoader = ASaveGameHelper.LoadSaveGameInfoList(ref saveType);
            ShowGames(listLoader);

        }

        public void ShowSteamCloudSaves()
        {
            ASaveDirectoryType saveType = ASaveDirectoryType.SDT_SteamCloudSingleplayer;
            var listLoader = ASaveGameHelper.LoadSaveGameInfoList(ref saveType);
            ShowGames(listLoader);
        }

        /// <summary>
        /// Swaps the slot container for a fresh clone of TemplateContent instead of destroying rows
        /// one by one, and points the ScrollRect at the new clone.
        /// </summary>
        protected void ClearSlots()
        {
            SlotEntries.Clear();
            SaveGameInfos.Clear();

            if (SlotContainerPanel != null)
            {
                // Destroy only takes effect at the end of the frame, so the old container is
                // deactivated first to hide it at once.
                SlotContainerPanel.SetActive(false);
                Destroy(SlotContainerPanel);
                SlotContainerPanel = null;
            }

            SlotContainerPanel = GameObject.Instantiate(TemplateContent, TemplateContent.transform.parent) as GameObject;
            // The clone is placed first among the children of the template's parent.
            SlotContainerPanel.transform.SetSiblingIndex(0);

            ScrollList.content = SlotContainerPanel.GetComponent<RectTransform>();
        }
        
        /// <summary>
        /// Precondition: ClearSlots has already run, so both lists are empty and SlotContainerPanel
        /// exists; rows are appended to whatever is already there.
        /// </summary>
        public void ShowGames(List<ASaveGameInfo> gameInfoList)
        {
            // validate
            SafeInit();

            // sort most-recent on top
            gameInfoList.Sort(delegate (ASaveGameInfo a, ASaveGameInfo b)
            {
                // Sorts by Timestamp, newest first: saves at 10, 30 and 20 end up ordered 30, 20,
                // 10, so the newest sits right below the new-save slot.
                if (a.Timestamp < b.Timestamp) return 1;
                else if (a.Timestamp > b.Timestamp) return -1;
                else return 0;
            });

            PreviousGameStatus.Clear();

            // Add entries for the saved games
            if (SaveLoadState == ASaveLoadState.SLS_Saving)
            {
                // Added first, so in saving mode the new-save slot is index 0 and save rows start
                // at 1; loading mode has no such offset.
                AddNewSlotButton(gameInfoList.Count); // always include an extra slot
            }

            foreach (var sgi in gameInfoList)
            {
                AddSlotButton(sgi);
            }

            UpdateCloudSaveToggle();
            UpdateSlotsMessage();

            // activate the new set of slots
            SlotContainerPanel.SetActive(true);
        }

        /// <summary>
        /// Returns null after a warning when SteamCloudToggle is unassigned; callers skip their
        /// toggle work on null.
        /// </summary>
        public Toggle GetSteamCloudToggle()
        {
            if (SteamCloudToggle == null)
            {
                ALogger.LogWarning("SaveLoadDialog: Missing SteamCloudToggle");
                return null;
            }
            return SteamCloudToggle.GetComponent<Toggle>();
        }

        public void SetMainPanelVisibility(bool isVisible)
        {
            if (MainPanel != null)
            {
                MainPanel.SetActive(isVisible);
            }
        }

        /// <summary>
        /// Switches between saving and loading mode and retitles the dialog; it doesn't rebuild the
        /// list, so the new-save slot only follows the mode on the next refresh.
        /// </summary>
        public void SetSaveLoadState(ASaveLoadState saveLoadState)
        {
            SaveLoadState = saveLoadState;

            if (SaveLoadState == ASaveLoadState.SLS_Saving)
            {
                SetTitle(AStringTable.Instance.GetString("UI-GameMenu-SaveButton"));
            }
            else
            {
                SetTitle(AStringTable.Instance.GetString("UI-MainMenu-LoadGameMenu"));
            }
        }

        public void SetTitle(string titleText)
        {
            if (TitleText != null)
            {
                AUIHelpers.SetUIText(TitleText, titleText);
            }
        }

        /// <summary>
        /// slotIndex is the row's position in SlotEntries, taken before the add, and stays 0 if
        /// instantiation yields nothing; the returned panel is null when the prefab lacks
        /// ASaveGameEntryPanel.
        /// </summary>
        protected ASaveGameEntryPanel CreateSlotEntry(out int slotIndex)
        {
            slotIndex = 0;
            ASaveGameEntryPanel entry = null;

            GameObject go = GameObject.Instantiate(SlotPrefab, SlotContainerPanel.transform) as GameObject;
            if (go != null)
            {
                slotIndex = SlotEntries.Count;
                SlotEntries.Add(go); // bookkeeping
                entry = go.GetComponent<ASaveGameEntryPanel>();
            }
            return entry;
        }

        /// <summary>
        /// Sizes the content to fit every row: a prefab height of 60 with spacing 5 and 4 rows
        /// gives (60 + 5) * 4 = 260, and the width delta stays 0.
        /// </summary>
        protected void FixupSlotScrollView()
        {
            RectTransform rect = SlotPrefab.GetComponent<RectTransform>();
            float newHeight = (rect.rect.height + cSlotSpacing) * SlotEntries.Count;
            SlotContainerPanel.GetComponent<RectTransform>().sizeDelta = new Vector2(0f, newHeight);
        }

        // create the button for creating new save games
        // it can't be accessed by savegameinfo index, since there's no saveinfo for it
        protected void AddNewSlotButton(int numUsedSlots)
        {
            // For example, 20 Steam Cloud saves leave no new-save slot, while 19 still get one.
            int maxSlots = (IsUsingSteamCloud) ? cMaxSteamCloudSaveSlots : cMaxLocalSaveSlots;
            if (numUsedSlots < maxSlots && NewSaveGamePrefab != null)
            {
                // Captured before the add, so the listener's closure keeps this row's own index.
                int slotIndex = SlotEntries.Count;
                string caption = AStringTable.Instance.GetString(cSaveLoadNewSaveGame);
                GameObject go = GameObject.Instantiate(NewSaveGamePrefab, SlotContainerPanel.transform) as GameObject;
                var bo = go.GetComponent<Button>();
                if (bo != null)
                {
                    bo.onClick.AddListener(() => { OnNewSaveClicked(slotIndex); });
                }
                var de = go.GetComponent<ASimpleDisplayElement>();
                if (de != null)
                {
                    de.SetText(caption);
                }

                SlotEntries.Add(go); // bookkeeping
                // The null info keeps SaveGameInfos aligned with SlotEntries and marks the row as
                // holding no save. OnSlotClicked treats such a row as a new save, and
                // GetNumUsedSlots doesn't count it.
                SaveGameInfos.Add( (ASaveGameInfo) null); // bookkeeping
            }

        }

        /// <summary>
        /// The info is recorded only when the row has an ASaveGameEntryPanel, which is given this
        /// dialog, the info and the row's index.
        /// </summary>
        protected void AddSlotButton(ASaveGameInfo saveInfo)
        {
            int slotIndex = 0;
            ASaveGameEntryPanel entry = CreateSlotEntry(out slotIndex);
            if (entry != null)
            {
                entry.Initialize(this, saveInfo, slotIndex);
                SaveGameInfos.Add(saveInfo);
            }
        }

        // without anything to tell us otherwise, we auto-generate our own filename for the new save
        protected void SaveToFile(string filename)
        {
            // An empty name means a new save: the helper picks a fresh filename for the current
            // storage, given its slot limit. A non-empty name overwrites that save.
            if ( string.IsNullOrEmpty(filename) )
            {
                ASaveDirectoryType saveType = (IsUsingSteamCloud) ? ASaveDirectoryType.SDT_SteamCloudSingleplayer : ASaveDirectoryType.SDT_Default;
                int maxSlots = (IsUsingSteamCloud) ? cMaxSteamCloudSaveSlots : cMaxLocalSaveSlots;
                filename = ASaveGameHelper.GetNewSaveGameFilename(saveType, maxSlots);
            }
            // The slot list stays hidden while the save is pending; SaveToFileInternal shows it
            // again on failure.
            SetMainPanelVisibility(false);

            // perform the actual save after a short delay, once the saving overlay is up
            PendingSaveFilename = filename;
            PendingSaveTime = Time.fixedTime + 0.25f;
        }

        /// <summary>
        /// Runs from Update once the overlay is up. On success NewlyCreatedSGI holds the new save's
        /// info; on failure it is null and errorText holds the message to show.
        /// </summary>
        protected void SaveToFileInternal(string filename)
        { 
            string errorText;
            if (!IsUsingSteamCloud)
            {
                NewlyCreatedSGI = AApplicationState.Instance.SaveGame(filename, true, out errorText, false, false);
            }
            else
            {
                MemoryStream customState;
                MemoryStream worldState;
                string debugCustomState;

                // For cloud saves, the state is serialized to memory and written as two remote
                // files. The filename holds the world state, and the debugCustomState output
                // names the custom-state (save info) file.
                NewlyCreatedSGI = AApplicationState.Instance.SaveGameToMemory(filename, true, out customState, out worldState, out debugCustomState);
                // Set up front as the message for any cloud failure; it is shown only if
                // NewlyCreatedSGI ends up null.
                errorText = AStringTable.Instance.GetString(cSaveLoadCloudSaveFailed);
                // The save info is written only once the world state is stored, so a slot is
                // never listed without its game.
                if (!ASteamManager.Instance.SaveCloudFile(filename, worldState.ToArray() )
                    || !ASteamManager.Instance.SaveCloudFile(debugCustomState, customState.ToArray() ))
                {
                    NewlyCreatedSGI = null;
                }
            }

            // A save that failed closes the overlay, gives the slots back and says why.
            if (NewlyCreatedSGI == null)
            {
                CloseSaveOverlay();
                SetMainPanelVisibility(true);
                AUIHelpers.OpenMessageDialog(errorText);
            }
        }

        protected void PopupSaveOverlay(string filename)
        {
            string PleaseWait = AStringTable.Instance.GetString(cSaveLoadSavingGameMessage);
            // Keeping the returned dialog lets Update move on to the save stage and lets
            // CloseSaveOverlay close it.
            PopupDialog = AUIHelpers.OpenInfoDialog(PleaseWait);
        }

        /// <summary>
        /// Does nothing when no overlay is open; otherwise closes it and drops the reference, so
        /// any later pending save makes Update open a new overlay.
        /// </summary>
        protected void CloseSaveOverlay()
        {
            if (PopupDialog != null)
            {
                AMessageDialog md = PopupDialog.GetComponent<AMessageDialog>();
                if (md != null)
                {
                    md.CloseDialog();
                }
                PopupDialog = null;
            }
        }

        // return whether all resulting files were deleted
        protected bool DeleteSaveFile(string filename)
        {
            if (ShowDebugInfo == true)
            {
                ALogger.Log("Deleting save game file: " + filename);
            }

            bool result = false;
            // Remote deletion needs both the cloud toggle on and Steam reporting cloud storage as
            // fully enabled; every other case goes to the local helper.
            if (IsUsingSteamCloud && (ASteamManager.GetSteamFeatureState(ASteamFeature.ASF_CloudStorage) == ASteamFeatureState.SFS_FullyEnabled))
            {
                result = ASteamManager.Instance.DeleteRemoteFile(filename);
                // Both remote deletions are always attempted, and the result is true only if the
                // game file and its save-info file (the name plus cSaveInfoExtension) were both
                // deleted.
                result &= ASteamManager.Instance.DeleteRemoteFile(filename + ASaveGameHelper.cSaveInfoExtension);
            }
            else
            {
                result = ASaveGameHelper.DeleteLocalSaveFiles(filename);
            }

            return result;
        }

        /// <summary>
        /// Out-of-range indexes are ignored; for an index in range, the row is initialized again
        /// and the info replaced at the same position.
        /// </summary>
        protected void UpdateSlot(int slotIndex, ASaveGameInfo saveInfo)
        {
            if (slotIndex >= 0 && slotIndex < SlotEntries.Count)
            {
                GameObject go = SlotEntries[slotIndex];
                if (go != null)
                {
                    go.GetComponent<ASaveGameEntryPanel>().Initialize(this, saveInfo, slotIndex);
                }
                SaveGameInfos[slotIndex] = saveInfo;
            }
        }

        protected void SaveToSlot(int slotIndex)
        {
            // Reuses the existing save's filename, so SaveToFile overwrites that save instead of
            // generating a new name.
            string filename = SaveGameInfos[slotIndex].GetFilename();
            SaveToFile(filename);
        }

        protected void DeleteSaveSlot(int slotIndex)
        {
            // When the delete fails, nothing changes and the row stays listed.
            bool result = DeleteSaveFile( SaveGameInfos[slotIndex].GetFilename() );

            if (result == true)
            {
                GameObject go = SlotEntries[slotIndex];
                if (go != null)
                {
                    Destroy(go);
                }
                // The info is set to null instead of removed, so other rows' indexes stay valid
                // until the refresh rebuilds the list.
                SaveGameInfos[slotIndex] = null;

                // re-generate the list to fix-up paths
                StartCoroutine(RefreshSaveGameList(!IsUsingSteamCloud));
            }
        }

        public override bool CloseDialog()
        {
            return base.CloseDialog();
        }

        public void SetOnlineHost(bool v)
        {
            IsOnline = v;
        }

        /// <summary>
        /// Refreshes the cloud label and toggle from Steam's cloud-storage state; only a fully
        /// enabled state shows the usage line and lets the user flip the toggle.
        /// </summary>
        protected void UpdateCloudSaveToggle()
        {
            bool enableToggle = false;
            ASteamFeatureState steamState = ASteamManager.GetSteamFeatureState(ASteamFeature.ASF_CloudStorage);
            string cloudMessage = ASteamManager.GetSteamFeatureMessage(ASteamFeature.ASF_CloudStorage, steamState);
            if (steamState == ASteamFeatureState.SFS_FullyEnabled)
            {
                ulong conversionFactor = 1024 * 1024; // saving space giving Steam a factor of 1024 to work with :) 
                // Integer division truncates: 1,073,741,824 total bytes show as 1024 MB, and
                // 5,500,000 used bytes as 5 MB.
                ulong totalQuota_MBs = ASteamManager.Instance.GetCloudTotalStorageBytes() / conversionFactor;
                ulong usedStorage_MBs = ASteamManager.Instance.GetCloudUsedStorageBytes() / conversionFactor;

                cloudMessage = string.Format( AStringTable.Instance.GetString(cSaveLoadSteamQuota_MBsUsed_MBsTotal), usedStorage_MBs, totalQuota_MBs);
                enableToggle = true;
            }

            if (CloudStorageLabel != null)
            {
                TextMeshProUGUI text = CloudStorageLabel.GetComponent<TextMeshProUGUI>();
                if (text != null)
                {
                    text.text = cloudMessage;
                    // Grey means the cloud listing is not the one being shown.
                    text.color = (IsUsingSteamCloud) ? Color.white : Color.grey;
                }
            }

            Toggle cloudToggle = GetSteamCloudToggle();
            if (cloudToggle != null)
            {
                // non-interactable if cloud storage is not fully enabled
                cloudToggle.enabled = true;
                // Sets the value without notify, so onValueChanged and any handler bound to it
                // don't fire.
                cloudToggle.SetIsOnWithoutNotify(IsUsingSteamCloud);
                cloudToggle.interactable = enableToggle;
            }
        }

        /// <summary>
        /// Counts real saves only; the new-save slot and deleted rows hold null.
        /// </summary>
        protected int GetNumUsedSlots()
        {
            int count = 0;
            foreach (var sgi in SaveGameInfos )
            {
                if (sgi != null)
                {
                    count++;
                }
            }
            return count;
        }

        protected void UpdateSlotsMessage()
        {
            if (SlotsMessageLabel != null)
            {
                string slotsMessage = "";

                int maxSlots = (IsUsingSteamCloud) ? cMaxSteamCloudSaveSlots : cMaxLocalSaveSlots;
                int numUsed = GetNumUsedSlots();

                string slotsFormat = AStringTable.Instance.GetString(cSaveLoadSlotsMessage_NumUsed_NumTotal);
                // A looked-up format containing BAD is replaced by the built-in format.
                if (slotsFormat.Contains("BAD"))
                {
                    slotsFormat = "Slots: {0} / {1}";
                }

                // Only the cloud listing shows the count; for local saves the label is hidden and
                // its text left empty.
                if (IsUsingSteamCloud)
                {
                    SlotsMessageLabel.SetActive(true);
                    slotsMessage = string.Format(slotsFormat, numUsed, maxSlots);
                }
                else
                {
                    SlotsMessageLabel.SetActive(false);
                }

                // turn text red if no more slots
                Color textColor = Color.white;
                // Turns red only at exactly the limit, for example 20 of 20 cloud slots.
                if (numUsed == maxSlots)
                {
                    textColor = Color.red;
                }

                TextMeshProUGUI text = SlotsMessageLabel.GetComponent<TextMeshProUGUI>();
                // The bool cast uses Unity's object check, which is also false for a destroyed
                // component.
                if ((bool)text)
                {
                    text.text = slotsMessage;
                    text.color = textColor;
                }

            }
        }

        //
        // UI Event Handlers
        //
        public void OnNewSaveClicked(int slotIndex)
        {
            // Acts only in saving mode. SaveToFile(null) picks a fresh filename, and the list
            // refresh starts at once while the save itself runs later from Update.
            if (SaveLoadState == ASaveLoadState.SLS_Saving)
            {
                SaveToFile(null);

                // re-generate the list to fix-up paths
                StartCoroutine(RefreshSaveGameList(!IsUsingSteamCloud));
            }
        }

        public void OnSlotClicked(int slotIndex)
        {
            // In saving mode, a row with no save starts a new save, and a filled row asks before
            // overwriting, quoting the save's timestamp.
            if (SaveLoadState == ASaveLoadState.SLS_Saving)
            {
                if (SaveGameInfos[slotIndex] == null)
                {
                    SaveToFile(null);

                    // re-generate the list to fix-up paths
                    StartCoroutine(RefreshSaveGameList(!IsUsingSteamCloud));
                    return;
                }

                string query = string.Format( AStringTable.Instance.GetString("UI-SaveLoad-ConfirmSaveOverwriteFormat"), SaveGameInfos[slotIndex].Timestamp.ToString());
                // Declining passes no callback, so nothing happens.
                AUIHelpers.DialogYorN(query, () => { SaveToSlot(slotIndex); }, null);
            }
            else if (SaveLoadState == ASaveLoadState.SLS_Loading)
            {
                if (SaveGameInfos[slotIndex] == null)
                {
                    // don't even try loading empty slots
                    return;
                }

                // The dialog closes before the version check, so a load that fails the check still
                // leaves it closed.
                CloseDialog();

                ASaveGameInfo sgi = SaveGameInfos[slotIndex];

                // check version first
                if (AGame.ValidateGameLoadVersion(sgi, true))
                {
                    AApplicationState.Instance.UpdateLoadScreen("UI-MainMenu-LoadGameText", "UI-MainMenu-LoadGameTextSmall", 0.0f, sgi);

                    ASaveDirectoryType saveType = ASaveDirectoryType.SDT_Default;
                    MemoryStream worldStateStream = null;
                    // Cloud saves are read into memory here and handed to LoadGame; local loads
                    // pass a null stream with the default directory type.
                    if (IsUsingSteamCloud && (ASteamManager.GetSteamFeatureState(ASteamFeature.ASF_CloudStorage) == ASteamFeatureState.SFS_FullyEnabled))
                    {
                        worldStateStream = ASteamManager.Instance.LoadRemoteFile( sgi.GetFilename() );
                        saveType = ASaveDirectoryType.SDT_SteamCloudSingleplayer;
                    }

                    AApplicationState.Instance.LoadGame(sgi.GetFilename(), saveType, worldStateStream);
                }
            }
        }

        public void OnDeleteClicked(int slotIndex)
        {
            // The prompt quotes the save's timestamp, and only confirming runs DeleteSaveSlot.
            string query = string.Format(AStringTable.Instance.GetString("UI-SaveLoad-ConfirmDeleteFormat"), SaveGameInfos[slotIndex].Timestamp.ToString()); 
            AUIHelpers.DialogYorN( query, () => { DeleteSaveSlot(slotIndex); }, null);
        }

        public void OnCancelButtonClicked()
        {
            if (AMainMenuPanel.Instance != null)
            {
                AMainMenuPanel.Instance.FlagForLoadContinueButtonUpdate();
            }

            CloseDialog();
        }

        public void OnSteamCloudToggleClicked()
        {
            // StartCoroutine can't run on an inactive object, so clicks that arrive while the
            // dialog is hidden are ignored.
            if (!gameObject.activeSelf)
            {
                return;
            }

            // if we get this call before initialization, the list will be uninitialized, crashing the game
            if (!IsInitialized)
            {
                return;
            }

            Toggle toggle = GetSteamCloudToggle();
            if (toggle != null)
            {
                // The refresh reads cloud saves when the toggle is on and local saves when it is
                // off.
                IsUsingSteamCloud = toggle.isOn;

                // update game list
                if (IsUsingSteamCloud)
                {
                    StartCoroutine(RefreshSaveGameList(false));
                }
                else
                {
                    StartCoroutine(RefreshSaveGameList(true));
                }
            }
        }

    } // ASaveLoadDialog
}
