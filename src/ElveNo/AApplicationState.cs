using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using Ceras;
using Ceras.AotSerialization;
using Ceras.Exceptions;

namespace ElveNo
{
    /// <summary>
    /// The application's own state across menu and game: launching, loading and saving games,
    /// the load screen, the file change notifications and the automated test settings.
    /// </summary>
    public class AApplicationState : MonoBehaviour
    {
        public static AApplicationState Instance;

        /// <summary>
        /// Folder of the custom nation files, in the persistent data folder.
        /// </summary>
        public static string cCustomNationFolder = "CustomNations";

        public bool ShowSplashScreens = true;
        public bool IsAppFocused = true;
        /// <summary>
        /// Told whenever save files were written or removed.
        /// </summary>
        public List<FileChangedNotificationDelegate> FileNotificationDelegates = new List<FileChangedNotificationDelegate>();

        /// <summary>
        /// Opens the hotseat lobby once the main menu is back.
        /// </summary>
        public bool MoveToHotseatLobbyOnLoad;
        public bool IsOnlineGame;

        /// <summary>
        /// Automated test: number of turns the AI plays for every player (0 for none), and what
        /// happens when they are done.
        /// </summary>
        public int AutoAITurns;
        public bool OnAutoAIEndTakeScreenshot;
        public bool OnAutoAIEndFinishValidation;
        protected int AutoAITurnsPlayed;

        /// <summary>
        /// Automated map test: number of maps to generate in a row (0 for none) and their
        /// parameters.
        /// </summary>
        public int MapTestCycleLimit;
        public AMapCreateParams MapTestParams;

        /// <summary>
        /// What the load screen shows: string table keys of its texts, the progress (0-1) and the
        /// save being loaded (null for a new game).
        /// </summary>
        public string LoadScreenTextKey;
        public string LoadScreenSmallTextKey;
        public float LoadScreenProgress;
        public ASaveGameInfo LoadScreenSaveInfo;

        /// <summary>
        /// What a launched or loaded game is built from: the game world (the AGame object with
        /// its managers, the player template and the locations root) and the in-game UI canvas
        /// (AUIManager and its panels). Both are prefabs, instantiated by the launch.
        /// </summary>
        public GameObject GameWorldPrefab;
        public GameObject GameUIPrefab;

        /// <summary>
        /// The running copies of GameWorldPrefab and GameUIPrefab (null in the main menu).
        /// </summary>
        public GameObject GameWorld;
        public GameObject GameUI;

        /// <summary>
        /// The main menu canvas as the menu scene holds it; GoToMainMenu makes it again once a
        /// game has replaced it.
        /// </summary>
        public GameObject MainMenuUIPrefab;

        protected static bool IsLoading;

        void Awake()
        {
            Instance = this;
            // A new application state has nothing loading yet.
            IsLoading = false;
        }

        /// <summary>
        /// True while a game is being launched or loaded.
        /// </summary>
        public static bool IsGameLoading()
        {
            return IsLoading;
        }

        public static void Quit()
        {
            ALogger.Log(LogType.LT_StatusLog, "Quit");
            Application.Quit();
        }

        public string GetCustomNationPath()
        {
            return Application.persistentDataPath + "/" + cCustomNationFolder;
        }

        public void CallFileChangeNotifications()
        {
            foreach (FileChangedNotificationDelegate notify in new List<FileChangedNotificationDelegate>(FileNotificationDelegates))
            {
                if (notify != null)
                {
                    notify();
                }
            }
        }

        public void UpdateLoadScreen(string textKey, string smallTextKey, float progress, ASaveGameInfo saveInfo = null)
        {
            LoadScreenTextKey = textKey;
            LoadScreenSmallTextKey = smallTextKey;
            LoadScreenProgress = progress;
            LoadScreenSaveInfo = saveInfo;
            ALogger.Log(LogType.LT_StatusLog, string.Format("Load screen: {0} {1} {2:0.00}", textKey, smallTextKey, progress));
        }

        #region Game flow

        /// <summary>
        /// Starts a new game: builds the game world, creates the players of the params, prepares
        /// the game and makes the map (frames go on while it loads; IsGameLoading tells).
        /// </summary>
        public void LaunchNewGame(AMapCreateParams mapParams)
        {
            IsLoading = true;
            StartCoroutine(LaunchNewGameRoutine(mapParams));
        }

        protected IEnumerator LaunchNewGameRoutine(AMapCreateParams mapParams)
        {
            UpdateLoadScreen("UI-MainMenu-LaunchText", "UI-MainMenu-LaunchTextSmall", 0.1f);
            // Like loading the game scene again, a new game replaces the world of the one before.
            if (GameWorld != null)
            {
                GameObject oldWorld = GameWorld;
                AGame.Instance.ResetPlayers();
                Destroy(GameWorld);
                if (GameUI != null)
                {
                    Destroy(GameUI);
                }
                GameWorld = null;
                GameUI = null;
                // Destroyed objects go at the end of a frame.
                while (oldWorld != null)
                {
                    yield return null;
                }
            }
            bool builtWorld = CreateGameWorld();
            if (builtWorld)
            {
                // The new world's objects start (Start) before their first frame.
                yield return null;
            }

            AGame game = AGame.Instance;
            game.ResetPlayers();
            AMapController.Instance.MapParams = mapParams;
            foreach (APlayerSetupState setupState in mapParams.PlayerSetup)
            {
                game.CreatePlayer(setupState.PlayerType, setupState, false);
            }
            SetupAutoAITurns(game);
            UpdateLoadScreen("UI-MainMenu-LaunchText", "UI-MainMenu-LaunchTextSmall", 0.3f);

            // The overlays must exist before the first player is made current (OnMapCreated).
            AMapOverlayManager.StartUp();
            // Prepares the game and makes the map, which ends with AGame.OnMapCreated.
            game.DoPregamePrep(true);
            UpdateLoadScreen("UI-MainMenu-LaunchText", "UI-MainMenu-LaunchTextSmall", 0.9f);

            if (AInfopediaData.Instance != null && AInfopediaData.Instance.InfopediaXML != null)
            {
                AInfopediaData.Instance.LoadData();
            }
            // Init appends, so the stack compositions are read once per run.
            if (AStackCompositionManager.Instance != null && AStackCompositionManager.Instance.IdealStacksInfoXML != null
                && AStackCompositionManager.Instance.IdealStackCompositions.Count == 0)
            {
                AStackCompositionManager.Instance.Init();
            }
            AMainMenuPanel.PostLoadCleanUp();

            UpdateLoadScreen("UI-MainMenu-LaunchText", "UI-MainMenu-LaunchTextSmall", 1f);
            IsLoading = false;
        }

        /// <summary>
        /// Automated test: with AutoAITurns set, the AI plays the human players' turns too, and
        /// each turn they end is counted (OnAutoTurnComplete).
        /// </summary>
        protected void SetupAutoAITurns(AGame game)
        {
            AutoAITurnsPlayed = 0;
            if (AutoAITurns <= 0)
            {
                return;
            }
            foreach (APlayer plr in game.Players)
            {
                if (plr.PlayerType == APlayerType.PT_Human)
                {
                    plr.AutoEndTurn = true;
                    plr.OnAutoTurnCompleteDelegate = OnAutoTurnComplete;
                }
            }
        }

        /// <summary>
        /// A human player's automatic turn ended; a turn is counted when the first of them ends
        /// it. After AutoAITurns turns the humans play again, and the end actions run.
        /// </summary>
        protected void OnAutoTurnComplete(APlayer plr)
        {
            AGame game = AGame.Instance;
            APlayer firstAuto = game.Players.Find(p => p != null && p.AutoEndTurn && p.OnAutoTurnCompleteDelegate != null);
            if (plr != firstAuto)
            {
                return;
            }
            AutoAITurnsPlayed++;
            ALogger.Log(string.Format("Auto AI turn {0} of {1} done", AutoAITurnsPlayed, AutoAITurns));
            if (AutoAITurnsPlayed < AutoAITurns)
            {
                return;
            }
            foreach (APlayer p in game.Players)
            {
                if (p != null && p.OnAutoTurnCompleteDelegate == (AutoTurnCompleteDelegate)OnAutoTurnComplete)
                {
                    p.AutoEndTurn = false;
                    p.OnAutoTurnCompleteDelegate = null;
                }
            }
            AutoAITurns = 0;
            if (OnAutoAIEndTakeScreenshot)
            {
                OnAutoAIEndTakeScreenshot = false;
                // Headless, there is no rendered frame to capture.
                ALogger.Log("Auto AI turns done: no screen to capture in a headless run");
            }
            if (OnAutoAIEndFinishValidation)
            {
                OnAutoAIEndFinishValidation = false;
                ALogger.Log(string.Format("Verification finished: {0} turns played, turn {1}", AutoAITurnsPlayed, game.TurnCount));
                Application.Quit();
            }
        }

        /// <summary>
        /// The game world as a scene would hold it: copies of GameWorldPrefab and GameUIPrefab, made
        /// active (their Start runs on the next frame). False when a world already exists (or there
        /// is no template).
        /// </summary>
        public bool CreateGameWorld()
        {
            if (GameWorld != null || AGame.Instance != null)
            {
                return false;
            }
            if (GameWorldPrefab == null)
            {
                ALogger.LogWarning("AApplicationState: no game world template to launch a game in");
                return false;
            }
            GameWorld = Instantiate(GameWorldPrefab);
            GameWorld.name = GameWorldPrefab.name;
            GameWorld.SetActive(true);
            if (GameUIPrefab != null && GameUI == null)
            {
                GameUI = Instantiate(GameUIPrefab);
                GameUI.name = GameUIPrefab.name;
                GameUI.SetActive(true);
            }
            return true;
        }

        /// <summary>
        /// Loads a save; worldStateStream holds the save's bytes when they come from cloud
        /// storage rather than the file.
        /// </summary>
        public void LoadGame(string filename, ASaveDirectoryType saveType, MemoryStream worldStateStream = null)
        {
            string errorText;
            AWorldState worldState = ReadWorldState(filename, worldStateStream, out errorText);
            if (worldState == null)
            {
                ALogger.LogWarning("LoadGame: " + filename + " (" + saveType + ") not loaded: " + errorText);
                AUIHelpers.OpenMessageDialog(errorText, null, "", 0.0f);
                return;
            }

            IsLoading = true;
            StartCoroutine(LoadGameRoutine(worldState));
        }

        protected IEnumerator LoadGameRoutine(AWorldState worldState)
        {
            UpdateLoadScreen("UI-MainMenu-LoadGameText", "UI-MainMenu-LoadGameTextSmall", 0.1f, LoadScreenSaveInfo);
            // A load from a running game starts from a fresh world, as from the main menu.
            if (GameWorld != null)
            {
                GameObject oldWorld = GameWorld;
                Destroy(GameWorld);
                GameWorld = null;
                if (GameUI != null)
                {
                    Destroy(GameUI);
                    GameUI = null;
                }
                // Destroyed objects go at the end of a frame.
                while (oldWorld != null)
                {
                    yield return null;
                }
            }
            if (CreateGameWorld())
            {
                // The new world's objects start (Start) before their first frame.
                yield return null;
            }

            // The overlays must exist before the saved current player is made current.
            AMapOverlayManager.StartUp();
            AGame.Instance.DoPregamePrep(false);
            // The loaded map takes its size and biome set from its saved params, as a new map does
            // (the saved seed is kept).
            AMapController.Instance.MapParams = worldState.MapParams;
            AMapController.Instance.DoSetup(true);
            UpdateLoadScreen("UI-MainMenu-LoadGameText", "UI-MainMenu-LoadGameTextSmall", 0.5f, LoadScreenSaveInfo);
            worldState.Apply();
            AGame.Instance.IsFromAutoSaveLoad = worldState.IsAutoSave;

            if (AInfopediaData.Instance != null && AInfopediaData.Instance.InfopediaXML != null)
            {
                AInfopediaData.Instance.LoadData();
            }
            if (AStackCompositionManager.Instance != null && AStackCompositionManager.Instance.IdealStacksInfoXML != null
                && AStackCompositionManager.Instance.IdealStackCompositions.Count == 0)
            {
                AStackCompositionManager.Instance.Init();
            }
            AMainMenuPanel.PostLoadCleanUp();

            UpdateLoadScreen("UI-MainMenu-LoadGameText", "UI-MainMenu-LoadGameTextSmall", 1.0f, LoadScreenSaveInfo);
            IsLoading = false;
        }

        /// <summary>
        /// Reads the world state of a save from the stream, or from the file when there is no
        /// stream. Returns null with errorText set when it is missing or not a readable save.
        /// </summary>
        public static AWorldState ReadWorldState(string filename, MemoryStream worldStateStream, out string errorText)
        {
            errorText = "";
            byte[] bytes;
            try
            {
                bytes = (worldStateStream != null) ? worldStateStream.ToArray() : File.ReadAllBytes(filename);
            }
            catch (Exception exc) when (exc is IOException || exc is UnauthorizedAccessException || exc is ArgumentException || exc is NotSupportedException)
            {
                errorText = exc.Message;
                return null;
            }
            try
            {
                AWorldState worldState = CreateSaveSerializer().Deserialize<AWorldState>(bytes);
                if (worldState == null)
                {
                    errorText = "The save holds no world state.";
                }
                return worldState;
            }
            catch (CerasException exc)
            {
                errorText = exc.Message;
                return null;
            }
        }

        /// <summary>
        /// Leaves the running game: its world and UI go, and the main menu comes back.
        /// </summary>
        public void GoToMainMenu()
        {
            if (GameWorld != null)
            {
                Destroy(GameWorld);
                GameWorld = null;
            }
            if (GameUI != null)
            {
                Destroy(GameUI);
                GameUI = null;
            }
            if (AMainMenuPanel.Instance == null)
            {
                if (MainMenuUIPrefab == null)
                {
                    ALogger.LogWarning("AApplicationState: no main menu template to go back to");
                    return;
                }
                GameObject menu = Instantiate(MainMenuUIPrefab);
                menu.name = MainMenuUIPrefab.name;
                menu.SetActive(true);
            }
        }

        #endregion

        #region Saving

        /// <summary>
        /// Saves the running game to the file (Ceras) with its save game info beside it
        /// (XML, ".saveinfo"). Returns the info, or null with errorText set when the files could
        /// not be written.
        /// </summary>
        public ASaveGameInfo SaveGame(string filename, bool notifyFileChange, out string errorText, bool isAutoSave, bool isCloudSave)
        {
            errorText = "";
            if (string.IsNullOrEmpty(filename))
            {
                errorText = "No save file name.";
                ALogger.LogWarning("SaveGame: " + errorText);
                return null;
            }

            ASaveGameInfo saveInfo;
            AWorldState worldState = CaptureWorldState(filename, isAutoSave, isCloudSave, out saveInfo);

            try
            {
                string folder = Path.GetDirectoryName(filename);
                if (!string.IsNullOrEmpty(folder))
                {
                    Directory.CreateDirectory(folder);
                }
                WriteSerializedFile(filename, worldState, SaveSerializationType.Ceras);
                WriteSerializedFile(filename + ASaveGameHelper.cSaveInfoExtension, saveInfo, SaveSerializationType.Xml);
            }
            catch (IOException exc)
            {
                errorText = exc.Message;
                ALogger.LogWarning("SaveGame: unable to write " + filename + ": " + exc.Message);
                return null;
            }
            catch (UnauthorizedAccessException exc)
            {
                errorText = exc.Message;
                ALogger.LogWarning("SaveGame: unable to write " + filename + ": " + exc.Message);
                return null;
            }

            if (notifyFileChange)
            {
                CallFileChangeNotifications();
            }
            return saveInfo;
        }

        protected AWorldState CaptureWorldState(string filename, bool isAutoSave, bool isCloudSave, out ASaveGameInfo saveInfo)
        {
            AWorldState worldState = new AWorldState();
            worldState.IsAutoSave = isAutoSave;
            worldState.Capture();

            saveInfo = new ASaveGameInfo();
            worldState.CaptureInfo(saveInfo, filename, isAutoSave, isCloudSave);
            return worldState;
        }

        /// <summary>
        /// Saves the running game to memory, for cloud storage: worldState holds the save's
        /// bytes (Ceras), stored as filename; customState its save game info (XML), stored under
        /// the name debugCustomState gives (filename + ".saveinfo").
        /// </summary>
        public ASaveGameInfo SaveGameToMemory(string filename, bool notifyFileChange, out MemoryStream customState, out MemoryStream worldState, out string debugCustomState)
        {
            ASaveGameInfo saveInfo;
            AWorldState state = CaptureWorldState(filename, false, true, out saveInfo);

            worldState = new MemoryStream(CreateSaveSerializer().Serialize(state));

            XmlSerializer serializer = new XmlSerializer(typeof(ASaveGameInfo));
            customState = new MemoryStream();
            serializer.Serialize(customState, saveInfo);
            customState.Position = 0;
            debugCustomState = filename + ASaveGameHelper.cSaveInfoExtension;

            if (notifyFileChange)
            {
                CallFileChangeNotifications();
            }
            return saveInfo;
        }

        /// <summary>
        /// Writes the running game's debug snapshots (Ceras) to the file; nothing when the game
        /// keeps none.
        /// </summary>
        public void SaveDebugSnapshots(string path, bool notifyFileChange)
        {
            AGameSnapshot snapshots = AGame.Instance.DebugSnapshots;
            if (snapshots == null)
            {
                return;
            }
            try
            {
                File.WriteAllBytes(path, CreateSaveSerializer().Serialize(snapshots));
            }
            catch (Exception exc) when (exc is IOException || exc is UnauthorizedAccessException)
            {
                ALogger.LogWarning("SaveDebugSnapshots: unable to write " + path + ": " + exc.Message);
                return;
            }
            if (notifyFileChange)
            {
                CallFileChangeNotifications();
            }
        }

        /// <summary>
        /// A serializer with the generated save formatters.
        /// </summary>
        public static CerasSerializer CreateSaveSerializer()
        {
            SerializerConfig config = new SerializerConfig();
            GeneratedFormatters.UseFormatters(config);
            return new CerasSerializer(config);
        }

        /// <summary>
        /// Writes the object to the file as XML or as Ceras bytes.
        /// </summary>
        public static void WriteSerializedFile(string path, object obj, SaveSerializationType serializationType)
        {
            switch (serializationType)
            {
                case SaveSerializationType.Xml:
                {
                    XmlSerializer serializer = new XmlSerializer(obj.GetType());
                    using (StreamWriter writer = new StreamWriter(path))
                    {
                        serializer.Serialize(writer, obj);
                    }
                    break;
                }
                case SaveSerializationType.Default:
                case SaveSerializationType.Ceras:
                {
                    CerasSerializer serializer = CreateSaveSerializer();
                    AWorldState worldState = obj as AWorldState;
                    byte[] bytes = (worldState != null) ? serializer.Serialize(worldState) : serializer.Serialize<object>(obj);
                    File.WriteAllBytes(path, bytes);
                    break;
                }
                default:
                    // BinaryFormatter is gone from the runtime.
                    throw new NotSupportedException("Serialization type " + serializationType + " is not supported.");
            }
        }

        #endregion
    }
}
