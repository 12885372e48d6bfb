/*
 * Keeps a per-player undo stack as numbered buckets, where each bucket collects the state captured
 * during one group of commands. Capture calls write into the bucket at CurrentUndoIndex and create
 * it if needed. They do nothing while IsUndoing is set, so restoring state cannot record new undo
 * data. Commands raise and lower PendingCommandCount, and when a valid terminal command brings the
 * count to zero, the index advances and seals that bucket. Undo applies the bucket just below the
 * index, clears it and steps the index back. Objects are keyed by string identifiers that map back
 * to game objects.
 */
namespace ElveNo
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using UnityEngine;

    public class AUndoManager : MonoBehaviour
    {
        /// <summary>
        /// Player identifiers are this prefix plus the player number. For example, player 2 becomes
        /// "PLAYER-2", and GetGameObjectFromIdentifier splits that string on '-' to find the player
        /// again.
        /// </summary>
        public static string cUniqueIDRootPlayer = "PLAYER-";
        public static string cUniqueIDGame = "GAME";
        public int PlayerNum;
        /// <summary>
        /// Index of the bucket being filled. Buckets below it hold finished command groups that can
        /// be undone, and 0 means there is nothing to undo.
        /// </summary>
        public int CurrentUndoIndex;

        /// <summary>
        /// Set only for the duration of Undo's Apply call. Every capture method checks it and
        /// returns early.
        /// </summary>
        public bool IsUndoing;
        /// <summary>
        /// Set by Clear and reset by BeginCapture. While it is set, IsCommandGroupComplete reports
        /// false, so a command that finishes after a clear cannot advance the index.
        /// </summary>
        public bool WasCleared;
        /// <summary>
        /// Raised and lowered through AdjustPendingCommandCount. Undo refuses to run while it is
        /// above zero.
        /// </summary>
        public int PendingCommandCount;
        protected int DebugLevel;

        /// <summary>
        /// Limits the negative-count warning to one per manager instance, because nothing here
        /// resets it.
        /// </summary>
        bool NegativeWarningSent = false;

        /// <summary>
        /// Buckets keyed by undo index. Undo and ClearUndoState only empty a bucket and leave its
        /// entry in place, so a later capture at that index reuses the same bucket object. Clear is
        /// what removes entries.
        /// </summary>
        private Dictionary<int /*CurrentUndoIndex*/, AUndoBucket> UndoBuckets = new Dictionary<int /*CurrentUndoIndex*/, AUndoBucket>();

        /// <summary>
        /// Returns null when the game is online, when the player is null, or in a hotseat game.
        /// Otherwise it returns the player's own AUndoManager component, which can still be null if
        /// the player has none.
        /// </summary>
        public static AUndoManager GetUndoManagerForPlayer(APlayer player)
        {
            AUndoManager undoManager = null;
            if (!ANetworkManager.CheckIsOnline() && player != null)
            {
                // No undo tracking in hotseat games.
                if (AGame.Instance.IsHotseatGame())
                {
                    return undoManager;
                }

                undoManager = player.GetComponent<AUndoManager>();
            }

            return undoManager;
        }

        /// <summary>
        /// Expects an APlayer component on the same GameObject and copies its player number.
        /// </summary>
        public void Init()
        {
            APlayer p = GetComponent<APlayer>();
            PlayerNum = p.PlayerNum;
        }

        /// <summary>
        /// Records an entity's position once per bucket, so the bucket keeps the first position
        /// captured during its command group and later moves in the same group do not overwrite it.
        /// </summary>
        public void CaptureUndoPosition(AEntity e)
        {
            if (e == null)
            {
                ALogger.LogWarning("Attempting to capture undo position for null entity!");
                return;
            }

            // 1) If we are undoing -> bail out! We must not be capturing undo states
            //    while we are applying undo states!
            if (IsUndoing)
            {
                if (DebugLevel > 0)
                {
                    ALogger.Log("Undo: Undoing, so not capturing position of " + e.GetUniqueID());
                }
                return;
            }

            string ID = GetIdentifierFromGameObject(e.gameObject);
            // Passing true creates the bucket for CurrentUndoIndex if it does not exist yet.
            AUndoBucket cur = GetCurrentUndoBucket(true);

            if (!cur.HasPositionState(ID))
            {
                if (DebugLevel > 1)
                {
                    ALogger.Log($"Undo: Capturing {ID} position in bucket {CurrentUndoIndex}");
                }
                cur.CapturePosition(ID, e, DebugLevel);
                SafeRefreshUndoUI();
            }
            else
            {
                if (DebugLevel > 0)
                {
                    string str = (e.CurrentLoc != null) ? e.CurrentLoc.TileCoord.ToString() : "unknown";
                    ALogger.Log("Undo: Not re-capturing position of " + e.GetUniqueID() + " because already have it = " + str);
                }
            }
        }

        /// <summary>
        /// Resolves the player's AGameData component and forwards it to the overload below.
        /// </summary>
        public void CaptureUndoStateGameData(APlayer plr)
        {
            if (IsUndoing)
            {
                return;
            }

            AGameData gd = plr.GetComponent<AGameData>();
            CaptureUndoStateGameData(gd);
        }

        /// <summary>
        /// Keeps the first capture per identifier per bucket, like position capture. If the same
        /// object is also a tile entity, its tile state is stored under the same identifier.
        /// </summary>
        public void CaptureUndoStateGameData(AGameData gd)
        {
            if (IsUndoing)
            {
                return;
            }

            string id = GetIdentifierFromGameObject(gd.gameObject);
            AUndoBucket cur = GetCurrentUndoBucket(true);
            if (cur.HasGameDataState(id))
            {
                return;
            }

            cur.CaptureGameData(id, gd, DebugLevel);

            AEntityTile ent = gd.gameObject.GetComponent<AEntityTile>();
            if (ent != null)
            {
                cur.CaptureTileState(id, ent);
            }

            SafeRefreshUndoUI();
        }

        /// <summary>
        /// The location is keyed by the string form of its tile coordinate's hash code, and only
        /// the first capture per key in a bucket is kept.
        /// </summary>
        public void CaptureUndoLocation(ALocation useLoc)
        {
            if (IsUndoing)
            {
                return;
            }


            int hash = useLoc.TileCoord.GetHashCode();
            string id = hash.ToString();
            AUndoBucket cur = GetCurrentUndoBucket(true);
            if (cur.HasLocationState(id))
            {
                return;
            }

            cur.CaptureLocation(id, useLoc);
            SafeRefreshUndoUI();
        }

        /// <summary>
        /// Unlike position and game data captures, this one and the deck and player captures below
        /// pass straight to the bucket without first checking for an existing entry.
        /// </summary>
        public void CaptureUndoEntityCreate(AEntity e)
        {
            if (IsUndoing)
            {
                return;
            }

            AUndoBucket cur = GetCurrentUndoBucket(true);
            cur.CaptureEntityCreate(e);
            SafeRefreshUndoUI();
        }

        public void CaptureUndoEntityDestroy(AEntity e)
        {
            if (IsUndoing)
            {
                return;
            }

            AUndoBucket cur = GetCurrentUndoBucket(true);
            cur.CaptureEntityDestroy(e);
            SafeRefreshUndoUI();
        }

        public void CaptureUndoDeckState(ADeck d, int deckPlayer)
        {
            if (IsUndoing)
            {
                return;
            }

            AUndoBucket cur = GetCurrentUndoBucket(true);
            cur.CaptureDeckState(d, deckPlayer);
            SafeRefreshUndoUI();
        }

        public void CaptureUndoPlayerState(int playerNum)
        {
            if (IsUndoing)
            {
                return;
            }

            AUndoBucket cur = GetCurrentUndoBucket(true);
            cur.CapturePlayerState(playerNum);
            SafeRefreshUndoUI();
        }

        /// <summary>
        /// A null list is ignored. For each unit, game data is captured before position, and each
        /// call applies its own IsUndoing check.
        /// </summary>
        public void CaptureUnitList(List<AEntityCharacter> unitList)
        {
            if (unitList == null)
            {
                return;
            }

            foreach (AEntityCharacter u in unitList)
            {
                CaptureUndoStateGameData(u.GetComponent<AGameData>());
                CaptureUndoPosition(u);
            }
        }

        /// <summary>
        /// Alerts can arrive after the index has already advanced. If the current bucket is still
        /// empty, the alert is attached to the previous bucket instead. For example, at index 3
        /// with bucket 3 empty, the alert goes into bucket 2. At index 0 there is no previous
        /// bucket, so it stays in the current one.
        /// </summary>
        public void CaptureGameAlert(AGameAlert gameAlert)
        {
            if (IsUndoing)
            {
                return;
            }

            AUndoBucket cur = GetCurrentUndoBucket(true);

            // Sometimes the alerts arrive several frames later so we have advanced the undo bucket
            // But the actual bucket they apply in is the previous one (since the commandtype threw off to has been cleared
            if (cur.IsEmpty())
            {
                AUndoBucket previous = GetPreviousUndoBucket();
                if (previous != null)
                {
                    cur = previous;
                }
            }

            cur.CaptureGameAlert(gameAlert);
            SafeRefreshUndoUI();
        }

        public void BeginCapture(CommandType ct)
        {
            // Called as we BEGIN to capture undo states. This needs to happen at the start of every command, because
            // we need to mark the previous bucket as sealed and potentially apply undo.
            // Hard to know that the current state of the bucket actually corresponds to a previous end command.


            // 0) Move to the current undo bucket and stamp it with the commandtype
            AUndoBucket cur = GetCurrentUndoBucket(true);
            // Stamps the command type and game log state on the current bucket, and resets
            // WasCleared so that the completion of this command can advance the index again.
            cur.SetCaptureCommandType(ct);
            cur.CaptureGameLogState();
            SafeRefreshUndoUI();
            WasCleared = false;
        }

        /// <summary>
        /// Returns null at index 0. Otherwise it reads the dictionary directly, so the bucket at
        /// CurrentUndoIndex - 1 must already exist.
        /// </summary>
        protected AUndoBucket GetPreviousUndoBucket()
        {
            if (CurrentUndoIndex <= 0)
            {
                return null;
            }

            int targetBucketIndex = CurrentUndoIndex - 1;
            return UndoBuckets[targetBucketIndex];
        }

        /// <summary>
        /// With canAdd false, a missing bucket yields null instead of a new one. Every call shown
        /// here passes true.
        /// </summary>
        protected AUndoBucket GetCurrentUndoBucket(bool canAdd = true)
        {
            if (!UndoBuckets.ContainsKey(CurrentUndoIndex))
            {
                if (canAdd)
                {
                    AUndoBucket newBucket = new AUndoBucket();
                    UndoBuckets.Add(CurrentUndoIndex, newBucket);
                }
                else
                {
                    if (DebugLevel > 0)
                    {
                        ALogger.Log($"Undo: No Bucket for {CurrentUndoIndex} and cannot create one.");
                    }
                    return null;
                }
            }

            return UndoBuckets[CurrentUndoIndex];
        }

        /// <summary>
        /// Undo runs only when the index is above zero and no commands are pending. A pending count
        /// above zero makes it return with nothing changed, so the caller has to try again later.
        /// </summary>
        public void Undo()
        {
            if (CurrentUndoIndex <= 0)
            {
                return;
            }

            if (PendingCommandCount > 0)
            {
                if (DebugLevel > 1)
                {
                    ALogger.LogWarning($"UndoMan: Applying undo but pending command count is {PendingCommandCount}...waiting for previous bucket to resolve.");
                }
                return;
            }

            // To do this we just pop the last bucket and call Apply on it
            if (UndoBuckets.ContainsKey(CurrentUndoIndex) && !UndoBuckets[CurrentUndoIndex].IsEmpty())
            {
                ALogger.LogWarning("Applying undo but current index " + CurrentUndoIndex + " is not empty!");
            }

            // Apply the undo state, which should always be the current undo stack
            int targetBucketIndex = CurrentUndoIndex - 1;
            if (!UndoBuckets.ContainsKey(targetBucketIndex))
            {
                ALogger.LogWarning("No undo bucket for target index " + targetBucketIndex + "!");
                return;
            }

            IsUndoing = true;

            AUndoBucket bucketToApply = UndoBuckets[targetBucketIndex];
            // Read up front, before Apply and ClearUndoState act on the bucket.
            bool isImprovementCommand = bucketToApply.GetCommandType() == CommandType.CT_BuildImprovement;
            
            int debugLevel = GetDebugLevel();
            if (debugLevel > 1)
            {
                ALogger.Log($"UndoMan: Undoing bucket {bucketToApply.DumpDebug()}");
            }

            bucketToApply.Apply(this);

            // We destroy the state data in that bucket whoose index we have now marked as the current
            ClearUndoState(targetBucketIndex);
            CurrentUndoIndex = targetBucketIndex;

            IsUndoing = false;
            // A national spirit or government picked in the undone command is asked for again
            GetComponent<APlayer>().GenerateDomainSpecializationAlerts();

            // Map extents, undo UI, selection and upgrade checks are refreshed only when this
            // manager's player is the one being visualized.
            APlayer p = GetComponent<APlayer>();
            if (AGame.Instance.GetVisualizedPlayerNum() == p.PlayerNum)
            {
                p.RefreshRevealedExtents();
                AUIManager.Instance.RefreshUndo();
                // Clearing selection in case the undo removed the current unit
                AInputHandler.Instance.ClearSelection(true, true);

                if (isImprovementCommand)
                {
                    // Evaluate what can be upgraded with the current resource totals.
                    AImpUpgradeOverlay.CheckForPlayerBuildingUpgrades(p);
                }

            }
        }

        /// <summary>
        /// Refreshes the undo UI only when this manager's player is the one being visualized. For
        /// any other player, it only logs at debug level 3 or higher.
        /// </summary>
        protected void SafeRefreshUndoUI()
        {
            APlayer p = GetComponent<APlayer>();
            if (AGame.Instance.GetVisualizedPlayerNum() == p.PlayerNum)
            {
                AUIManager.Instance.RefreshUndo();
            }

            if (DebugLevel >= 3)
            {
                ALogger.Log("SafeRefreshUndoUI");
            }
        }

        /// <summary>
        /// Empties the bucket's contents but keeps its dictionary entry. A missing index only logs.
        /// </summary>
        public void ClearUndoState(int undoIndex)
        {
            if (!UndoBuckets.ContainsKey(undoIndex))
            {
                if (DebugLevel > 0)
                {

                    ALogger.Log($"Attempting to clear bucket {undoIndex} but it does not exist.");
                }
                return;
            }

            if (DebugLevel > 0)
            {
                ALogger.Log($"Undo: Clearing bucket {undoIndex}.");
            }

            UndoBuckets[undoIndex].Clear();
        }

        /// <summary>
        /// Reverses GetIdentifierFromGameObject. "GAME" maps to the game object, and "PLAYER-n" is
        /// split at '-' and parsed with the invariant culture, so "PLAYER-2" gives player 2. A
        /// player string that does not parse falls through to the entity lookup. An identifier that
        /// cannot be resolved logs a warning and returns null.
        /// </summary>
        public GameObject GetGameObjectFromIdentifier(string uniqueID)
        {
            if (uniqueID == cUniqueIDGame)
            {
                return AGame.Instance.gameObject;
            }

            if (uniqueID.StartsWith(cUniqueIDRootPlayer))
            {
                AGame.Split(uniqueID, '-', out string name, out string id);
                if (int.TryParse(id, NumberStyles.Integer, CultureInfo.InvariantCulture, out int idVal))
                {
                    return AGame.Instance.GetPlayer(idVal).gameObject;
                }
            }

            AEntity e = AGame.Instance.FindEntityByID(uniqueID);
            if (e == null)
            {
                ALogger.LogWarning("Could not resolve gameobject for " + uniqueID);
                return null;
            }

            return e.gameObject;
        }

        /// <summary>
        /// Checks run in order: the game object first, then a player, then an entity. Anything else
        /// gets a warning and its ToString text as the identifier.
        /// </summary>
        public string GetIdentifierFromGameObject(GameObject targetObj)
        {
            // Game holds the static data for everything such as decks and extents
            if (targetObj == AGame.Instance.gameObject)
            {
                return cUniqueIDGame;
            }

            // Is it just a player, then?
            APlayer p = targetObj.GetComponent<APlayer>();
            if (p != null)
            {
                return cUniqueIDRootPlayer + p.PlayerNum.ToString();
            }

            AEntity e = targetObj.GetComponent<AEntity>();
            if (e != null)
            {
                return e.GetUniqueID();
            }

            ALogger.LogWarning($"Could not determine undo identifier for object {targetObj}!");
            return targetObj.ToString();
        }

        /// <summary>
        /// Moving the index seals the current bucket, and the next capture creates a fresh bucket
        /// at the new index.
        /// </summary>
        public void AdvanceUndoIndex()
        {
            if (DebugLevel > 1)
            {
                ALogger.Log($"Undo: Advancing CurrentUndoIndex {CurrentUndoIndex} to {CurrentUndoIndex + 1}");
            }
            CurrentUndoIndex++;
        }

        /// <summary>
        /// Removes every bucket, resets the index to 0 and sets WasCleared so that a command still
        /// in flight does not advance the index.
        /// </summary>
        public void Clear()
        {
            if (DebugLevel > 1 && UndoBuckets.Count > 0)
            {
                ALogger.Log($"Undo: Clearing {UndoBuckets.Count} undo buckets; reseting CurrentUndoIndex from {CurrentUndoIndex} to 0.");
            }

            UndoBuckets.Clear();
            CurrentUndoIndex = 0;
            WasCleared = true;
        }

        /// <summary>
        /// Discards the newest finished bucket without applying it and steps the index back by one.
        /// For example, at index 3 it clears bucket 2 and the index becomes 2. At index 0 it only
        /// warns.
        /// </summary>
        public void ClearMostRecentUndoBucket()
        {
            if (UndoBuckets.Count == 0 || CurrentUndoIndex == 0)
            {
                ALogger.LogWarning($"ClearMostRecentUndoBucket had no buckets to undo?, CurrentUndoIndex = {CurrentUndoIndex}");
                return;
            }

            if (DebugLevel > 1)
            {
                ALogger.Log($"Undo: Clearing most recent undo bucket {CurrentUndoIndex}, setting CurrentUndoIndex to {CurrentUndoIndex - 1}.");
            }

            int targetBucketIndex = CurrentUndoIndex - 1;
            ClearUndoState(targetBucketIndex);
            CurrentUndoIndex--;
        }

        /// <summary>
        /// Checks only the index. Undo can still return early because of pending commands or a
        /// missing bucket.
        /// </summary>
        public bool CanPotentiallyUndo()
        {
            if (DebugLevel > 1)
            {
                ALogger.Log($"Undo: Testing CanPotentiallyUndo.... {CurrentUndoIndex > 0}");
            }

            // We must not be at 0. If not zero, we know there is something to undo.
            if (CurrentUndoIndex > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Card commands with a context value look the card up in the definition zone first and
        /// then in the player's hand, and format its title with the "UI-Undo-CardFormat" string.
        /// Every other case uses the key "UI-Undo-" plus the enum name, so CT_BuildImprovement
        /// becomes "UI-Undo-CT_BuildImprovement".
        /// </summary>
        public string GetCommandTypeUndoText(CommandType ct, string contextVal)
        {
            if (ct == CommandType.CT_PlayCard || ct == CommandType.CT_PlayCardOption)
            {
                if (!string.IsNullOrEmpty(contextVal))
                {
                    // Try dictionary first.
                    ACard c = ADeckManager.Instance.FindCardAuto(contextVal, DeckZone.DZ_Definition);
                    // No dictionary, try in Player's hand.
                    if (c == null)
                    {
                        c = GetComponent<APlayer>().FindCard(contextVal, DeckZone.DZ_AnyNormal);
                    }
                    if (c != null)
                    {
                        const string cardFormat = "UI-Undo-CardFormat";
                        string cardStrKey = c.GetCardTitle();
                        string str = AStringTable.Instance.GetString(cardFormat);
                        return string.Format(str, cardStrKey);
                    }
                }
            }

            string strKey = $"UI-Undo-{ct}";
            return AStringTable.Instance.GetString(strKey);
        }

        /// <summary>
        /// Describes the bucket that Undo would apply next. It returns CT_None when there is none.
        /// </summary>
        public CommandType GetUndoCommandType()
        {
            AUndoBucket target = GetPreviousUndoBucket();
            if (target == null)
            {
                return CommandType.CT_None;
            }

            return target.GetCommandType();
        }

        /// <summary>
        /// Returns this fixed untranslated text when there is no bucket to undo.
        /// </summary>
        public string GetUndoTooltip()
        {
            AUndoBucket target = GetPreviousUndoBucket();
            if (target == null)
            {
                return "NO PREVIOUS UNDO BUCKET";
            }

            CommandType commandType = target.GetCommandType();
            string commandContext = target.GetCommandContext();

            return GetCommandTypeUndoText(commandType, commandContext);
        }

        /// <summary>
        /// Uses the type of the first entity with a captured position, otherwise the first created
        /// entity, otherwise an empty string.
        /// </summary>
        public string GetUndoPrimaryEntityType()
        {
            AUndoBucket target = GetPreviousUndoBucket();
            if (target == null)
            {
                return "";
            }

            List<AEntity> positions = target.GetPositionStateEntities();
            if (positions != null && positions.Count > 0)
            {
                return positions[0].TypeID;
            }

            List<AEntity> created = target.GetCreatedEntities();
            if (created != null && created.Count > 0)
            {
                return created[0].TypeID;
            }

            return "";
        }

        /// <summary>
        /// Callers add 1 when a command starts and a negative delta when it ends. The index
        /// advances only on a negative delta that brings the count to zero, with
        /// validTerminalCommand true and WasCleared false. For example, two commands start (count
        /// 2), the first ends (count 1, no advance), and the second ends as a valid terminal
        /// command (count 0, advance), so the captures from both commands share one bucket.
        /// </summary>
        public void AdjustPendingCommandCount(int cmdDelta, bool validTerminalCommand = false)
        {
            if (DebugLevel > 0)
            {
                ALogger.Log($"Undo: PendingCommandCount changing from {PendingCommandCount} by {cmdDelta} to {PendingCommandCount + cmdDelta}");
            }
            PendingCommandCount += cmdDelta;

            if (PendingCommandCount < 0)
            {
                if (!NegativeWarningSent) // Just allowing a single error we can troubleshoot to avoid spam if it happens
                {
                    ALogger.LogWarning($"Pending command count is negative ({PendingCommandCount}), this is bad!");
                }
                NegativeWarningSent = true;
            }

            // When we subtract (meaning end a command) and we should advance to the next undo index
            // That means we try to consolidate all data for like commands on the same bucket
            if (cmdDelta < 0)
            {
                if (IsCommandGroupComplete() && validTerminalCommand)
                {
                    AdvanceUndoIndex();
                }
            }
            else
            {
                // Only bother with this at all in verbose modes - giant wasted stringwork every single time otherwise!
                if (DebugLevel > 0)
                {
                    ALogger.Log($"Undo: Adjusting PendingCommandCount... Bucket {CurrentUndoIndex} still waiting on {PendingCommandCount} commands.");
                }
            }

            SafeRefreshUndoUI();
        }

        /// <summary>
        /// Returns true only when the count is exactly zero and no clear has happened since the
        /// last BeginCapture.
        /// </summary>
        public bool IsCommandGroupComplete()
        {
            if (WasCleared)
            {
                // re-using the undo manager means that when command execution is delayed by waiting on a camera transition
                //I was getting the command prior to being cleared also getting marked as complete
                return false;
            }

            if (PendingCommandCount == 0)
            {
                // Commands can also block the player from ending their turn if
                // they are waiting on undo information that needs to arrive before advancing
                return true;
            }

            return false;
        }

        public int GetDebugLevel()
        {
            return DebugLevel;
        }

        public void SetDebugLevel(int lvl)
        {
            DebugLevel = lvl;
        }

        /// <summary>
        /// Writes the context into the current bucket, creating the bucket if needed. The bucket
        /// decides what happens when a context is already set.
        /// </summary>
        public void SetCommandContext(string commandContextVal, bool warnOnOverride)
        {
            AUndoBucket cur = GetCurrentUndoBucket(true);
            if (cur == null)
            {
                return;
            }
            cur.SetCaptureCommandContext(commandContextVal, warnOnOverride);
        }

        /// <summary>
        /// Does nothing without a game instance, and skips players that have no undo manager.
        /// </summary>
        public static void ClearForAllPlayers()
        {
            if (AGame.Instance == null)
            {
                return;
            }

            foreach (APlayer plr in AGame.Instance.Players)
            {
                AUndoManager undoMan = plr.GetComponent<AUndoManager>();
                if (undoMan != null)
                {
                    undoMan.Clear();
                }
            }
        }
    }
}
