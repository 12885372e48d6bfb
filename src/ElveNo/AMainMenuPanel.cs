using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.Video;
using System.Runtime;

namespace ElveNo
{
    /// <summary>
    /// The MainMenuPanel class implements the main menu screen that the user sees when the game
    /// application first loads.  It provides bindings to methods that respond to button presses
    /// for buttons displayed on the main menu.
    /// 
    /// The class also loads the main video background and manages the play of looping background music.
    /// </summary>
    public class AMainMenuPanel : MonoBehaviour
    {
        #region PUBLIC_METHODS

        /// <summary>
        /// Event delegate definition for handling main menu button presses
        /// </summary>
        public delegate void MainMenuButtonPressDelegate();

        #endregion // PUBLIC_METHODS

        #region PUBLIC_MEMBERS

        /// <summary>
        /// Only one instance of a main menu should exist
        /// </summary>
        public static AMainMenuPanel Instance;

        /// <summary>
        /// Command line parameter that will cause the application to run the verification test and not show the
        /// main menu.
        /// </summary>
        public static string cCmdParamRunVerificationTest = "-runverificationtest";
        /// <summary>
        /// Configuration Option identifier for showing the hotseat lobby button
        /// </summary>
        public static string cOptionShowHotSeatLobbyButton = "ShowHotseatLobbyButton";

        /// <summary>
        /// Whether or not the hotseat lobby button will appear - Hiding this button does NOT disable hotseat games or
        /// hotseat lobbies from loading because of backwards compatibility.
        /// </summary>
        public static bool ShowHotSeatLobbyButton = true;

        /// <summary>
        /// When check startup params is true, allow the game to run the verification test on startup.
        /// </summary>
        [Header("Game Launch")]
        public bool CheckStartupParams = true;

        /// <summary>
        /// The UICanvas is searchable for any game objects that need to be hooked up to a UI element but
        /// aren't necessarily above this one in the hierarchy.
        /// </summary>
        [Header("Canvas")]
        public Canvas UICanvas;

        /// <summary>
        /// Quick start dialog
        /// </summary>
        [Header("External Dialogs")]
        public AQuickStartDialog QuickStartDialog;
        /// <summary>
        /// New Game Settings Dialog
        /// </summary>
        public ANewGameSettingsPanel NewGameSettingsPanel;
        /// <summary>
        /// Main menu panel that contains the launch, custom, and quickstart buttons.
        /// </summary>
        [Header("Panels")]
        public GameObject MainMenuButtonPanel;

        /// <summary>
        /// New game options panel (Custom, Quickstart, Back)
        /// </summary>
        public GameObject NewGameOptions;

        /// <summary>
        /// Shows the new game options
        /// </summary>
        [Header("Main Menu Buttons")]
        public Button NewGameButton;

        /// <summary>
        /// Quickstart launch
        /// </summary>
        public Button QuickstartButton;

        /// <summary>
        /// Show the custom game UI
        /// </summary>
        public Button CustomGameButton;

        /// <summary>
        /// Button - Continue the most recent save game
        /// </summary>
        public Button ContinueButton;

        /// <summary>
        /// Load Game Button
        /// </summary>
        public Button LoadButton;

        /// <summary>
        /// Show Hotseat Lobby Button
        /// </summary>
        public Button HotseatLobbyButton;

        /// <summary>
        /// Quit Button
        /// </summary>
        public Button QuitButton;

        /// <summary>
        /// Achievements button - Launch Version: Disabled
        /// </summary>
        [Header("Corner Buttons")]
        public Button AchievementsButton;

        /// <summary>
        /// Infopedia - Launch: Disabled
        /// </summary>
        public Button InfopediaButton;

        /// <summary>
        /// Show credits
        /// </summary>
        public Button CreditsButton;

        /// <summary>
        /// Show Options Dialog
        /// </summary>
        public Button SettingsButton;

        /// <summary>
        /// Button to open the publisher's game website
        /// </summary>
        public Button PRILALIOButton;

        /// <summary>
        /// Logo button that opens the studio website
        /// </summary>
        public Button ElveNoLogo;

        /// <summary>
        /// Logo button that takes you to our online discord
        /// </summary>
        public Button GameDiscordButton;

        /// <summary>
        /// Logo button that opens our wiki page
        /// </summary>
        public Button GameWikiButton;

        /// <summary>
        /// Publisher service login success
        /// </summary>
        public GameObject PRILALIOConnected;

        /// <summary>
        /// Publisher service connection failure
        /// </summary>
        public GameObject PRILALIODisconnected;

        /// <summary>
        /// Millennia Logo screen
        /// </summary>
        [Header("Info Displays")]
        public GameObject TitleLogo;
        /// <summary>
        /// Text GameObject that shows the build information
        /// </summary>
        public GameObject BuildText;

        /// <summary>
        /// Legal Text
        /// </summary>
        public GameObject LegalText;

        /// <summary>
        /// Player Name field
        /// </summary>
        public TMP_Text UserName;

        /// <summary>
        /// Login Text Status - Not shown in launch game
        /// Shows a "Login to start a hotseat game" message if not logged in.
        /// </summary>
        public GameObject LoginStatusText;

        /// <summary>
        /// Multiplayer lobby chat panel
        /// </summary>
        public GameObject LobbyChatPanel;

        /// <summary>
        /// Credits Dialog
        /// </summary>
        public GameObject CreditsDialog;

        /// <summary>
        /// Settings Dialog
        /// </summary>
        [HideInInspector]
        public GameObject OptionsDialog;

        /// <summary>
        /// hotseat lobby manager
        /// </summary>
        public AHotseatLobbyManager HotseatLobbyManager;

        /// <summary>
        /// Save Load Dialog Panel
        /// </summary>
        public ASaveLoadDialogPanel SaveLoadDialog;

        /// <summary>
        /// Trigger that skips the intro splash
        /// </summary>
        [Header("Animation")]
        public string AnimParam_tSkip = "tSkip";

        /// <summary>
        /// Boolean that will animate the splash images on and off the main menu
        /// </summary>
        public string AnimParam_bShowSplash = "bShowSplash";

        #endregion // PUBLIC_MEMBERS

        #region PROTECTED_MEMBERS

        /// <summary>
        /// Is the splash screen being shown?
        /// </summary>
        protected bool IsShowingSplash = false;

        /// <summary>
        /// Local reference to video player for volume control.
        /// </summary>
        VideoPlayer VideoPlayer;

        /// <summary>
        /// Must update continue button just after load, not every tick
        /// </summary>
        protected bool bNeedUpdateContinueButton = false;

        /// <summary>
        /// Indicates whether our background image has been created.
        /// </summary>
        private bool ImageCreated = false;

        /// <summary>
        /// Indicates whether the multiplayer menu is open.
        /// </summary>
        private bool MultiplayerMenuOpen = false;

        /// <summary>
        /// Indicates whether our background music has been created.
        /// </summary>
        private bool AudioCreated = false;

        /// <summary>
        /// Set to TRUE when the panel has been initialized once by the game to prevent calling SafeSetup repeatedly.
        /// External classes can call this directly if needed.
        /// </summary>
        protected bool bHasDoneSetup = false;

        /// <summary>
        /// Create setup game music once
        /// </summary>
        protected bool bHasInitializedMusic = false;

        /// <summary>
        /// Allows the players to ignore requiring the activePlayer in hotseat games,
        /// Does not work for hotseat local games
        /// </summary>
        [HideInInspector]
        public bool AllowDebugTurnClaim = false;

        /// <summary>
        /// Allow online hotseat games access to the LOCAL_History network event.
        /// Note, while this is enabled, online hotseat games are no longer synchronized
        /// They work just like a hotseat local game, the history is sent to players with
        /// print to console enabled.
        /// </summary>
        [HideInInspector]
        public bool AllowSimultaneousNetworkPlay = false;

        /// <summary>
        /// Seconds for the main menu music to fade out
        /// </summary>
        protected static float cMusicFadeOutSeconds = 0.5f;

        #endregion // PROTECTED_MEMBERS










        #region PUBLIC_METHODS

        // Start is called before the first frame update
        void Start()
        {


            // Set up singleton for this UI element
            Instance = this;

            // Hook up UI elements and display them
            SafeSetup();


            // Set up the refresh delegate in order to update text instantly
            AStringTable.Instance.OnRefresh += RefreshText;

            // Show splash screens?
            if ((AApplicationState.Instance != null) && !AApplicationState.Instance.ShowSplashScreens)
                SetBoolAnimParam(AnimParam_bShowSplash, false);


            //Prevent the UI canvas from move when you systematically move between scenes 

            DontDestroyOnLoad(UICanvas.gameObject);

        }

        // Remove the refresh and file change delegates so a destroyed panel no longer rebuilds its text or buttons
        void OnDestroy()
        {
            if (AStringTable.Instance != null)
                AStringTable.Instance.OnRefresh -= RefreshText;
            if (AApplicationState.Instance != null)
                while (AApplicationState.Instance.FileNotificationDelegates.Remove(OnFileChangeNotification)) { }
        }

        // Update is called once per frame
        void Update()
        {
            ALogger.LogSpamStatus("UPDATE BEGIN AMainMenuPanel");

            // Waiting until fixedTime passes 2.0 seconds lets the rest of the scene finish Start
            // before a headless test launches; UpdateVerificationTest checks the same condition
            // and then clears CheckStartupParams so it runs once.
            if (CheckStartupParams && (Time.fixedTime > 2.0f))
            {
                UpdateVerificationTest();
            }

            // check if connected to PRILALIO Service
            UpdatePRILALIOConnectedStatus();

            ALogger.LogSpamStatus("UPDATE END AMainMenuPanel");
        }

        void LateUpdate()
        {
            // The continue/load refresh runs in LateUpdate one frame after it is flagged, so a
            // save written during the same frame is on disk before FindMostRecentSave looks for
            // it.
            if(bNeedUpdateContinueButton)
            {
                UpdateContinueAndLoadButtons();
                bNeedUpdateContinueButton = false;

                // Music starts whenever the deferred button update runs, which covers the first
                // show after Start and every ReturnToMainMenu.
                StartupMusic();
            }
            // Checked every frame and cleared before the lobby is opened, so a request set during
            // a load is acted on only once; AApplicationState.Instance is not null-checked here.
            if(AApplicationState.Instance.MoveToHotseatLobbyOnLoad)
            {
                AApplicationState.Instance.MoveToHotseatLobbyOnLoad = false;
                OnHotseatLobbyButtonClicked();
            }
        }

        /// <summary>
        /// Post load cleanup that allows the system to destroy this UI canvas object after the game has been
        /// launched and when we can safely destroy this object without crashing the entire application
        /// </summary>
        public static void PostLoadCleanUp()
        {
            // Not necessary to remove if we're not loading the map from this panel
            if ((Instance == null) || (Instance.UICanvas == null))
                return;

            // Turn off the panel to prevent perf spikes when hiding it at the end of the load
            Instance.UICanvas.gameObject.SetActive(false);

            // Destroy the game object  - canvas is destroyed at the same time
            Destroy(Instance.UICanvas.gameObject);
        }

        /// <summary>
        /// Access the UICanvas transform for externally linked UI elements
        /// </summary>
        public Transform GetUICanvasTransform()
        {
            if (UICanvas == null)
            {
                ALogger.LogWarning("UICanvas is null");
                return null;
            }

            return UICanvas.gameObject.transform;
        }

        #endregion // PUBLIC_METHODS

        #region PROTECTED_METHODS

        /// <summary>
        /// Private helper method to update the state of the continue and load buttons.
        /// </summary>
        void UpdateContinueAndLoadButtons()
        {
            string continueInfo;
            bool hasGame = CheckHasGameToContinue(out continueInfo);
            // Continue and load share one rule: both are shown, but enabled only when a most
            // recent save exists.
            SetupMainMenuButton(ContinueButton, OnContinueButtonClicked, true, hasGame, null);
            SetupMainMenuButton(LoadButton, OnLoadGameButtonClicked, true, hasGame, null);
        }

        /// <summary>
        /// One Time Setup for the Main Menu Panel - Hooks up game events to this panel.
        /// </summary>
        public void SafeSetup()
        {
            // Setup runs once per flag reset; RefreshText clears bHasDoneSetup to rebuild text
            // after a language change, so every step below must tolerate repeating.
            if (bHasDoneSetup)
                return;
            bHasDoneSetup = true;

            // Always make sure the video is playing when we show this panel
            if (!ImageCreated)
            {
                VideoPlayer = GetComponent<VideoPlayer>();
                VideoPlayer.Play();
                ImageCreated = true;
            }
            // Load or Create Options Dialog - Need to do this earlier to make sure values are valid before doing options dependent bits of this setup.
            OptionsDialog = AOptionsManager.GetOrCreateOptionsDialog(this.transform.parent);

            // Start background music
            bool wantsmusic = false;
            // wantsmusic is always false here, so this AudioSource branch never runs and music
            // comes from AMusicManager instead.
            if (!AudioCreated && wantsmusic)
            {
                AudioSource audioSource = gameObject.AddComponent<AudioSource>();
                audioSource.clip = Resources.Load<AudioClip>("Sounds/MainMenu/MainMenu_V2");
                audioSource.loop = true;
                audioSource.spatialBlend = 0.0f;
                // Option volumes are stored as 0..100 percentages; 0.01 scales them to Unity's
                // 0..1 range, e.g. 80 becomes 0.8.
                audioSource.volume = AOptionsManager.Instance.GetValue(AOptionsManager.cOptionMusicVolume) * 0.01f;
                audioSource.Play();
                AudioCreated = true;
            }

            // Update volume for the background music (sounds) and video (silent)
            UpdateVolume();

            // Set up button delegates ignoring parameters since only one button will fire this event
            if(MainMenuButtonPanel != null)
            {
                //resume  
                SetupMainMenuButton(NewGameButton, OnNewGameButtonClicked);
                SetupMainMenuButton(QuickstartButton, OnQuickstartButtonClicked);
                SetupMainMenuButton(CustomGameButton, OnCustomGameButtonClicked);
                SetupMainMenuButton(HotseatLobbyButton, OnHotseatLobbyButtonClicked);
                SetupMainMenuButton(QuitButton, OnQuitGameButtonClicked);

                //hidden  
                SetupMainMenuButton(AchievementsButton, OnAchievementsButtonClicked, false);
                SetupMainMenuButton(InfopediaButton, OnInfopediaButtonClicked, false);

                //resume   
                SetupMainMenuButton(CreditsButton, OnCreditsButtonClicked);
                SetupMainMenuButton(SettingsButton, OnSettingsButtonClicked);
                SetupMainMenuButton(PRILALIOButton, OnPRILALIOButtonClicked);
                SetupMainMenuButton(ElveNoLogo, OnCPGButtonClicked);
                SetupMainMenuButton(GameDiscordButton, OnGameDiscordButtonClicked);
                SetupMainMenuButton(GameWikiButton, OnGameWikiButtonClicked);


                // Set up multiplayer / singleplayer button states appropriately
                bNeedUpdateContinueButton = true;
            }

            // new game settings panel
            NewGameSettingsPanel.SafeSetup();

            // multiplayer lobby panel
            HotseatLobbyManager.SafeSetup();

            // message dialog panel
            GameObject msgPanel = transform.parent.Find("MessageDialogPanel").gameObject;
            // Start on the message dialog is called directly so it is ready before this panel
            // opens any message; this throws if MessageDialogPanel is not a sibling under the
            // parent.
            msgPanel.GetComponent<AMessageDialog>().Start();

            // Hook up to receive local game file change notifications
            AApplicationState.Instance.FileNotificationDelegates.Add(OnFileChangeNotification);

            // Update the local ui with current online game status
            UpdateVisibilityOfHotSeatButtons();
            // Submenus are hidden before ReturnToMainMenu so the main panel is shown in its base
            // state with no open options or quickstart dialog.
            HideAllSubmenus();

            ReturnToMainMenu();

            UpdateSteamPanel();

            UpdatePRILALIOLoginPanel();

            SetupBuildAndLegalText();
        }

        /// <summary>
        /// Requests the login status text from the publisher SDK
        /// </summary>
        public void UpdatePRILALIOLoginPanel()
        {
            if(AParadoxSDKManager.Instance == null)
            {
                // Without an SDK manager the login text is shown and the user name stays hidden.
                OnPRILALIOStatusTextResult(false, "");
                ALogger.LogWarning("No PRILALIO SDK");
                return;
            }
            AParadoxSDKManager.Instance.GetStatusText(this.OnPRILALIOStatusTextResult);
        }

        /// <summary>
        /// Shows the user name when logged in, otherwise the login status text
        /// </summary>
        public void OnPRILALIOStatusTextResult(bool isLoggedIn, string resultText)
        {
            if (UserName != null)
            {
                // The name is shown only when logged in, and the login status text only when
                // logged out, so exactly one of them is visible.
                UserName.gameObject.SetActive(isLoggedIn);
                UserName.text = resultText;
            }
            if (LoginStatusText != null)
                LoginStatusText.SetActive(!isLoggedIn);
        }

        /// <summary>
        /// Helper method to display information about the steam user name and the platform ID of the local player
        /// in the "SteamStatus" panel.
        /// </summary>
        protected void UpdateSteamPanel()
        {
            if (MainMenuButtonPanel != null)
            {
                Transform steamPanel = MainMenuButtonPanel.transform.Find("SteamStatusPanel");
                if (steamPanel != null)
                {
                    GameObject panel = steamPanel.gameObject;

                    string format = AStringTable.Instance.GetString("UI-MainMenu-SteamFormat");
                    string finalString = "";
                    if(ASteamManager.Instance != null)
                    {
                        // Uses the localized format with the user name and platform ID; when there
                        // is no Steam manager a fixed OFFLINE string with only the ID is shown.
                        finalString = string.Format(format, ASteamManager.Instance.GetUserName(), ASteamManager.GetLocalPlatformIDText());
                    }
                    else
                    {
                        finalString = string.Format("OFFLINE: {0}", ASteamManager.GetLocalPlatformIDText());
                    }

                    // Expects a child named "Text" with a legacy UI Text component, not TMP.
                    panel.gameObject.transform.Find("Text").GetComponent<Text>().text = finalString;
                }
            }
        }

        /// <summary>
        /// Adds a button event handler to one of the main menu buttons.  Also hides or shows the button
        /// based on the passed in parameters.  Sets the override text on the button if one is given.
        /// </summary>
        public static void SetupMainMenuButton(Button button, UnityEngine.Events.UnityAction clickDelegate, bool isVisible = true, bool isInteractive = true, string overrideText = null)
        {
            if (button != null)
            {
                // Setup override text on the button
                if (!string.IsNullOrEmpty(overrideText))
                {
                    // The string table lookup result is not used; the override text is what is
                    // shown.
                    string buttonStringKey = string.Format("MainMenu-{0}", button.name);
                    AStringTable.Instance.GetString(buttonStringKey);
                    string buttonString = overrideText;
                    AUIHelpers.SetFirstChildTMPTextOrTextRecursively(button.transform, buttonString);
                }
                // Add click delegate AFTER the text is set up
                if (clickDelegate != null)
                {
                    // Existing listeners are removed first so repeated setup calls do not stack
                    // duplicate click handlers or sounds.
                    button.onClick.RemoveAllListeners();
                    // Add a click sound
                    button.onClick.AddListener(delegate { ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXBasicButton); });
                    // Then add the real game logic
                    button.onClick.AddListener(clickDelegate);
                }
                // Set intractable value
                button.interactable = isInteractive;
                // Set visibility value
                button.gameObject.SetActive(isVisible);
            }
        }

        /// <summary>
        /// Determines whether there is currently a valid saved game to continue playing.
        /// </summary>
        public bool CheckHasGameToContinue(out string continueText)
        {
            // Agnostic - continue either an online or local file - mostly, probably
            ASaveDirectoryType saveType;
            ASaveGameInfo bestSave = ASaveGameHelper.FindMostRecentSave(out saveType);
            if (bestSave == null)
            {
                continueText = "";
                return false;
            }

            // The info text is filled in but not used by UpdateContinueAndLoadButtons.
            continueText = bestSave.Timestamp.ToString();
            return true;
        }

        /// <summary>
        /// Hides all panels that can show on the screen to make sure the menu is clear
        /// </summary>
        public void HideAllPanels()
        {
            ANewGameSettingsPanel.Deactivate();

            if (LobbyChatPanel != null)
                LobbyChatPanel.SetActive(false);

            if (CreditsDialog != null)
                CreditsDialog.SetActive(false);

            MultiplayerMenuOpen = false;

            AHotseatLobbyManager.Deactivate();
        }


        /// <summary>
        /// Hides all sub menu panels from view
        /// </summary>
        public void HideAllSubmenus()
        {
            if (NewGameOptions != null)
                NewGameOptions.SetActive(false);

            MultiplayerMenuOpen = false;

            if (QuickStartDialog != null)
                QuickStartDialog.gameObject.SetActive(false);

            UpdateVisibilityOfHotSeatButtons();
        }

        /// <summary>
        /// Hides the title and studio logos
        /// </summary>
        public void HideAllLogos()
        {
            TitleLogo.SetActive(false);
            ElveNoLogo.gameObject.SetActive(false);
        }

        /// <summary>
        /// Deferred update continue / load game buttons
        /// </summary>
        public void FlagForLoadContinueButtonUpdate()
        {
            bNeedUpdateContinueButton = true;
        }

        /// <summary>
        /// Resets the main menu to only show base menu items and to be accessible as what it was before
        /// a new game was created / launched.  A lot of this was from ShowMainMenuPanel.
        /// </summary>
        public void ReturnToMainMenu()
        {
            // Make sure we're disconnected
            ANetworkManager.Instance.Disconnect();

            // Update continue and load buttons just after we move to the panel again - slightly delayed to accomodate
            // situations where the game file doesn't show up as resident in the file system in time for the game
            // button to notice.  Which will result in "Continue" and "Load capital" buttons appearing mid game.
            bNeedUpdateContinueButton = true;

            HideAllPanels();
            // Show the main menu and the logo art
            MainMenuButtonPanel.SetActive(true);
            TitleLogo.SetActive(true);
            ElveNoLogo.gameObject.SetActive(true);

            // Load or Create Options Dialog
            OptionsDialog = AOptionsManager.GetOrCreateOptionsDialog(this.transform.parent);

            UpdateSteamPanel();
        }

        /// <summary>
        /// Shows the new game settings UI controls.
        /// </summary>
        public void ShowNewGameSettings()
        {
            // Make sure we're not showing any other panels
            HideAllPanels();
            // Don't show the drop shadow logo art
            HideAllLogos();

            bool onlineGame = ANetworkManager.Instance.IsOnlineGame();

            ANewGameConfigUISettings settings = new ANewGameConfigUISettings();
            settings.ShowStartButton = true;

            // Customizing a hotseat game? Show all advanced bits.
            settings.ShowBackButton = true;

            settings.AllowCustomNations = ANewGameSettingsPanel.Option_RandomUsesCustomNations;

            ANewGameSettingsPanel.Activate(settings);
        }

        /// <summary>
        /// Sets up the build and legal text to show the correct information.
        /// </summary>
        protected void SetupBuildAndLegalText()
        {
            string versionBuildText = AUIManager.GetBuildText();
            if (BuildText != null)
            {
                AUIHelpers.SetUIText(BuildText, versionBuildText);
            }

            if (LegalText != null)
            {
                // No launch text here
                LegalText.SetActive(false);
            }
        }



        /// <summary>
        /// Activates the new game options panel and allows you to choose between quickstart and custom game
        /// </summary>
        protected void OnNewGameButtonClicked()
        {
            // Make sure we're not showing any other panels
            HideAllSubmenus();
            if (NewGameOptions != null)
                NewGameOptions.SetActive(true);
        }

        /// <summary>
        /// Opens the quickstart dialog.
        /// </summary>
        protected void OnQuickstartButtonClicked()
        {
            // Make sure we're not showing any other panels, except quickstart dialog
            HideAllSubmenus();
            if (QuickStartDialog != null)
            {
                QuickStartDialog.gameObject.SetActive(true);
                QuickStartDialog.OpenDialog();
            }
        }

        /// <summary>
        /// Handler when custom game button is pressed - show new game settings.
        /// </summary>
        protected void OnCustomGameButtonClicked()
        {
            // Make sure we're not showing any other panels
            HideAllSubmenus();
            ShowNewGameSettings();
        }

        /// <summary>
        /// Saved game load button clicked - loads a savegame.
        /// </summary>
        protected void OnLoadGameButtonClicked()
        {
            HideAllSubmenus();
            OnLoadGameButtonClickedInternal(false);
        }

        /// <summary>
        /// Called to host an online load game option
        /// </summary>
        protected void OnLoadGameOnlineButtonClicked()
        {
            HideAllSubmenus();
            // We are the host for this online game
            ANetworkManager.Instance.SetupHost();
            // Just host the game locally
            OnLoadGameButtonClickedInternal(true);
        }

        /// <summary>
        /// Save game load button clicked - loads a savegame.  Needs to know if we're the host
        /// </summary>
        protected void OnLoadGameButtonClickedInternal(bool onlineHost)
        {
            HideAllSubmenus();

            var date = DateTime.Now;
            SaveLoadDialog.SetOnlineHost(onlineHost);
            SaveLoadDialog.SetSaveLoadState(ASaveLoadState.SLS_Loading);
            SaveLoadDialog.OpenDialog();

        }

        /// <summary>
        /// Load up the continue button
        /// </summary>
        protected void OnContinueButtonClicked()
        {
            // Agnostic - main menu, doesn't matter.
            ASaveDirectoryType saveType;
            // The save is looked up again at click time rather than reusing the button state,
            // since files may have changed.
            ASaveGameInfo bestSave = ASaveGameHelper.FindMostRecentSave(out saveType);
            if (bestSave == null)
            {
                ALogger.LogWarning("OnContinueButtonClicked - could not find a valid game to load!");
                return;
            }

            // The load only goes ahead when the save's version passes validation; otherwise
            // nothing on the menu changes.
            if (AGame.ValidateGameLoadVersion(bestSave, true))
            {
                AApplicationState.Instance.UpdateLoadScreen("UI-MainMenu-LoadGameText", "UI-MainMenu-LoadGameTextSmall", 0, bestSave);

                ShutdownMusic();

                HideAllSubmenus();
                // Don't show the drop shadow logo art
                HideAllLogos();
                AApplicationState.Instance.LoadGame(bestSave.GetFilename(), saveType);
            }
        }

        /// <summary>
        /// Host a new game - sets up the host and shows the new game settings
        /// </summary>
        protected void OnHostButtonClicked()
        {
            // Make sure we're not showing any other panels
            HideAllSubmenus();

            ANetworkManager.Instance.SetupHost();

            // Open New Game config to host online game
            ShowNewGameSettings();
        }


        /// <summary>
        /// Host join UI displayed
        /// </summary>
        protected void OnJoinButtonClicked()
        {
            // Make sure we're not showing any other panels
            HideAllSubmenus();

            // Retrieve last used IP from options 
            string lobbyIpStr = AOptionsManager.Instance.GetStringValue(AOptionsManager.cRawValuePrevLobbyIP);
            AUIHelpers.DialogTextEntry(AStringTable.Instance.GetString("UI-MainMenu-EnterIPToConnectTo"), lobbyIpStr, (string textFieldVal) => OnJoinIPEntered(textFieldVal));
        }
        /// <summary>
        /// Join IP Entered
        /// </summary>
        protected void OnJoinIPEntered(string textFieldVal)
        {
            // Make sure we're not showing any other panels
            HideAllSubmenus();

            ALogger.Log("Join IP: " + textFieldVal);

            AOptionsManager.Instance.SetValue(AOptionsManager.cRawValuePrevLobbyIP, textFieldVal);
            AOptionsManager.Instance.SaveValues();

            string lobbyIpStr = textFieldVal;

            if (AConsole.Instance != null)
                AConsole.Instance.AddToLog("attempting connection to " + lobbyIpStr, true);

            // Setup client then open new game config
            ANetworkManager.Instance.SetupClient(lobbyIpStr);
            ShowNewGameSettings();
        }

        /// <summary>
        /// Quit game button pressed
        /// </summary>
        protected void OnQuitGameButtonClicked()
        {
            AApplicationState.Quit();
        }

        /// <summary>
        /// Show multiplayer submenu options
        /// </summary>
        protected void OnMultiplayerGameButtonClicked()
        {
            // A second click on the multiplayer button closes the submenu it opened.
            if (MultiplayerMenuOpen)
            {
                // Hide all submenus if aready visible
                HideAllSubmenus();
                return;
            }

            // Make sure we're not showing any other panels
            HideAllSubmenus();
            MultiplayerMenuOpen = true;
            UpdateVisibilityOfHotSeatButtons();
        }

        /// <summary>
        /// UI for entering an IP activated
        /// </summary>
        protected void OnJoinIPButtonClicked()
        {
            // Make sure we're not showing any other panels
            HideAllSubmenus();
        }

        /// <summary>
        /// The settings dialog is displayed
        /// </summary>
        protected void OnSettingsButtonClicked()
        {
            // Make sure we're not showing any other panels
            HideAllSubmenus();
            // This must be set in the unity dialog for the settings panel
            OptionsDialog.GetComponent<ADialogBase>().OpenDialog();
        }

        /// <summary>
        /// The CREDITS dialog is displayed
        /// </summary>
        protected void OnCreditsButtonClicked()
        {
            // Make sure we're not showing any other panels
            HideAllSubmenus();
            // This must be set in the unity dialog for the settings panel
            if (CreditsDialog != null)
            {
                var CreditsScript = CreditsDialog.GetComponent<ACreditsDialog>();
                if (CreditsScript != null)
                    CreditsScript.OpenDialog();
            }
        }

        /// <summary>
        /// The Achievements dialog is displayed - Not shown in current build, displays UI practice screen
        /// </summary>
        protected void OnAchievementsButtonClicked()
        {
            // Make sure we're not showing any other panels
            HideAllSubmenus();
        }

        /// <summary>
        /// Infopedia dialog is displayed - Not shown in current build, displays UI practice screen
        /// </summary>
        protected void OnInfopediaButtonClicked()
        {
            // Make sure we're not showing any other panels
            HideAllSubmenus();
        }

        /// <summary>
        /// Locally stored variable with URL for the PRILALIO games site.
        /// </summary>
        protected static string cHttps = "https://";
        protected static string cElveNoGameURL = "studiogames.example";
        protected static string cPRILALIOGameURL = "publisher.example/games/millennia/about";
        protected static string cGameWikiURL = "millennia.wiki.example/";

        protected static string cGameDiscordURL = "discord.com/invite/millennia";
        /// <summary>
        /// Button to open the publisher's game website
        /// </summary>
        protected void OnPRILALIOButtonClicked()
        {
            // The scheme is added in front of each stored host and path.
            Application.OpenURL(cHttps + cPRILALIOGameURL);
        }
        protected void OnCPGButtonClicked()
        {
            Application.OpenURL(cHttps + cElveNoGameURL);
        }

        protected void OnGameDiscordButtonClicked()
        {
            Application.OpenURL(cHttps + cGameDiscordURL);
        }

        protected void OnGameWikiButtonClicked()
        {
            Application.OpenURL(cHttps + cGameWikiURL);

        }


            /// <summary>
            /// Called after config UI is set..
            /// </summary>
            public void OnLaunchGameButtonClicked(AMapCreateParams useMapParams)
        {
            // A game set up from the hotseat lobby passes its turns on through the cloud
            if (AHotseatLobbyManager.Instance.IsHost())
            {
                useMapParams.UseHotseatSave = true;
            }
            // Make sure we're not showing any other panels
            HideAllPanels();
            HideAllSubmenus();


            // Online is assumed false and set true only when this instance is the online host,
            // whose launch event is sent to clients first.
            AApplicationState.Instance.IsOnlineGame = false;
            // This doesn't need to be meaningful here since we're going to launch the game as a game host - once syncing
            // is established, this can be up to 16 player startups
            if (ANetworkManager.Instance.IsOnlineGame() && ANetworkManager.Instance.IsHost)
            {
                ANetworkManager.Instance.SendHostEventMessage(NetworkEventType.NET_GameLaunchBegin);
                AApplicationState.Instance.IsOnlineGame = true;
            }
            // SEE:"OnOnlineClientGameLaunch" for clients starting a game

            // Update the load screen
            AApplicationState.Instance.UpdateLoadScreen("UI-MainMenu-LaunchText", "UI-MainMenu-LaunchTextSmall", 0);

            // Fade out main menu music
            ShutdownMusic();

            // Now can't hear music
            ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXNewGameLaunch);

            // Disconnect CentralLobby if connected (For non hotseat Host with connection to hotseat lobby)
            AHotseatLobbyManager.Instance.DisconnectFromLobbyManager();

            // Begin loading the game
            AApplicationState.Instance.LaunchNewGame(useMapParams);
        }

        /// <summary>
        /// Clients launch the game when the first map sends out the "ShouldLoadMap" network event.
        /// Because multiple maps are sent over the lifetime of a game randomized multiplayer game, 
        /// some syncing must take place on the main menu / game launch step designated by this call.
        /// 
        /// Alternatively "OnLaunchGameButtonClicked" is also used if the player is the HOST (player 0).
        /// </summary>
        public void OnOnlineClientGameLaunch()
        {
            AApplicationState.Instance.UpdateLoadScreen("UI-MainMenu-LaunchTextOnline", "UI-MainMenu-LaunchTextSmall", 0);
            
            // Now can't hear music
            ASoundManager.Instance.PlaySoundForEvent(ASoundManager.cFXNewGameLaunch);
        }

        /// <summary>
        /// Called when the client player receives a ShouldLoadMap after the host has chosen
        /// players for the online game
        /// 
        /// This only shows the loading of the terrain map into the game's world.  It doesn't indicate
        /// the start of a game.
        /// </summary>
        public void UpdateMapLoadStatus(float progressFrac)
        {
            AApplicationState.Instance.UpdateLoadScreen("UI-MainMenu-LaunchTextOnlineMapLoad", "UI-MainMenu-LaunchTextOnlineFormat", progressFrac);
        }

        /// <summary>
        /// Called when the main menu should inspect the disk data associated with file saves again and
        /// update buttons and the save file list UI controls to reflect what is on the actual disk.
        /// </summary>
        protected void OnFileChangeNotification()
        {
            UpdateContinueAndLoadButtons();
        }

        /// <summary>
        /// Debug invite to play over steam button 
        /// </summary>
        protected void OnRemotePlayInviteButtonPressed()
        {
            // Requires a TestRemotePlayPanel/RemotePlayFriend child with a TMP input field under
            // this object.
            string ret = transform.Find("TestRemotePlayPanel/RemotePlayFriend").gameObject.GetComponent<TMP_InputField>().text;
            ALogger.LogWarningFormat("RemotePlayInviteButton {0}", ret);
            bool doInviteResult = ASteamManager.Instance.DoRemotePlayInviteFriendHack(ret);
            string outString = "";
            if (doInviteResult)
                outString = string.Format(AStringTable.Instance.GetString("UI-MainMenu-InviteToSent"), ret, ASteamManager.Instance.GetSteamFriendIDHack(ret));
            else
                outString = string.Format(AStringTable.Instance.GetString("UI-MainMenu-CouldNotSendInvite"));
            AUIHelpers.OpenMessageDialog(outString);
        }

        /// <summary>
        /// Unity main menu method for running a headless game test
        /// 
        /// Run: 3xAI vs 1xHuman TestHuman1
        /// </summary>
        public void RunVerificationTest()
        {
            AMapCreateParams mapParams = new AMapCreateParams();

            mapParams.SizeID = ABiomeManager.Instance.DefaultMapSizeID;
            // The test always uses a fixed 48 by 48 map with the default biome set and size ID.
            mapParams.Width = 48;
            mapParams.Height = 48;
            mapParams.BiomeSetID = ABiomeManager.Instance.DefaultBiomeSetID;
            mapParams.UseHotseatSave = false;
            mapParams.AdvancedStart = "";
            
            int humanPlayerCount = 1;
            int aiPlayerCount = 3;

            List<string> selectedNations = new List<string>();
            for(int i = 0; i < humanPlayerCount + aiPlayerCount; i++)
            {
                APlayerSetupState playerSettings = new APlayerSetupState();
                // Each chosen config is added to selectedNations so later picks can avoid it.
                string configID = APlayerConfigManager.Instance.PickRandomConfig(selectedNations);
                selectedNations.Add(configID);

                APlayerConfigManager.Instance.SetupFromPlayerConfig(playerSettings, configID);

                // First player is human player -> name is TestHuman1
                if (i < humanPlayerCount)
                {
                    string humanPlayerName = string.Format("TestHuman{0}", i + 1);
                    playerSettings.PlayerName = humanPlayerName;
                    playerSettings.PlayerType = APlayerType.PT_Human;
                }
                else
                {
                    playerSettings.PlayerType = APlayerType.PT_AI;
                }

                mapParams.PlayerSetup.Add(playerSettings);
            }

            // The AI plays 10 turns, then a screenshot is taken and validation finishes.
            AApplicationState.Instance.AutoAITurns = 10; // Turns to run
            AApplicationState.Instance.OnAutoAIEndTakeScreenshot = true; // Take screenshot on the end
            AApplicationState.Instance.OnAutoAIEndFinishValidation = true; // Kick off the rest of verification on the end

            // Launch game with these params
            AMainMenuPanel.Instance.OnLaunchGameButtonClicked(mapParams);
        }

        /// <summary>
        /// Updates the online human players in the new game settings
        /// </summary>
        public void OnlinePlayerCountChanged()
        {
            ANewGameSettingsPanel.UpdateOnlineHumanPlayers();
        }

        /// <summary>
        /// RefreshText method updates all text if the chosen language changes
        /// </summary>
        public void RefreshText()
        {
            // It controls all the text on this panel
            bHasDoneSetup = false;
            SafeSetup();
        }

        /// <summary>
        /// Updates volume levels for video and music on the main menu based on
        /// the current value of the setting driven by the options menu
        /// </summary>
        public void UpdateVolume()
        {
            // Music volume
            float musicVolume = AOptionsManager.Instance.GetValue(AOptionsManager.cOptionMusicVolume) * 0.01f;
            float masterVolume = AOptionsManager.Instance.GetValue(AOptionsManager.cOptionMasterVolume) * 0.01f;
            float ambientVolume = AOptionsManager.Instance.GetValue(AOptionsManager.cOptionAmbientVolume) * 0.01f;
            // Update background music slider
            AudioSource ambientSound = gameObject.GetComponent<AudioSource>();
            if (ambientSound != null)
            {
                // Music level is music times master, e.g. 80% music at 50% master gives 0.8 * 0.5
                // = 0.4.
                ambientSound.volume = musicVolume * masterVolume;
            }
            // Update the volume on the background video, too
            if (VideoPlayer != null)
            {
                // The video's track 0 uses the ambient setting, not the music setting, scaled by
                // master the same way.
                VideoPlayer.SetDirectAudioVolume(0, ambientVolume * masterVolume);
            }
        }

        /// <summary>
        /// Pauses a video player - used by the MessageDialog that displays information about quitting the game to the user.
        /// </summary>
        public void PauseVideoPlayer()
        {
            // Pause the background video
            if (VideoPlayer != null)
            {
                VideoPlayer.Pause();
            }
        }

        /// <summary>
        /// Refreshes the display of UI controls in the main menu to show only what should be available at the time based
        /// on whether the user is connected or not.
        /// </summary>
        protected void UpdateVisibilityOfHotSeatButtons()
        {
            if (HotseatLobbyButton != null)
            {
                // The hotseat button is always shown regardless of ShowHotSeatLobbyButton;
                // UpdatePRILALIOConnectedStatus controls whether it can be clicked.
                HotseatLobbyButton.gameObject.SetActive(true);
            }
        }


        /// <summary>
        /// Deferred updates for verification test.
        /// </summary>
        protected void UpdateVerificationTest()
        {
            // Adjust for editor hide time / fixed time offset in "Time" class
            if (CheckStartupParams && Time.fixedTime > 2.0f)
            {
                // Only check startup params once
                CheckStartupParams = false;
                // Each argument is lowercased with the invariant culture so "-RunVerificationTest"
                // matches too; the test would run once per matching argument if the flag were
                // repeated.
                string[] args = Environment.GetCommandLineArgs();
                foreach (string arg in args)
                {
                    // Found the parameter to trigger verification test
                    if (arg.ToLower(CultureInfo.InvariantCulture).CompareTo(cCmdParamRunVerificationTest) == 0)
                    {
                        RunVerificationTest();
                    }
                }
            }
        }

        /// <summary>
        /// Verify whether the game is online or not
        /// </summary>
        protected void UpdatePRILALIOConnectedStatus()
        {
            if ((MainMenuButtonPanel != null) && MainMenuButtonPanel.activeSelf)
            {
                // With no SDK manager the player counts as offline, so the hotseat lobby button is
                // disabled.
                bool isOnline = AParadoxSDKManager.Instance != null ? AParadoxSDKManager.Instance.IsLoggedIn : false;
                if(HotseatLobbyButton != null)
                {
                    HotseatLobbyButton.interactable = isOnline;
                }

                // The connection status indicators are not drawn
                bool drawButtons = false;
                if (PRILALIOConnected != null)
                    PRILALIOConnected.SetActive(isOnline && drawButtons);
                if (PRILALIODisconnected != null)
                    PRILALIODisconnected.SetActive(!isOnline && drawButtons);
            }
        }

        /// <summary>
        /// Hides everything and shows the hotseat lobby multiplayer HUD
        /// </summary>
        public void OnHotseatLobbyButtonClicked()
        {
            ShowMultiplayerLobby(false);
        }

        /// <summary>
        /// Hides the main menu and activates the hotseat lobby
        /// </summary>
        public void ShowMultiplayerLobby(bool isJoiningLobby)
        {
            // Make sure we're not showing any other panels
            HideAllSubmenus();
            // The main panel is hidden directly because HideAllSubmenus only clears submenus and
            // dialogs.
            MainMenuButtonPanel.SetActive(false);

            AHotseatLobbyManager.Activate(isJoiningLobby);
        }

        /// <summary>
        /// Leaves the hotseat lobby and returns to the main menu
        /// </summary>
        public void ReturnFromHotseatLobby()
        {
            AHotseatLobbyManager.Deactivate();
            ReturnToMainMenu();
        }

        /// <summary>
        /// Music manager startup
        /// </summary>
        public void StartupMusic()
        {
            // Begin the main menu music
            if (AMusicManager.Instance != null)
            {
                // Init runs only on the first startup; BeginMusic runs on every return to the
                // menu.
                if(!bHasInitializedMusic)
                {
                    AMusicManager.Instance.Init();
                    bHasInitializedMusic = true;
                }
                AMusicManager.Instance.BeginMusic();
            }
        }

        /// <summary>
        /// Music manager shutdown / fade out
        /// </summary>
        public void ShutdownMusic()
        {
            // Begin a fade out music
            if (AMusicManager.Instance != null)
            {
                // Fades over cMusicFadeOutSeconds, currently 0.5 seconds.
                AMusicManager.Instance.BeginFadeOut(cMusicFadeOutSeconds);
            }
        }

        #endregion // PROTECTED_METHODS

        #region MainMenuAnimation

        /// <summary>
        /// When the escape key is pressed, skip the loading screen.
        /// </summary>
        public bool HandleEscapePressed()
        {
            // Only do this if already running!!
            if(this.gameObject.activeSelf && IsShowingSplash)
            {
                // The trigger asks the animator to skip, and the flag is cleared directly because
                // the animator's own callback may arrive a frame or more later.
                SetTriggerAnimParam(AnimParam_tSkip);
                // Do not check "IsShowingSplash", need to override it if it's still set to TRUE - "Animation Lag"
                Set_IsShowingSplash(0);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Whether the splash screen is being shown
        /// </summary>
        public bool IsAnimating()
        {
            return IsShowingSplash;
        }

        /// <summary>
        /// Animator Controlled property to fire External script, to update AApplicationState script, and to force back to this script
        /// to make sure our world state contiues to work in every way
        /// </summary>
        public virtual void Set_IsShowingSplash(int isShowingSplash)
        {
            // The animator passes an int because animation events take int parameters; any
            // non-zero value means the splash is showing.
            IsShowingSplash = isShowingSplash != 0;

            // If we're done with the splash screen, this fade will trigger
            if (!IsShowingSplash)
            {
                // This is triggered by a function called by the animator called in the main menu at the end of a fade transition
                AApplicationState.Instance.ShowSplashScreens = false;
            }
        }

        /// <summary>
        /// Sets a bool parameter on the animator
        /// </summary>
        public void SetBoolAnimParam(string animParam, bool value)
        {
            if (!string.IsNullOrWhiteSpace(animParam))
            {
                Animator animator = GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetBool(animParam, value);
                }
            }
        }

        /// <summary>
        /// Sets a trigger parameter on the animator
        /// </summary>
        public void SetTriggerAnimParam(string animParam)
        {
            if (!string.IsNullOrWhiteSpace(animParam))
            {
                Animator animator = GetComponent<Animator>();
                if (animator != null)
                {
                    animator.SetTrigger(animParam);
                }
            }
        }


        #endregion //  MainMenuAnimation
    }
}
