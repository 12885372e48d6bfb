/*
 * Wraps the Steamworks matchmaking API so the game can create, find, join and leave lobbies, read
 * and write lobby and per-member key/value data, and exchange chat messages. Startup subscribes
 * one handler per Steam event, and each handler logs when DebugLevel is above zero and then
 * forwards to a public Action field that another part of the program may assign. CurrentLobby is
 * the shared state: CreateLobby and a successful JoinLobby set it, LeaveLobby clears its Id, and
 * most operations test whether that Id is valid to decide whether the user is in a lobby. Lobby
 * chat also carries adjudication traffic: a client's key/value request goes to the lobby, and the
 * host's answer is forwarded only when it comes from the lobby owner.
 */
using Steamworks;
using Steamworks.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    public class ALobbyManager         // handles Steam Lobbies
    {
        //
        // protected
        //
        protected static string cAdjudicationRequestHeader = "<AdjudicationRequest>";   // headers for lobby-mediated purchase adjudication
        protected static string cAdjudicationResponseHeader = "<AdjudicationResponse>";
        /// <summary>
        /// Length limits in characters, checked before sending; a key longer than 256 or a value
        /// longer than 4098 is logged and never sent.
        /// </summary>
        protected static int cAdjudicationKeyMaxLength = 256;
        protected static int cAdjudicationValueMaxLength = 4098;

        //
        // lobby user data
        //
        public Steamworks.Data.Lobby HostedMultiplayerLobby;
        /// <summary>
        /// Set by CreateLobby and by JoinLobby when joining succeeds; LeaveLobby resets its Id. Its
        /// Id.IsValid is the "currently in a lobby" test used by the send, set, invite and role
        /// checks.
        /// </summary>
        public Steamworks.Data.Lobby CurrentLobby;
        /// <summary>
        /// Above 0, every Steam callback handler logs what it received; above 1, each successful
        /// SetData or SetMemberData call is also logged.
        /// </summary>
        public int DebugLevel; // overrides ALogger debug levels
        /// <summary>
        /// Filled in only by Startup when Steam is active; IsMemberOf, the host and client checks,
        /// and the member-data filter all compare against it.
        /// </summary>
        public SteamId MySteamID;
        
        //
        // Callbacks (public because derived class may want to hook them)
        public Action<Steamworks.Data.Lobby> LobbyCreatedCallback;
        public Action<Steamworks.Data.Lobby, Steamworks.Friend> LobbyInviteCallback;
        public Action<Steamworks.Data.Lobby, Steamworks.RoomEnter, Steamworks.Friend> LobbyJoinedCallback;
        public Action<Steamworks.Data.Lobby, Steamworks.Friend> LobbyMemberJoinedCallback;
        public Action<Steamworks.Data.Lobby, Steamworks.Friend> LobbyMemberLeftCallback;
        public Action<Steamworks.Data.Lobby> LobbyMetaDataChangedCallback;
        public Action<Steamworks.Data.Lobby, Steamworks.Friend> LobbyOtherMemberDataChangedCallback;
        public Action<Steamworks.Friend, string> LobbyChatMessageCallback;
        /// <summary>
        /// The Friend argument is the chat sender, so the receiver can tell which member asked.
        /// </summary>
        public Action<Steamworks.Friend, string, string, string> LobbyAdjudicationRequestCallback; // sender clientConnID, requestKey and requestValue
        public Action<string, string, string> LobbyAdjudicationResponseCallback; // clientConnID, requestKey and requestValue


        /// <summary>
        /// When Steam is not active, nothing is subscribed and MySteamID keeps its default, so the
        /// membership checks will not match the local user.
        /// </summary>
        public void Startup()
        {
            if(ASteamManager.Instance != null && ASteamManager.IsActive())
            {
                SteamMatchmaking.OnLobbyGameCreated += OnLobbyGameCreatedCallback;
                SteamMatchmaking.OnLobbyCreated += OnLobbyCreatedCallback;
                SteamMatchmaking.OnLobbyEntered += OnLobbyEnteredCallback;
                SteamMatchmaking.OnLobbyMemberJoined += OnLobbyMemberJoinedCallback;
                SteamMatchmaking.OnChatMessage += OnChatMessageCallback;
                SteamMatchmaking.OnLobbyInvite += OnLobbyInviteCallback;
                // Both the leave and the disconnect events go to one handler, so
                // LobbyMemberLeftCallback fires for either.
                SteamMatchmaking.OnLobbyMemberLeave += OnLobbyMemberDisconnectedCallback;
                SteamMatchmaking.OnLobbyMemberDisconnected += OnLobbyMemberDisconnectedCallback;        // careful, not sure this is a thing
                SteamMatchmaking.OnLobbyDataChanged += OnLobbyMetaDataChangedCallback;
                SteamMatchmaking.OnLobbyMemberDataChanged += OnLobbyMemberDataChangedCallback;
                SteamFriends.OnGameRichPresenceJoinRequested += OnGameLobbyJoinRequestedRichCallback;                 // lets you join via the rich presence API instead.  Presence overrides Lobby.
                SteamFriends.OnGameLobbyJoinRequested += OnGameLobbyJoinRequestedCallback;        
                MySteamID = SteamClient.SteamId;
            }
        }
        /// <summary>
        /// Removes exactly the handlers that Startup added, then leaves the current lobby even when
        /// Steam was not active.
        /// </summary>
        public void Shutdown()
        {
            if(ASteamManager.Instance != null && ASteamManager.IsActive())
            {
                SteamMatchmaking.OnLobbyGameCreated -= OnLobbyGameCreatedCallback;
                SteamMatchmaking.OnLobbyCreated -= OnLobbyCreatedCallback;
                SteamMatchmaking.OnLobbyEntered -= OnLobbyEnteredCallback;
                SteamMatchmaking.OnLobbyMemberJoined -= OnLobbyMemberJoinedCallback;
                SteamMatchmaking.OnChatMessage -= OnChatMessageCallback;
                SteamMatchmaking.OnLobbyInvite -= OnLobbyInviteCallback;
                SteamMatchmaking.OnLobbyMemberLeave -= OnLobbyMemberDisconnectedCallback;
                SteamMatchmaking.OnLobbyMemberDisconnected -= OnLobbyMemberDisconnectedCallback;        // careful, not sure this is a thing
                SteamMatchmaking.OnLobbyDataChanged -= OnLobbyMetaDataChangedCallback;
                SteamMatchmaking.OnLobbyMemberDataChanged -= OnLobbyMemberDataChangedCallback;
                SteamFriends.OnGameRichPresenceJoinRequested -= OnGameLobbyJoinRequestedRichCallback;                 // lets you join via the rich presence API instead.  Presence overrides Lobby.
                SteamFriends.OnGameLobbyJoinRequested -= OnGameLobbyJoinRequestedCallback;          // DEPRECATED! But it's safe to remove.
            }

            // Disconnect from Lobby
            LeaveLobby();
        }
        public string GetMyLobbyName(bool preferPRILALIO)
        {
            // Delegates entirely to ANetworkManager, passing null as its first argument.
            return ANetworkManager.GetLocalUserName(null, preferPRILALIO);
        }
        public string GetLocalSteamName()
        {
            // Returns an empty string rather than throwing when the client is not logged on.
            if (SteamClient.IsLoggedOn)
            {
                return SteamClient.Name;
            }
            return "";
        }
        public SteamId GetLocalSteamID()
        {
            if (SteamClient.IsLoggedOn)
            {
                return SteamClient.SteamId;
            }
            // A default-constructed SteamId is returned when not logged on, so callers get a value
            // instead of an exception.
            return new SteamId();
        }
        public LobbyQuery CreateLobbyQuery()
        {
            // Returns Steam's lobby list query so the caller can add filters before passing it to
            // PerformQueryAsync.
            LobbyQuery lobby = SteamMatchmaking.LobbyList;
            return lobby;
        }
        /// <summary>
        /// Declared async void, so callers cannot await it; the result arrives only through
        /// lobbyQueryCallback. That callback is invoked on every path, with an empty list when the
        /// request returns null, no lobbies, or throws.
        /// </summary>
        public async void PerformQueryAsync(LobbyQuery lobbyQuery, Action< List<Lobby>> lobbyQueryCallback)
        {
            List<Lobby> foundLobbies = new List<Lobby>();
            try
            {
                Lobby[] lobbies = await lobbyQuery.RequestAsync();
                if (lobbies != null && lobbies.Length > 0)
                {
                    foreach(Lobby lobby in lobbies)
                    {
                        foundLobbies.Add(lobby);
                    }
                }
            }
            catch (System.Exception e)
            {
                // Failures are logged and swallowed, and the callback below still receives the
                // empty list.
                ALogger.LogWarning(LogType.LT_SUPPRESSED, "Error fetching multiplayer lobbies:");
                ALogger.LogWarning(LogType.LT_SUPPRESSED, e.ToString());
            }
            if (lobbyQueryCallback != null)
            {
                lobbyQueryCallback(foundLobbies);
            }
        }
        /// <summary>
        /// Async void like the query: createLobbyCallback receives true only after a lobby has been
        /// created, stored in CurrentLobby, and made joinable and public; otherwise it receives
        /// false.
        /// </summary>
        public async void CreateLobby(Action<bool> createLobbyCallback)
        {
            bool success = false;
            try
            {
                // The argument is the member limit, so the lobby holds at most 8 players.
                Lobby? lobbyOptional = await SteamMatchmaking.CreateLobbyAsync(8);
                if (!lobbyOptional.HasValue)
                {
                    ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Lobby created but not correctly instantiated");
                    // Thrown only to reach the shared catch block, so this case is logged and
                    // reported as false in the same way as a Steam error.
                    throw new System.Exception();
                }
                CurrentLobby = lobbyOptional.Value;
                CurrentLobby.SetJoinable(true);
                CurrentLobby.SetPublic();
                success = true;
            }
            catch (System.Exception e)
            {
                ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Failed to create multiplayer lobby");
                ALogger.LogWarning(LogType.LT_SUPPRESSED, e.ToString());
            }
            if (createLobbyCallback != null)
            {
                createLobbyCallback(success);
            }
        }
        /// <summary>
        /// Does nothing when no lobby is current, so it is harmless to call twice or from Shutdown
        /// without a lobby.
        /// </summary>
        public void LeaveLobby()
        {
            if(CurrentLobby.Id.IsValid)
            {
                CurrentLobby.Leave();
                CurrentLobby.Id = new SteamId(); // we have to do this ourselves; LEAVE doesn't set it.
                if (CurrentLobby.Id.IsValid)
                {
                    ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: After leaving lobby, the ID is still valid.");
                }
                // Runs after the reset, so HostedMultiplayerLobby ends up holding a lobby whose Id
                // is no longer valid.
                HostedMultiplayerLobby = CurrentLobby;
            }
        }
        /// <summary>
        /// Scans the member list for MySteamID; an invalid lobby Id, or a MySteamID that was never
        /// set, returns false.
        /// </summary>
        public bool IsMemberOf(Lobby lobby)
        {
            if (lobby.Id.IsValid)
            {
                foreach (Friend member in lobby.Members)
                {
                    if (member.Id == MySteamID)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        public bool IsClientOfCurrentLobby()
        {
            // All three must hold: a valid lobby, an owner other than me, and my own presence in
            // the member list. Ownership alone is not enough.
            if (CurrentLobby.Id.IsValid && !CurrentLobby.IsOwnedBy(MySteamID) && IsMemberOf(CurrentLobby))
            {
                return true;
            }
            return false;
        }
        public bool IsHostOfCurrentLobby()
        {
            // Mirror of IsClientOfCurrentLobby: the same validity and membership checks, but
            // ownership must be mine.
            if (CurrentLobby.Id.IsValid && CurrentLobby.IsOwnedBy(MySteamID) && IsMemberOf(CurrentLobby))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only logs; no public callback exists for this event.
        /// </summary>
        public void OnLobbyGameCreatedCallback(Lobby lobby, uint ip, ushort port, SteamId steamID)
        {
            //Debug
            if (DebugLevel > 0)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyManCB: SteamID {steamID} created Game for Lobby {lobby.Id}");
            }
        }
        public void OnLobbyCreatedCallback(Result result, Lobby lobby)
        {
            //Debug
            if (DebugLevel > 0)
            {
                if (result == Result.OK)
                {
                    ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyManCB: Successfully created Lobby {lobby.Id}");
                }
                else
                {
                    ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyManCB: Failed to create a Lobby {lobby.Id}");
                }
            }
            // Forwarded whatever the result, so subscribers also receive the lobby when creation
            // failed and should check it themselves.
            if (LobbyCreatedCallback != null)
            {
                LobbyCreatedCallback(lobby);
            }
        }
        /// <summary>
        /// Only logs; callers learn about joins through LobbyJoinedCallback, which JoinLobby fires.
        /// </summary>
        public void OnLobbyEnteredCallback(Lobby lobby)
        {
            //Debug
            if (DebugLevel > 0)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyManCB: Entered Lobby {lobby.Id}");
            }
        }
        public void OnLobbyMetaDataChangedCallback(Lobby lobby)
        {
            //Debug
            if (DebugLevel > 0)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyManCB: MetaData changed on Lobby {lobby.Id}");
            }
            if (LobbyMetaDataChangedCallback != null)
            {
                LobbyMetaDataChangedCallback(lobby);
            }
        }
        public void OnLobbyMemberDataChangedCallback(Lobby lobby, Friend friend)
        {
            //Debug
            if (DebugLevel > 0)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyManCB: Member Data changed for member {friend.Name} on Lobby {lobby.Id}");
            }
            // Changes to the local user's own member data are filtered out, so the callback
            // reports only other members' updates.
            if (friend.Id != MySteamID)
            {
                if (LobbyOtherMemberDataChangedCallback != null)
                {
                    LobbyOtherMemberDataChangedCallback(lobby, friend);
                }
            }
        }
        public void OnLobbyMemberJoinedCallback(Lobby lobby, Friend friend)
        {
            //Debug
            if (DebugLevel > 0)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyManCB: Friend {friend.Name} joined Lobby {lobby.Id}");
            }
            if (LobbyMemberJoinedCallback != null)
            {
                LobbyMemberJoinedCallback(lobby, friend);
            }
        }
        //
        // public
        //
        public void SendAdjudicationRequest(string clientConnID, string requestKey, string requestValue)    // client sends request to Host to adjudicate a sent key/value pair pair
        {
            if (CurrentLobby.Id.IsValid)
            {
                if (requestKey.Length > cAdjudicationKeyMaxLength)
                {
                    ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Client request key too long");
                    return;
                }
                if (requestValue.Length > cAdjudicationValueMaxLength)
                {
                    ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Client request value too long");
                    return;
                }
                string text = cAdjudicationRequestHeader + clientConnID + "=" + requestKey + "=" + requestValue;
                CurrentLobby.SendChatString(text);
            }
            else
            {
                ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Not in an active lobby.");
            }
        }
        /// <summary>
        /// Same format as the request but with the response header; OnChatMessageCallback on the
        /// receiving side forwards it only when the sender owns the lobby.
        /// </summary>
        public void SendHostAdjudicationMessage(string clientConnID, string adjudicatedKey, string adjudicatedValue)    // host sends adjudicated key/value pair for client
        {
            if (CurrentLobby.Id.IsValid)
            {
                if (adjudicatedKey.Length > cAdjudicationKeyMaxLength)
                {
                    ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Host Adjudication key too long");
                    return;
                }
                if (adjudicatedValue.Length > cAdjudicationValueMaxLength)
                {
                    ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Host Adjudication value too long");
                    return;
                }
                string text = cAdjudicationResponseHeader + clientConnID + "=" + adjudicatedKey + "=" + adjudicatedValue;
                CurrentLobby.SendChatString(text);
            }
            else
            {
                ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Not in an active lobby.");
            }
        }
        public void OnChatMessageCallback(Lobby lobby, Friend friend, string message)
        {
            //Debug
            if (DebugLevel > 0)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyManCB: Friend {friend.Name} in Lobby {lobby.Id} said {message}");
            }
            // Empty messages are dropped without reaching any callback.
            if (message.Length > 0)
            {
                // Requests are accepted from any member; the sender is passed along so the host
                // can decide how to answer.
                if (message.StartsWith(cAdjudicationRequestHeader))
                {
                    // The header is removed first, and the remaining payload must split on '='
                    // into exactly three parts (connection id, key, value); any other count is
                    // logged and dropped.
                    List<string> requestComponents = AGame.Split(message.Substring(cAdjudicationRequestHeader.Length), '=');
                    if (requestComponents.Count == 3)
                    {
                        LobbyAdjudicationRequestCallback?.Invoke(friend, requestComponents[0], requestComponents[1], requestComponents[2]);
                    }
                    else
                    {
                        ALogger.LogWarning("LobbyMan: Invalid client request callback: " + message);
                    }
                }
                else if (message.StartsWith(cAdjudicationResponseHeader))
                {
                    // Responses count only when the sender is the lobby owner, so a member cannot
                    // pose as the host.
                    if (!lobby.IsOwnedBy(friend.Id))
                    {
                        ALogger.LogWarning(LogType.LT_SUPPRESSED, $"LobbyMan: Ignoring adjudication response from non-host member {friend.Id}");
                        return;
                    }
                    List<string> requestComponents = AGame.Split(message.Substring(cAdjudicationResponseHeader.Length), '=');
                    if (requestComponents.Count == 3)
                    {
                        LobbyAdjudicationResponseCallback?.Invoke(requestComponents[0], requestComponents[1], requestComponents[2]);
                    }
                    else
                    {
                        ALogger.LogWarning("LobbyMan: Invalid client request callback: " + message);
                    }
                }
                else
                {
                    // Any text without either header is treated as ordinary chat.
                    if (LobbyChatMessageCallback != null)
                    {
                        LobbyChatMessageCallback(friend, message);
                    }
                }
            }
        }
        public void OnLobbyMemberDisconnectedCallback(Lobby lobby, Friend friend)
        {
            if (DebugLevel > 0)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyManCB: Former Friend {friend.Name} just left Lobby {lobby.Id}.");
            }
            if (LobbyMemberLeftCallback != null)
            {
                LobbyMemberLeftCallback(lobby, friend);
            }
        }
        /// <summary>
        /// When CurrentLobby is valid, invites are logged and dropped before any callback, so
        /// LobbyInviteCallback fires only while the user is in no lobby.
        /// </summary>
        public void OnLobbyInviteCallback(Friend friend, Lobby lobbyToJoin)
        {
            // Reject ALL invites regardless of receiving status, if I'm already in a lobby.
            if (CurrentLobby.Id.IsValid)
            {
                ALogger.LogWarning(LogType.LT_SUPPRESSED, $"LobbyManCB: Friend {friend.Name} invited you to join a lobby, but you're already in one. Ignoring.");
                return;
            }

            //Debug
            if (DebugLevel > 0)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyManCB: Friend {friend.Id} invited you to Lobby {lobbyToJoin.Id}.");
                DumpLobby(lobbyToJoin);
            }
            if (LobbyInviteCallback != null)
            {
                LobbyInviteCallback(lobbyToJoin, friend);
            }
        }
        /// <summary>
        /// Only logs the request; no lobby is joined here.
        /// </summary>
        public void OnGameLobbyJoinRequestedRichCallback(Friend friend, string message)
        {
            if (DebugLevel > 0)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyManCB: Friend {friend.Id} asked for Rich prescence join {message}.");
            }
        }
        /// <summary>
        /// Only inspects and logs the lobby's game server address; it does not join the lobby or
        /// connect to the server.
        /// </summary>
        public void OnGameLobbyJoinRequestedCallback(Lobby lobbyToJoin, SteamId inviterID)
        {
            uint ip = 0;
            ushort port = 0;
            SteamId SteamIDOptional = new SteamId();
            // The ip, port and server id stay at their zero or default values when the lobby has
            // no game server, so they are printed only when hasServer is true.
            bool hasServer = lobbyToJoin.GetGameServer(ref ip, ref port, ref SteamIDOptional);

            if (DebugLevel > 0)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyManCB: You were invited to GameServer of Lobby {lobbyToJoin.Id} by {inviterID});");
                // Debug
                DumpLobby(lobbyToJoin);
                if (hasServer)
                {
                    ALogger.Log(LogType.LT_SUPPRESSED, $"    GameServer: {SteamIDOptional} IP={ip} Port={port}");
                }
                else
                {
                    ALogger.LogWarning(LogType.LT_SUPPRESSED, $"    Lobby did not have a GameServer");
                }
            }
        }
        //
        // Backend
        //
        // A friend invited you to a lobby, and you said yes.  Join the lobby.
        public async void JoinLobby(Lobby lobbyToJoin)
        {
            RoomEnter result = await lobbyToJoin.Join();
            if (result != Steamworks.RoomEnter.Success)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyManCB: Failed to join lobby {lobbyToJoin.Id}");
            }
            else
            {
                CurrentLobby = lobbyToJoin;
            }
            if (LobbyJoinedCallback != null)
            {
                LobbyJoinedCallback(lobbyToJoin, result, lobbyToJoin.Owner);
            }
        }
        // on the lobby, on meta data for the lobby, you may set whatever value you want.
        // In most cases your Play session will SetData, ie Game Mode, Max players, etc
        //
        public void SetMetaDataOnCurrentLobby(string key, string value)
        {
            if (String.IsNullOrEmpty(key))
            {
                ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Null or empty key for member data on lobby");
                return;
            }
            if (value == null)
            {
                ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Null value data for member data on lobby");
                return;
            }
            if (CurrentLobby.Id.IsValid)
            {
                // An empty string stops here with no log, unlike a null value, which is warned
                // about above.
                if (!String.IsNullOrEmpty(value))
                {
                    CurrentLobby.SetData(key, value);
                    if (DebugLevel > 1)
                    {
                        ALogger.Log(LogType.LT_SUPPRESSED, "LobbyMan: SetData key='" + key + "' value='" + value + "'");
                    }
                }
            }
            else
            {
                ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Trying to set key=" + key + " value=" + value + " but not connected to lobby.");
            }
        }
        // Play sessions need to exchange information about the user.
        // In most cases your Play session will SetMemberData, ie Color, Name, ID, Desired Resources to Mine.
        // Each member of the lobby will have their own key/value pairs.
        public void SetMemberDataOnCurrentLobby(string key, string value)
        {
            if (String.IsNullOrEmpty(key))
            {
                ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Null or empty key for member data on lobby");
                return;
            }
            if (value == null)
            {
                ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Null value data for member data on lobby");
                return;
            }
            if (CurrentLobby.Id.IsValid)
            {
                if (!String.IsNullOrEmpty(value))
                {
                    CurrentLobby.SetMemberData(key, value);
                    if (DebugLevel > 1)
                    {
                        ALogger.Log(LogType.LT_SUPPRESSED, "LobbyMan: SetMemberData key='" + key + "' value='" + value + "'");
                    }
                }
            }
            else
            {
                ALogger.LogWarning(LogType.LT_SUPPRESSED, "LobbyMan: Trying to set key=" + key + " value=" + value + " but not connected to lobby.");
            }
        }
        /// <summary>
        /// Returns "" when the lobby Id is invalid; otherwise it returns whatever Steam returns for
        /// the key. With report set, the pair is logged as an indented line for DumpLobby.
        /// </summary>
        public string GetMetaDataOnLobby(Lobby lobby, string key, bool report = false)  // Promises validity of key.  If not, it'd return an empty string.
        {
            string value = "";
            if (lobby.Id.IsValid)
            {
                value = lobby.GetData(key);
                if (report)
                {
                    ALogger.Log(LogType.LT_SUPPRESSED, "      " + key + ": " + value);
                }
            }
            return value;
        }
        /// <summary>
        /// Per-member counterpart of GetMetaDataOnLobby with the same empty-string fallback and
        /// optional indented logging.
        /// </summary>
        public string GetMemberDataOnLobby(Lobby lobby, Friend member, string key, bool report = false) // Promises validity of key.  If not, it'd return an empty string.
        {
            string value = "";
            if (lobby.Id.IsValid)
            {
                value = lobby.GetMemberData(member, key);
                if (report)
                {
                    ALogger.Log(LogType.LT_SUPPRESSED, "      " + key + ": " + value);
                }
            }
            return value;
        }
        //
        // Debug / Report
        //
        public void DumpCurrentLobby()
        {
            DumpLobby(CurrentLobby);
        }
        /// <summary>
        /// Always logs the lobby id and its validity; the data and members are dumped only when the
        /// Id is valid.
        /// </summary>
        public void DumpLobby(Lobby lobby)
        {
            ALogger.Log(LogType.LT_SUPPRESSED, $"LobbyMan: Lobby {lobby.Id} valid={lobby.Id.IsValid}");

            if (lobby.Id.IsValid)
            {
                ALogger.Log(LogType.LT_SUPPRESSED, "----------------------------------");
                ALogger.Log(LogType.LT_SUPPRESSED, "Meta Data");
                foreach (KeyValuePair<string,string> keyValue in lobby.Data)
                {
                    ALogger.Log(LogType.LT_SUPPRESSED, $"  {keyValue.Key} = {keyValue.Value}");
                }
                // For each member, a fixed set of player-info keys taken from AHotseatLobbyManager
                // is logged; the return values are discarded because report=true does the output.
                foreach (Friend member in lobby.Members)
                {
                    ALogger.Log(LogType.LT_SUPPRESSED, $"Member {member.Name} {member.Id}:");
                    GetMemberDataOnLobby(lobby, member, AHotseatLobbyManager.cPlayerInfoKey_Num, true);
                    GetMemberDataOnLobby(lobby, member, AHotseatLobbyManager.cPlayerInfoKey_ConfigID, true);
                    GetMemberDataOnLobby(lobby, member, AHotseatLobbyManager.cPlayerInfoKey_BonusName, true);
                    GetMemberDataOnLobby(lobby, member, AHotseatLobbyManager.cPlayerInfoKey_Color, true);
                    GetMemberDataOnLobby(lobby, member, AHotseatLobbyManager.cPlayerInfoKey_PRILALIOName, true);
                    GetMemberDataOnLobby(lobby, member, AHotseatLobbyManager.cPlayerInfoKey_PDXID, true);
                    GetMemberDataOnLobby(lobby, member, AHotseatLobbyManager.cPlayerInfoKey_Name, true);
                    GetMemberDataOnLobby(lobby, member, AHotseatLobbyManager.cPlayerInfoKey_SaveURL, true);
                    GetMemberDataOnLobby(lobby, member, AHotseatLobbyManager.cPlayerInfoKey_SaveURL, true);
                }
                ALogger.Log(LogType.LT_SUPPRESSED, "----------------------------------");
            }
        }
    }
}
