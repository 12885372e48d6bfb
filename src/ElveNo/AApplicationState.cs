using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using Ceras;
using Ceras.AotSerialization;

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

        protected static bool IsLoading;

        void Awake()
        {
            Instance = this;
        }

        void OnApplicationFocus(bool hasFocus)
        {
            IsAppFocused = hasFocus;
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
            throw new NotImplementedException("unwritten: AApplicationState.Quit");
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

        public void LaunchNewGame(AMapCreateParams mapParams)
        {
            throw new NotImplementedException("unwritten: AApplicationState.LaunchNewGame");
        }

        /// <summary>
        /// Loads a save; worldStateStream holds the save's bytes when they come from cloud
        /// storage rather than the file.
        /// </summary>
        public void LoadGame(string filename, ASaveDirectoryType saveType, MemoryStream worldStateStream = null)
        {
            throw new NotImplementedException("unwritten: AApplicationState.LoadGame");
        }

        public void GoToMainMenu()
        {
            throw new NotImplementedException("unwritten: AApplicationState.GoToMainMenu");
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

            AWorldState worldState = new AWorldState();
            worldState.IsAutoSave = isAutoSave;
            worldState.Capture();

            ASaveGameInfo saveInfo = new ASaveGameInfo();
            worldState.CaptureInfo(saveInfo, filename, isAutoSave, isCloudSave);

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

        public ASaveGameInfo SaveGameToMemory(string filename, bool notifyFileChange, out MemoryStream customState, out MemoryStream worldState, out string debugCustomState)
        {
            throw new NotImplementedException("unwritten: AApplicationState.SaveGameToMemory");
        }

        public void SaveDebugSnapshots(string path, bool notifyFileChange)
        {
            throw new NotImplementedException("unwritten: AApplicationState.SaveDebugSnapshots");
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
                case SaveSerializationType.Ceras:
                {
                    CerasSerializer serializer = CreateSaveSerializer();
                    AWorldState worldState = obj as AWorldState;
                    byte[] bytes = (worldState != null) ? serializer.Serialize(worldState) : serializer.Serialize<object>(obj);
                    File.WriteAllBytes(path, bytes);
                    break;
                }
                default:
                    throw new NotImplementedException("unwritten: AApplicationState.WriteSerializedFile");
            }
        }

        #endregion
    }
}
