// The start's scene builder: creates the objects, components and field values the game's scenes would hold.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

namespace ElveNo.Start
{
    /// <summary>
    /// Builds the worlds the game's scenes would hold. BuildMainMenu() creates the persistent managers
    /// (all roots, fields set, then woken in scene order) and the main-menu canvas. The canvas, the game
    /// world and the in-game UI canvas are built as prefabs (templates under the inactive "Prefabs"
    /// root) and set on AApplicationState (MainMenuUIPrefab, GameWorldPrefab, GameUIPrefab), which
    /// instantiates them to launch a game and to go back to the menu.
    /// </summary>
    public static partial class AWorldBuilder
    {
        /// <summary>Name of the inactive root that holds the prefabs (templates) the code instantiates.</summary>
        public const string cPrefabsRootName = "Prefabs";
        public const string cMenuCanvasName = "MainMenuCanvas";

        /// <summary>The Steam app the run signs in to: Steam's shared test app (the game's own id is not in the tree).</summary>
        public const uint cSteamAppID = 480;

        /// <summary>Command-line setting: allow Steam Cloud saves (ASteamManager.AllowSteamCloudSaves).</summary>
        public const string cArgAllowSteamCloudSaves = "-allowsteamcloudsaves";

        private static GameObject s_PrefabsRoot;

        // The option row prefabs, shared by the options dialog and the game settings dialog
        private static GameObject s_SliderRow;
        private static GameObject s_DropdownRow;
        private static GameObject s_ToggleRow;
        private static GameObject s_ButtonRow;
        private static GameObject s_HeaderRow;

        /// <summary>
        /// Builds the main-menu world as the scene would, and wakes it: Awake runs on every object
        /// (in creation order, ALogger first); Start and Update run with the frames that follow.
        /// Returns the main-menu canvas.
        /// </summary>
        public static GameObject BuildMainMenu()
        {
            s_PrefabsRoot = null;
            List<GameObject> roots = new List<GameObject>();

            // 1. Logger, options, application state, network
            roots.Add(CreateRoot("Logger", typeof(ALogger)));

            GameObject options = CreateRoot("OptionsManager");
            AOptionsManager optionsManager = options.AddComponent<AOptionsManager>();
            optionsManager.OptionsXML = LoadData("Data/Options");
            optionsManager.OptionsDialogPrefab = BuildOptionsDialogPrefab();
            roots.Add(options);

            GameObject appStateObj = CreateRoot("ApplicationState");
            AApplicationState appState = appStateObj.AddComponent<AApplicationState>();
            appState.ShowSplashScreens = false;
            appState.IsAppFocused = true;
            appState.MapTestCycleLimit = 0;
            roots.Add(appStateObj);

            roots.Add(CreateRoot("Network", typeof(ANetworkManager)));

            // The platforms: Steam (its stand-in's achievements are the game's) and the publisher's
            // SDK (offline when no backend answers). Both persist across scenes: a run that already
            // has one (set up by its host) keeps it.
            if (ASteamManager.Instance == null)
            {
                WriteSteamAchievements(cSteamAppID, LoadData("Data/Achievements"));
                // Steam Cloud saves are the game's build setting (off); a run allows them by its argument
                if (Array.IndexOf(Environment.GetCommandLineArgs(), cArgAllowSteamCloudSaves) >= 0)
                {
                    ASteamManager.AllowSteamCloudSaves = true;
                }
                GameObject steamObj = CreateRoot("SteamManager");
                steamObj.AddComponent<ASteamManager>().SteamAppID = cSteamAppID;
                roots.Add(steamObj);
            }
            if (AParadoxSDKManager.Instance == null)
            {
                roots.Add(CreateRoot("ParadoxSDK", typeof(AParadoxSDKManager)));
            }

            // 2. Content (no packages owned), achievements, strings, sound, music
            roots.Add(CreateRoot("ContentManager", typeof(AContentManager)));

            GameObject achievementsObj = CreateRoot("Achievements");
            achievementsObj.AddComponent<AAchievementManager>().InfoXML = LoadData("Data/Achievements");
            roots.Add(achievementsObj);

            roots.Add(CreateRoot("StringTable", typeof(AStringTable)));

            GameObject soundObj = CreateRoot("Sound");
            soundObj.AddComponent<AudioSource>();
            soundObj.AddComponent<ASoundManager>().SoundMappingXML = LoadData("Data/SoundMappings");
            roots.Add(soundObj);

            GameObject musicObj = CreateRoot("Music");
            musicObj.AddComponent<AudioSource>();
            musicObj.AddComponent<AMusicManager>().MusicTrackInfoXML = LoadData("Data/MusicTracks");
            roots.Add(musicObj);

            // 3. Nations, biomes, game settings, AI stacks
            GameObject configObj = CreateRoot("PlayerConfig");
            APlayerConfigManager configManager = configObj.AddComponent<APlayerConfigManager>();
            configManager.ConfigXML = LoadData("Data/PlayerConfigs");
            configManager.StartingBonusesXML = LoadData("Data/StartingBonuses");
            roots.Add(configObj);

            GameObject biomesObj = CreateRoot("Biomes");
            ABiomeManager biomes = biomesObj.AddComponent<ABiomeManager>();
            biomes.BiomeFiles = new List<ATextAssetWrapper>();
            foreach (TextAsset biomeFile in LoadAllData("Data/Biomes"))
            {
                biomes.BiomeFiles.Add(new ATextAssetWrapper { ID = biomeFile.name, Asset = biomeFile, HideFromUI = false });
            }
            biomes.GeneratorXML = LoadData("Data/MapGenerators");
            biomes.DefaultMapSizes = ReadXml<List<ABiomeDataMapSizeInfo>>(LoadData("Data/MapSizes")) ?? new List<ABiomeDataMapSizeInfo>();
            biomes.DefaultMapSizeID = "Medium";
            biomes.DefaultBiomeSetID = biomes.BiomeFiles.Count > 0 ? biomes.BiomeFiles[0].ID : "";
            roots.Add(biomesObj);

            GameObject gameSettingsObj = CreateRoot("GameSettings");
            gameSettingsObj.AddComponent<AGameSettingsManager>().GameSettingsXML = LoadData("Data/GameSettings");
            roots.Add(gameSettingsObj);

            GameObject stacksObj = CreateRoot("StackComp");
            stacksObj.AddComponent<AStackCompositionManager>().IdealStacksInfoXML = LoadData("Data/StackCompositions");
            roots.Add(stacksObj);

            // 4. Menu input and tooltips
            roots.Add(CreateRoot("MenuInput", typeof(AInputHandlerSimple)));
            GameObject tooltipsObj = CreateRoot("Tooltips", typeof(ATooltipController));
            // The tooltip box and its text, shown while the pointer is over something with a tooltip
            ATooltipController tooltips = tooltipsObj.GetComponent<ATooltipController>();
            tooltips.TooltipPanel = CreateUI("TooltipPanel", tooltipsObj);
            tooltips.TooltipText = CreateText("TooltipText", tooltips.TooltipPanel, null);
            tooltips.TooltipPanel.SetActive(false);
            roots.Add(tooltipsObj);

            // 5. The main-menu canvas (with the hotseat lobby), the game world and the in-game UI,
            // as prefabs: the menu is made from its prefab now and again by GoToMainMenu, the game
            // world and its UI by the launch.
            appState.MainMenuUIPrefab = BuildMenuCanvasPrefab();
            appState.GameWorldPrefab = BuildGameWorldPrefab();
            appState.GameUIPrefab = BuildGameUIPrefab();
            AddGameMenuEntries(appState.GameUIPrefab.GetComponent<AUIManager>(), appState);

            // Wake the scene in order, as its objects load
            foreach (GameObject root in roots)
            {
                root.SetActive(true);
            }
            stacksObj.GetComponent<AStackCompositionManager>().Init();

            GameObject canvas = UnityEngine.Object.Instantiate(appState.MainMenuUIPrefab);
            canvas.name = appState.MainMenuUIPrefab.name;
            return canvas;
        }

        // Main menu canvas ------------------------------------------------------------------------------------

        /// <summary>
        /// The main-menu canvas prefab: the menu panel and its buttons, the message, new game,
        /// save/load, quick start and credits dialogs, and the hotseat lobby with its panel.
        /// </summary>
        public static GameObject BuildMenuCanvasPrefab()
        {
            GameObject canvasObj = CreateUI(cMenuCanvasName, PrefabsRoot());
            Canvas canvas = canvasObj.AddComponent<Canvas>();

            // The main menu panel and its buttons
            GameObject panelObj = CreateUI("MainMenuPanel", canvasObj);
            panelObj.AddComponent<VideoPlayer>();
            panelObj.AddComponent<AudioSource>();
            AMainMenuPanel menu = panelObj.AddComponent<AMainMenuPanel>();
            menu.UICanvas = canvas;
            menu.CheckStartupParams = true;

            menu.TitleLogo = CreateText("TitleLogo", panelObj, "UI-MainMenu-Title").gameObject;
            menu.ElveNoLogo = CreateButton("ElveNoLogo", panelObj, "UI-MainMenu-StudioLogo");

            GameObject buttonPanel = CreateUI("MainMenuButtonPanel", panelObj);
            menu.MainMenuButtonPanel = buttonPanel;
            menu.NewGameButton = CreateButton("NewGameButton", buttonPanel, "MainMenu-NewGameButton");
            GameObject newGameOptions = CreateUI("NewGameOptions", buttonPanel);
            menu.NewGameOptions = newGameOptions;
            menu.QuickstartButton = CreateButton("QuickstartButton", newGameOptions, "MainMenu-QuickstartButton");
            menu.CustomGameButton = CreateButton("CustomGameButton", newGameOptions, "MainMenu-CustomGameButton");
            menu.ContinueButton = CreateButton("ContinueButton", buttonPanel, "MainMenu-ContinueButton");
            menu.LoadButton = CreateButton("LoadButton", buttonPanel, "MainMenu-LoadButton");
            menu.HotseatLobbyButton = CreateButton("HotseatLobbyButton", buttonPanel, "MainMenu-HotseatLobbyButton");
            menu.SettingsButton = CreateButton("SettingsButton", buttonPanel, "MainMenu-SettingsButton");
            menu.CreditsButton = CreateButton("CreditsButton", buttonPanel, "MainMenu-CreditsButton");
            menu.QuitButton = CreateButton("QuitButton", buttonPanel, "MainMenu-QuitButton");
            // The online game's buttons, bound as a scene's persistent listeners would be
            AClickBinding.Bind(CreateButton("HostButton", buttonPanel, "MainMenu-HostButton"), menu, "OnHostButtonClicked");
            AClickBinding.Bind(CreateButton("JoinButton", buttonPanel, "MainMenu-JoinButton"), menu, "OnJoinButtonClicked");
            GameObject steamPanel = CreateUI("SteamStatusPanel", buttonPanel);
            CreateUI("Text", steamPanel).AddComponent<Text>();

            GameObject corner = CreateUI("CornerButtons", panelObj);
            menu.AchievementsButton = CreateButton("AchievementsButton", corner, "MainMenu-AchievementsButton");
            menu.InfopediaButton = CreateButton("InfopediaButton", corner, "MainMenu-InfopediaButton");
            menu.PRILALIOButton = CreateButton("PRILALIOButton", corner, "MainMenu-PRILALIOButton");
            menu.GameDiscordButton = CreateButton("GameDiscordButton", corner, "MainMenu-GameDiscordButton");
            menu.GameWikiButton = CreateButton("GameWikiButton", corner, "MainMenu-GameWikiButton");
            menu.PRILALIOConnected = CreateUI("PRILALIOConnected", corner);
            menu.PRILALIODisconnected = CreateUI("PRILALIODisconnected", corner);

            menu.BuildText = CreateText("BuildText", panelObj, null).gameObject;
            menu.LegalText = CreateText("LegalText", panelObj, "UI-MainMenu-LegalText").gameObject;
            menu.UserName = CreateText("UserName", panelObj, null);
            menu.LoginStatusText = CreateText("LoginStatusText", panelObj, "UI-MainMenu-LoginStatus").gameObject;
            menu.LobbyChatPanel = CreateUI("LobbyChatPanel", panelObj);
            menu.LobbyChatPanel.SetActive(false);

            // Sibling dialogs (the panel looks up "MessageDialogPanel" under its parent)
            CreateMessageDialog("MessageDialogPanel", canvasObj);
            menu.NewGameSettingsPanel = CreateNewGameSettingsPanel(canvasObj);
            menu.SaveLoadDialog = CreateSaveLoadDialog(canvasObj);
            menu.QuickStartDialog = CreateQuickStartDialog(canvasObj);
            menu.CreditsDialog = CreateCreditsDialog(canvasObj);

            GameObject hotseatObj = CreateUI("HotseatLobby", canvasObj);
            AHotseatLobbyManager hotseat = hotseatObj.AddComponent<AHotseatLobbyManager>();
            hotseat.LobbyPanel = CreateUI("HotseatLobbyPanel", hotseatObj);
            AClickBinding.Bind(CreateButton("NewGameButton", hotseat.LobbyPanel, "UI-HotSeat-NewGameButton"), hotseat, "OnNewGameButtonClicked");
            AClickBinding.Bind(CreateButton("JoinGameButton", hotseat.LobbyPanel, "UI-HotSeat-JoinGameButton"), hotseat, "OnJoinGameButtonClicked");
            AClickBinding.Bind(CreateButton("BackButton", hotseat.LobbyPanel, "UI-Back"), menu, "ReturnFromHotseatLobby");
            hotseat.LobbyPanel.SetActive(false);
            hotseat.UploadSaveConfirmDialog = CreateCloudSaveConfirmDialog("UploadSaveConfirmDialog", hotseatObj).gameObject;
            menu.HotseatLobbyManager = hotseat;
            return canvasObj;
        }

        /// <summary>A message dialog: text area, a button row, a text entry field with its placeholder.</summary>
        private static AMessageDialog CreateMessageDialog(string name, GameObject parent)
        {
            GameObject dialogObj = CreateUI(name, parent);
            AMessageDialog dialog = dialogObj.AddComponent<AMessageDialog>();
            GameObject inner = CreateUI("MessagePanel", dialogObj);
            dialog.MessageDialogPanel = inner;
            dialog.MessageTextArea = CreateText("MessageText", inner, null).gameObject;
            dialog.MessageButtonPanel = CreateUI("MessageButtonPanel", inner);
            GameObject entry = CreateUI("TextEntryInputField", inner);
            TMP_InputField field = entry.AddComponent<TMP_InputField>();
            GameObject textArea = CreateUI("Text Area", entry);
            CreateUI("Placeholder", textArea).AddComponent<TextMeshProUGUI>();
            field.textComponent = CreateUI("Text", textArea).AddComponent<TextMeshProUGUI>();
            entry.SetActive(false);
            dialog.TextEntryInputField = entry;
            // A result button: its label is looked up as "panel/label"
            GameObject buttonObj = CreateImage("MessageButton", PrefabsRoot());
            buttonObj.AddComponent<Button>();
            CreateText("label", CreateUI("panel", buttonObj), null);
            dialog.ButtonPrefab = buttonObj;
            dialogObj.SetActive(false);
            return dialog;
        }

        /// <summary>The cloud save confirmation: title, status and a confirm button; hidden.</summary>
        private static ACloudSaveConfirmDialog CreateCloudSaveConfirmDialog(string name, GameObject parent)
        {
            GameObject dialogObj = CreateUI(name, parent);
            ACloudSaveConfirmDialog dialog = dialogObj.AddComponent<ACloudSaveConfirmDialog>();
            dialog.TitleText = CreateText("TitleText", dialogObj, null);
            dialog.StatusText = CreateText("StatusText", dialogObj, null);
            dialog.ConfirmButton = CreateButton("ConfirmButton", dialogObj, "UI-Ok");
            dialogObj.SetActive(false);
            return dialog;
        }

        private static ANewGameSettingsPanel CreateNewGameSettingsPanel(GameObject parent)
        {
            GameObject panelObj = CreateUI("NewGameSettings", parent);
            ANewGameSettingsPanel panel = panelObj.AddComponent<ANewGameSettingsPanel>();
            panel.Title = CreateText("Title", panelObj, null).gameObject;
            GameObject content = CreateUI("Content", panelObj);
            panel.ContentToReparent = content;
            panel.ReparentAnchor = CreateUI("ReparentAnchor", panelObj);
            panel.ContentSettingsAnchor = CreateUI("ContentSettingsAnchor", panelObj);
            panel.ContentButtonAnchor = CreateUI("ContentButtonAnchor", panelObj);
            panel.BackButton = CreateButton("BackButton", content, "UI-MainMenu-BackButton");
            panel.StartButton = CreateButton("StartButton", content, "UI-MainMenu-StartButton");
            panel.NationBuilderButton = CreateButton("NationBuilderButton", content, "UI-MainMenu-NationBuilderButton");
            panel.GameSettingsButton = CreateButton("GameSettingsButton", content, "UI-MainMenu-GameSettingsButton");
            panel.GameRulesChangedIndicator = CreateUI("GameRulesChangedIndicator", content);
            panel.PlayerCountDropdown = CreateDropdown("PlayerCountDropdown", content);
            panel.MapTypeDropdown = CreateDropdown("MapTypeDropdown", content);
            panel.MapSizeDropdown = CreateDropdown("MapSizeDropdown", content);
            // The game rules button, the map type's and the map size's captions tell of their choice
            foreach (GameObject tipped in new[] { panel.GameSettingsButton.gameObject, panel.MapTypeDropdown.captionText.gameObject, panel.MapSizeDropdown.captionText.gameObject })
            {
                tipped.AddComponent<ATooltip>();
            }
            panel.MapSeedEntryPanel = CreateInputField("MapSeedEntryPanel", content);
            panel.PlayersContainer = CreateUI("PlayersContainer", content);
            panel.PlayerEntryPrefab = CreatePlayerEntryPrefab();
            panel.ColorProfilesXML = LoadData("Data/ColorProfiles");
            panel.StartingBonusXML = LoadData("Data/StartingBonuses");
            panel.GameSettingsPrefab = CreateGameSettingsDialogPrefab();
            panel.NationBuilderDialog = CreateNationBuilderDialog(parent);
            panelObj.SetActive(false);
            return panel;
        }

        /// <summary>The game rules dialog the new game panel makes: one tab of rows, close and reset buttons.</summary>
        private static GameObject CreateGameSettingsDialogPrefab()
        {
            GameObject dialogObj = CreateUI("GameSettingsDialog", PrefabsRoot());
            AGameSettingsDialog dialog = dialogObj.AddComponent<AGameSettingsDialog>();
            dialog.DialogName = "GameSettings";
            CreateText("Title", dialogObj, "UI-MainMenu-GameSettingsButton");
            GameObject tabObj = CreateUI("GameSettingsPanel", dialogObj);
            tabObj.AddComponent<AOptionTabPanel>().DynamicContent = CreateUI("DynamicContent", tabObj);
            dialog.GameSettingsPanel = tabObj;
            dialog.ValueSliderPrefab = s_SliderRow;
            dialog.DropdownPrefab = s_DropdownRow;
            dialog.TogglePrefab = s_ToggleRow;
            dialog.ButtonPrefab = s_ButtonRow;
            dialog.HeaderPrefab = s_HeaderRow;
            dialog.CloseButton = CreateButton("CloseButton", dialogObj, "UI-Ok");
            dialog.ResetToDefaultsButton = CreateButton("ResetToDefaultsButton", dialogObj, "UI-GameSettings-ResetToDefaults");
            return dialogObj;
        }

        /// <summary>The nation builder: a name, the nation it starts from, create and cancel; hidden.</summary>
        private static ANationBuilderDialog CreateNationBuilderDialog(GameObject parent)
        {
            GameObject dialogObj = CreateUI("NationBuilderDialog", parent);
            ANationBuilderDialog dialog = dialogObj.AddComponent<ANationBuilderDialog>();
            CreateText("Title", dialogObj, "UI-MainMenu-NationBuilderButton");
            dialog.NationNameInput = CreateInputField("NationNameInput", dialogObj);
            dialog.BaseNationDropdown = CreateDropdown("BaseNationDropdown", dialogObj);
            dialog.CreateButton = CreateButton("CreateButton", dialogObj, "UI-NationBuilder-Create");
            dialog.CancelButton = CreateButton("CancelButton", dialogObj, "UI-Cancel");
            dialogObj.SetActive(false);
            return dialog;
        }

        /// <summary>One player row of the new game settings: type, nation, colour and bonus choices.</summary>
        private static GameObject CreatePlayerEntryPrefab()
        {
            GameObject entryObj = CreateUI("PlayerEntry", PrefabsRoot());
            ACustomPlayerEntry entry = entryObj.AddComponent<ACustomPlayerEntry>();
            entry.Position = CreateText("Position", entryObj, null);
            entry.HumanOrAIDropdown = CreateDropdown("HumanOrAIDropdown", entryObj);
            entry.HumanName = CreateInputField("HumanName", entryObj);
            entry.NameEditIcon = CreateUI("NameEditIcon", entry.HumanName.gameObject).AddComponent<Image>();
            entry.AIDifficulty = CreateDropdown("AIDifficulty", entryObj);
            entry.NationDropdown = CreateDropdown("NationDropdown", entryObj);
            entry.ColorDropdown = CreateDropdown("ColorDropdown", entryObj);
            entry.BonusDropdown = CreateDropdown("BonusDropdown", entryObj);
            entry.ColorSprite = Resources.Load<Sprite>("UI/Icons/ColorSwatch");
            return entryObj;
        }

        private static ASaveLoadDialogPanel CreateSaveLoadDialog(GameObject parent)
        {
            GameObject dialogObj = CreateUI("SaveLoadDialog", parent);
            ASaveLoadDialogPanel dialog = dialogObj.AddComponent<ASaveLoadDialogPanel>();
            GameObject inner = CreateUI("InternalPanel", dialogObj);
            dialog.MainPanel = inner;
            dialog.TitleText = CreateText("TitleText", inner, null).gameObject;
            dialog.CancelButton = CreateButton("CancelButton", inner, "UI-SaveLoad-CancelButton");
            dialog.SteamCloudToggle = CreateUI("SteamCloudToggle", inner);
            AClickBinding.Bind(dialog.SteamCloudToggle.AddComponent<Toggle>(), dialog, "OnSteamCloudToggleClicked");
            dialog.CloudStorageLabel = CreateText("CloudStorageLabel", inner, null).gameObject;
            dialog.SlotsMessageLabel = CreateText("SlotsMessageLabel", inner, null).gameObject;
            dialog.ScanningLabel = CreateText("ScanningLabel", inner, null).gameObject;
            GameObject scroll = CreateUI("ScrollList", inner);
            dialog.ScrollList = scroll.AddComponent<ScrollRect>();
            GameObject slots = CreateUI("SlotContainerPanel", scroll);
            dialog.ScrollList.content = slots.GetComponent<RectTransform>();
            dialog.SlotContainerPanel = slots;
            dialog.TemplateContent = CreateUI("TemplateContent", inner);
            dialog.SlotPrefab = CreateSaveSlotPrefab("SaveSlot");
            dialog.SlotPrefab.GetComponent<ASaveGameEntryPanel>().DeleteButton = CreateButton("DeleteButton", dialog.SlotPrefab, "UI-SaveLoad-DeleteButton");
            dialog.NewSaveGamePrefab = CreateSaveSlotPrefab("NewSaveSlot");
            // The new-save button's caption is set through its display element
            dialog.NewSaveGamePrefab.AddComponent<ASimpleDisplayElement>().Label = dialog.NewSaveGamePrefab.transform.Find("Text").gameObject;
            dialogObj.SetActive(false);
            return dialog;
        }

        private static GameObject CreateSaveSlotPrefab(string name)
        {
            GameObject slot = CreateUI(name, PrefabsRoot());
            slot.AddComponent<Button>();
            slot.AddComponent<ASaveGameEntryPanel>();
            CreateText("Text", slot, null);
            return slot;
        }

        private static AQuickStartDialog CreateQuickStartDialog(GameObject parent)
        {
            GameObject dialogObj = CreateUI("QuickStartDialog", parent);
            AQuickStartDialog dialog = dialogObj.AddComponent<AQuickStartDialog>();
            // The dialog's title; its Title field is the options caption above the choices, which Populate labels
            CreateText("Title", dialogObj, "MainMenu-QuickstartButton");
            dialog.Title = CreateText("OptionsLabel", dialogObj, null).gameObject;
            dialog.CancelButton = CreateButton("CancelButton", dialogObj, "UI-Cancel");
            AClickBinding.Bind(dialog.CancelButton, dialog, nameof(AQuickStartDialog.OnCloseClicked));
            dialog.StartButton = CreateButton("StartButton", dialogObj, "UI-MainMenu-StartButton");
            dialog.CloseButton = CreateButton("CloseButton", dialogObj, "UI-Close");
            AClickBinding.Bind(dialog.CloseButton, dialog, nameof(AQuickStartDialog.OnCloseClicked));
            dialog.NationLabel = CreateText("NationLabel", dialogObj, "UI-MainMenu-Quickstart-Nation");
            dialog.NationDropdown = CreateDropdown("NationDropdown", dialogObj);
            dialog.NationDropdownCaptionBonus = CreateText("NationDropdownCaptionBonus", dialog.NationDropdown.gameObject, null).gameObject;
            dialog.NationDropdownTooltip = dialog.NationDropdown.gameObject.AddComponent<ATooltip>();
            dialog.BonusDropdown = CreateDropdown("BonusDropdown", dialogObj);
            dialog.Bonus_Caption = CreateText("Bonus_Caption", dialog.BonusDropdown.gameObject, null);
            dialog.DifficultyLabel = CreateText("DifficultyLabel", dialogObj, "UI-MainMenu-Quickstart-Difficulty");
            dialog.DifficultyDropdown = CreateDropdown("DifficultyDropdown", dialogObj);
            dialogObj.SetActive(false);
            return dialog;
        }

        /// <summary>
        /// The credits: a title and the credit lines, with a back button that closes them (the scene's
        /// click binding to ACreditsDialog.CloseCredits). No Animator: headless, the credits stay up
        /// until closed (back button or Escape).
        /// </summary>
        private static GameObject CreateCreditsDialog(GameObject parent)
        {
            GameObject dialogObj = CreateUI("CreditsDialog", parent);
            ACreditsDialog credits = dialogObj.AddComponent<ACreditsDialog>();
            credits.DialogName = "Credits";
            CreateText("Title", dialogObj, "UI-Credits-Title");
            GameObject lines = CreateUI("CreditLines", dialogObj);
            CreateText("Line1", lines, "UI-Credits-Line1");
            CreateText("Line2", lines, "UI-Credits-Line2");
            CreateText("Line3", lines, "UI-Credits-Line3");
            Button back = CreateButton("BackButton", dialogObj, "UI-Credits-BackButton");
            AClickBinding.Bind(back, credits, nameof(ACreditsDialog.CloseCredits));
            dialogObj.SetActive(false);
            return dialogObj;
        }

        /// <summary>
        /// The options dialog prefab: rows are made from the row prefabs under its tab content.
        /// </summary>
        private static GameObject BuildOptionsDialogPrefab()
        {
            GameObject dialogObj = CreateUI("OptionsDialog", PrefabsRoot());
            AOptionsDialog dialog = dialogObj.AddComponent<AOptionsDialog>();
            dialog.DialogName = "Options";
            CreateText("Title", dialogObj, "UI-Options-Title");
            // One tab panel per tab of the option definitions, named after it, with its rows' content
            GameObject tabContent = CreateUI("TabContent", dialogObj);
            foreach (AOptionTab tab in ReadXml<List<AOptionTab>>(LoadData("Data/Options")) ?? new List<AOptionTab>())
            {
                GameObject tabObj = CreateUI(tab.name, tabContent);
                CreateText("TabLabel", tabObj, "UI-Options-Tab-" + tab.name);
                tabObj.AddComponent<AOptionTabPanel>().DynamicContent = CreateUI("Content", tabObj);
            }
            dialog.ApplyHotkeyMappingsObj = CreateButton("ApplyHotkeyMappingsButton", dialogObj, "UI-Options-ApplyHotkeys").gameObject;
            dialog.ResetHotkeyMappingsObj = CreateButton("ResetHotkeyMappingsButton", dialogObj, "UI-Options-ResetHotkeys").gameObject;
            Button close = CreateButton("CloseButton", dialogObj, "UI-Ok");
            AClickBinding.Bind(close, dialog, nameof(AOptionsDialog.CloseDialog));

            GameObject rows = CreateUI("OptionRows", PrefabsRoot());
            GameObject slider = CreateUI("SliderRow", rows);
            CreateText("Label", slider, null);
            CreateUI("Slider", slider).AddComponent<Slider>();
            CreateText("ValueText", slider, null);
            dialog.ValueSliderPrefab = slider;
            s_SliderRow = slider;
            GameObject dropdown = CreateUI("DropdownRow", rows);
            CreateText("Label", dropdown, null);
            CreateDropdown("Dropdown", dropdown);
            dialog.DropdownPrefab = dropdown;
            s_DropdownRow = dropdown;
            GameObject toggle = CreateUI("ToggleRow", rows);
            CreateText("Label", toggle, null);
            CreateUI("Toggle", toggle).AddComponent<Toggle>();
            dialog.TogglePrefab = toggle;
            s_ToggleRow = toggle;
            GameObject button = CreateUI("ButtonRow", rows);
            CreateText("Label", button, null);
            CreateUI("Button", button).AddComponent<Button>();
            dialog.ButtonPrefab = button;
            s_ButtonRow = button;
            GameObject header = CreateUI("HeaderRow", rows);
            CreateText("Label", header, null);
            dialog.HeaderPrefab = header;
            s_HeaderRow = header;
            GameObject hotkey = CreateUI("HotKeyMappingRow", rows);
            AHotKeyMappingEntry hotkeyEntry = hotkey.AddComponent<AHotKeyMappingEntry>();
            hotkeyEntry.Description = CreateText("Description", hotkey, null);
            hotkeyEntry.PrimaryKeyButton = CreateButton("PrimaryKeyButton", hotkey, null);
            hotkeyEntry.PrimaryKeyLabel = ButtonLabel(hotkeyEntry.PrimaryKeyButton);
            hotkeyEntry.SecondaryKeyButton = CreateButton("SecondaryKeyButton", hotkey, null);
            hotkeyEntry.SecondaryKeyLabel = ButtonLabel(hotkeyEntry.SecondaryKeyButton);
            hotkeyEntry.ResetDefaultButton = CreateButton("ResetDefaultButton", hotkey, "UI-Options-ResetHotkeys");
            dialog.HotKeyMappingPrefab = hotkey;
            // Each row shows its option's tooltip (a row whose option has none loses it)
            foreach (GameObject row in new[] { slider, dropdown, toggle, button, header, hotkey })
            {
                row.AddComponent<ATooltip>();
            }
            dialogObj.SetActive(false);
            return dialogObj;
        }

        /// <summary>
        /// The Steam stand-in defines the app's achievements from its achievements file (under the
        /// persistent data path): every achievement of the game's info is listed there, by its Steam
        /// id; those already listed keep their state.
        /// </summary>
        public static void WriteSteamAchievements(uint appID, TextAsset infoXML)
        {
            List<AAchievementInfo> infos = ReadXml<List<AAchievementInfo>>(infoXML);
            if (infos == null)
            {
                return;
            }
            string folder = Path.Combine(Application.persistentDataPath, "SteamStandIn", appID.ToString());
            string file = Path.Combine(folder, "achievements.txt");
            List<string> lines = File.Exists(file) ? new List<string>(File.ReadAllLines(file)) : new List<string>();
            HashSet<string> listed = new HashSet<string>();
            foreach (string line in lines)
            {
                int eq = line.LastIndexOf('=');
                listed.Add((eq >= 0 ? line.Substring(0, eq) : line).Trim());
            }
            bool changed = false;
            foreach (AAchievementInfo info in infos)
            {
                string id = string.IsNullOrEmpty(info.SteamID) ? info.ID : info.SteamID;
                if (!string.IsNullOrEmpty(id) && listed.Add(id))
                {
                    lines.Add(id);
                    changed = true;
                }
            }
            if (changed)
            {
                Directory.CreateDirectory(folder);
                File.WriteAllLines(file, lines);
            }
        }

        /// <summary>
        /// The labels' texts a scene holds before they first start: once the strings are loaded (the first
        /// frame), every string-table label, prefabs and hidden dialogs included, gets its text.
        /// </summary>
        public static void SetLabelTexts()
        {
            foreach (GameObject root in HeadlessEngine.GetRootGameObjects())
            {
                foreach (ALocTextStatic label in root.GetComponentsInChildren<ALocTextStatic>(true))
                {
                    label.UpdateText();
                }
            }
        }

        // Helpers ---------------------------------------------------------------------------------------------

        /// <summary>The inactive root that holds prefabs: its children never wake; Instantiate copies them.</summary>
        public static GameObject PrefabsRoot()
        {
            if (s_PrefabsRoot == null)
            {
                s_PrefabsRoot = new GameObject(cPrefabsRootName);
                s_PrefabsRoot.SetActive(false);
            }
            return s_PrefabsRoot;
        }

        /// <summary>A root object, inactive until the scene is woken; components added now wake then.</summary>
        private static GameObject CreateRoot(string name, params Type[] components)
        {
            GameObject go = new GameObject(name);
            go.SetActive(false);
            foreach (Type t in components)
            {
                go.AddComponent(t);
            }
            return go;
        }

        /// <summary>A UI object (with a RectTransform) under the parent.</summary>
        public static GameObject CreateUI(string name, GameObject parent)
        {
            GameObject go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (parent != null)
            {
                go.transform.SetParent(parent.transform, false);
            }
            return go;
        }

        /// <summary>A UI object showing an image (blank: the art is missing) under the parent.</summary>
        public static GameObject CreateImage(string name, GameObject parent)
        {
            GameObject go = CreateUI(name, parent);
            go.AddComponent<Image>();
            return go;
        }

        /// <summary>A text object; with a string table key, the text follows the string table.</summary>
        public static TextMeshProUGUI CreateText(string name, GameObject parent, string locKey)
        {
            GameObject go = CreateUI(name, parent);
            TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();
            if (!string.IsNullOrEmpty(locKey))
            {
                go.AddComponent<ALocTextStatic>().LocKey = locKey;
            }
            return text;
        }

        /// <summary>An input field showing its text in its child "Text".</summary>
        public static TMP_InputField CreateInputField(string name, GameObject parent)
        {
            TMP_InputField field = CreateUI(name, parent).AddComponent<TMP_InputField>();
            field.textComponent = CreateText("Text", field.gameObject, null);
            return field;
        }

        /// <summary>A button with its label as the child "Text".</summary>
        public static Button CreateButton(string name, GameObject parent, string locKey)
        {
            GameObject go = CreateImage(name, parent);
            Button button = go.AddComponent<Button>();
            CreateText("Text", go, locKey);
            return button;
        }

        /// <summary>The label of a button made by CreateButton.</summary>
        public static TextMeshProUGUI ButtonLabel(Button button)
        {
            return button.transform.Find("Text").GetComponent<TextMeshProUGUI>();
        }

        public static TMP_Dropdown CreateDropdown(string name, GameObject parent)
        {
            GameObject go = CreateUI(name, parent);
            // The game's dropdowns are its own kind, which tells of the item list it shows
            TMP_Dropdown dropdown = go.AddComponent<ATmproDropdown>();
            dropdown.captionText = CreateText("Label", go, null);
            dropdown.captionImage = CreateUI("Image", go).AddComponent<Image>();
            return dropdown;
        }

        /// <summary>A data file under the Resources root (path without extension), or null.</summary>
        public static TextAsset LoadData(string path)
        {
            TextAsset asset = Resources.Load<TextAsset>(path);
            if (asset == null)
            {
                Debug.LogWarning("Start: no data file " + path + " under " + Resources.Root);
            }
            return asset;
        }

        public static List<TextAsset> LoadAllData(string path)
        {
            List<TextAsset> assets = new List<TextAsset>();
            foreach (UnityEngine.Object obj in Resources.LoadAll(path, typeof(TextAsset)))
            {
                if (obj != null)
                {
                    assets.Add((TextAsset)obj);
                }
            }
            return assets;
        }

        private static T ReadXml<T>(TextAsset asset) where T : class
        {
            if (asset == null)
            {
                return null;
            }
            XmlSerializer serializer = new XmlSerializer(typeof(T));
            using (StringReader reader = new StringReader(asset.text))
            {
                return serializer.Deserialize(reader) as T;
            }
        }
    }
}
