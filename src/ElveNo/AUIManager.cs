/*
 * Acts as the game screen's singleton UI coordinator: it holds references to the HUD panels and
 * dialogs, turns game events such as phase changes, selection, city selection, combat, unit moves
 * and music changes into panel updates, and performs per-frame upkeep. Refresh requests are
 * deferred. RefreshAllPanels and RefreshUndo only set flags, and Update consumes them once per
 * frame, so many requests in one frame cause a single rebuild. OpenDialogs is shared state kept by
 * DialogOpened and DialogClosed. It blocks priority-alert popups while any dialog is open, and
 * escape handling closes its most recently added entry. Static helpers supply the canvas scale
 * factor and the build-version and watermark text, and Start calls CreateInstance first so that
 * Instance points at this object before the panels are set up.
 */
using System.Text;
using System.IO;
using System;
using System.Collections; // needed for Coroutine
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;
using ElveNo;

namespace ElveNo
{
	/// <summary>
	/// UpdatePhase is this class's IPhaseUpdater entry point. It decides the next-turn button, the
	/// AI-turn banner and human turn-start behaviour for the phase it is given, and finishes by
	/// requesting a deferred full refresh.
	/// </summary>
	public class AUIManager : MonoBehaviour, IPhaseUpdater
	{
		[HideInInspector]
		public bool IsEditorMode = false;

		// ----------------------
		// Needed Object Referenc
		// ----------------------
		public GameObject FPSText;

		/// <summary>
		/// At most one context menu is tracked at a time. OpenMenu closes the previous one before
		/// it creates another, and CloseActiveMenu clears this reference after closing.
		/// </summary>
		protected GameObject ActiveMenu = null;
		/// <summary>
		/// This is the caller's handler for the open menu. OnMenuSelectionMade forwards each
		/// selection to it, and a true result closes the menu.
		/// </summary>
		protected MenuSelectionDelegate ActiveMenuDelegate = null;

		/// <summary>
		/// OnEntityMenuSelection compares this location with the selected entity's location before
		/// it lets a card that uses action points be played.
		/// </summary>
		protected ALocation ClickEntityLocation;

		[Header("Dialogs")]
		public GameObject MessageDialog;
		public GameObject HelpAlertDialog;
		public GameObject GameMenu;
        public GameObject SaveLoadDialog;
        public GameObject OptionsDialog;
		public GameObject GameOverWinDialog;
		public GameObject GameOverLoseDialog;
		public GameObject HotseatSaveConfirmationDialog;


		[Header("World")]
        public GameObject WorldTextMeshPrefab;
        public GameObject WorldOverlayPrefab;

        public GameObject HoverHaloPrefab;
        protected GameObject ScaledHoverObj;
        protected Vector3 OldHoverScale;
        public float HaloRadius = 2f;
        protected List<GameObject> HoverHaloObjects = new List<GameObject>();

        public GameObject PopupTextPrefab;


        [Header("New Game UI")]
        public GameObject CommandColumnHeader;
        public GameObject CommandColumn;
        public GameObject ResourcePanel2;

        public GameObject MiscButtonPanel;
        public GameObject RegionInfoPanel2;

        public GameObject ArmyPanel;
        public GameObject MinimapPanel;
        public GameObject UndoButton;
        public GameObject NextTurnButton;
        public GameObject SelectedInfoPanel;
        public GameObject BuilderButtonPanel;

        public GameObject OutlinerPanel;
        public GameObject AlertPanel;
        public GameObject CityPanel;
        public GameObject CombatViewer;
        public GameObject GameLog;

        public GameObject DomainDialogPanel;
        public GameObject NationalSpiritSelectDialog;
        public GameObject VassalPanel;


        public GameObject ChaosEventDialog;
        public GameObject InnovationEventDialog;
        public GameObject ExplorationEventDialog;
        [Header("Card Dialogs")]
        protected List<GameObject> MultiCardPlayDialogs = new List<GameObject>();

        /// <summary>
        /// SetMultiCardDialogData fills these two fields and OnDrawAddCardMultiSelected reads them.
        /// They must be set before that callback runs, because it dereferences both without
        /// checking.
        /// </summary>
        protected MultiCardDialogResult MultiCardDialogCallback = null;
        protected ACardEffect CachedMultiCardEffectData = null;
        protected GameObject CachedMultiCardEffectExecutor = null;
        public GameObject PseudoCardPlayDialog;

        public GameObject DebugDeckPanel;

        public GameObject SpecialPowerPanel;
        public GameObject TownSpecPanel;

        [Header("Other Game UI")]
        public GameObject TurnCountPanel;
        public GameObject ChatPanel;
        public GameObject MultiplayerStatusText;
        public GameObject PostVictoryDialogButton;

        public GameObject SelectedLocIndicator;
        public GameObject ResourceIconFlyoffPrefab;
        public GameObject CardFlyoffPrefab;

        public GameObject GoodsIconPanel;

        public GameObject WorldOverlayPanel;


        /// <summary>
        /// Update closes the turn-start reminder in two timed stages, using the two intervals
        /// below.
        /// </summary>
        public GameObject TurnStartReminder;
        public GameObject TurnStartReminderText;
        /// <summary>
        /// This is the number of seconds the reminder stays fully shown before its animator's
        /// "bShow" flag is cleared to start the close animation.
        /// </summary>
        public float TurnStartReminderInterval1;
        /// <summary>
        /// This is the number of seconds from the start of the close animation until the reminder
        /// object is deactivated.
        /// </summary>
        public float TurnStartReminderInterval2;

        public GameObject TargetingModePanel;
        public GameObject TargetingModeText;



        public GameObject AITurnTextPanel;
        public GameObject AITurnTextFlag;
        public GameObject AITurnTextLabel;
        public GameObject AITurnTextColorStrip;

        [Header("Game Dialogs / UI")]

        public GameObject TownBuildingPanel;
        public GameObject TimelinePanel;
        public GameObject TechViewDialog;
        public GameObject RecipeSelectPanel;
        public GameObject InventoryCollectionPanel;
        public GameObject PriorityAlertPanel;
        public GameObject AgeResearchCompleteDialog;
        public GameObject LeadingAgeDialog;
        public GameObject DiplomacyOverviewDialog;
        public GameObject PlayerMessageDialog;
        public GameObject PlayerDiplomacyDialog;

        public GameObject ReligionCreateDialog;
        public GameObject ReligionOverviewDialog;
        public GameObject InfopediaDialog;
        public GameObject BuildHelperDialog;
        public GameObject SocialFabricDialog;
        public GameObject FactionViewDialog;
        public GameObject MegaprojectViewDialog;
        public GameObject CityLinkPickerDialog;
        


        public GameObject ResearchDialog;

        public GameObject ViewHelpDialog;

        [Header("Game Notifications")]
        public GameObject EventTrackerPanel;
        public GameObject EventTrackerPrefab;
        /// <summary>
        /// List order is stacking order. LayoutEventTrackerButtons places entry i at 50 units times
        /// i below the first, and it shows only the first ten entries.
        /// </summary>
        protected List<GameObject> EventTrackerButtons = new List<GameObject>();
        public GameObject NotificationText;
        /// <summary>
        /// A value of 0 means no notification is animating. Any other value is the Time.fixedTime
        /// at which the notification text began to grow.
        /// </summary>
        protected float NotificationTextStartTime = 0f;
        public float NotificationDuration = 0f;
        /// <summary>
        /// The x component is the starting font size and y is the size reached when
        /// NotificationDuration has elapsed. Update interpolates linearly between them.
        /// </summary>
        public Vector2 NotificationtFontSizeBounds;

        public Sprite ReligionNoneSprite;

        /// <summary>
        /// This list and NeedsColorsByLevel are parallel, one entry per level, and they must have
        /// equal counts or GetNeedsIconFromLevel returns nothing.
        /// </summary>
        public List<Sprite> NeedsIconsByLevel = new List<Sprite>();
        public List<Color> NeedsColorsByLevel = new List<Color>();

        public GameObject ObservedBattleFXPrefab;
        /// <summary>
        /// OnTurnBegin destroys these effect objects at the start of every human turn.
        /// </summary>
        protected List<GameObject> ObservedBattleFX = new List<GameObject>();


        [Header("Misc Game / Old ?")]
        public GameObject EventPanel;
        public GameObject HotseatBlockerPanel;
        public GameObject HotseatInternalPanel;
        public GameObject HotseatBlockerNextButton;
        public GameObject HotseatBlockerText;

        [Header("Misc")]
		public Sprite MissingIcon;

        // ------
        // Editor
        // ------
        public GameObject DebugMap;			// Deprecate

		public GameObject UICanvas;
		public GameObject EditorPanel;

        public GameObject DebugInfoText;
        public GameObject AIStatusText;
        public GameObject LoggerOutputPanel;
        public GameObject Watermark;

        public GameObject MusicInfoPanel;
        public GameObject MusicInfoTrackName;
        public GameObject MusicInfoExtra;


        // --------------
        // Runtime Status
        // --------------

        private List<AGameAlert> TempPriorityAlertSearchList = new List<AGameAlert>();

        /// <summary>
        /// Entries are kept in the order in which dialogs opened. CloseOpenDialogs treats the last
        /// valid entry as the topmost dialog, and Update shows priority alerts only while the list
        /// is empty.
        /// </summary>
        [HideInInspector]
        public List<GameObject> OpenDialogs = new List<GameObject>();

        /// <summary>
        /// SetImprovementPickerPanelAlert records the game turn here whenever it raises the builder
        /// picker alert.
        /// </summary>
        public int LastImprovementPointWarningTurn;

        /// <summary>
        /// Only the normal and air unit layers are accepted. SetPrimaryUnitLayer demotes the old
        /// primary layer to secondary, and SwapPrimaryUnitLayer exchanges the two.
        /// </summary>
        public int PrimaryUnitLayer = AGame.cUnitLayerNormal;
        public int SecondaryUnitLayer = AGame.cUnitLayerAir;

        /// <summary>
        /// A value of -1 turns suppression off. A value of 0 or more hides tech and leading-age
        /// popups while the latest chosen age number is less than or equal to it.
        /// </summary>
        public int DebugSuppressTechNotifications = -1;

        protected bool ShowFPS = false;
        protected float FPSAccumulator = 0f;
        /// <summary>
        /// This is the averaging window in seconds. DoFPSCounter recomputes the average text once
        /// this much Time.fixedTime has passed since LastFPSTime.
        /// </summary>
        protected float FPSInterval = 1f;
        protected float LastFPSTime = 0f;
        protected int LastFPSFrameCount = 0;
        protected string AvgFPSText;

        /// <summary>
        /// This counter makes popup IDs unique within the session. CreatePopupText produces
        /// "Popup-0", "Popup-1" and so on, and the counter never goes back down.
        /// </summary>
        protected int NextFreePopupID = 0;

        protected List<GameObject> ActivePopups = new List<GameObject>();

        private List<GameObject> DebugWorldTextMeshes = new List<GameObject>();
        private List<GameObject> WorldOverlaySprites = new List<GameObject>();
		private HashSet<DebugTextEntry> DebugTextEntries = new HashSet<DebugTextEntry>();
        /// <summary>
        /// This maps a message code to the time last stored by SetMsgThrottleTime. CheckMsgThrottle
        /// compares that time against Time.fixedTime.
        /// </summary>
        protected Dictionary<string, float> MsgThrottleData = new Dictionary<string, float>();

        /// <summary>
        /// These three flags are set by the public refresh requests and cleared by Update just
        /// before it runs the matching internal refresh.
        /// </summary>
        protected bool bNeedsFullUIRefresh = false;
        protected bool bNeedsSelectionUIRefresh = false;
        protected bool bNeedsUndoRefresh = false;

        /// <summary>
        /// ShowHelpTopic remembers the help topic and its infopedia link here, so that
        /// HelpTopicMessageDialogDelegate knows which topic the pressed button refers to.
        /// </summary>
        private string LastHelpTopic = "";
        private string LastHelpTopicInfopediaLink = "";

        /// <summary>
        /// A value of 0 means the stage is not scheduled. Any other value is the Time.fixedTime at
        /// which Update runs that stage of the reminder close.
        /// </summary>
        protected float TurnStartReminderStartCloseTime = 0f;
        protected float TurnStartReminderFinishCloseTime = 0f;

        /// <summary>
        /// OnCitySelected(null) uses these two flags together to skip re-enabling camera scrolling
        /// once after a city or vassal close button has done it.
        /// </summary>
        public bool AvoidDuplicateCameraAllow;
        public bool CityVassalCloseButtonPressed;

        /// <summary>
        /// A value of 0 means no countdown redraw is pending. Any other value is the Time.fixedTime
        /// at which Update calls RefreshMultiplayerStatus again.
        /// </summary>
        protected float MultiplayerStatusTimeRefreshNeeded;

        /// <summary>
        /// OnMusicTrackChanged keeps these sequences so that it can kill running fades before it
        /// starts new ones. Each sequence clears its own field when it completes.
        /// </summary>
        protected Sequence TrackNameTweenSequence;
        protected Sequence TrackInfoTweenSequence;

        /// <summary>
        /// Fields registered through RegisterInputField. AllowHotkeys blocks hotkeys while any of
        /// them is active and focused.
        /// </summary>
        private List<InputField> InputFields = new List<InputField>();

        public static float cCardFlyoffVisualDelay = .25f;

        // -------------
        // Static Consts
        // -------------

        public static float cDefaultLogRepeat = 60.0f;

        /// <summary>
        /// This is the first comma-separated token of a menu payload that OnEntityMenuSelection
        /// handles as a card play, for example "PLAYCARD,cardId,entityId".
        /// </summary>
        public static string cMenuPlayCard = "PLAYCARD";

		/// <summary>
		/// These are card ID prefixes, matched case-insensitively by ShowCardDialog to route a card
		/// to the chaos or innovation dialog instead of the exploration dialog.
		/// </summary>
		public static string cChaosCardNomenclature = "CHAOS";
		public static string cInnovationCardNomenclature = "INNOVATION";
		
		// --------------------------
		// Static Singleton Instances
		// --------------------------
		public static AUIManager Instance { get; set; }

		/// <summary>
		/// Index 5 is Unity's built-in UI layer.
		/// </summary>
		public static int cUILayer = 5; 

        public static float UIAnimationScalar = 1.0f;
        /// <summary>
        /// This caches the trimmed contents of buildversion.txt. It stays empty until the file is
        /// read successfully, so the getters try again on each call while it is missing.
        /// </summary>
        public static string BuildVersion = "";
        /// <summary>
        /// This caches the watermark string. Clearing it to empty makes the next GetWatermarkText
        /// call rebuild it.
        /// </summary>
        public static string WatermarkText;

        /// <summary>
        /// This is a string table key whose format text receives the build version as {0}.
        /// </summary>
        public static string cBuildVersionFormat = "UI-BuildVersionFormat";


        // ---------
        //  MonoBehavior
        // ---------

        void Start () 
		{

			// CreateInstance runs first so that Instance refers to this manager, because code
			// reached later, such as ShowPriorityAlert, reads settings through
			// AUIManager.Instance.
			CreateInstance();

            SetupToggleUIs();

            LoggerOutputPanel.SetActive(false);
            // The notification text starts empty at its minimum font size, which is the state
            // Update also returns it to when a notification finishes.
            var txt = NotificationText.GetComponent<TextMeshProUGUI>(); 
            txt.fontSize = NotificationtFontSizeBounds.x;
            txt.text = "";

            NextTurnButton.GetComponent<ANextTurnButton>().Setup();

			// This calls the message dialog's Start directly, so it has run by the time the rest
			// of setup and any early message use it.
			MessageDialog.GetComponent<AMessageDialog>().Start();

			SetupTopBarButtons();


            // With no current player yet, SetTargetingMode only hides the targeting panel.
            SetTargetingMode(CursorMode.CM_Normal);

            Watermark.gameObject.SetActive(false);

            // The watermark is hidden, but its text is still rebuilt from the build file and seed,
            // so it is ready if the object is later shown.
            RefreshWatermark();

            // The inspector reference is replaced by the options dialog that the options manager
            // finds or creates under the UI canvas.
            OptionsDialog = AOptionsManager.GetOrCreateOptionsDialog(UICanvas.transform, false);

            Button b = UndoButton.GetComponent<AUndoButton>().ButtonObj.GetComponent<Button>();
            
            // Existing listeners are removed first, so that running this setup again leaves
            // exactly one undo handler on the button.
            b.onClick.RemoveAllListeners();
            b.onClick.AddListener( () => { OnUndoButtonPressed(); } );

            BuilderButtonPanel.GetComponent<ABuilderButtonPanel>().Setup();

            ChatPanel.GetComponent<ALobbyChatPanel>().Setup();

            OutlinerPanel.GetComponent<AOutlinerPanel>().DoSetup();

            MultiplayerStatusText.SetActive(false);
        }

		void Update()
        {
			// Without a current player nothing below runs, not even the turn-reminder timers.
			if (AGame.Instance.CurrPlayer == null) return;
			
            // The timers here use Time.fixedTime, the same clock used when they were scheduled.
            // For example, shown at t=10 with Interval1=3 and Interval2=1, the close animation
            // starts at 13 and the object is deactivated at 14.
            float timeNow = Time.fixedTime;
            if (TurnStartReminderStartCloseTime != 0f && timeNow >= TurnStartReminderStartCloseTime)
            {
                TurnStartReminder.GetComponent<Animator>().SetBool("bShow", false);
                TurnStartReminderStartCloseTime = 0f;
                TurnStartReminderFinishCloseTime = timeNow + TurnStartReminderInterval2;
            }
            if (TurnStartReminderFinishCloseTime != 0f && timeNow >= TurnStartReminderFinishCloseTime)
            {
                TurnStartReminderFinishCloseTime = 0f;
                TurnStartReminder.SetActive(false);
            }

            // Unless AI players are being debug-viewed or the game is emergency stopped, the rest
            // of the per-frame upkeep is skipped while a non-human player holds the turn.
            if (AGame.Instance.DebugViewAIPlayers == false && AGame.Instance.IsEmergencyStopped == false)
            {
                if (AGame.Instance.CurrPlayer.PlayerType != APlayerType.PT_Human)
                {
                    return;
                }
            }

            ALogger.LogSpamStatus("UPDATE LATEBEGIN AUIManager");


            if (NotificationTextStartTime != 0f)
            {
                float timeNow2 = Time.fixedTime;
                // The factor is the fraction of NotificationDuration that has elapsed. For
                // example, with bounds (20, 40), a duration of 2 and 1 second elapsed, the factor
                // is 0.5 and the font size is 20 + 20 × 0.5 = 30.
                float factor = (timeNow2 - NotificationTextStartTime) / NotificationDuration;

                var txt = NotificationText.GetComponent<TextMeshProUGUI>(); 
                // Past the full duration the text is hidden and reset to its starting size and
                // empty content.
                if (factor > 1f)
                {
                    NotificationText.SetActive(false);
                    txt.fontSize = NotificationtFontSizeBounds.x;
                    txt.text = "";
                }
                else
                {
                    float dist = NotificationtFontSizeBounds.y - NotificationtFontSizeBounds.x;
                    txt.fontSize = NotificationtFontSizeBounds.x + dist * factor;
                }
            }

		    // These two panels are updated every frame regardless of the refresh flags.
		    RegionInfoPanel2.GetComponent<ARegionInfoPanel2>().DoUpdate();
		    ArmyPanel.GetComponent<AArmyPanel>().DoUpdate();

		    if (bNeedsFullUIRefresh)
		    {
				// Each flag is cleared before its refresh runs. A new request made during the
				// refresh therefore survives and is handled on the next frame.
				bNeedsFullUIRefresh = false;
				RefreshAllPanelsInternal();
		    }

		    if (bNeedsSelectionUIRefresh)
		    {
				bNeedsSelectionUIRefresh = false;
				RefreshSelectionPanelsInternal();
		    }
            
            // This check comes after the full refresh, which calls RefreshUndo, so the undo button
            // is brought up to date in the same frame as a full refresh.
            if(bNeedsUndoRefresh == true)
            {
                bNeedsUndoRefresh = false;
                RefreshUndoInternal();
            }

			if(AGame.Instance.CurrentPhase == GamePhase.cPhasePlayerAction)
			{
			    // Alerts pop up only when no dialog is registered as open and no queued card is
			    // waiting. This keeps an alert popup from stacking on top of another dialog or
			    // appearing before queued cards resolve.
			    if ( (OpenDialogs.Count==0) && AGame.Instance.IsCardQueueEmpty() )
				{
				    ShowNextPriorityAlert();
				}
			}

            // RefreshMultiplayerStatus resets this time and reschedules it only while a countdown
            // is running, so the ready-count text redraws every 0.2 s until that stops.
            if (MultiplayerStatusTimeRefreshNeeded > 0)
            {
                if (Time.fixedTime >= MultiplayerStatusTimeRefreshNeeded)
                {
                    RefreshMultiplayerStatus();
                }
            }

            DoFPSCounter();

            ALogger.LogSpamStatus("UPDATE END AUIManager");
        }

        protected void CreateInstance()
        {
            // A previous manager's canvas and GameObject are destroyed before this one takes over
            // as Instance.
            if (Instance != null)
            {
                DestroyInstance();
            }

            Instance = this;
            // Both this manager and its UI canvas are marked to survive scene loads, so the canvas
            // has to be destroyed explicitly through DestroyInstance.
            DontDestroyOnLoad(this);
            DontDestroyOnLoad(UICanvas);

        }

		public bool ShowNextPriorityAlert()
		{
			// No popups are shown while a game is loading or after an autosave load.
			if (AApplicationState.IsGameLoading() || AGame.Instance.IsFromAutoSaveLoad)
			{
				return false;
			}
		    
			// This fills the reusable buffer with popup-severity alerts for the visualized player
			// and returns how many there are.
			int alertCount = AAlertManager.Instance.GetAllAlertsOfSeverity(TempPriorityAlertSearchList, AGameAlertSeverity.GAS_Popup, AGame.Instance.GetVisualizedPlayerNum());
		    if (alertCount == 0)
		    {
				return false;
		    }

            // Alerts are tried in list order and the first one that ShowPriorityAlert reports as
            // shown ends the search. An alert that returns false, such as a help topic while
            // auto-show is off, lets the next one have its turn.
            foreach(var alert in TempPriorityAlertSearchList)
            {
                if(ShowPriorityAlert(alert))
                {
                    return true;
                }
            }

			return false;
		}

        /// <summary>
        /// Each handled branch either clears the alert or lowers it to normal severity, so that the
        /// popup search in ShowNextPriorityAlert does not pick the same alert again next frame. The
        /// return value is false only for help topics that are not auto-shown and for unknown
        /// types.
        /// </summary>
        public bool ShowPriorityAlert(AGameAlert priorityAlert)
		{
            bool retVal = true;
			if (priorityAlert.AlertType == AGameAlertType.GAT_CrisisActive)
			{
				// The panel is opened before the alert is assigned to it, and the alert is then
				// cleared because the panel now holds it.
				APriorityAlertPanel con = PriorityAlertPanel.GetComponent<APriorityAlertPanel>();
				con.OpenDialog(null);
				con.SetAlert(priorityAlert);
				AAlertManager.Instance.ClearAlert(priorityAlert);
			}
            else if (priorityAlert.AlertType == AGameAlertType.GAT_LeadingAge ||
                     priorityAlert.AlertType == AGameAlertType.GAT_TechNotify)
            {
                // The return value stays true even when the debug setting suppresses the popup, so
                // the caller stops searching and the alert is still cleared or lowered below.
                bool doShow = true;
                if (AUIManager.Instance.DebugSuppressTechNotifications >= 0)
                {
                    if (ATechManager.Instance.GetLatestChosenAgeNumber() <= AUIManager.Instance.DebugSuppressTechNotifications)
                    {
                        doShow = false;
                    }
                }

                if (doShow)
                {
                    // The current selection is cleared before the age dialog opens.
                    AInputHandler.Instance.ClearSelection(true, true);
                    AAgeNotificationDialog.ShowAgeAlert(AgeResearchCompleteDialog, LeadingAgeDialog, priorityAlert);
                }

                // A leading-age alert is only lowered to normal severity, so it remains as an
                // ordinary alert. A tech notification is removed entirely.
                if (priorityAlert.AlertType == AGameAlertType.GAT_LeadingAge)
                {
                    priorityAlert.Severity = AGameAlertSeverity.GAS_Normal;
                }
                else
                {
                    AAlertManager.Instance.ClearAlert(priorityAlert);
                }
            }
			else if (priorityAlert.AlertType == AGameAlertType.GAT_PlayerMessage)
			{
				priorityAlert.Severity = AGameAlertSeverity.GAS_Normal;
				
				var pmDialog = PlayerMessageDialog.GetComponent<APlayerMessageDialog>();
				// TargetParam is passed to the player message dialog together with the alert.
				pmDialog.ShowPlayerMessage(priorityAlert.TargetParam, priorityAlert);
				pmDialog.OpenDialog(null);
			}
			else if (priorityAlert.AlertType == AGameAlertType.GAT_DataAlert)
			{
				priorityAlert.Severity = AGameAlertSeverity.GAS_Normal;
				var player = AGame.Instance.GetPlayer(priorityAlert.PlayerNum);
				AGameData playerData = player.GetComponent<AGameData>();
                string dataKey, term1, term2;
                // TargetStringParam holds three '|'-separated parts: a data key, then two terms.
                // For example "K|A|B" gives dataKey "K", and the string table key becomes "B-A".
                AGame.Split(priorityAlert.TargetStringParam, '|', out dataKey, out term1, out term2);
                float diff = priorityAlert.TargetParam;
                float newValue = playerData.GetFloatValue(dataKey);
				string rapKey = term2+"-"+term1;
				// In the looked-up format text, {0} is the player's current value for the data key
				// and {1} is the alert's change amount from TargetParam.
				string displayText = string.Format(AStringTable.Instance.GetString(rapKey), newValue, diff);
				AUIHelpers.OpenMessageDialog(displayText);
			}
			else if (priorityAlert.AlertType == AGameAlertType.GAT_PlayerEliminated)
			{
				string displayText = AStringTable.Instance.GetString("UI-NextButton-Alert-PlayerEliminated-Tooltip");
				APlayer player = AGame.Instance.GetPlayer(priorityAlert.SourcePlayerNum);
				string playerName = player.GetNationName(true);
				
				// In the format text, {0} is the eliminated player's number and {1} is that
				// player's nation name.
				string actualDisplayText = string.Format(displayText, player.PlayerNum, playerName);

				AAlertManager.Instance.ClearAlert(priorityAlert);
				
				AUIHelpers.OpenMessageDialog(actualDisplayText);
			}
			else if (priorityAlert.AlertType == AGameAlertType.GAT_MegaprojectProgress)
			{
				string displayText = AStringTable.Instance.GetString("UI-NextButton-Alert-MegaprojectProgress");
				APlayer player = AGame.Instance.GetPlayer(priorityAlert.SourcePlayerNum);
				string playerName = player.GetNationName(true);
                string id, vStr;
                // TargetStringParam is "id,stage" split on the comma, and both parts are used to
                // look up the megaproject stage's display name.
                AGame.Split(priorityAlert.TargetStringParam, ',', out id, out vStr);
                string mpName = AMegaprojectManager.Instance.GetStageDisplayName(id,vStr);
				
				string actualDisplayText = string.Format(displayText, mpName, playerName);

				AAlertManager.Instance.ClearAlert(priorityAlert);
				
				AUIHelpers.OpenMessageDialog(actualDisplayText);
			}
			else if (priorityAlert.AlertType == AGameAlertType.GAT_OtherPlayerDiploChange)
			{
				AAlertManager.Instance.ClearAlert(priorityAlert);
				AUIHelpers.OpenMessageDialog(AGameAlert.GetOtherPlayerDiploMessageText(priorityAlert));
			}
			else if (priorityAlert.AlertType == AGameAlertType.GAT_HelpTopic)
			{
				// When auto-show is off, a help alert is left untouched and false is returned, so
				// it stays pending and the next alert can be tried.
				if (AAlertManager.Instance.AutoShowHelpAlerts)
				{
					priorityAlert.DoTheThing(false, false);
				}
				else
				{
					retVal = false;
				}
			}
			else
			{
				// An alert type with no branch is logged and cleared, so it cannot be found again
				// by the popup search every frame.
				ALogger.LogWarning(string.Format("Priorty alert type {0} not registered properly with UI!", priorityAlert.AlertType));
				AAlertManager.Instance.ClearAlert(priorityAlert);
                retVal = false;
			}

            return retVal;
        }

        protected void SetupToggleUIs()
        {
        }

        protected void SetupTopBarButtons()
        {
            MiscButtonPanel.GetComponent<AMiscButtonPanel>().Setup();
		}
        
        /// <summary>
        /// This returns true when the code has never been recorded or when at least minTime has
        /// passed since the recorded time. For example, recorded at 10 with minTime 5 gives false
        /// at 14 and true at 15.
        /// </summary>
        protected bool CheckMsgThrottle(string msgCode, float minTime)
        {
            if (!MsgThrottleData.ContainsKey(msgCode))
                return true;

            if (Time.fixedTime - MsgThrottleData[msgCode] >= minTime)
                return true;

            return false;
        }

        protected void SetMsgThrottleTime(string msgCode, float t)
        {
            // The stored time is compared against Time.fixedTime, so callers should pass a value
            // on that clock.
            MsgThrottleData[msgCode] = t;
        }

        // World-Overlay
        public void ClearExistingWorldTextMeshes()
        {
            // Every pooled text object is destroyed and the list emptied, ready for
            // ActivateWorldText to rebuild it.
            foreach (var go in DebugWorldTextMeshes)
            {
                Destroy(go);
            }
            DebugWorldTextMeshes.Clear();
        }    

        public void ActivateWorldText(int numSamples)
        {
            // The pool is rebuilt only when the requested count differs, so repeated calls with
            // the same count reuse the existing text objects and their contents.
            if (DebugWorldTextMeshes.Count != numSamples)
            {
                ClearExistingWorldTextMeshes();

                for (int i = 0; i < numSamples; i++)
                {
                    GameObject go = (GameObject)Instantiate(WorldTextMeshPrefab);

                    DebugWorldTextMeshes.Add(go);
                }
            }
        }

        public void SetWorldText(int index, Vector3 textPos, string s)
        {
            // The index must be within the pool created by ActivateWorldText. Out-of-range calls
            // only log a warning.
            if (index < 0 || index >= DebugWorldTextMeshes.Count)
            {
                ALogger.LogWarning(String.Format("Invalid SetWorldText {0} {1}", index, s));
                return;
            }

            Vector3 pos = textPos;
            // The text is lifted 0.05 units on the y axis above the given position.
            pos.y += 0.05f;

            DebugWorldTextMeshes[index].transform.position = pos;
            DebugWorldTextMeshes[index].GetComponent<TextMeshPro>().text = s;
        }

        public void ClearExistingWorldOverlaySprites()
        {
            foreach (var go in WorldOverlaySprites)
            {
                Destroy(go);
            }
            WorldOverlaySprites.Clear();
        }    

        public void ActivateWorldOverlay(int numSamples)
        {
            // As with world text, the sprite pool is rebuilt only when the requested count
            // changes.
            if (WorldOverlaySprites.Count != numSamples)
            {
                ClearExistingWorldOverlaySprites();

                for (int i = 0; i < numSamples; i++)
                {
                    GameObject go = (GameObject)Instantiate(WorldOverlayPrefab);

                    WorldOverlaySprites.Add(go);
                }
            }
        }

        public void SetWorldOverlay(int index, Vector3 overlayPos, Color c)
        {
            if (index < 0 || index >= WorldOverlaySprites.Count)
            {
                ALogger.LogWarning(String.Format("Invalid SetWorldOverlay {0}", index));
                return;
            }

            WorldOverlaySprites[index].transform.position = overlayPos;
            // A 90-degree rotation about X lays each sprite flat, facing along the world Y axis.
            WorldOverlaySprites[index].transform.rotation = Quaternion.Euler(90,0,0);
            WorldOverlaySprites[index].GetComponent<SpriteRenderer>().color = c;
        }

        public void DialogOpened(GameObject o)
        {
            // A dialog already in the list is ignored, so the ambient sound manager is notified
            // only when the open set actually changes.
            if (!OpenDialogs.Contains(o))
            {
                OpenDialogs.Add(o);
                AAmbientSoundManager.NotifyOfDialogStateChange(o.GetComponent<ADialogBase>());
                if (o == null)
                {
                    ALogger.LogFormat("DialogOpened null?");
                }
            }		// if caller doesn't properly close dialog, we end up with duplicates
        }

        public void DialogClosed(GameObject o)
        {
            // List.Remove returns false when the dialog was not registered, and in that case no
            // sound notification is sent.
            bool hasMatch = OpenDialogs.Remove(o);
            if (hasMatch)
            {
                AAmbientSoundManager.NotifyOfDialogStateChange(o.GetComponent<ADialogBase>());
            }
        }

        public bool GetAnyDialogsOpen(bool includeFakeDialogs)
        { 
		    // With includeFakeDialogs set, the city panel also counts as open even though it is
		    // not registered in OpenDialogs.
		    if (OpenDialogs.Count > 0)
		    {
				return true;
		    }

			// some dialogs are not standard ADialog, so check these...
 			if (includeFakeDialogs && CityPanel.activeSelf == true)
			{
				return true;
			}

		    return false;
        }

        public GameObject CreateWorldOverlayText()
        {
            // The prefab is loaded from Resources on every call, and the new object is parented to
            // the UI canvas.
            return Instantiate(Resources.Load("Prefabs/UI/WorldOverlayText"), UICanvas.transform) as GameObject;
        }

		public GameObject CreateBar (string barType, float w, float h, Vector3 pos)
		{
			// Add bar as child of healthbars layer
			GameObject bar = Instantiate (Resources.Load("Prefabs/UI/" + barType), 
				UICanvas.transform.Find("HealthBarLayerPanel")) as GameObject;
			
			// Set the canvas size and unit position
			bar.GetComponent<AMeterBar> ().DoSetup (w, h);
			// A new bar starts full, at a value of 1, placed at the given position.
			bar.GetComponent<AMeterBar> ().UpdateBar (1f, pos);
			
			return bar;
		}

        public void AddTrackedEvent(string payload)
        {
            // A new tracker button starts at the panel origin and then moves into its slot when
            // the layout runs.
            GameObject buttonObj = Instantiate(EventTrackerPrefab, EventTrackerPanel.transform) as GameObject;
            EventTrackerButtons.Add(buttonObj);

            string mpName = "";

            buttonObj.GetComponent<AEventTrackerButton>().Setup(payload, mpName);

            Vector3 pos = new Vector3(0f, 0f, 0f);

            buttonObj.GetComponent<RectTransform>().anchoredPosition = pos;

            // The layout is recomputed after every add, and after every removal in
            // RemoveTrackedEventButton.
            LayoutEventTrackerButtons();
        }

        public void RemoveTrackedEventButton(GameObject b)
		{
			// The button is removed from the list before it is destroyed, so the relayout that
			// follows only places the remaining buttons.
			EventTrackerButtons.Remove(b);
			Destroy(b);
			LayoutEventTrackerButtons();
		}

		/// <summary>
		/// Buttons stack downward 50 units apart along a right-justified anchor. For example, index
		/// 3 is placed at y = -150.
		/// </summary>
		protected void LayoutEventTrackerButtons()
        {
            int count = EventTrackerButtons.Count;
            int i;
            float hPadding = 50f;
            int maxToShow = 10;

            for (i = 0; i < count; i++)
            {
                float w = 0f; // because right justify anchor
                float h = i * hPadding;

                // Buttons with an AUIInterpolate component glide to their new slot, and the rest
                // are moved instantly.
                AUIInterpolate uii = EventTrackerButtons[i].GetComponent<AUIInterpolate>();
                Vector3 newPos = new Vector3(w, -h, 0);
                if (uii != null)
                {
                    uii.InterpTo( newPos, 0);
                }
                else
                {
                    EventTrackerButtons[i].GetComponent<RectTransform>().anchoredPosition = newPos;
                }

                // Only the first ten buttons are active. Later ones stay in the list but hidden,
                // and they reappear as earlier ones are removed.
                if (i >= maxToShow)
                {
                    EventTrackerButtons[i].SetActive(false);
                }
                else
                {
                    EventTrackerButtons[i].SetActive(true);
                }

                
            }
		}

        /// <summary>
        /// A duration of 0 or less leaves ExpirationTime at its default, and the entry remains
        /// until ClearAllDebugText is called.
        /// </summary>
        public void AddDebugText(Vector3 pos, string s, float dur)
        {
            var dt = new DebugTextEntry();
            dt.WorldPos = pos;
            dt.Text = s;
            if (dur > 0f)
            {
                dt.ExpirationTime = Time.fixedTime + dur;
            }
            DebugTextEntries.Add(dt);
        }

        public void ClearAllDebugText()
        {
            DebugTextEntries.Clear();
        }
        protected void DoFPSCounter()
        {
            if (ShowFPS == false)
            {
                return;
            }

            // Logs status of processing at the end of each frame
            float diff = Time.fixedTime - LastFPSTime;
            // This counts frames since the last average was taken.
            LastFPSFrameCount++;

            // The instantaneous rate comes from this frame's delta time. For example, a delta of
            // 0.02 s gives 50.
            float instant = 1 / Time.deltaTime;
            Text c = FPSText.GetComponent<Text>();
             // The display line shows the last computed average ({0}) and the quality level ({2}),
             // with the instantaneous rate ({1}) on the next line.
             c.text = string.Format("{0} (Q:{2})\n({1:F2})", AvgFPSText, instant, AGame.Instance.CachedQualityLevel);

            if (diff >= FPSInterval)
            { 
                // The average rate is frames divided by elapsed seconds. For example, 90 frames
                // over 1.5 s gives 60, which is colored green.
                float interval = (float)LastFPSFrameCount / diff;
                 AvgFPSText = string.Format("{0:F2}", interval);

                // The color bands are: 59 or more green, 30 to under 59 white, 15 to under 30
                // yellow, and below 15 red.
                if (interval >= 59)
                {
                    c.color = Color.green;
                }
                else if (interval >= 30)
                {
                    c.color = Color.white;
                }
                else if (interval >= 15)
                {
                    c.color = Color.yellow;
                }
                else
                {
                    c.color = Color.red;
                }

                // Resetting the window start and frame count begins the next averaging window.
                LastFPSTime = Time.fixedTime;
                LastFPSFrameCount = 0;
            }
        }

        public void ToggleFPSCounter()
        {
            ShowFPS = !ShowFPS;
            FPSText.SetActive(ShowFPS);

            if (ShowFPS)
            {
                // Counting restarts when the counter is shown, so the first average does not
                // include time spent while it was hidden.
                LastFPSTime = Time.fixedTime;
                FPSAccumulator = 0;
                LastFPSFrameCount = 0;
            }
        }

		public void SetSelected(ASelectable sel, float cameraToSelectedLerpTime = 0f)
		{
            // Any open context menu is closed whenever the selection changes.
            CloseActiveMenu();

            // The build-improvement picker is closed only when something is actually selected, not
            // when the selection is cleared.
            if (sel != null)
            {
                ShowBuildImprovementPickerPanel(false, true);  // close if control is really being handed out
            }

			// Only the selection panels are marked for refresh here. Update applies the refresh
			// later, while special power visibility is updated immediately below.
			RefreshAllPanels(UIRefreshType.cUIRefreshSelection);

            UpdateSpecialPowerPanelVisibility();
		}

        public void DisplayEvent(AGameEvent ev, IGameEventTargetable eventTarget)
        {
			EventPanel.SetActive(true);
            EventPanel.GetComponent<AEventPanel>().SetEvent(ev, eventTarget);
        }

        public void CloseEvent()
        {
            EventPanel.SetActive(false);
        }

        public void OpenMenu(List<AMenuSelectEntry> entries, GameObject targetObj, float xPos, float yPos, MenuSelectionDelegate menuDelegate)
        {
            // This value is passed through unchanged as the menu width argument to AMenu.Open.
            float menuWidth = -49;

            // Only one menu can be open at a time, so an existing menu is closed first.
            if (ActiveMenu != null)
            {
                ActiveMenu.GetComponent<AMenu>().Close();
                ActiveMenu = null;
            }

			string key = "StringListMenu";
            string prefabName = "UI/" + key;

			Transform parent = UICanvas.transform.Find("MenuLayerPanel");

			GameObject menu = Instantiate(Resources.Load(prefabName), parent) as GameObject;

			// The menu reports selections to OnMenuSelectionMade rather than to the caller's
			// delegate directly, which lets the manager close the menu when that delegate returns
			// true.
			menu.GetComponent<AMenu>().Open(entries, targetObj, xPos, yPos, menuWidth, OnMenuSelectionMade);
            ActiveMenu = menu;
			ActiveMenuDelegate = menuDelegate;
        }

        public bool OnMenuSelectionMade(string payload, GameObject targetObj)
        {
            // The caller's delegate decides whether the menu closes. The return value to the menu
            // is true in either case.
            if (ActiveMenuDelegate(payload, targetObj))
            {
                CloseActiveMenu();
            }

			return true;
        }

        public void CloseActiveMenu()
        {
            if (ActiveMenu != null)
            {
                ActiveMenu.GetComponent<AMenu>().Close();
                ActiveMenu = null;
            }
        }

        /// <summary>
        /// A full refresh request cancels any pending selection refresh, because the full refresh
        /// also refreshes those panels. A selection request leaves a pending full refresh alone.
        /// </summary>
        public void RefreshAllPanels(UIRefreshType refreshType = UIRefreshType.cUIRefreshAll)
        {
			if(refreshType == UIRefreshType.cUIRefreshAll)
			{
				bNeedsFullUIRefresh = true;
				bNeedsSelectionUIRefresh = false;
			}
			else if(refreshType == UIRefreshType.cUIRefreshSelection)
			{
				bNeedsSelectionUIRefresh = true;
			}
        }

		protected void RefreshSelectionPanelsInternal()
		{
            // While the view is frozen the request is dropped. Update has already cleared the
            // flag, so it is not retried unless requested again.
            if (AGame.Instance.ViewFrozen)
                return;

			if (ArmyPanel.gameObject.activeSelf)
            {
                ArmyPanel.GetComponent<AArmyPanel>().Refresh();
            }

			if (SelectedInfoPanel.gameObject.activeSelf)
            {
				SelectedInfoPanel.GetComponent<ATileInfoPanel>().Refresh();
            }

            UpdateNextTurnButton();
		}

		protected void RefreshAllPanelsInternal()
		{
            if (AGame.Instance.ViewFrozen)
                return;

            // While the city panel is open only it is refreshed. The main HUD panels behind it are
            // skipped.
            if (IsCityPanelActive() == true)
            {
                CityPanel.GetComponent<ACityPanel>().Refresh();
                return;
            }

            // After game over the next-turn button is hidden instead of updated.
            if (AGame.Instance.IsGameOver)
            {
                NextTurnButton.SetActive(false);
            }
            else
            {
                UpdateNextTurnButton();
            }

            CommandColumnHeader.GetComponent<ACommandColumnHeader>().RefreshTurnText();
            CommandColumnHeader.GetComponent<ACommandColumnHeader>().RefreshAgeText();

            RefreshCommandColumn();

            if (ArmyPanel.gameObject.activeSelf)
            {
                ArmyPanel.GetComponent<AArmyPanel>().Refresh();
            }

            if (TimelinePanel.gameObject.activeSelf)
            {
                TimelinePanel.GetComponent<ATimelineDialogPanel>().Refresh();
            }

            if (SelectedInfoPanel.gameObject.activeSelf)
            {
                SelectedInfoPanel.GetComponent<ATileInfoPanel>().Refresh();
            }

            if (AlertPanel.gameObject.activeSelf)
            {
                AlertPanel.GetComponent<AAlertPanel>().Refresh();
            }

            if (PlayerDiplomacyDialog.gameObject.activeSelf)
			{
				PlayerDiplomacyDialog.GetComponent<APlayerViewDialog>().Refresh();
			}

            if (ResearchDialog.gameObject.activeSelf)
			{
				ResearchDialog.GetComponent<AResearchDialog>().Refresh();
			}

            RegionInfoPanel2.GetComponent<ARegionInfoPanel2>().Refresh(false);

			OutlinerPanel.GetComponent<AOutlinerPanel>().Refresh();

            if (SpecialPowerPanel.activeSelf == true)
            {
                SpecialPowerPanel.GetComponent<ASpecialPowerPanel>().Refresh();
            }

            // This only sets the undo flag. Update handles it in the same frame, after this full
            // refresh.
            RefreshUndo();

            ResourcePanel2.GetComponent<AResourcePanel2>().Refresh();
        }

        public void RefreshCommandColumn()
        {
            CommandColumn.GetComponent<ACommandColumn>().RefreshAll();
        }

        public void RefreshAlertPanel()
        {
            if (AlertPanel.gameObject.activeSelf)
            {
                AlertPanel.GetComponent<AAlertPanel>().Refresh();
            }
        }

        public void RefreshWatermark()
        {
            // Clearing the cached text makes GetWatermarkText reread the build file and seed.
            WatermarkText = "";         // force rebuild

            Watermark.GetComponent<Text>().text = GetWatermarkText(false);
        }

        public void RefreshUndo()
		{
            bNeedsUndoRefresh = true;
        }

        public bool IsMainHUDVisible()
        {
            // The next-turn button's active state stands in for whether the main HUD is showing.
            if (NextTurnButton.activeSelf == true) return true;

            return false;

        }

        public void RefreshUndoInternal()
        {
            // The undo button is hidden first. It stays hidden unless the main HUD is visible, in
            // which case AUndoButton.Refresh decides its state.
            UndoButton.SetActive(false);

            if (IsMainHUDVisible() == false)
                return;

            UndoButton.GetComponent<AUndoButton>().Refresh();
		}

        public List<ADeck> DoCardFlyoff(ADeck fromDeck, CardPlayType cpt)
        {
            return null;
        }

        public void SetMultiCardDialogData(ACardEffect cardEffect, GameObject effectExecutor)
	    {
		    CachedMultiCardEffectData = cardEffect;
		    CachedMultiCardEffectExecutor = effectExecutor;
	    }

        public void ShowMultiCardDialog(List<ACard> cardList, int forPlayer, AEntity playingEntity, CardPlayType playType, ADeck fromDeck, string buttonKey, MultiCardDialogResult resultCallback)
	    {
		    ALogger.LogWarning(string.Format("UIManager: ShowMultiCardDialog invoked with {0} cards for player {1}",cardList.Count,forPlayer));
        }

	    public void OnMultiCardDialogClose(string payload, ADialogBase fromDialog)
	    {
		    ALogger.LogWarning("UIManager: OnMultiCardDialogClose delegate invoked with payload " + payload + ".");
	    }

        public void OnDrawAddCardMultiSelected(ACard selectedCard)
	    {
		    // A queued card is built from the cached executor and effect target set by
		    // SetMultiCardDialogData, using the default play type, no source deck and the current
		    // player.
		    AQueuedCard newOrder = new AQueuedCard();
		    newOrder.Entity = CachedMultiCardEffectExecutor.GetComponent<AEntity>();
		    newOrder.Card = selectedCard;
		    newOrder.Target = CachedMultiCardEffectData.Target;
            newOrder.PlayType = CardPlayType.CPT_Default;
            newOrder.FromDeck = null;
            newOrder.PlayerNum = AGame.Instance.GetCurrentPlayerNum();
		    AGame.Instance.AddToCardQueue(newOrder);
	    }

        public ADialogBase GetActiveCardEventDialog()
        {
            GameObject cardDialog = null;
            // The three event dialogs are checked in a fixed order and a later active one
            // overrides an earlier one. If several are active, the innovation dialog is returned.
            // Dialogs that are not assigned are skipped.
            if (ExplorationEventDialog != null && ExplorationEventDialog.activeSelf == true)
            {
                cardDialog = ExplorationEventDialog;
            }
            if (ChaosEventDialog != null && ChaosEventDialog.activeSelf == true)
            {
                cardDialog = ChaosEventDialog;
            }
            if (InnovationEventDialog != null && InnovationEventDialog.activeSelf == true)
            {
                cardDialog = InnovationEventDialog;
            }
            ADialogBase ret = null;
            if (cardDialog != null)
            {
                ret = cardDialog.GetComponent<ADialogBase>();
            }
            return ret;
        }

	    public void CloseCardEventDialog()
        {
            if (ExplorationEventDialog != null && ExplorationEventDialog.activeSelf == true)
            {
                ExplorationEventDialog.GetComponent<ADialogBase>().CloseDialog();
            }
        }

        public void ShowCardDialog(ACard playCard, int forPlayer, AEntity playingEntity, DialogCloseDelegate onCloseDelegate, CardPlayType playType, ADeck fromDeck, ADeck fromDeck2, float visualDelay = 0.0f)
        {
            bool isChaos = false;
            bool isInnovation = false;

            if (playCard == null)
            {
                ALogger.LogWarning("Null Card to play");
                return;
            }

            // Prefixes are compared case-insensitively and the chaos prefix is checked first. For
            // example, an ID starting with "chaos" goes to the chaos dialog, one starting with
            // "Innovation" goes to the innovation dialog, and anything else goes to the
            // exploration dialog.
            if (playCard.ID.StartsWith(cChaosCardNomenclature, StringComparison.InvariantCultureIgnoreCase))
            {
                isChaos = true;
            }
            else if (playCard.ID.StartsWith(cInnovationCardNomenclature, StringComparison.InvariantCultureIgnoreCase))
            {
                isInnovation = true;
            }

            if (isChaos || isInnovation)
            {
                ShowChaosOrInnovationEventDialog(playCard,forPlayer,playingEntity,onCloseDelegate,playType,fromDeck,isChaos,visualDelay);
            }
            else
            {
                ShowExplorationEventDialog(playCard,forPlayer,playingEntity,onCloseDelegate,playType,fromDeck,fromDeck2,visualDelay);
            }
        }


        public void ShowExplorationEventDialog(ACard playCard, int forPlayerNum, AEntity triggeringEntity, DialogCloseDelegate onCloseDelegate, CardPlayType cardPlayType, ADeck fromDeck, ADeck fromDeck2, float visualDelay = 0f)
        {
            if (ExplorationEventDialog != null)
            {
                ACardPlayDialog epDialog = ExplorationEventDialog.GetComponent<ACardPlayDialog>();
                        
                // The card is assigned before the dialog is opened, and the close delegate is
                // attached after opening.
                epDialog.SetCard(playCard, forPlayerNum, triggeringEntity, cardPlayType, true);
                
                epDialog.OpenDialog(null);
                epDialog.SetOnCloseDelegate(onCloseDelegate);
            }
        }

        public void ShowChaosOrInnovationEventDialog(ACard playCard, int forPlayerNum, AEntity triggeringEntity, DialogCloseDelegate onCloseDelegate, CardPlayType cardPlayType, ADeck fromDeck, bool isChaos, float visualDelay = 0f)
        {
            // The chaos flag alone chooses between the two event dialogs. A dialog that is not
            // assigned makes the call do nothing.
            GameObject cardDialog = isChaos ? ChaosEventDialog : InnovationEventDialog;
            if (cardDialog != null)
            {
                ACardPlayDialog epDialog = cardDialog.GetComponent<ACardPlayDialog>();

                epDialog.SetCard(playCard, forPlayerNum, triggeringEntity, cardPlayType, true);
                
                epDialog.OpenDialog(null);
                epDialog.SetOnCloseDelegate(onCloseDelegate);
            }
        }

        public void ShowFakeCardDialog(string fakeCardID, int forPlayer, DialogCloseDelegate onCloseDelegate)
        {
            APseudoCardPlayDialog pcpDialog = PseudoCardPlayDialog.GetComponent<APseudoCardPlayDialog>();

            // Title and body come from the string table using the fake card ID plus "-CardTitle"
            // and "-CardText".
            string titleContent = AStringTable.Instance.GetString(fakeCardID + "-CardTitle");
            string bodyContent = AStringTable.Instance.GetString(fakeCardID + "-CardText");
            pcpDialog.SetDirectText(bodyContent, titleContent);
            List<string> buttonNames = new List<string>();
            buttonNames.Add(AStringTable.Instance.GetString("UI-FakeCardDialog-Close"));
            // The dialog is configured with a single close button.
            pcpDialog.ConfigureButtons(1, null, buttonNames);

            pcpDialog.OpenDialog(null);
            // The dialog's close delegate is set only when one is supplied.
            if (onCloseDelegate != null)
            {
                pcpDialog.SetOnCloseDelegate(onCloseDelegate);
            }
        }

		public Vector3 GetScreenCenterPosition()
		{
			Vector3 tempCapturePos;

			// This is the center in screen pixels. For example, a 1920×1080 screen gives (960,
			// 540, 0).
			tempCapturePos.x = (float)Screen.width * 0.5f;
			tempCapturePos.y = (float)Screen.height * 0.5f;
			tempCapturePos.z = 0f;

			return tempCapturePos;
		}

		public void ShowDebugDeck()
		{
			DebugDeckPanel.SetActive(true);
			DebugDeckPanel.GetComponent<ADebugDeckPanel>().RefreshDisplay();
		}

        public void ShowGameMenu()
        {
            // The menu opens only during the player action phase.
            if (AGame.Instance.CurrentPhase != GamePhase.cPhasePlayerAction)
            {
                return;
            }

            bool isVictory = false;
            // Once the game is over, the AI banner is hidden and the matching game-over dialog
            // opens in place of the game menu.
            bool isGameOver = AGame.Instance.GetIsGameOver(out isVictory);
            if (isGameOver)
            {
                ShowAITurnText(null);
                GameObject dialog = GetGameOverDialog(isVictory);
                AGameOverDialog gameOverDialog = dialog.GetComponent<AGameOverDialog>();
                gameOverDialog.OpenDialog(null);
            }
            else
            {
                GameMenu.GetComponent<ADialogBase>().OpenDialog(null);
            }
        }

		protected GameObject GetGameOverDialog(bool isVictory)
		{
			GameObject useDialog = GameOverWinDialog;
			if (!isVictory)
			{
				useDialog = GameOverLoseDialog;
			}
			return useDialog;
		}

        public void ShowSaveGameDialog()
        {
            // All dialogs are closed first. The same shared panel is then switched to saving or
            // loading mode before it opens.
            AInputHandler.Instance.CloseAllDialogs();

            ASaveLoadDialogPanel loadPanel = SaveLoadDialog.GetComponent<ASaveLoadDialogPanel>();
            loadPanel.SetSaveLoadState(ASaveLoadState.SLS_Saving);
            loadPanel.OpenDialog(null);
        }

        public void ShowLoadGameDialog()
        {
            AInputHandler.Instance.CloseAllDialogs();

            ASaveLoadDialogPanel loadPanel = SaveLoadDialog.GetComponent<ASaveLoadDialogPanel>();
			loadPanel.SetSaveLoadState(ASaveLoadState.SLS_Loading);
            loadPanel.OpenDialog(null);
        }

        public void ShowOptionsDialog()
        {
            AInputHandler.Instance.CloseAllDialogs();

            OptionsDialog.GetComponent<ADialogBase>().OpenDialog(null);
        }

        public void UpdateNextTurnButton()
        {
            NextTurnButton.GetComponent<ANextTurnButton>().UpdateNextTurnButton();
        }


		public void CreateCardFlyoff(ADeck fromDeck, ADeck secondaryDeck, IFlyoffPositionSource flyoffPos)
		{
			bool needsPortraitOrientation;
			// When a secondary deck is given, its card back is shown as a second image on the
			// flying card.
			Sprite cardSprite = fromDeck.LoadCardBackSprite(out needsPortraitOrientation);
			Sprite secondarySprite = null;
			if (secondaryDeck != null)
			{
				secondarySprite = secondaryDeck.LoadCardBackSprite(out needsPortraitOrientation);
			}

			Vector3 fromPos = GetScreenCenterPosition();
			
			// The screen center is converted into canvas units and shifted by half the card's
			// size. For example, with a 1920×1080 screen and canvas scaleFactor 2, the center
			// becomes (480, 270), and a 200×300 card moves it to (380, 120).
			fromPos.Scale(AUIManager.GetScaleFactorVector());
			fromPos = fromPos + new Vector3(cardSprite.rect.width * -0.5f, cardSprite.rect.height * -0.5f,0f);

			Vector3 toPos = flyoffPos.GetFlyoffPosition();


			CreateCardFlyoffInternal(cardSprite, secondarySprite, toPos, fromPos);
		}

		protected void CreateCardFlyoffInternal(Sprite cardSprite, Sprite secondarySprite, Vector3 fromPos, Vector3 toPos)
        {
			GameObject go = Instantiate(CardFlyoffPrefab);
			Transform parent = UICanvas.transform.Find("FlyoffLayerPanel");
			// The flyoff is placed on the canvas layer named FlyoffLayerPanel.
			go.transform.SetParent(parent);

			Image image = go.GetComponent<UnityEngine.UI.Image>();
			image.sprite = cardSprite;

			GameObject secondaryImgObj = go.transform.Find("SecondaryImage").gameObject;
			// The secondary image is hidden when there is no second sprite.
			if (secondarySprite == null)
			{
				secondaryImgObj.SetActive(false);
			}
			else
			{
				secondaryImgObj.SetActive(true);
				Image secondaryImage = secondaryImgObj.GetComponent<UnityEngine.UI.Image>();
				secondaryImage.sprite = secondarySprite;
			}

			go.GetComponent<RectTransform>().anchoredPosition = fromPos;
			AUIInterpolate uii = go.GetComponent<AUIInterpolate>();
            // The flyoff destroys itself when its movement finishes, and it grows from a quarter
            // of its size to full size on the way.
            uii.DestroyAtEnd = true;
			uii.InterpTo(toPos, 0f);
			uii.InterpolateScale(new Vector3(.25f, .25f, .25f), new Vector3(1f, 1f, 1f));
		}

		public void CreateResourceFlyoff(string iconKey, float deltaVal, GameObject worldSource)
		{
		}

        protected void CreateResourceFlyoffInternal(string iconKey, Vector3 offset, float delayTime, GameObject worldSource, bool isLoss)
        {
			// The offset is converted from screen pixels to canvas units using the inverse canvas
			// scale.
			offset.Scale(AUIManager.GetScaleFactorVector());

			Vector2 fromPos = new Vector2();

			// Without a world source, the flyoff starts at the last pointer position, converted to
			// canvas units, plus the offset. With one, it starts at that object's screen position
			// as seen by the game camera.
			if (worldSource == null)
			{
				Vector3 pointerPos = AInputHandler.Instance.LastScreenPoint;
				pointerPos.Scale(AUIManager.GetScaleFactorVector());

				Vector3 fromPos3 = pointerPos + offset;
				fromPos = new Vector2(fromPos3.x, fromPos3.y);
			}
			else
			{
				Vector3 fromWorldPos = AInputHandler.Instance.GameCamera.WorldToScreenPoint(worldSource.transform.position);
				fromPos = new Vector2(fromWorldPos.x, fromWorldPos.y);
			}


			Vector3 toPos = new Vector3();

			bool targetedWorldOverlay = false;
			bool targetedGoodsBar = false;
			bool includeTint = true;

			String eventnm = "";

			// Keys starting with "Stat" fly up from their source like goods-bar entries, and
			// losses for them are not tinted red.
			if (iconKey.StartsWith("Stat") == true)
			{
				targetedGoodsBar = true;
				includeTint = false;
			}
			if (iconKey.StartsWith(AGame.cGameDataResourcePrefix))
			{
				// Among resource keys, only city resources use the upward goods-bar movement.
				// Other resources take the world-overlay path, which logs a warning and leaves the
				// target at the origin.
				if (iconKey.StartsWith(AGame.cGameDataResourceCityPrefix) == true)
				{
					targetedGoodsBar = true;
				}
				else
				{
					targetedWorldOverlay = true;
				}
			}
			// The sound event is "Resource-Lose-" or "Resource-Gain-" followed by the icon key.
			if (isLoss)
			{
				eventnm = "Resource-Lose-" + iconKey;
			}
			else
			{
				eventnm = "Resource-Gain-" + iconKey;
			}

			if (targetedWorldOverlay == true)
			{
				ALogger.LogWarning("AResourcePanel flyoff targeting deprecated");
			}
			else if (targetedGoodsBar == true)
			{
				// A gain rises from its source by the offset plus 100 divided by GetScaleFactor.
				// For example, with scaleFactor 1, a start of (500, 300) and an offset of (10, 0)
				// end at (510, 400).
				toPos = new Vector3(fromPos.x + offset.x, fromPos.y + offset.y, 0f);
				toPos.y += 100f / AUIManager.GetScaleFactor();

			}
			if (isLoss)
			{
				// A loss starts where a gain would end and moves back down by the same amount.
				// Continuing the example, it moves from (510, 400) to (520, 300).
				fromPos = new Vector2(toPos.x, toPos.y);
				toPos = new Vector3(fromPos.x + offset.x, fromPos.y + offset.y, 0f);
				toPos.y -= 100f / AUIManager.GetScaleFactor();
			}

			GameObject go = Instantiate(ResourceIconFlyoffPrefab);
			Transform parent = UICanvas.transform.Find("FlyoffLayerPanel");
			go.transform.SetParent(parent);

			Sprite iconSprite = AGame.LoadIcon(iconKey);

			Image image = go.GetComponent<UnityEngine.UI.Image>();
			image.sprite = iconSprite;

			if (isLoss && includeTint)
			{
				image.color = Color.red;
			}

			go.GetComponent<RectTransform>().anchoredPosition = fromPos;
			AUIInterpolate uii = go.GetComponent<AUIInterpolate>();
			uii.DestroyAtEnd = true;
			// A loss movement lasts 0.5 seconds.
			if (isLoss)
			{
				uii.InterpDuration = 0.5f;
			}
			uii.SoundEventStart = eventnm;
			uii.InterpTo(toPos, delayTime);
		}

		public Sprite LoadPortrait(string innerName)
            {
                // The portrait is loaded from Resources at "Portraits/<name>-Portrait".
                // Resources.Load returns null when no such sprite exists.
                return Resources.Load(string.Format("Portraits/{0}-Portrait",innerName), typeof(Sprite)) as Sprite;
            }

        public Sprite GetGeneralGameOverImage(bool isVictory)
        {
            // The image path is "UI/General-Victory" or "UI/General-Defeat".
            string fileName = "Defeat";
            if (isVictory)
            {
                fileName = "Victory";
            }

            string imgName = string.Format("UI/General-{0}",fileName);
            if (imgName != null)
            {
                return Resources.Load(imgName, typeof(Sprite)) as Sprite;
            }
            return null;
        }

 		public void ActiveLocation(bool isActive)
		{
			// The next-turn button is shown when isActive is false and hidden when it is true.
			bool toggleSetting = isActive == true ? false : true;
			NextTurnButton.SetActive(toggleSetting);
		}

		public string CreatePopupText(string textContents, Vector2 atPos)
        {
            // The ID is taken from the session counter before it is incremented. The click handler
            // below captures it so that the popup can dismiss itself.
            string popupID = string.Format("Popup-{0}",NextFreePopupID);
		    NextFreePopupID++;

            var overlayContainer = UICanvas.transform.Find("PopupHelpLayer").gameObject;
            var popupGO = Instantiate(PopupTextPrefab);

            popupGO.transform.SetParent(overlayContainer.transform);

            // The local scale is reset to 1 after reparenting, because SetParent keeps the world
            // transform and can otherwise leave the popup scaled by the canvas.
            popupGO.transform.GetComponent<RectTransform>().localScale = new Vector3(1, 1, 1);

            // For example, an incoming position of (100, 50) is placed at anchored position (100,
            // -50).
            atPos.y *= -1; // incoming data is flipped

            popupGO.transform.GetComponent<RectTransform>().anchoredPosition = atPos;

            var textMesh = popupGO .transform.Find("Text").gameObject.GetComponent<TextMeshProUGUI>();

            textMesh.text = textContents;
            // The mesh is updated before GetPreferredValues so that the measurement reflects the
            // new text. The popup and its text rect are then both sized to that preferred size.
            textMesh.ForceMeshUpdate( false, false );
            var textSize = textMesh.GetPreferredValues();

            float w = textSize.x;
            float h = textSize.y;

            popupGO.GetComponent<RectTransform>().sizeDelta = new Vector2(w, h);
            textMesh.GetComponent<RectTransform>().sizeDelta = new Vector2(w , h);
            textMesh.GetComponent<RectTransform>().anchoredPosition = new Vector2(0, 0);
            textMesh.ForceMeshUpdate();

            // Clicking anywhere on the popup dismisses it by its captured ID.
            popupGO.GetComponent<Button>().onClick.AddListener( () => { DismissPopup( popupID ); } );
            popupGO.GetComponent<APopupText>().ID = popupID;

            ActivePopups.Add(popupGO);
            return popupID;
        }

        public void DismissPopup(string popupID)
        {
            GameObject popupGO = null;
            
            // This is a linear search by ID. A popup that has already been dismissed, or an
            // unknown ID, only produces a warning.
            foreach( var p in ActivePopups )
            {
                if (p.GetComponent<APopupText>().ID == popupID)
                {
                    popupGO = p;
                    break;
                }
            }

            if (popupGO == null)
            {
                ALogger.LogWarningFormat("DismissPopup - could not find popup ID {0}", popupID);
                return;
            }

            ActivePopups.Remove(popupGO);
            Destroy(popupGO);
        }

        public void ShowGameOverDialog(string resultKey, bool isVictory, bool isGenericEnd)
        {
            // The AI-turn banner is hidden, and the dialog receives its result key before it
            // opens.
            ShowAITurnText(null);
			GameObject dialog = GetGameOverDialog(isVictory);

            AGameOverDialog gameOver = dialog.GetComponent<AGameOverDialog>();
            gameOver.Setup(resultKey, isGenericEnd);
            gameOver.OpenDialog(null);
        }

        public void ShowNationalSpiritSelector(int requiredAge)
        {

            // Pending specialization-available alerts for the visualized player are cleared, and
            // the next-turn button is updated before the selector opens.
            AAlertManager.Instance.ClearMatchingAlertType(AGameAlertType.GAT_SpecializationAvailable, AGame.Instance.GetVisualizedPlayerNum());
            UpdateNextTurnButton();

            ANationalSpiritSelectDialog nsPanel = NationalSpiritSelectDialog.GetComponent<ANationalSpiritSelectDialog>();
            // The same dialog serves as the government browser in ShowGovernmentSelectDialog. Here
            // the first argument is false, the required age is passed and the tier is -1.
            nsPanel.ShowBrowser(false, requiredAge, -1);
            nsPanel.OpenDialog(null);
        }

        public void ToggleOrSwitchDomainDialog(string domain)
        {
            ADomainDialogPanel2 panel = DomainDialogPanel.GetComponent<ADomainDialogPanel2>();
            // The dialog closes only when it is open and already showing this domain. Otherwise it
            // opens, or switches if open, to the requested domain.
            if (panel.gameObject.activeSelf && panel.IsViewedDomain(domain))
            {
                panel.CloseDialog();
            }
            else
            {
                ShowDomainDialog(domain);
            }
        }

        public void ShowDomainDialog(string domain)
        {
            ADomainDialogPanel2 panel = DomainDialogPanel.GetComponent<ADomainDialogPanel2>();
            panel.ShowDomainSpec(domain, true);
            panel.OpenDialog(null);
        }

        public void OpenDiplomacyOverview()
        {
            DiplomacyOverviewDialog.GetComponent<ADiplomacyOverviewDialog>().OpenDialog(null);
        }

        public void OpenDiplomacyForPlayer(int showPlayerNum)
        {
            APlayerViewDialog panel = PlayerDiplomacyDialog.GetComponent<APlayerViewDialog>();
            panel.ShowPlayer(showPlayerNum);
            panel.OpenDialog(null);
        }

        public void ShowTimelineDialog()
        {
            ATimelineDialogPanel panel = TimelinePanel.GetComponent<ATimelineDialogPanel>();

            APlayer p = AGame.Instance.CurrPlayer;
            // The timeline opens at the current player's age number, converted to an integer.
            int aAge = (int)p.GetAgeNumber(true);
            panel.SetDisplayAge(p, aAge);
            panel.OpenDialog(null);
        }

        public bool IsResearchDialogOpen()
        {
            if (ResearchDialog == null)
            {
                return false;
            }

            return (ResearchDialog.activeSelf == true);

        }

        public void ToggleResearchDialog(bool allowTechDetailView = true)
        {
            if (ResearchDialog.activeSelf == true)
            {
                ResearchDialog.GetComponent<AResearchDialog>().CloseDialog();
            }
            else
            {
                // When opening, a current tech whose progress has reached 1.0 or more shows its
                // detail view instead of the research dialog.
                if (allowTechDetailView)
                {
                    APlayer p = AGame.Instance.CurrPlayer;
                    ACard wipCard = p.GetCurrentTech();
                    if (wipCard != null)
                    {
                        float wipProgress = p.GetTechProgress(wipCard, false);
                        if (wipProgress >= 1.0f)
                        {
                            ShowTechDetailView(wipCard, true);
                            return;
                        }
                    }
                }
                ShowResearchDialog();
            }
        }

        public void ShowResearchDialog(APlayer forPlayer = null)
        {
            if (forPlayer == null)
            {
                forPlayer = AGame.Instance.CurrPlayer;
            }

            // The target player's GameObject is passed to the dialog. The current player is used
            // when none is given.
            ResearchDialog.GetComponent<AResearchDialog>().OpenDialog(forPlayer.gameObject);
        }

        public void ShowTechDetailView(ACard techCard, bool clearTechOnDismiss)
        {
            ATechViewDialog techPanel = TechViewDialog.GetComponent<ATechViewDialog>();
            // The tech view decides whether it can show this card. The tech is cleared afterward
            // if requested, whether or not the view opened.
            bool didOpen = techPanel.DoesOpenForTechCard(techCard);
            if (didOpen)
            {
                techPanel.OpenDialog(null);
                techPanel.SetTech(techCard);
            }

            if (clearTechOnDismiss)
            {
                APlayer p = AGame.Instance.CurrPlayer;
                ACommandManager.Instance.CommandClearCurrentTech(p.PlayerNum);
            }

            // If the tech view declined, the research dialog is opened instead. Passing false
            // keeps ToggleResearchDialog from routing straight back here.
            if (!didOpen)
            {
                ToggleResearchDialog(false);
            }
        }

        public void ShowUnitActionPanel(List<string> actionNames, GameObject actionTarget)
        {
			ArmyPanel.GetComponent<AArmyPanel>().SetActionsSingleUnit(actionNames, actionTarget);
        }

		public void HideUnitActionPanel()
		{
		}

        public void ShowUnitInfoPanel(bool v, GameObject infoTarget)
        {
            // The target is read only when the panel is being shown.
            if (v)
            {
                SelectedInfoPanel.GetComponent<ATileInfoPanel>().SetUnit(infoTarget.GetComponent<AEntity>());
            }
            SelectedInfoPanel.SetActive(v);
        }

        public void ShowArmyPanel(bool v, ALocation armyLoc, bool resetArmySelection)
        {			
			if(v)
			{
				// Showing the army panel hides the tile info panel and its sub-panels, since the
				// two occupy the same space. Hiding it clears the army panel's location.
				ArmyPanel.GetComponent<AArmyPanel>().SetLocation(armyLoc, resetArmySelection);

				// HACK for conflict
				SelectedInfoPanel.SetActive(false);
				SelectedInfoPanel.GetComponent<ATileInfoPanel>().HideSubPanels();
			}
			else
			{
				ArmyPanel.GetComponent<AArmyPanel>().SetLocation(null, resetArmySelection);
			}

            ArmyPanel.SetActive(v);
        }

        public void SetMainUIVisibility(bool v)
        {
			// The visibility of the main HUD elements follows v.
			CommandColumnHeader.SetActive(v);
			CommandColumn.SetActive(v);
			ResourcePanel2.SetActive(v);			
			MiscButtonPanel.SetActive(v);
            RegionInfoPanel2.SetActive(v);
            BuilderButtonPanel.GetComponent<ABuilderButtonPanel>().SetVisibility(v);

			NextTurnButton.SetActive(v);
             AlertPanel.SetActive(v);
            TurnCountPanel.SetActive(v);
			MinimapPanel.SetActive(v);
			OutlinerPanel.GetComponent<AOutlinerPanel>().Show(v);

            // Hiding the HUD also closes transient pieces that would otherwise be left floating:
            // the undo button, the culture power picker and the town spec panel.
            if (!v)
            {                
                UndoButton.SetActive(false);
                ShowCulturePowerPicker(false);
                TownSpecPanel.SetActive(false);
            }

            // When the HUD returns, the AI-turn banner is hidden.
            if (v)
			{
				AITurnTextPanel.SetActive(false);
			}

            // Chat is shown only in an online game with the HUD visible, and it starts with its
            // input collapsed.
            if (v && ANetworkManager.CheckIsOnline())
            {
                ChatPanel.SetActive(true);
				ChatPanel.GetComponent<ALobbyChatPanel>().ShowChatInput(false);
            }
			else
			{
				ChatPanel.SetActive(false);
			}

            // This check runs after CommandColumnHeader has been set above, because
            // GetSpecialPowerPanelShouldShow reads that header's active state to decide whether
            // the main UI is visible.
            bool powerPanelWantsToShow = GetSpecialPowerPanelShouldShow();
            if (v && powerPanelWantsToShow)
            {
                SpecialPowerPanel.SetActive(true);
            }
            else
            {
                SpecialPowerPanel.SetActive(false);
            }

            // When hiding, the selected-tile panel and the build-improvement picker are closed as
            // well.
            if (!v)
            {
                ShowSelectedTilePanel(false);
                ShowBuildImprovementPickerPanel(false, false);
            }
        }

        public void UpdateFromDestroyedEntity(AEntity e)
        {
            AInputHandler.Instance.UpdateFromDestroyedEntity(e);
        }

        public void SetSelectedTilePanel(ALocation tileLoc)
        {
			SelectedInfoPanel.GetComponent<ATileInfoPanel>().SetTile(tileLoc);
        }

        public void ShowSelectedTilePanel(bool v)
        {
			SelectedInfoPanel.SetActive(v);
        }

        public void ShowSelectedLocationIndicator(ALocation tileLoc)
        {
            // A null location hides the indicator. Otherwise the indicator moves to the tile's
            // world position.
            if (tileLoc != null)
            {
                SelectedLocIndicator.gameObject.SetActive(true);
                SelectedLocIndicator.transform.position = tileLoc.transform.position;
            }
            else
            {
                SelectedLocIndicator.gameObject.SetActive(false);
            }
        }

        public bool ValidateArmySelectStatus(AEntity e)
        {
            return ArmyPanel.GetComponent<AArmyPanel>().GetArmySplitSelectStatus(e);
        }

        public void ShowHotseatSaveUI()
        {
            // The blocker is raised without its inner panel, so no next button is offered, before
            // the save helper updates the hotseat save UI.
            ShowViewBlocker();

            ASaveGameHelper.UpdateHotseatSaveUI("", false, false);
        }

        public void UpdateTurnStatusText()
        {
            CommandColumnHeader.GetComponent<ACommandColumnHeader>().RefreshTurnText();
        }

        public void ShowCurrentYearOverlay()
        {
            // In hotseat games the turn text uses no adjustment. Otherwise it is shifted by one.
            int userFriendlyTurnAdjust = 1;

            if (AGame.Instance.IsHotseatGame())
            {
                userFriendlyTurnAdjust = 0;
            }

            string cts = AGame.Instance.GetTurnCountDisplayText(userFriendlyTurnAdjust);

            TurnStartReminder.SetActive(true);
            TurnStartReminder.GetComponent<Animator>().SetBool("bShow", true);
            float timeNow = Time.fixedTime;
            // This schedules the first reminder stage, which Update consumes when Time.fixedTime
            // reaches it.
            TurnStartReminderStartCloseTime = timeNow + TurnStartReminderInterval1;
            TurnStartReminderText.GetComponent<TextMeshProUGUI>().text = cts;
        }

        public void ShowHotseatBlocker()
        {
            HotseatBlockerPanel.SetActive(true);
            TMPro.TextMeshProUGUI text = HotseatBlockerText.GetComponent<TMPro.TextMeshProUGUI>();

            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();

            APlayer player = AGame.Instance.CurrPlayer;
            // The blocker text shows the current player's nation name on one line and the turn
            // text on the next.
            stringBuilder.AppendLine(player.GetNationName(true));

            stringBuilder.AppendLine(AGame.Instance.GetTurnCountDisplayText(0));
            
            text.text = stringBuilder.ToString();

            HotseatInternalPanel.SetActive(true);

            // Listeners are reset each time so the button keeps a single handler. Pressing it
            // lowers the blocker, refreshes the player's display and starts the turn reminder.
            HotseatBlockerNextButton.GetComponent<Button>().GetComponent<Button>().onClick.RemoveAllListeners();
            HotseatBlockerNextButton.GetComponent<Button>().GetComponent<Button>().onClick.AddListener(() =>
            {
                HotseatBlockerPanel.SetActive(false);
                AGame.Instance.CurrPlayer.RefreshDisplay();
                AUIManager.Instance.ShowCurrentYearOverlay();
            });
        }

        public void ShowViewBlocker()
        {
            // This is the same blocker as in hotseat play, but with the inner panel and its next
            // button hidden, so it only covers the view.
            HotseatBlockerPanel.SetActive(true);
            HotseatInternalPanel.SetActive(false);
        }

        public bool IsHotseatBlockerVisible()
        {
            return HotseatBlockerPanel.activeSelf;
        }

        public void ShowGameModeUI(bool v)
        {
            SetMainUIVisibility(v);
        }

        public void ShowEditorModeUI(bool v)
        {
			EditorPanel.SetActive(v);
        }

        public void ForceRegionCheckUpdate()
        {
            RegionInfoPanel2.GetComponent<ARegionInfoPanel2>().ResetNextUpdateTime();
        }



        public bool HasPopupActive()
        {
		    // Counts as an active popup when the combat viewer, a card event dialog or the
		    // research dialog is open.
		    if (IsCombatViewerOpen())
		    {
			    return true;
		    }

		    if (GetActiveCardEventDialog() != null)
		    {
				return true;
		    }

		    if (ResearchDialog.activeSelf == true)
		    {
				return true;
		    }

		    return false;
        }

        public ACombatViewerNew GetCombatViewer()
        {
            return CombatViewer.GetComponent<ACombatViewerNew>();
        }

        public bool IsCombatViewerOpen()
        {
            // If the combat viewer object has no viewer component, the viewer counts as closed.
            var cv = GetCombatViewer();
            if (cv != null)
            {
                if (cv.gameObject.activeSelf)
                {
                    return true;
                }
            }

            return false;
        }

        public void CheckOptionsAndOpenCombatViewer(int combatCaptureID, ATileCoord combatCoord)
        {
            // The option is stored as a string and parsed into the show-setting enum.
            string combatOption = AOptionsManager.Instance.GetStringValue(AOptionsManager.cOptionCombatViewerAttackShow);
            AOptionCombatViewerShow useOption = AOptionCombatViewerShow.OptionAlways;
            // If parsing fails, the checks below are skipped and the viewer opens directly.
            if (Enum.TryParse(combatOption, out useOption))
            {
                if (useOption == AOptionCombatViewerShow.OptionNever)
                {
                    return;
                }

                if (useOption == AOptionCombatViewerShow.OptionAsAlert)
                {
                    int vPlayer = AGame.Instance.GetVisualizedPlayerNum();
					// In alert mode no viewer opens. A normal-severity combat alert carrying the
					// capture ID and tile is added for the visualized player.
					AGameAlert alert = AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_Combat, vPlayer, true);
                    alert.TargetParam = combatCaptureID;
                    alert.TargetCoord = combatCoord;

                    APlayer p = AGame.Instance.CurrPlayer;
                    if (p != null)
                    {
                        // The undo manager, when the current player has one, records the alert.
                        AUndoManager undoManager = p.GetComponent<AUndoManager>();
                        if (undoManager != null)
                        {
							undoManager.CaptureGameAlert(alert);
                        }
                    }

                    alert.OnBecomeCurrent();

                    return; // from this, not because alert is fatal
                }
            }
            

            OpenCombatViewer(combatCaptureID);
        }

        /// <summary>
        /// Only one combat can be replayed at a time. A request made while the viewer is open is
        /// logged and dropped.
        /// </summary>
        public void OpenCombatViewer(int combatCaptureID)
        {
            if (IsCombatViewerOpen() == true)
            {
                ALogger.LogWarning(String.Format("CombatViewer already in use; ignoring request to show combat {0}",combatCaptureID));
                return;
            }

            var cv = GetCombatViewer();
            if (cv != null)
            {
                cv.ReplayCombat(combatCaptureID);
                return;
            }

            ALogger.LogWarning(String.Format("No CombatViewer available to show combat {0}",combatCaptureID));
        }

        public void CloseCombatViewer()
        {
            if (IsCombatViewerOpen() == true)
            {
                var cv = GetCombatViewer();
                if (cv != null)
                {
                    cv.CloseDialog();
                }
            }
        }

        /// <summary>
        /// Registered dialogs are checked in opening order. The first one whose HandleEscapePressed
        /// returns true consumes the press. Otherwise the last dialog collected, the most recently
        /// opened, is closed if it allows closing, or is told that closing was blocked. Returns
        /// true whenever a dialog consumed the press.
        /// </summary>
        protected bool CloseOpenDialogs(bool checkEarlyOnly)
        {
            List<ADialogBase> foundDialogs = new List<ADialogBase>();

            foreach (var o in OpenDialogs)
            {
                // Null entries and objects without an ADialogBase are logged and skipped, but they
                // stay in OpenDialogs.
                if (o == null)
                {
                    ALogger.LogWarning("UIManager: Null entry in list of OpenDialogs!");
                    continue;
                }

                var d = o.GetComponent<ADialogBase>();
                if (d == null)
                {
                    ALogger.LogWarning("UIManager: Non ADialogBase in list of OpenDialogs!");
                    continue;
                }
                // In early-only mode, dialogs not flagged CheckEarlyClose are left for the second
                // pass.
                if (checkEarlyOnly && (!d.CheckEarlyClose))
                {
                    continue;
                }

                if (d.HandleEscapePressed())
                {
                    return true;
                }

                foundDialogs.Add(d);
            }

            if (foundDialogs.Count > 0) // there's an open dialog on top
            {
                ADialogBase test = foundDialogs[foundDialogs.Count - 1];
                if (test.AllowClose())
                {
                    test.CloseDialog();
                }
                else
                {
                    test.OnCloseDialogPrevented();
                }
                return true;
            }
            return false;
        }


        public bool HandleEscapePressed()
        {
            // test for close early
            bool didClose = CloseOpenDialogs(true);
            // Escape is handled in order of precedence: early-close dialogs, the message dialog,
            // the remaining dialogs, the city panel, command column flyouts, then the build
            // picker. A false result means nothing in the UI used the press.
            if (didClose) return true;

            // A message dialog that forbids closing swallows the press. One that closes
            // successfully also ends handling.
            if (AMessageDialog.Instance != null)
		    {
			    if (!AMessageDialog.Instance.AllowClose())
			    {
				    return true;
			    }

				if (AMessageDialog.Instance.CloseDialog())
			    { 
					return true;
			    }
			}

		    didClose = CloseOpenDialogs(false);
            if (didClose) return true;

            // The city panel is no dialog; it closes as its close button does
            if (IsCityPanelActive())
            {
                // The city panel is closed by invoking its close button's click, so the same close
                // handling runs as for a click.
                CityPanel.GetComponent<ACityPanel>().CloseButton.GetComponent<Button>().onClick.Invoke();
                return true;
            }

            ACommandColumn c = CommandColumn.GetComponent<ACommandColumn>();
            if (c.HasOpenFlyouts())
            {
                c.CloseFlyouts();
                return true;
            }

            ABuilderButtonPanel bbp = BuilderButtonPanel.GetComponent<ABuilderButtonPanel>();
            if (bbp.GetIsOpened())
            {
                ShowBuildImprovementPickerPanel(false, false);
                return true;
            }

            return false;
        }

        public void ClearDebugInfoText()
        {
            DebugInfoText.GetComponent<TMPro.TextMeshProUGUI>().text = "";
            DebugInfoText.SetActive(false);
        }

        public void AddDebugInfoText(string debugText)
        {
            // Text is appended with no separator, so callers must include their own line breaks.
            string s = DebugInfoText.GetComponent<TMPro.TextMeshProUGUI>().text + debugText;
            DebugInfoText.GetComponent<TMPro.TextMeshProUGUI>().text = s;
            DebugInfoText.SetActive(true);
        }

        public void SetAIStatusText(string statusText)
        {
        }

        public void RegisterInputField(InputField newField)
        {
            InputFields.Add(newField);
        }

        public bool AllowHotkeys()
        {
            // Hotkeys are blocked while any registered input field is active and focused, or, in
            // an online game, while the chat input is active.
            foreach (var inputField in InputFields)
            {
                if (inputField.gameObject.activeSelf && inputField.isFocused)
                {
                    return false;
                }
            }

            if (ANetworkManager.CheckIsOnline())
            {
                ALobbyChatPanel chatPanel = null;
                if (ChatPanel != null)
                {
                    chatPanel = ChatPanel.GetComponent<ALobbyChatPanel>();
                }

                if (chatPanel != null && chatPanel.IsChatInputActive())
                {
                    return false;
                }
            }

            return true;
        }

        public void ToggleCulturePowerPicker()
        {
            ACommandColumnModule mod = CommandColumn.GetComponent<ACommandColumn>().GetCommandModule(CommandColumnModuleType.CCM_Culture);
            if (mod != null)
            {
                // The picker's state is flipped. The closing sound is played here, and the opening
                // sound is played in ShowCulturePowerPicker.
                bool newVal = !mod.GetIsCulturePowerPickerOpen();

                ShowCulturePowerPicker(newVal);

                if (!newVal)
                {
                    ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXPowerPickerClosed);
                }

            }
        }

        public void ShowCulturePowerPicker(bool v)
        {
            var cc = CommandColumn.GetComponent<ACommandColumn>();

            // Opening the picker clears the selection and tooltips first.
            if (v)
            {
                AInputHandler.Instance.ClearSelection(true, true);
                ATooltipController.ClearTooltips();
            }

            // Any open command column flyouts are closed before the picker state changes.
            cc.CloseFlyouts();

            ACommandColumnModule mod = cc.GetCommandModule(CommandColumnModuleType.CCM_Culture);
            if (mod != null)
            {
                bool oldVal = mod.GetIsCulturePowerPickerOpen();
                mod.ShowCulturePowerPicker(v);

                // The open sound is played only on a change from closed to open, so repeated show
                // requests stay silent.
                if ((v) && (!oldVal))
                {
                    // only react if from closed to open...
                    ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXCulturePowerPanelOpen);
                }
            }
        }

        public void ShowDomainPowerPicker(bool v, string resKey)
        {
            ACommandColumn cc = CommandColumn.GetComponent<ACommandColumn>();
            ACommandColumnModule mod = cc.GetCommandModule(CommandColumnModuleType.CCM_Domains);
            // resKey selects a domain entry in the domains module. Nothing happens if no entry
            // matches.
            ACommandColumnDomainEntry entry = mod.GetDomainEntry(resKey);
            if (entry != null)
            {
                entry.ShowPowerPicker(v);
            }
        }

        public bool GetIsMainUIVisible()
        {
            // The command column header's active state stands in for the whole main UI's
            // visibility.
            return CommandColumnHeader.activeSelf;
        }

        public void SetupSpecialPowerPanel()
        {
            var player = AGame.Instance.GetVisualizedPlayer();

            string curPowerKey = player.GetSpecialPower();
            // The panel is hidden here and set up only when the player has a special power.
            // UpdateSpecialPowerPanelVisibility makes it visible later.
            SpecialPowerPanel.SetActive(false);

            if (String.IsNullOrEmpty(curPowerKey))
            {
                return;
            }

            var powerPanel = SpecialPowerPanel.GetComponent<ASpecialPowerPanel>();

            powerPanel.SetupPower(player);
            powerPanel.Refresh();
        }

        public bool GetSpecialPowerPanelShouldShow()
        {
            // The panel is not shown while a character entity is selected, while the main UI is
            // hidden, when there is no visualized player, or when that player has no special
            // power.
            AEntity e = AInputHandler.Instance.GetSafeSelectedEntity();
            if (e != null && e.GetComponent<AEntityCharacter>() != null)
                return false;

            if (!GetIsMainUIVisible())
                return false;

            var player = AGame.Instance.GetVisualizedPlayer();
            if (player == null)
                return false;

            string curPowerKey = player.GetSpecialPower();

            if (String.IsNullOrEmpty(curPowerKey))
                return false;

            return true;
        }

        public void UpdateSpecialPowerPanelVisibility()
        {
            bool showIt = GetSpecialPowerPanelShouldShow();
            SpecialPowerPanel.SetActive(showIt);
        }

        public void RefreshCityView()
        {
            if (IsCityPanelActive() == true)
            {
                CityPanel.GetComponent<ACityPanel>().Refresh();
            }
        }

        public void DoShowDialogEffect(string dialogCode, string extraParam)
        {
            // Only the "DialogPanelBrowser" code is handled. Others do nothing.
            if (dialogCode == "DialogPanelBrowser")
            {
                ADomainManager dm = AGame.Instance.GetVisualizedPlayer().GetComponent<ADomainManager>();
                List<string> domains = dm.GetChosenDomains(true);
                // This finds the highest tier among the chosen domains, or -1 when none are
                // chosen. For example, tiers 1, 3 and 2 give 3. It then clears pending
                // government-available alerts.
                int maxDomainTier = -1;
                foreach (string s in domains)
                {
                    int t = dm.GetDomainTier(s);
                    if (t > maxDomainTier)
                    {
                        maxDomainTier = t;
                    }
                }

                ShowGovernmentSelectDialog(maxDomainTier);
                AAlertManager.Instance.ClearMatchingAlertType(AGameAlertType.GAT_GovernmentAvailable, AGame.Instance.GetVisualizedPlayerNum());
            }
        }


        public void ShowGovernmentSelectDialog(int currentTier)
        {
            ANationalSpiritSelectDialog nsPanel = NationalSpiritSelectDialog.GetComponent<ANationalSpiritSelectDialog>();

            nsPanel.ShowBrowser(true, -1, currentTier);
            nsPanel.OpenDialog(null);
        }

        public string GetLastHelpTopic()
        {
            return LastHelpTopic;
        }

        public void ShowHelpTopic(string helpTopicKey, bool playSound)
        {
            // Body text, title text, image and video are all looked up from the topic key. For
            // example, topic "X" uses "Help-TopicText-X", "Help-TopicTitle-X" and the resource
            // path "Misc/Help/HelpTopic-X-Image".
            string helpTextKey = "Help-TopicText-" + helpTopicKey;
            string msg = AStringTable.Instance.GetString(helpTextKey);

            string pediaLink = AGame.Instance.GetVisualizedPlayer().GetHelpTopicInfopediaLink(helpTopicKey);

            // The topic and its link are stored so that HelpTopicMessageDialogDelegate can act on
            // the button the player presses.
            LastHelpTopic = helpTopicKey;
            LastHelpTopicInfopediaLink = pediaLink;

            string titleTextKey = "Help-TopicTitle-" + helpTopicKey;
            string title = AStringTable.Instance.GetString(titleTextKey);
            string auxMsg = string.Format(AStringTable.Instance.GetString("Help-TopicAlertTooltipFormat"), title);

            // Custom images, if any...
            string helpImageFile = string.Format("Misc/Help/HelpTopic-{0}-Image",helpTopicKey);
            // Each call attempts to load both an image and a video. When a video exists it is
            // shown in preference to the image.
            Sprite helpSprite = Resources.Load(helpImageFile, typeof(Sprite)) as Sprite;
            var helpVideo = UnityEngine.Resources.Load<UnityEngine.Video.VideoClip>(string.Format("Misc/Help/HelpTopic-{0}-Video", helpTopicKey));
            if (helpSprite == null && helpVideo == null)
            {
                ALogger.LogWarning("Could not find help sprite/video " + helpImageFile);
            }
            AAlertManager.Instance.AutoShowHelpAlerts = true; // if we're showing the help, reset it to true
            string dontShowStr = AStringTable.Instance.GetString("UI-HelpDialog-Minimize");

            // With an infopedia link, the dialog gets a third button that opens the infopedia.
            // Without one, the extra button text is empty.
            if (!String.IsNullOrEmpty(pediaLink))
            {
                string pediaStr = AStringTable.Instance.GetString("UI-HelpDialog-More");
                // option buttons, dismiss, go to pedia
                if (helpVideo != null)
                {
                    AUIHelpers.OpenHelpDialog(msg,
                                              auxMsg,
                                              helpVideo,
                                              playSound,
                                              HelpTopicMessageDialogDelegate,
                                              dontShowStr,
                                              pediaStr);
                }
                else
                {
                    AUIHelpers.OpenHelpDialog(msg,
                                              auxMsg,
                                              helpSprite,
                                              playSound,
                                              HelpTopicMessageDialogDelegate,
                                              dontShowStr,
                                              pediaStr);
                }
            }
            else
            {
                // options buttons keep or dismis
                if (helpVideo != null)
                {
                    AUIHelpers.OpenHelpDialog(msg,
                                              auxMsg,
                                              helpVideo,
                                              playSound,
                                              HelpTopicMessageDialogDelegate,
                                              dontShowStr, "");
                }
                else
                {
                    AUIHelpers.OpenHelpDialog(msg,
                                              auxMsg,
                                              helpSprite,
                                              playSound,
                                              HelpTopicMessageDialogDelegate,
                                              dontShowStr, "");
                }
            }
        }

        public void HelpTopicMessageDialogDelegate(int buttonIndex)
        {
            // Button 0 marks the topic through a help command and clears its pending help alerts.
            // Button 1 turns auto-show off. Button 2 opens the stored infopedia link.
            if (buttonIndex == 0)
            {
                // keep for later / dismiss
                ACommandManager.Instance.CommandHelpTopic(AGame.Instance.GetVisualizedPlayer(), 
                                                          APlayer.cHelpTopicCommandMark, 
                                                          LastHelpTopic, 
                                                          "NONE",
                                                          false);
                AAlertManager.Instance.ClearMatchingAlertTypeByCardID(AGameAlertType.GAT_HelpTopic, LastHelpTopic, AGame.Instance.GetVisualizedPlayerNum());
            }
            else if (buttonIndex == 1)
            {
                // don't show again
                AAlertManager.Instance.AutoShowHelpAlerts = false;
            }
            else if (buttonIndex == 2)
            {
                if (!String.IsNullOrEmpty(LastHelpTopicInfopediaLink))
                {
                    ShowInfopediaDialog(LastHelpTopicInfopediaLink);
                }
            }
            // The help dialog's toggle handler is notified for the last topic whichever button was
            // pressed.
            ViewHelpDialog.GetComponent<AHelpDialog>().OnDontShowToggleChanged(LastHelpTopic);
        }

        public void ShowGameDataNotification(string notifyParam, string gdKey, float oldVal, float newVal, ACard fromCard)
        {
            System.Text.StringBuilder builder = new System.Text.StringBuilder();
            if (fromCard != null)
            {
                // When a card caused the change, its title becomes the first line.
                builder.AppendLine(fromCard.GetCardTitle());
            }
            string strKey = "UI-Misc-GameDataNotification-" + notifyParam;
            string baseString = AStringTable.Instance.GetString(strKey);
            // In the format text, {0} is the change and {1} is the display name, prefixed by its
            // icon name when one exists. For example, old 5 and new 8 give a change of 3.
            float delta = newVal - oldVal;
            
            string displayName = AGame.Instance.GetGameDataDisplayName(gdKey);
            string icon = AGame.Instance.GetOptionalIconName(gdKey);
            if (!String.IsNullOrEmpty(icon))
            {
                displayName = icon + " " + displayName;
            }

            string deltaSentence = String.Format(baseString, delta, displayName);
            builder.AppendLine(deltaSentence);

            AUIHelpers.OpenMessageDialog(builder.ToString());
        }

        public void ShowReligionCreateDialog()
        {
            ReligionCreateDialog.GetComponent<AReligionCreateDialog>().OpenDialog(null);
        }

        public void ShowReligionOverviewDialog()
        {
            ReligionOverviewDialog.GetComponent<AReligionOverviewDialog>().OpenDialog(null);
        }

        public void ShowSocialFabricDialog()
        {
            var player = AGame.Instance.GetVisualizedPlayer();
            SocialFabricDialog.GetComponent<ASocialFabricDialog>().OpenDialog(player.gameObject);
        }

        public void ShowFactionDialog()
        {
            var player = AGame.Instance.GetVisualizedPlayer();
            var fdPanel = FactionViewDialog.GetComponent<AFactionViewDialog>();
            fdPanel.OpenDialog(player.gameObject);
            // The faction panel is refreshed after it opens.
            fdPanel.Refresh();
        }

        public void ShowMegaprojectDialog()
        {
            var player = AGame.Instance.GetVisualizedPlayer();
            MegaprojectViewDialog.GetComponent<AMegaprojectViewDialog>().OpenDialog(player.gameObject);
        }

        public void ShowCityLinkPickerDialog(AEntityTile targetTile)
        {
            var city = targetTile.GetCity(false);
            // The dialog is opened for the city that owns the target tile.
            CityLinkPickerDialog.GetComponent<ACityLinkPickerDialog>().OpenDialog(city.gameObject);
        }

        public void ShowBuildHelperDialog(ACity c)
        {
            BuildHelperDialog.GetComponent<ABuildHelperDialog>().OpenDialog(null);
            // The region is assigned after the dialog opens.
            BuildHelperDialog.GetComponent<ABuildHelperDialog>().SetRegion(c);
        }

        public void ShowInfopediaDialog(string contentCode)
        {
            InfopediaDialog.GetComponent<AInfopediaDialog>().OpenDialog(null);
            // The content code is assigned after the infopedia opens.
            InfopediaDialog.GetComponent<AInfopediaDialog>().SetContent(contentCode, true);
        }

        public void PostLoad()
        {
			ChatPanel.GetComponent<ALobbyChatPanel>().Setup();

			// After loading, the minimap is enabled and loads its filter settings for the
			// visualized player, and the special power panel is set up for that player.
			MinimapPanel.GetComponent<AMinimapPanel>().SetActive(true);
            MinimapPanel.GetComponent<AMinimapPanel>().LoadFilterSettings(AGame.Instance.GetVisualizedPlayer());

            SetupSpecialPowerPanel();
        }

        public void RefreshMultiplayerStatus()
        {
            // The pending redraw is cleared and the text hidden first. Each early return below
            // therefore leaves the status hidden with no redraw scheduled.
            MultiplayerStatusTimeRefreshNeeded = 0;
            MultiplayerStatusText.SetActive(false);

            if (!ANetworkManager.CheckIsOnline())
            {
                return; // not in online game
            }

            int readyPlayersCount;
            int alivePlayersCount;
            float timeRemaining;
            ANetworkManager.Instance.GetReadyPlayerInfo(out readyPlayersCount, out alivePlayersCount, out timeRemaining);

            // Nothing is shown when no player is ready yet, or when every living player is ready.
            if ((readyPlayersCount == 0) ||
                (readyPlayersCount == alivePlayersCount))
            {
                return; // no UI just yet / everyone is good to go
            }

            if (AGame.Instance.CurrentPhase != GamePhase.cPhasePlayerAction)
            {
                return;
            }

            string displayFmt = "{0} / {1} Players Ready";
            string displayFmt2 = "{0} / {1} Players Ready\r\n{2}:{3}";

            string readyDisplay = "";

            if (timeRemaining >= 0f)
            {
                // The remaining time is split into minutes and zero-padded seconds. For example,
                // 125.7 s displays as 2:05.
                int nMins = Mathf.FloorToInt(timeRemaining/60f);
                int nSecs = Mathf.FloorToInt(timeRemaining - (nMins*60));
                float ageRefreshInterval = 0.2f;

                readyDisplay = string.Format(displayFmt2,
                    readyPlayersCount, alivePlayersCount,nMins, nSecs.ToString("D2"));

                // While a countdown runs, Update calls this method again 0.2 s later so the
                // displayed seconds keep ticking.
                MultiplayerStatusTimeRefreshNeeded = Time.fixedTime + ageRefreshInterval;
            }
            else
            {
                // A negative time remaining means no countdown, so only the ready count is shown
                // and no redraw is scheduled.
                readyDisplay = string.Format(displayFmt,
                    readyPlayersCount, alivePlayersCount);                
            }

            MultiplayerStatusText.GetComponent<TMPro.TextMeshProUGUI>().text = readyDisplay;
            MultiplayerStatusText.SetActive(true);
        }

        public void ShowBuildImprovementPickerPanel(bool showPanel, bool secondaryPanelControl)
        {
            BuilderButtonPanel.GetComponent<ABuilderButtonPanel>().ShowBuildImprovementPickerPanel(showPanel, secondaryPanelControl);
        }

        public void SetImprovementPickerPanelAlert(bool showAlert)
        {
            BuilderButtonPanel.GetComponent<ABuilderButtonPanel>().SetAlertStatus(showAlert);
            if (showAlert)
            {
                // The turn on which the builder alert was raised is recorded.
                LastImprovementPointWarningTurn = AGame.Instance.TurnCount;
            }
        }

        public void SetPrimaryUnitLayer(int unitLayer)
        {
            // Only the air and normal layers are accepted. Any other value is logged and ignored.
            if (unitLayer != AGame.cUnitLayerAir &&
                unitLayer != AGame.cUnitLayerNormal)
            {
                ALogger.LogWarningFormat("Setting invalid unit layer: {0}",unitLayer);
                return;
            }

            // A change moves the previous primary layer to secondary. On-screen units are
            // repositioned even when the layer did not change.
            if (PrimaryUnitLayer != unitLayer)
            {
                SecondaryUnitLayer = PrimaryUnitLayer;
                PrimaryUnitLayer = unitLayer;
            }

            UpdateOnScreenUnitPositions(false);
        }

        public void SwapPrimaryUnitLayer()
        {
            int swapVal = PrimaryUnitLayer;
            PrimaryUnitLayer = SecondaryUnitLayer;
            SecondaryUnitLayer = swapVal;

            // After a swap, only locations with units on both layers need repositioning.
            UpdateOnScreenUnitPositions(true);
        }

        public void UpdateOnScreenUnitPositions(bool mixedUnitLayersOnly)
        {
            // The location list is borrowed from the pool and returned after use.
            var locals = AObjectPoolManager.LocationListPool.Get();
            AMapController.Instance.GetOnScreenLocations(locals);

            foreach(var loc in locals)
            {
                loc.UpdateUnitPositions(mixedUnitLayersOnly, false, false);
            }

            AObjectPoolManager.LocationListPool.Return(locals);
        }

        public void ShowPostVictoryDialogButton()
        {
            SetMainUIVisibility(false);

            var cb = PostVictoryDialogButton.GetComponent<Button>();

            cb.onClick.RemoveAllListeners();

            // The button is rewired to reopen the victory or defeat dialog matching the stored
            // game-over type. The main UI is hidden while the button is shown.
            bool isVictory = AGame.Instance.IsGameOverResultVictory(AGame.Instance.GameOverType);

            GameObject dialog = GetGameOverDialog(isVictory);

            AGameOverDialog dlg = dialog.GetComponent<AGameOverDialog>();
            cb.onClick.AddListener(() => 
            {
                dlg.OpenDialog(null);
            });

            PostVictoryDialogButton.SetActive(true);
        }

        public void EnterPowerTargetingMode(string powerID)
        {
            // The picker is closed and the power is recorded as the player's selected culture
            // power before targeting begins.
            AUIManager.Instance.ShowCulturePowerPicker(false);

            var p = AGame.Instance.GetVisualizedPlayer().GetComponent<APlayer>();
            ACulturePower cpd = p.GetComponent<ACulturePowerManager>().GetCulturePower(powerID);

            p.SetSelectedCulturePower(powerID);

            string pfn = cpd.ParamHelper.GetStringParam(ACulturePowerManager.cParamTargetingPrefab);
            // A power that names a targeting prefab gets that prefab as the cursor hover object.
            if (!String.IsNullOrEmpty(pfn))
            {
                AInputHandler.Instance.SetCursorModeHoverPrefab(pfn);
            }

            ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXPowerPickerButtonClicked);

            // An immediate power issues its culture command right away with no target. Other
            // powers switch the cursor into culture-targeting mode.
            if (cpd.ParamHelper.GetBoolParam(ACulturePowerManager.cTargetImmediate))
            {
                ACommandManager.Instance.CommandUseCulture(null, powerID);
            }
            else
            {
                AInputHandler.Instance.SetCursorMode(CursorMode.CM_CultureTarget);
            }
        }

        public void CloseFloatingPopups()
        {
            ShowCulturePowerPicker(false);
        }

        public bool IsCityPanelActive()
        {
            return CityPanel.activeSelf;
        }

        public void RefreshProductionPickerPanel()
        {
            if (!IsCityPanelActive())
            {
                return;
            }

            CityPanel.GetComponent<ACityPanel>().RefreshProductionPickerPanel();
        }

        public void ShowGameLog(int forPlayer)
        {
            AGameLog dialog = GameLog.GetComponent<AGameLog>();
            dialog.SetPlayer(forPlayer);
            dialog.OpenDialog(null);
        }

        public void HandlePlayerReminder(string reminderKey)
        {
            var player = AGame.Instance.GetVisualizedPlayer();
            PlayerReminderType prt;
            string rem;
            // The reminder key is split into a type and a remainder. An unsplittable key does
            // nothing.
            if(!player.SplitReminderKey(reminderKey, out prt, out rem))
            {
                return;
            }
            if (prt == PlayerReminderType.PRT_DirectPower)
            {
                var cp = player.GetComponent<ACulturePowerManager>().GetCulturePower(rem);
                if (cp == null)
                {
                    ALogger.LogWarning("invalid power " + rem);
                    return;
                }
                // A direct-power reminder opens the power picker on the domain entry whose key is
                // the resource prefix followed by the power's domain.
                string domainKey = AGame.cGameDataResourcePrefix + cp.Domain;
                ShowDomainPowerPicker(true, domainKey);
            }
            else if (prt == PlayerReminderType.PRT_Improvement)
            {
                ShowBuildImprovementPickerPanel(true, false);
            }
            else if (prt == PlayerReminderType.PRT_DomainReward)
            {
                var ec = ADeckManager.Instance.FindCardAuto(rem, DeckZone.DZ_Definition);
                if( ec == null )
                {
                    ALogger.LogWarning("Could not find reminder card " + rem);
                    return;
                }
                string domainPart, restPart;
                // A domain-reward reminder looks up its card definition and toggles the domain
                // dialog named by the domain part of the card ID.
                ACard.SplitID(ec.ID, out domainPart, out restPart);
                ToggleOrSwitchDomainDialog( domainPart );
            }
        }

        public void CreateObservedBattleFX(ALocation atLoc)
        {
            if (ObservedBattleFXPrefab == null)
            {
                return;
            }

            // Effect objects are kept so that ClearObservedBattleFX can destroy them at the start
            // of the next human turn.
            GameObject go = AGame.Instance.CreateFXPrefab(ObservedBattleFXPrefab, atLoc, null);
            ObservedBattleFX.Add(go);
        }

        public void ClearObservedBattleFX()
        {
            foreach (var go in ObservedBattleFX)
            {
                Destroy(go);
            }
            ObservedBattleFX.Clear();
        }

        public Sprite GetNeedsIconFromLevel(int needsIconLevel, out Color useNeedsColor)
        {
            useNeedsColor = Color.white;
            // An empty icon list returns no sprite with a white color. Mismatched list counts also
            // return no sprite.
            if (NeedsIconsByLevel.Count == 0)
            {
                return null;
            }
            if (NeedsIconsByLevel.Count != NeedsColorsByLevel.Count)
            {
                ALogger.LogWarning(String.Format("Count mismatch for needs {0} vs {1}!", NeedsIconsByLevel.Count, NeedsColorsByLevel.Count));
                return null;
            }
            // Levels beyond the list clamp to the last entry. For example, with 3 entries, level 5
            // uses index 2.
            if (needsIconLevel >= NeedsIconsByLevel.Count)
            {
                needsIconLevel = NeedsIconsByLevel.Count - 1;
            }

            Sprite t = NeedsIconsByLevel[needsIconLevel];
            useNeedsColor = NeedsColorsByLevel[needsIconLevel];

            return t;
        }

        public void SetTargetingMode(CursorMode cm)
        {
            // The panel is shown only when the string table has "UI-CursorModeHelp-" followed by
            // the mode name. That text's {0} receives a mode-specific item name, which is empty
            // for modes not listed below.
            string key = string.Format("UI-CursorModeHelp-{0}", cm.ToString());
            if (AGame.Instance.CurrPlayer == null)
            {
                TargetingModePanel.SetActive(false);
                return;
            }
            var player = AGame.Instance.GetVisualizedPlayer();
            string helpString;
            if (AStringTable.Instance.CheckGetString(key, out helpString))
            {
                string targetItemName = "";
                switch (cm)
                {
                    case CursorMode.CM_BuildImprovement:
                        {
                            targetItemName = AEntityInfoManager.Instance.Get(AInputHandler.Instance.CursorBuildImprovementType).GetDisplayName(player);
                            break;
                        }
                    case CursorMode.CM_CultureTarget:
                        {
                            var curPowerKey = player.GetSelectedCulturePower();
                            targetItemName = AGame.Instance.GetPowerDisplayName(curPowerKey, player);
                            break;
                        }

                    case CursorMode.CM_AbilityTarget:
                        var curCard = player.PendingAction;
                        if (curCard != null)
                        {
                            targetItemName = curCard.GetCardTitle();
                        }
                        break;
                }
                string msg = string.Format(AStringTable.Instance.GetString(key), targetItemName);
                TargetingModeText.GetComponent<TMPro.TextMeshProUGUI>().text = msg;

                TargetingModePanel.SetActive(true);
            }
            else
            {
                TargetingModePanel.SetActive(false);
            }
        }

        public static void DestroyInstance()
        {
            // Both the canvas, which survives scene loads by itself, and the manager's GameObject
            // are destroyed before Instance is cleared.
            if (Instance == null) return;

            Destroy(Instance.UICanvas);
            Destroy(Instance.gameObject);

            Instance = null;
        }

        protected void ShowAITurnText(APlayer currPlayer)
        {
            // A null player or a finished game hides the AI-turn banner.
            if ((currPlayer == null) || AGame.Instance.IsGameOver)
            {
                AITurnTextPanel.SetActive(false);
                return;
            }

            AITurnTextPanel.SetActive(true);

            // The banner shows the player's nation name, flag and player color.
            AITurnTextLabel.GetComponent<TextMeshProUGUI>().text = currPlayer.GetNationName(true);
            AITurnTextFlag.GetComponent<Image>().sprite = currPlayer.GetFlagSprite();
            AITurnTextColorStrip.GetComponent<Image>().color = currPlayer.GetPlayerColor(false);
        }

        // world -> screen -> canvas -> (screen) -> local (to object with rect)
        public static Vector2 ClampUIPositionToScreen(RectTransform rt, Vector2 screenPos, float bottomAreaBuffer, out bool wasOnScreen, out bool[] clampFlags)
        {
            // screenPos is treated as the rect's top-left corner, with y at its top edge. It is
            // clamped inside the camera's screen area and above bottomAreaBuffer, then turned into
            // a center position written to rt.position. For example, a 200×100 rect at (-20, 50)
            // on a 1920×1080 screen with buffer 0 becomes a corner at (0, 100), sets flags 3 and
            // 2, reports wasOnScreen false, and returns the center (100, 50).
            Vector2 UISize = rt.sizeDelta;

            Vector2 localPos = screenPos;

            // The clamp flags are indexed 0 top, 1 right, 2 bottom and 3 left.
            clampFlags = new bool[4];
            // clamp to screen
            if (localPos.x < 0)
            {
                clampFlags[3] = true;
                localPos.x = 0;
            }
            // The top edge must be at least one rect height up, so the bottom edge stays at or
            // above the screen bottom.
            if (localPos.y < UISize.y)
            {
                localPos.y = UISize.y;
                clampFlags[2] = true;
            }

            // The camera's viewport corner (1, 1) gives the screen's right and top limits in
            // pixels.
            Vector3 botRight = AInputHandler.Instance.GameCamera.ViewportToScreenPoint(new Vector3(1f, 1f, 0f));
            if (localPos.x + UISize.x > botRight.x)
            {
                localPos.x = botRight.x - UISize.x;
                clampFlags[1] = true;
            }
            if (localPos.y > botRight.y)
            {
                localPos.y = botRight.y;
                clampFlags[0] = true;
            }
            // end clamp

            // clamp so it doesn't overlap UI stuff on the bottom
            if (localPos.y - UISize.y < bottomAreaBuffer)
            {
                // This raises the rect so that its bottom edge sits on the buffer line. It counts
                // as a bottom clamp.
                localPos.y = bottomAreaBuffer + UISize.y;
                clampFlags[2] = true;
            }

            // wasOnScreen is true only when no clamping moved the position.
            if (localPos == screenPos)
            {
                wasOnScreen = true;
            }
            else
            {
				wasOnScreen = false;
            }

            // The position moves from the top-left corner to the rect's center before it is
            // applied.
            localPos.x += UISize.x * 0.5f;
            localPos.y -= UISize.y * 0.5f;
            rt.position = localPos;

            return localPos;
        }

        public static float GetScaleFactor()
        {
            // The manager's canvas is used first, then an object named "UICanvas". If neither has
            // a Canvas, 1 is returned.
            GameObject canvasGO = null;
            if (Instance != null)
            {
                canvasGO = Instance.UICanvas;
            }

            if (canvasGO == null)
            {
                canvasGO = GameObject.Find("UICanvas");
            }

            if (canvasGO == null)
            {
                return 1f;
            }

            Canvas usCanvas = canvasGO.GetComponent<Canvas>();
            if (usCanvas == null)
            {
                return 1f;
            }

            // This is the inverse of the canvas scale, converting screen pixels to canvas units.
            // For example, a scaleFactor of 2 returns 0.5.
            return 1f / usCanvas.scaleFactor;
        }

        public static Vector3 GetScaleFactorVector()
        {
            float scale = GetScaleFactor();
            return new Vector3(scale, scale, 1f);
        }

        public static string GetWatermarkText(bool forceReset=false)
        {
            // The text is rebuilt when forced or when the cache is empty. Reading the build file
            // here also refreshes BuildVersion.
            if (forceReset ||
                String.IsNullOrEmpty(WatermarkText))
            {
                string path = Application.dataPath + "/buildversion.txt";
                string version = "ATLAS";
                
                if (!File.Exists(path))
                {
                    ALogger.LogWarningFormat("Could not find build version text file: {0}", path);
                }
                else
                {
                    version = File.ReadAllText(path);
                    BuildVersion = AGame.TrimTrailingWhitespace(version, false);
                }
                
                string seedStr = "Not Generated";

                // The seed is shown only when game constants exist and the seed is not -1.
                if (AGameConstants.Instance != null && AGameConstants.Instance.GetSeed() != -1)
                {
                    seedStr = AGameConstants.Instance.GetSeed().ToString();
                }

                WatermarkText = string.Format("\r\nBuild {0}\r\nSeed {1}\r\nATLAS - CONFIDENTIAL",version,seedStr);
            }

            return WatermarkText;
        }

        private static void LoadBuildVersion()
        {
            string path = Application.dataPath + "/buildversion.txt";
            // When the file is missing, BuildVersion stays empty, so GetBuildText and
            // GetBuildVersion try to load it again on every call.
            if (!File.Exists(path))
            {
                ALogger.LogWarningFormat("Could not find build version text file: {0}", path);
               
                return;
            }

            BuildVersion = AGame.TrimTrailingWhitespace(File.ReadAllText(path), false);
        }

        public static string GetBuildText()
        {
            if (string.IsNullOrEmpty(BuildVersion))
            {
                LoadBuildVersion();
            }
            return CreateBuildText(BuildVersion);
        }

        public static string CreateBuildText(string buildVersion)
        {
            // The build version fills {0} of the format string looked up by cBuildVersionFormat.
            return String.Format(AStringTable.Instance.GetString(cBuildVersionFormat), buildVersion);
        }

        public static string GetBuildVersion()
        {
            if (String.IsNullOrEmpty(BuildVersion))
            {
                LoadBuildVersion();
            }
            return BuildVersion;
        }

        public void OnEmptyTileSelected(ATileCoord sc)
        {
        }

        public void OnTurnBegin(APlayer turnPlayer)
        {
            // At the start of a human turn, help alerts may auto-show again and battle effects
            // from observed combats are removed.
            if (turnPlayer.PlayerType == APlayerType.PT_Human)
            {
                AAlertManager.Instance.AutoShowHelpAlerts = true;

                ClearObservedBattleFX();
            }
        }

        public void OnAgeEntered()
        {
            CommandColumnHeader.GetComponent<ACommandColumnHeader>().RefreshAgeText();

        }

        public void OnUnitMoveBegin(AEntityCharacter e)
        {
            // The army panel is locked while a unit moves. OnUnitMoveCompleted unlocks it once the
            // unit has no queued commands left.
            ArmyPanel.GetComponent<AArmyPanel>().SetLocked(true);
        }

        public void OnUnitMoveCompleted(AEntityCharacter movingEnt)
        {
            var player = AGame.Instance.GetPlayer(movingEnt.PlayerNum);
            // Only human players' moves are handled. Online, only the current player's moves are.
            if (player.PlayerType != APlayerType.PT_Human)
                return; // only show this dialog for human player

            if (ANetworkManager.CheckIsOnline() && player.PlayerNum != AGame.Instance.GetCurrentPlayerNum())
            {
                return;
            }

            // The UI is updated only if the moved unit is still the selected entity.
            if (AInputHandler.Instance.SelectedEntity == movingEnt)
            {
                var location = AInputHandler.Instance.SelectedLocation;
                if (location != null)
                {
                    // The selected location's units are re-enabled and repositioned before the
                    // unit is reselected without zoom or sound.
                    location.SetIsEnabledOnUnits();
                    location.UpdateUnitPositions(false, false, false);
                }

                var selectable = movingEnt.GetComponent<ASelectable>();
                AInputHandler.Instance.SetSelection(selectable, skipSelectedLocationZoom: false, playsound: false, closeInfopanel: false, closeMenus: false);

                // With commands still queued, the army panel stays locked, so a multi-step move
                // keeps it frozen until the last step.
                if (ACommandManager.Instance.GetQueuedCommandCount(movingEnt.gameObject) == 0)
                {
                    ArmyPanel.GetComponent<AArmyPanel>().SetLocked(false);
                    ArmyPanel.GetComponent<AArmyPanel>().SetLocation(movingEnt.CurrentLoc, true);
                }

                bool skipToNext = false; // set this to be an auto-detect setting based on entering range of city likely
                if (!movingEnt.IsArmyIdle() && skipToNext)
                {
                    AGame.Instance.CycleNextOrEnd(false);
                }

                AInputHandler.Instance.DoIdleCheck();
            }
        }

        public void OnCitySelected(AEntityTile cityTile)
        {
            // A null tile means leaving city view. The city or vassal panel is hidden and then its
            // close handler runs.
            if (cityTile == null)
            {
                if (IsCityPanelActive())
                {
                    CityPanel.SetActive(false);
                    CityPanel.GetComponent<ACityPanel>().OnCloseButtonPressed();


                }

                if (VassalPanel.activeSelf)
                {
                    VassalPanel.SetActive(false);
                    VassalPanel.GetComponent<AVassalPanel>().OnCloseButtonPressed();
                }

                // Camera scrolling is re-enabled unless the previous close-button path already did
                // it. When a close button was pressed, the next null selection skips this step
                // once and resets the skip flag.
                if (!AvoidDuplicateCameraAllow)
                {
                    AInputHandler.Instance.SetAllowCameraScrolling(true);
                    if (CityVassalCloseButtonPressed)
                    {
                        AvoidDuplicateCameraAllow = true;
                        CityVassalCloseButtonPressed = false;
                    }
                }
                else
                {
                    AvoidDuplicateCameraAllow = false;
                }

                // The main UI and the normal ambient sound come back when city view closes.
                SetMainUIVisibility(true);

                AAmbientSoundManager.Instance.ClearAmbientOverride();

                return;
            }

            bool doShow = true;
            // Online, while local commands are locked, the city view does not open.
            if (ANetworkManager.CheckIsOnline() && ACommandManager.Instance.LocalCommandLocked)
            {
                doShow = false;
            }

            // Opening city view hides the main UI and army panel, starts the "City" ambient
            // override with a 0.25 s fade, and disables camera scrolling. Nothing happens if the
            // city panel is already open.
            if (!IsCityPanelActive() && doShow )
            {
                SetMainUIVisibility(false);

                ShowArmyPanel(false, null, true);
                AAmbientSoundManager.Instance.PlayAmbientOverride("City", "", fadeTime: 0.25f);

                // Vassal cities open the vassal panel. Other cities open the city panel.
                if (cityTile.GetCity(false).IsVassal())
                {
                    var vp = VassalPanel.GetComponent<AVassalPanel>();
                    VassalPanel.SetActive(true);
                    vp.SetCityTile(cityTile);
                }
                else
                {
                    CityPanel.GetComponent<ACityPanel>().SetCityTile(cityTile);
                    CityPanel.SetActive(true);
                }

                AInputHandler.Instance.SetAllowCameraScrolling(false);
            }
        }
                
		/// <summary>
		/// Every branch returns true, so the menu closes after any selection. Failures are logged
		/// or dropped silently.
		/// </summary>
		public bool OnEntityMenuSelection(string payload, GameObject targetObj)
        {
			// The payload is comma-separated: action, card ID, then entity ID. Only the card-play
			// action is handled.
			List<string> payloadTokens = AGame.Split(payload, ',');
			if(payloadTokens[0] == cMenuPlayCard)
			{
				AEntity card = AGame.Instance.FindEntityByID(payloadTokens[2],true);
				string cardid = payloadTokens[1];
				ACard targetCard = null;
				// The card is searched in the entity's own cards first, then in the current deck
				// zone, and finally among the definitions.
				targetCard = card.FindPlayerCard(cardid);
				if (targetCard == null)
				{
					targetCard = ADeckManager.Instance.FindCardAuto(cardid, DeckZone.DZ_Current);
				}
				if (targetCard == null)
				{
					targetCard = ADeckManager.Instance.FindCardAuto(cardid, DeckZone.DZ_Definition);
				}
				if (targetCard == null)
				{
					ALogger.LogWarningFormat("OnEntityMenuSelection, player card {0} could not be found!", cardid);

					return true;
				}
				// A mismatch between the clicked object and the payload's entity is only logged.
				// The payload's entity is still used.
				if(targetObj.GetComponent<AEntity>() != card)
				{
					ALogger.LogWarningFormat("ALocationPanel.OnEntityMenuSelection - target mismatch?  {0} vs {1}", targetObj, card.gameObject);
				}

				targetCard.SetEntitySource(card.gameObject);
				// A card that uses action points is played only while the selected entity stands
				// on ClickEntityLocation.
				if (targetCard.UseActionPoint)
				{
				    if (AInputHandler.Instance.SelectedEntity == null ||
				        AInputHandler.Instance.SelectedEntity.CurrentLoc != ClickEntityLocation)
				    {
				        return true;
				    }
				}

				// A card still on cooldown for this entity is not played.
				if (targetCard.CheckCooldown(card)>0)
				{
					return true;
				}

				// The card is played or shown for the current player.
				AGame.Instance.ShowOrPlayCard(targetCard, AGame.Instance.GetCurrentPlayerNum());
			}
			return true;
        }

        public void OnSettingsButtonPressed()
        {
            ShowGameMenu();
        }

        public void OnPlayersButtonPressed()
        {
            OpenDiplomacyOverview();
        }

        public void OnTimelineButtonPressed()
        {
            ShowTimelineDialog();
        }

        public void OnCombatResolved(ATileCoord atLoc)
        {
            AEntityTile tile = AMapController.Instance.GetTile(atLoc);
            if (tile == null)
            {
                return;
            }

            // A combat on a city tile makes that city recompute its economy and update its frame.
            if (tile.IsCity(true))
            {
                tile.GetComponent<ACity>().FullRefreshEconomy(true);
                tile.GetComponent<ACity>().UpdateFrame();
            }
        }

        public void OnMusicTrackChanged(string newTrackID)
        {
            if (MusicInfoPanel == null)
            {
                return;
            }

            // At zero music volume the track panel is hidden.
            if (AMusicManager.Instance.GetVolume() == 0)
            {
                MusicInfoPanel.SetActive(false);
                return;
            }

            MusicInfoPanel.SetActive(true);

            AMusicTrackInfo trackInfo = AMusicManager.Instance.GetTrackInfo(newTrackID);
            if (trackInfo == null)
            {
                return;
            }

            string trackNameKey = "Music-TrackName-" + trackInfo.MusicID;
            string infoKey = "Music-TrackInfo-" + trackInfo.AuthorID;

            string trackStr = "";
            // Without a name string, the track ID is shown in square brackets.
            if (!AStringTable.Instance.CheckGetString(trackNameKey, out trackStr))
            {
                // fall back on ID...
                trackStr = "[" + newTrackID + "]";
            }
            string infoStr = "";
            AStringTable.Instance.CheckGetString(infoKey, out infoStr);

            // fade in/out of track/artist

            TMPro.TextMeshProUGUI tmpTextTrackName = MusicInfoTrackName.GetComponent<TMPro.TextMeshProUGUI>();
            // New text is set before the fades start, and the fades animate the text's alpha.
            tmpTextTrackName.text = trackStr;
            TMPro.TextMeshProUGUI tmpTextExtra = MusicInfoExtra.GetComponent<TMPro.TextMeshProUGUI>();
            tmpTextExtra.text = infoStr;

            float fadeInTime = 0.75f;
            float stayTime = 5.00f;

            // Running sequences are killed without completing them, so a quick track change starts
            // its fade from the current alpha instead of jumping to the end state.
            if (TrackNameTweenSequence != null)
            {
                TrackNameTweenSequence.Kill(false);
            }
            if (TrackInfoTweenSequence != null)
            {
                TrackInfoTweenSequence.Kill(false);
            }

            // Each text fades in over 0.75 s, stays for 5 s and fades out over 0.75 s, 6.5 s in
            // all. It then clears its own sequence field.
            TrackNameTweenSequence = DOTween.Sequence();
            TrackNameTweenSequence.Append(tmpTextTrackName.DOFade(1f, fadeInTime)) // fade in
                                .AppendInterval(stayTime) // stay
                                .Append(tmpTextTrackName.DOFade(0, fadeInTime)) // fade out
                                .OnComplete(() =>
                                {
                                    TrackNameTweenSequence = null;
                                });

            TrackInfoTweenSequence = DOTween.Sequence();
            TrackInfoTweenSequence.Append(tmpTextExtra.DOFade(1f, fadeInTime)) // fade in
                .AppendInterval(stayTime) // stay
                .Append(tmpTextExtra.DOFade(0, fadeInTime)) // fade out
                .OnComplete(() =>
                {
                    TrackInfoTweenSequence = null;
                });
        }

        protected void OnUndoButtonPressed()
        {
            AUndoManager undoer = AGame.Instance.GetVisualizedPlayer().GetComponent<AUndoManager>();
            // Undo is issued only when the visualized player has an undo manager.
            if (undoer != null)
            {
                // queues must be cleared and the server notified, so go through the command manager
                ACommandManager.Instance.CommandUndo();
            }
        }

        public void OnUnlockStateChanged()
        {
            CityPanel.GetComponent<ACityPanel>().OnUnlockStateChanged();
        }

        public void OnSelectedCulturePowerSet(string powerID)
        {
            if (SpecialPowerPanel.activeSelf == true)
            {
                SpecialPowerPanel.GetComponent<ASpecialPowerPanel>().Refresh();
            }
        }

        public void UpdatePhase(int turnCount, GamePhase currPhase)
        {
            // The next-turn button and the turn-start actions apply in the player action phase
            // when a human holds the turn.
            if (currPhase == GamePhase.cPhasePlayerAction &&
                AGame.Instance.CurrPlayer.PlayerType == APlayerType.PT_Human)
            {
                bool doturn = true;

                // Online, the turn belongs to this machine only when the current player number
                // equals the local player number.
                if (ANetworkManager.CheckIsOnline() && AGame.Instance.GetCurrentPlayerNum() != ANetworkManager.Instance.LocalPlayerNum)
                {
                    doturn = false;
                }

                if (doturn)
                {
                    UpdateNextTurnButton();

                    int pNum = AGame.Instance.GetCurrentPlayerNum();

                    // With auto-skip on, the game is advanced at once instead of selecting a unit
                    // or moving the camera.
                    if (AGame.Instance.AutoSkipHumanTurns)
                    {
                        AGame.Instance.DoNextThing(true);
                    }
                    else
                    {
                        AEntity unmovedUnit = AGame.Instance.GetNextIdleEntity(null);
                        // From turn 2 on, the first idle entity is selected. On turn 1, or when
                        // none is idle, the camera looks at the player's city unless that player
                        // is eliminated.
                        if (unmovedUnit != null && AGame.Instance.TurnCount > 1)
                        {
                            AInputHandler.Instance.SetSelection(unmovedUnit.GetComponent<ASelectable>(), skipSelectedLocationZoom: false, playsound: false, closeInfopanel: true, closeMenus: false);
                        }
                        else
                        {
                            APlayer player = AGame.Instance.GetPlayer(pNum);
                            if (player != null && !player.IsEliminated)
                                AGame.Instance.LookAtPlayerCity(pNum);
                        }
                    }

                    // The main UI, hidden when the last turn ended, is back for the player (a
                    // hotseat blocker brings it back with its own button)
                    if (AGame.Instance.IsHotseatGame() && !AGame.Instance.IsCloudHotseatGame())
                    {
                        ShowHotseatBlocker();
                    }
                    // While the hotseat blocker is up the display refresh waits, because the
                    // blocker's next button performs it when pressed.
                    if (!IsHotseatBlockerVisible())
                    {
                        AGame.Instance.CurrPlayer.RefreshDisplay();
                    }
                    NextTurnButton.SetActive(true);
                }
                else
                {
                    // Another machine's player holds the turn
                    NextTurnButton.SetActive(false);
                }
            }
            else if (currPhase == GamePhase.cPhasePlayerAction &&
                AGame.Instance.CurrPlayer.PlayerType == APlayerType.PT_AI &&
                AGame.Instance.DebugViewAIPlayers)
            {
                // The next-turn button is shown during AI turns only while AI players are being
                // debug-viewed.
                NextTurnButton.SetActive(true);
            }
            else
            {
                NextTurnButton.SetActive(false);
            }

            // Any non-human player in the action phase gets the AI-turn banner.
            if (currPhase == GamePhase.cPhasePlayerAction &&
                AGame.Instance.CurrPlayer.PlayerType != APlayerType.PT_Human)
            {
                ShowAITurnText(AGame.Instance.CurrPlayer);
            }

            // Every phase update ends with a deferred full refresh, which Update applies on its
            // next run.
            RefreshAllPanels();
        }

    }

}
