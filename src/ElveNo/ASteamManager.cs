/*
 * Keeps one Steam client session alive across scenes. The first component to wake claims the
 * static Instance, initializes SteamClient with SteamAppID, and registers automatic acceptance of
 * P2P sessions. Update pumps Steam callbacks every frame, and OnDestroy shuts the client down only
 * for the kept instance. The other members wrap achievements, cloud storage, Remote Play invites
 * and fixed-size P2P debug messages, and return false, 0 or null when Steam is unavailable. The
 * static GetSteamFeatureState explains why a feature is unavailable, and GetSteamFeatureMessage
 * turns that into text from AStringTable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using ElveNo;
using Steamworks;
using Steamworks.Data;
using UnityEngine;

namespace ElveNo
{
    // This "manager" is held in an empty game object and persists across both scenes.
    //  It also is used to keep track of the (single) instance of the steam client, common to both scenes.
    public class ASteamManager : MonoBehaviour
    {
        /// <summary>
        /// A process-wide switch that cloud reads, listing and deletes require through
        /// GetSteamFeatureState; SaveCloudFile and the quota getters do not consult it.
        /// </summary>
        public static bool AllowSteamCloudSaves = false;

        /// <summary>
        /// Set only in Awake by the first component that gets past the editor check; it stays null
        /// in the editor unless UseSteamInEditor is on.
        /// </summary>
        public static ASteamManager Instance;

        // Our current app ID
        public uint SteamAppID;

        // Debug Toggle for steam editor testing
        public bool UseSteamInEditor = false;

        // Steam multiplayer lobby info
        public Lobby HostedMultiplayerLobby;
        public Lobby CurrentLobby;

        /// <summary>
        /// Keys looked up in AStringTable by GetSteamFeatureMessage, one for each feature state it
        /// knows.
        /// </summary>
        protected static string cSteamManagerFeatureEnabled = "UI-SteamManager-FeatureEnabled";
        protected static string cSteamManagerNotRunning = "UI-SteamManager-NotRunning";
        protected static string cSteamManagerNoSteamClient = "UI-SteamManager-NoSteamClient";
        protected static string cSteamManagerNotLoggedIn = "UI-SteamManager-NotLoggedIn";
        protected static string cSteamManagerNotEnabledForApp = "UI-SteamManager-NotEnabledForApp";
        protected static string cSteamManagerNotEnabledInOptions = "UI-SteamManager-NotEnabledInOptions";

        /// <summary>
        /// False only for duplicates rejected in Awake, so they skip SteamClient.Shutdown and the
        /// kept session survives.
        /// </summary>
        private bool IsTrueInstance = true;

        private void Start()
        {
            DoSetup();
        }

        protected IEnumerator DoSetup()
        {
            yield break;
        }

        public string GetUserName()
        {
            // Returns a fixed placeholder instead of a name when the friends interface is not
            // available, for example before initialization.
            if (SteamFriends.Internal == null)
            {
                return "<NULL>";
            }

            return SteamClient.Name;
        }

        public UInt64 GetUserPlatformID()
        {
            // Returns 0 when the user interface is not available; otherwise the SteamId converts
            // to its 64-bit value.
            if (SteamUser.Internal == null)
            {
                return 0;
            }

            return SteamClient.SteamId;
        }

        private void Awake()
        {
            if (Instance != null)
            {
                IsTrueInstance = false;
                // Destroys only this component, not its GameObject.
                Destroy(this);
                return;
            }

            // Only activate during play in editor if the toggle is selected.
            if (Application.isEditor && !UseSteamInEditor)
            {
                // Returns before Instance is set or Steam is initialized, so the static helpers
                // report that no manager is running.
                return;
            }

            Instance = this;

            try
            {
                // An initialization failure is only logged; Instance stays set and P2P is still
                // registered, so later calls rely on their own IsValid and IsLoggedOn checks.
                SteamClient.Init(SteamAppID, true);
            }
            catch (Exception ex)
            {
                Debug.LogWarning(ex.ToString());
            }

            InitializeP2P();
            // For a component, Unity applies this to its root GameObject, which keeps the manager
            // and Instance alive across scene loads.
            DontDestroyOnLoad(this);
        }

        private void OnDestroy()
        {
            if (IsTrueInstance)
            {
                SteamClient.Shutdown();
            }
        }

        private void Update()
        {
            ALogger.LogSpamStatus("UPDATE BEGIN ASteamManager");

            // Steam callbacks, including the P2P session handler, are dispatched from this
            // per-frame pump.
            SteamClient.RunCallbacks();

            ALogger.LogSpamStatus("UPDATE END ASteamManager");
        }

        public bool IsLoggedOn()
        {
            // IsValid is checked first, so the login state is only read after a successful
            // initialization.
            if (SteamClient.IsValid && SteamClient.IsLoggedOn)
            {
                return true;
            }

            return false;
        }

        // This is the main entry point for all our achievements. Make sure our name matches Steam.
        public void SetAchievement(string achName, bool applyVal)
        {
            if (!IsLoggedOn())
            {
                return;
            }

            if (SteamUserStats.Achievements == null)
            {
                return;
            }

            foreach (Achievement achData in SteamUserStats.Achievements)
            {
                if (achData.Identifier.CompareTo(achName) == 0)
                {
                    if (achData.State)
                    {
                        // Achievement is already set, stop here.
                        return;
                    }
                    else
                    {
                        // Not yet set, set it.
                        achData.Trigger(applyVal);
                        return;
                    }
                }
            }
        }

        public bool GetAchievementComplete(string achName)
        {
            if (!IsLoggedOn())
            {
                return false;
            }

            if (SteamUserStats.Achievements == null)
            {
                return false;
            }

            foreach (Achievement achData in SteamUserStats.Achievements)
            {
                if (achData.Identifier.CompareTo(achName) == 0)
                {
                    // Unearned and unknown achievements both return false; only the unknown case
                    // is logged.
                    return achData.State;
                }
            }

            ALogger.LogWarning("GetAchievementComplete called on unknown ID [" + achName + "]");
            return false;
        }

        public void ResetAllAchievements()
        {
            if (!IsLoggedOn())
            {
                return;
            }

            // Resets the stats, commits the reset, then requests fresh stats so the local copy
            // matches.
            SteamUserStats.ResetAll(true);
            SteamUserStats.StoreStats();
            SteamUserStats.RequestCurrentStats();
        }

        public UInt64 GetCloudTotalStorageBytes()
        {
            UInt64 totalStorageBytes = 0;
            // Returns 0 when logged off or when cloud storage is disabled, whatever
            // AllowSteamCloudSaves says.
            if (SteamClient.IsLoggedOn && SteamRemoteStorage.IsCloudEnabled)
            {
                // Note: just in case, this is really number of bytes allowed for this user, not used.
                totalStorageBytes = SteamRemoteStorage.QuotaBytes;
            }

            return totalStorageBytes;
        }

        public UInt64 GetCloudUsedStorageBytes()
        {
            UInt64 usedStorageBytes = 0;
            if (SteamClient.IsLoggedOn && SteamRemoteStorage.IsCloudEnabled)
            {
                usedStorageBytes = SteamRemoteStorage.QuotaUsedBytes;
            }

            return usedStorageBytes;
        }

        public UInt64 GetCloudRemainingStorageBytes()
        {
            UInt64 remainingBytes = 0;
            if (SteamClient.IsLoggedOn && SteamRemoteStorage.IsCloudEnabled)
            {
                remainingBytes = SteamRemoteStorage.QuotaRemainingBytes;
            }

            return remainingBytes;
        }

        public bool IsCloudStorageEnabled()
        {
            // Matches the fully enabled cloud state except that it does not check for a manager
            // instance or a valid client.
            if (AllowSteamCloudSaves && SteamClient.IsLoggedOn && SteamRemoteStorage.IsCloudEnabled)
            {
                return true;
            }

            return false;
        }

        public bool DoesRemoteFileExist(string filePath)
        {
            // False whenever the cloud feature is not fully enabled, which includes
            // AllowSteamCloudSaves being off.
            if (GetSteamFeatureState(ASteamFeature.ASF_CloudStorage) == ASteamFeatureState.SFS_FullyEnabled)
            {
                return SteamRemoteStorage.FileExists(filePath);
            }

            return false;
        }

        public IEnumerable<string> GetRemoteFiles()
        {
            // Returns null rather than an empty sequence when the feature is off, so callers must
            // check, as DeleteAllRemoteFiles does.
            IEnumerable<string> remoteFileList = null;
            if (GetSteamFeatureState(ASteamFeature.ASF_CloudStorage) == ASteamFeatureState.SFS_FullyEnabled)
            {
                remoteFileList = SteamRemoteStorage.Files;
            }

            return remoteFileList;
        }

        public MemoryStream LoadRemoteFile(string filePath)
        {
            MemoryStream fileStream = null;
            if (GetSteamFeatureState(ASteamFeature.ASF_CloudStorage) == ASteamFeatureState.SFS_FullyEnabled)
            {
                // Wraps the bytes that were read; the stream is null when the feature is off.
                fileStream = new MemoryStream(SteamRemoteStorage.FileRead(filePath));
            }

            return fileStream;
        }

        public bool DeleteRemoteFile(string filePath)
        {
            bool result = false;
            if (GetSteamFeatureState(ASteamFeature.ASF_CloudStorage) == ASteamFeatureState.SFS_FullyEnabled)
            {
                result = SteamRemoteStorage.FileDelete(filePath);
            }

            return result;
        }

        public int DeleteAllRemoteFiles()
        {
            IEnumerable<string> remoteFileList = GetRemoteFiles();
            int deletedFileCount = 0;
            if (remoteFileList == null)
            {
                return deletedFileCount;
            }

            // Each delete checks the feature state again, and only deletes that report success are
            // counted.
            foreach (string remoteFileName in remoteFileList)
            {
                if (DeleteRemoteFile(remoteFileName))
                {
                    deletedFileCount++;
                }
            }

            return deletedFileCount;
        }

        public bool SaveCloudFile(string filePath, byte[] fileData)
        {
            // Rejects an empty path or null data before touching Steam; a zero-length array is
            // still written.
            if (string.IsNullOrEmpty(filePath) || fileData == null)
            {
                ALogger.LogWarning("SteamManager: Empty file path or fileData for saving.");
                return false;
            }

            bool saveResult = false;
            // Writes whenever the user is logged on and cloud is enabled, without consulting
            // AllowSteamCloudSaves.
            if (SteamClient.IsLoggedOn && SteamRemoteStorage.IsCloudEnabled)
            {
                saveResult = SteamRemoteStorage.FileWrite(filePath, fileData);
            }

            return saveResult;
        }

        public bool DoRemotePlayInviteFriendHack(string steamFriendName)
        {
            // If no friend has that name, the lookup returns 0 and that id is passed to
            // SendInvite.
            SteamId steamFriendID = GetSteamFriendIDHack(steamFriendName);
            return DoRemotePlayInvite(steamFriendID);
        }

        public bool DoRemotePlayInvite(SteamId steamFriendID)
        {
            return SteamRemotePlay.SendInvite(steamFriendID);
        }

        public SteamId GetSteamFriendIDHack(string steamName)
        {
            // Display names need not be unique, so the first friend with an exact match wins.
            foreach (Friend friendData in SteamFriends.GetFriends())
            {
                if (friendData.Name == steamName)
                {
                    Debug.LogFormat("Steam friend found: {0} ({1})", friendData.Name, friendData.Id);
                    return friendData.Id;
                }
            }

            return 0;
        }

        public bool IsAppIDInstalled(uint appID, bool isDLC)
        {
            // Returns false when logged off, whether or not the app is installed.
            if (SteamClient.IsLoggedOn)
            {
                if (isDLC)
                {
                    return SteamApps.IsDlcInstalled(appID);
                }
                else
                {
                    return SteamApps.IsAppInstalled(appID);
                }
            }
            return false;
        }

        // For Debugging Steam Games
        private void DebugPrintSteamCallback(object obj)
        {
            // Lists the type name and every instance field with rich-text colour tags; each field
            // value must be non-null because ToString is called on it.
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<color=#88dd88>" + obj.GetType().Name + "</color>");
            foreach (var field in obj.GetType().GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
            {
                sb.AppendLine("  <color=#aaaaaa>" + field.Name + ":</color>\t <color=#fffff>" + field.GetValue(obj).ToString() + "</color>");
            }

            Debug.Log(sb.ToString());
        }

        public void CheckForP2PMessages()
        {
            // Drains every queued packet on channel 0, the channel SendP2PMessage uses, and skips
            // reads that return no value.
            while (SteamNetworking.IsP2PPacketAvailable(0))
            {
                var packet = SteamNetworking.ReadP2PPacket(0);
                if (packet.HasValue)
                {
                    HandleMessageFrom(packet.Value.SteamId, packet.Value.Data);
                }
            }
        }

        public void HandleMessageFrom(SteamId fromID, byte[] data)
        {
            AP2PMessage messageData = new AP2PMessage();
            int size = Marshal.SizeOf(messageData);

            // Packets shorter than the struct are rejected first so the copy below cannot read
            // past the array; extra trailing bytes are ignored.
            if (data == null || data.Length < size)
            {
                ALogger.LogWarning(string.Format("Ignoring P2P packet of unexpected size from {0}", fromID.Value));
                return;
            }

            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.AllocHGlobal(size);
                Marshal.Copy(data, 0, ptr, size);
                messageData = (AP2PMessage)Marshal.PtrToStructure(ptr, messageData.GetType());
            }
            finally
            {
                // FreeHGlobal does nothing for IntPtr.Zero, so this is harmless if the allocation
                // threw.
                Marshal.FreeHGlobal(ptr);
            }

            // Only debug direct messages are logged; other message types are decoded and then
            // dropped.
            if (messageData.MesssageType == AP2PMessageType.P2PMessage_DebugDirectMessage)
            {
                ALogger.Log(string.Format("Received P2P {0} from {1} {2}", messageData.MesssageType, fromID.Value, messageData.MessageText));
            }
        }

        public void InitializeP2P()
        {
            // Accepts every incoming session request, so any peer's packets become readable by
            // CheckForP2PMessages.
            SteamNetworking.OnP2PSessionRequest = (steamid) =>
            {
                SteamNetworking.AcceptP2PSessionWithUser(steamid);
            };
        }

        public bool SendP2PMessage(SteamId steamID, string message)
        {
            AP2PMessage messageData = new AP2PMessage();
            messageData.MesssageType = AP2PMessageType.P2PMessage_DebugDirectMessage;
            messageData.MessageText = message;

            // The buffer is exactly the struct's marshalled size, the same size HandleMessageFrom
            // expects, so sender and receiver agree on the layout.
            int size = Marshal.SizeOf(messageData);
            byte[] data = new byte[size];
            IntPtr ptr = IntPtr.Zero;
            try
            {
                ptr = Marshal.AllocHGlobal(size);
                Marshal.StructureToPtr(messageData, ptr, true);
                Marshal.Copy(ptr, data, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(ptr);
            }

            bool result = SteamNetworking.SendP2PPacket(steamID, data, size, 0, P2PSend.Reliable);
            ALogger.Log(String.Format("SteamMan: P2PSend {0}", (result) ? "SUCCESS" : "FAILURE"));

            return result;
        }

        public static string GetLocalPlatformIDText()
        {
            if (Instance == null)
            {
                // Without a manager the machine name is used, so callers always get some text; a
                // manager without a user interface yields "0".
                return Environment.MachineName;
            }

            return Instance.GetUserPlatformID().ToString();
        }

        public static bool IsActive()
        {
            // Requires both a manager and a valid, logged-on client.
            if (Instance != null && Instance.IsLoggedOn())
            {
                return true;
            }

            return false;
        }

        public static string GetSteamFeatureMessage(ASteamFeature steamFeature, ASteamFeatureState featureState)
        {
            string messageText = "";

            string stringTableLookup = null;
            switch (featureState)
            {
                case ASteamFeatureState.SFS_FullyEnabled:
                    stringTableLookup = cSteamManagerFeatureEnabled;
                    break;
                case ASteamFeatureState.SFS_NoSteamManager:
                    stringTableLookup = cSteamManagerNotRunning;
                    break;
                case ASteamFeatureState.SFS_NoSteamClient:
                    stringTableLookup = cSteamManagerNoSteamClient;
                    break;
                case ASteamFeatureState.SFS_NotLoggedIn:
                    stringTableLookup = cSteamManagerNotLoggedIn;
                    break;
                case ASteamFeatureState.SFS_NotEnabledInSteam:
                    stringTableLookup = cSteamManagerNotEnabledForApp;
                    break;
                case ASteamFeatureState.SFS_NotEnabledByUser:
                    stringTableLookup = cSteamManagerNotEnabledInOptions;
                    break;
                default:
                    // States with no key, such as SFS_UnknownFeature, get unlocalized text showing
                    // the state name.
                    messageText = String.Format("Unexpected state: {0}", featureState);
                    break;
            }

            if (stringTableLookup != null)
            {
                // Needs AStringTable.Instance whenever a key was chosen.
                messageText = AStringTable.Instance.GetString(stringTableLookup);
            }

            return messageText;
        }

        public static ASteamFeatureState GetSteamFeatureState(ASteamFeature steamFeature)
        {
            // Checks run in order from manager to client to login to the feature itself, and the
            // first failure is the state reported.
            if (Instance == null)
            {
                return ASteamFeatureState.SFS_NoSteamManager;
            }

            if (!SteamClient.IsValid)
            {
                return ASteamFeatureState.SFS_NoSteamClient;
            }

            if (!SteamClient.IsLoggedOn)
            {
                return ASteamFeatureState.SFS_NotLoggedIn;
            }

            switch (steamFeature)
            {
                case ASteamFeature.ASF_CloudStorage:
                    // Cloud storage needs both Steam's cloud setting and AllowSteamCloudSaves;
                    // every other feature reports SFS_UnknownFeature.
                    if (SteamRemoteStorage.IsCloudEnabled)
                    {
                        if (AllowSteamCloudSaves)
                        {
                            return ASteamFeatureState.SFS_FullyEnabled;
                        }
                        else
                        {
                            return ASteamFeatureState.SFS_NotEnabledByUser;
                        }
                    }
                    else
                    {
                        return ASteamFeatureState.SFS_NotEnabledInSteam;
                    }
                default:
                    return ASteamFeatureState.SFS_UnknownFeature;
            }
        }
    }
}
