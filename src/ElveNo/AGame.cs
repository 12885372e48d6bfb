/*
 * Runs the game's turn and phase loop as a Unity component, with helpers for spawning, flyoff text
 * and sprites, random placement and visibility. Each frame, Update counts frames. Offline, it
 * moves an auto-advancing phase on two frames after that phase began; online, the host decides
 * instead. LateUpdate then runs the displayed player's per-frame update and pumps queued commands
 * in the phases that allow them. NextPhaseSinglePlayer drains commands, starts a new turn when
 * player 1 leaves turn start, steps the phase, hands over to the next player on reaching the end
 * phase, and broadcasts the change. The next-action methods try, in order, an AI pass, a
 * multi-turn move, an idle unit and a required alert before ending the turn.
 */
using System;
using System.Text;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using ElveNo;

namespace ElveNo
{
public partial class AGame : MonoBehaviour
{
    // CONFIGURATION VARS
    [NonSerialized]
    public AGameSnapshot DebugSnapshots = null;
    /// <summary>
    /// Empty until the first cloud hotseat save, which fills it with an eight-character id; later
    /// saves reuse it.
    /// </summary>
    public string GameID = "";
    /// <summary>
    /// When false, LateUpdate never pumps commands itself, but ExecuteCommands can still be called
    /// directly.
    /// </summary>
    public bool AutoExecuteCommands;
    [HideInInspector]
    public GameObject StringTable = null;
    /// <summary>
    /// Starts at 0 and rises by one in ProcessNewTurn, so the first turn is 1.
    /// </summary>
    public int TurnCount = 0;
    /// <summary>
    /// Stepped as an integer by NextPhaseSinglePlayer, wrapping from the end phase back to turn
    /// start.
    /// </summary>
    public GamePhase CurrentPhase = GamePhase.cPhaseTurnStart;
    /// <summary>
    /// Once true, Update stops moving paths, game data and phases, and NextPhaseSinglePlayer
    /// returns at once.
    /// </summary>
    public bool IsGameOver = false;
    /// <summary>
    /// Holds Time.fixedTime at the most recent phase change, whether online or offline.
    /// </summary>
    [HideInInspector]
    public float CurrentPhaseBeginTime = 0.0f;
    /// <summary>
    /// The frame on which an auto-advancing phase moves on; 0 means no advance is pending. Each
    /// phase change sets it to FrameCount + 2.
    /// </summary>
    [HideInInspector]
    public long NextPhaseTargetFrame = 0;
    /// <summary>
    /// Incremented once per Update, before the CurrPlayer check, so it counts frames even before a
    /// game starts.
    /// </summary>
    [HideInInspector]
    public long FrameCount = 0;
    public APlayer CurrPlayer = null;
    public APlayer LastVisualizedPlayer = null;
    public GameObject LocationsRoot = null;
    public ALocation Graveyard = null;
    public ALocation GreenRoom = null;
    public GameObject SharedAttachments = null;
    public GameObject NewPlayerPrefab = null;
    public Sprite ConstructionSprite = null;
    /// <summary>
    /// Set when a human ends a turn in a cloud hotseat game. CheckHotseatSave clears it once the
    /// next human reaches the action phase; while it is set, each player switch also sets
    /// ViewFrozen.
    /// </summary>
    public bool HotseatSaveNeeded = false;
    public bool ViewFrozen = false;
    public bool OnlineGame = false;
    public bool DebugQuickBuild = false;
    /// <summary>
    /// Lets AI and neutral turns be watched: it decides the hotseat and vision overrides for them,
    /// and it makes DoNextForAI treat them like human turns.
    /// </summary>
    public bool DebugViewAIPlayers = false;
    /// <summary>
    /// Makes AdvanceToNextPlayer switch to human players without hotseat or vision overrides.
    /// </summary>
    public bool AutoSkipHumanTurns = false;
    public bool DebugCombatSimTooltip = false;
    public bool DebugCombatAutoResetMode = false;
    public TextAsset DebugPlayerConfigXML;
    public TextAsset AdvancedStartXML;

    // DEBUG
    public bool IsFromAutoSaveLoad = false;
    public bool DebugImportAllGoods = false;

    public GameObject DebugMarkerPrefab;

    public bool ShowPerfWarnings = false;

    // AUTOSAVE
    public bool ShouldDoAutosaves = false;
    protected int NextAutosaveTurn = -1;

    public bool UseDataVisualizer = false;

    int NextFreeFakeNeutralPlayerOffset = 0;

    public TextAsset TurnYearConversionXML;

    protected AQueuedCard CardQueueDialogCard = null;
    protected UnityEngine.Events.UnityAction CardQueueCompleteCallback = null;

    public Material LocationDefaultMat;
    public Material LocationHoverMat;

    public TextAsset ColorProfileXML;
    public TextAsset GameValuesXML;

    public TextAsset NamesXML;

    public GameObject BattlefieldAttachmentPoint = null;

    public GameObject DataMeterPrefab;
    public float DataMeterOffset = 0.0f;
    public float DataMeterSize = 3.0f;

    public int DirtyGameDataCount = 0;

    public bool IsAdvancedStartActive = false;

    // EMERGENCY ONLY!! Used to stop the game most of the way through execution.
    public bool IsEmergencyStopped = false;

    List<AReligionInfo> DefaultReligions;

    void Start()
    {
        // A fixed seed makes UnityEngine.Random repeat the same sequence each run, so random
        // placements and rotations come out the same for the same order of calls.
        UnityEngine.Random.InitState(0);

        SetupGameResourceKeys();

        SimDeckTypes.Add(APlayer.cResChaos);
        SimDeckTypes.Add(APlayer.cResInnovation);

        SetupHiddenTags();
        LoadColorProfile();

        // The listener is registered before the option is invoked, so the stored autosave
        // frequency can reach SetAutosaveFrequency at startup and not only on a later change.
        AOptionsManager.AddIntChangedListener(AOptionsManager.cOptionAutosaveFrequency, SetAutosaveFrequency);
        AOptionsManager.Invoke(AOptionsManager.cOptionAutosaveFrequency);

        if (SharedAttachments != null)
        {
            // The shared attachment holder is an entity that may exist without a location.
            SharedAttachments.GetComponent<AEntity>().AllowedToHaveNoLocation = true;
        }
    }

    void Update()
    {
        ALogger.LogSpamStatus("UPDATE BEGIN AGame");
        // Counted before the CurrPlayer check, so the phase timer keeps its frame base even while
        // no player is set.
        FrameCount++;
        AInputHandler.Instance.UpdateInput();
        AMinimapPanel.Instance.UpdateInput();

        // Without a current player only input runs; no phase, flyoff or data work happens.
        if (CurrPlayer == null)
        {
            ALogger.LogSpamStatus("UPDATE END A AGame");
            return;
        }

        // Pending phase updater changes are applied first, so the updaters are current before
        // anything else runs this frame.
        ApplyPendingPhaseUpdaterChanges();

        CheckPendingFlyoffs();

        // After game over, pending flyoffs still play, but paths, game data and phases stop. This
        // exit skips the closing log line.
        if (IsGameOver)
        {
            return;
        }

        UpdatePathUnits();

        UpdateGameData();

        // Advance to the next phase
        if (ANetworkManager.CheckIsOnline())
        {
            // Host checks for whether to move on, and if so transfers control to the next player
            if (ANetworkManager.Instance.IsHost)
            {
                ANetworkManager.Instance.HostCheckPhaseAdvance();
            }
        }
        else
        {
            // Offline, a phase that auto-advances waits for its target frame. Example: a phase
            // change during the Update of frame 100 sets the target to 102; frame 101 fails the
            // test and frame 102 advances. The target is cleared first, so if
            // NextPhaseSinglePlayer returns early, nothing fires again until a later phase change
            // sets a new target.
            if (DoesPhaseAutoAdvance(CurrentPhase))
            {
                if (NextPhaseTargetFrame > 0 && FrameCount >= NextPhaseTargetFrame)
                {
                    NextPhaseTargetFrame = 0;
                    NextPhaseSinglePlayer("AGame AutoAdvance");
                }
            }
        }

        ALogger.LogSpamStatus("UPDATE END B AGame");
    }

    void SetDefaultTurnCountLimit()
    {
        TurnCountLimit = 500;
        TurnCountWarning = 475;
    }

    /// <summary>
    /// Reads the limit and warning from player 1's game values when forced or when no positive
    /// limit is set yet. If player 1 is missing, the old values stay. Only a limit of exactly 0
    /// after that falls back to 500 and 475.
    /// </summary>
    public void SafeInitTurnCountLimit(bool forceReset)
    {
        if (forceReset || TurnCountLimit <= 0)
        {
            // Read gamevalues from the first tagged player
            int targetPlayer = 1;
            APlayer p = GetPlayer(targetPlayer);
            if (p == null)
            {
                ALogger.LogWarning(string.Format("Attempting to setup safe turn count limits but could not find player {0}!", targetPlayer));
            }
            else
            {
                TurnCountLimit = p.GetGameValueInt(APlayer.cGameValueTurnCountLimit);
                TurnCountWarning = p.GetGameValueInt(APlayer.cGameValueTurnCountWarning);
            }

            // If we didn't get values, fall back to the defaults
            if (TurnCountLimit == 0)
            {
                SetDefaultTurnCountLimit();
            }
        }
    }

    // Determine if a phase should auto-advance to the next phase
    public bool DoesPhaseAutoAdvance(GamePhase p)
    {
        // Start, mid-phases, and end of turn always auto-advance
        if (p == GamePhase.cPhaseEnd || p == GamePhase.cPhaseTurnStart || p == GamePhase.cPhasePostAction)
        {
            // End, turn start and post-action never wait for input; Update moves them on two
            // frames after they begin.
            return true;
        }
        // If the current player is eliminated, it should never stop at any phase
        if (Instance.GetCurrentPlayerNum() > 0 && Instance.CurrPlayer.GetIsEliminated())
        {
            // Player number 0 is left out of this check. For any other eliminated current player,
            // every phase advances by itself, the action phase included. That is how turns handed
            // to eliminated players pass without input.
            return true;
        }
        return false;
    }

    /// <summary>
    /// Runs after every Update in the frame, so the player update and the commands see the phase
    /// that Update may just have changed.
    /// </summary>
    void LateUpdate()
    {
        DoPlayerUpdate();
        DoExecuteCommands();
    }

    private void DoPlayerUpdate()
    {
        // Only the visualized player gets the per-frame update, and no player gets it while a game
        // is loading.
        if (AApplicationState.IsGameLoading())
        {
            return;
        }
        // Efficiency improvement - do the per-frame player update only on the player we are displaying
        APlayer p = GetVisualizedPlayer();
        if (p != null)
        {
            p.ActivePlayerUpdate();
        }
    }

    private void DoExecuteCommands()
    {
        if (!AutoExecuteCommands)
        {
            return;
        }

        // AllowCommands is a second gate after the inspector flag; either one being false stops
        // the automatic pump.
        if (!AllowCommands)
        {
            return;
        }
        // Efficiency overhaul - only run commands when needed

        // Online, only pump in the player's turn (its turn start and command phase)
        if (ANetworkManager.CheckIsOnline())
        {
            // Online, commands are pumped only at turn start and in the action phase; offline,
            // also during tile upkeep, map upkeep and post-production. Both paths pass false,
            // without the override flag that NextPhaseSinglePlayer uses.
            if (CurrentPhase == GamePhase.cPhaseTurnStart || CurrentPhase == GamePhase.cPhasePlayerAction)
            {
                ACommandManager.Instance.ExecuteCommands(false);
            }
        }
        // Single player, any phase where commands are usually run
        else if (CurrentPhase == GamePhase.cPhasePlayerAction ||
            CurrentPhase == GamePhase.cPhaseTileUpkeep ||
            CurrentPhase == GamePhase.cPhaseMapUpkeep ||
            CurrentPhase == GamePhase.cPhasePostProduction)
        {
            ACommandManager.Instance.ExecuteCommands(false);
        }
    }

    // You CAN and SHOULD call this manually when needed for synchronous effect
    public void ExecuteCommands(bool forceOverride=false)
    {
        // Passes the override flag straight through; NextPhaseSinglePlayer calls this with true to
        // drain commands before a phase change.
        ACommandManager.Instance.ExecuteCommands(forceOverride);
    }

    public void ProcessPendingDead()
    {
        // Null entries are skipped, including destroyed Unity objects, which compare equal to
        // null. The list is cleared after the loop instead of being changed during it, since a
        // foreach over a List cannot survive changes to that list.
        foreach (AEntity db in PendingDead)
        {
            if (db == null)
            {
                continue;
            }

            db.DestroyEntity();
        }
        PendingDead.Clear();
    }

    public void PostCommandCleanup()
    {
        // Check the card queue
        CheckCardQueue();
    }

    void Awake()
    {
        // Unity calls Awake before any Start, so Instance is set before other components use it in
        // their own Start.
        Instance = this;
    }

    // Build a prefab and plop it at the given position
    public GameObject BuildPrefab(string prefabName, Vector3 placePos)
    {
        // The prefab is loaded by name from Resources/Prefabs/Buildings, and the height is always
        // forced to 0.05, whatever y the caller passed.
        GameObject newObj = GameObject.Instantiate(Resources.Load<GameObject>(string.Format("Prefabs/Buildings/{0}", prefabName)) as GameObject);
        placePos.y = 0.05f;
        newObj.transform.position = placePos;
        return newObj;
    }

    public UnityEngine.GameObject CreateFXPrefab(string prefabName, ALocation atLoc, ALocation rotateLoc)
    {
        string path = prefabName;

        // The name is used as the full Resources path; a missing resource is logged and yields
        // null instead of an object.
        UnityEngine.GameObject sourceObj = Resources.Load<UnityEngine.GameObject>(path) as GameObject;
        if (sourceObj == null)
        {
            ALogger.LogWarning("CreateFXPrefab: could not load resource " + path + "!");
            return null;
        }

        return CreateFXPrefab(sourceObj, atLoc, rotateLoc);
    }

    public UnityEngine.GameObject CreateFXPrefab(UnityEngine.GameObject prefab, ALocation atLoc, ALocation rotateLoc)
    {
        // The clone starts at world origin with no rotation. Given a location, it is activated,
        // parented and zeroed in local space, so it sits on that location and moves with it.
        GameObject newFXObj = GameObject.Instantiate(prefab);

        newFXObj.transform.position = Vector3.zero;
        newFXObj.transform.rotation = Quaternion.identity;
        if (atLoc != null)
        {
            newFXObj.SetActive(true);
            newFXObj.transform.SetParent(atLoc.transform);
            newFXObj.transform.localPosition = Vector3.zero;
            newFXObj.transform.localRotation = Quaternion.identity;
        }

        if (rotateLoc != null)
        {
            // The angle is measured in the XZ plane from atLoc toward rotateLoc and applied about
            // the local z axis. Example: a target directly along +z gives Atan2(1, 0) = 90
            // degrees, so the effect turns -90 about z; a target along +x gives 0.
            Vector3 diff = rotateLoc.transform.position - atLoc.transform.position;
            float calcRot = (float)Math.Atan2(diff.z, diff.x) * Mathf.Rad2Deg;
            // Negating here to go opposite direction around the z axis
            newFXObj.transform.localRotation = Quaternion.Euler(0.0f, 0.0f, -calcRot);
        }

        return newFXObj;
    }

    public void SpawnInit(GameObject newObj)
    {
        // Set it up with starting data
        if (newObj.GetComponent<AGameData>() != null)
        {
            // Only objects carrying AGameData get starting data; others pass through untouched.
            newObj.GetComponent<AGameData>().CreateStartingData();
        }
    }

    public void CreateTextFlyoffDelayed(string flyoffText, GameObject sourceObj, float delayTime)
    {
        ATextFlyoffInfo finfo = new ATextFlyoffInfo();
        finfo.Text = flyoffText;
        finfo.FromObj = sourceObj;
        // Activation is measured on Time.fixedTime, the same clock that CheckPendingFlyoffs
        // compares against.
        finfo.ActivateTime = Time.fixedTime + delayTime;
        PendingFlyoffs.Add(finfo);
    }

    protected void CheckPendingFlyoffs()
    {
        // Entries are collected in one pass and removed in a second, because the list cannot
        // change inside its own foreach. An entry whose source object was destroyed is dropped
        // without showing; a due entry is shown, then dropped.
        List<ATextFlyoffInfo> pastInfos = new List<ATextFlyoffInfo>();
        foreach (ATextFlyoffInfo pfo in PendingFlyoffs)
        {
            if (pfo.FromObj == null)
            {
                pastInfos.Add(pfo);
            }
            else if (Time.fixedTime >= pfo.ActivateTime)
            {
                CreateTextFlyoff(pfo.Text, pfo.FromObj);
                pastInfos.Add(pfo);
            }
        }
        foreach (ATextFlyoffInfo pfo in pastInfos)
        {
            PendingFlyoffs.Remove(pfo);
        }
    }

    public void CreateTextFlyoff(string flyoffText, GameObject sourceObj)
    {
        // Scale equal on all axes
        Vector3 scaleMod = new Vector3(1.0f, 1.0f, 1.0f);
        // Load the text flyoff prefab
        GameObject newObj = GameObject.Instantiate(Resources.Load("Misc/TextFlyoff")) as GameObject;
        newObj.transform.localScale = scaleMod;
        Vector3 pos = GetFlyoffPosition(sourceObj);
        // The text starts 0.5 toward negative z from the source's position.
        pos.z -= 0.5f;
        Vector3 offset = Vector3.zero;
        pos = pos + offset;

        // Space flyoffs from the same source object
        float lastFlyTime = 0.0f;
        // A flyoff from a source that flew less than 0.3 seconds ago is lowered by 1 on y.
        // Example: flyoffs at 10.0 s and 10.2 s differ by 0.2, so the second drops; a third at
        // 10.35 s compares with 10.2 and drops by the same single step, not twice. A source not
        // yet in the tracker reads as last flown at time 0.
        float hopTime = 0.3f;
        FlyoffTimeTracker.TryGetValue(sourceObj, out lastFlyTime);
        if (Time.fixedTime - lastFlyTime < hopTime)
        {
            pos.y -= 1.0f;
        }
        // The time is recorded even when the flyoff was lowered, so each new flyoff is compared
        // with the one just before it.
        FlyoffTimeTracker[sourceObj] = Time.fixedTime;

        newObj.transform.position = pos;

        // Set the text
        newObj.GetComponent<TMPro.TextMeshPro>().text = flyoffText;

        // Set layer and sorting layer
        newObj.GetComponent<Renderer>().sortingLayerID = newObj.transform.Find("SortLayerSprite").GetComponent<Renderer>().sortingLayerID;

        AInterpolateTo it = newObj.GetComponent<AInterpolateTo>();
        // The interpolation target is the flyoff's own start position, not another object.
        it.TargetPos = pos + new Vector3(0, 0, 0);
        it.StartInterpolation();
    }

    public void CreateFlyoff(UnityEngine.Sprite s, UnityEngine.Color useColor, UnityEngine.GameObject fromContainer, UnityEngine.GameObject toContainer, UnityEngine.Vector3 offset, UnityEngine.Vector3 scaleMod)
    {
        // Load the item flyoff prefab
        GameObject newObj = GameObject.Instantiate(Resources.Load("Prefabs/ItemFlyoff")) as GameObject;
        newObj.transform.localScale = scaleMod;
        // Item flyoffs start 0.5 above the source plus the caller's offset. AInterpolateTo then
        // carries them toward the destination object.
        Vector3 pos = GetFlyoffPosition(fromContainer);
        pos.y = pos.y + 0.5f;
        newObj.transform.position = pos + offset;
        SpriteRenderer renderer = newObj.GetComponent<SpriteRenderer>();
        renderer.sprite = s;
        renderer.color = useColor;

        AInterpolateTo it = newObj.GetComponent<AInterpolateTo>();
        it.TargetObj = toContainer;
        it.StartInterpolation();
    }

    public Vector3 GetFlyoffPosition(GameObject gameObj)
    {
        // Both flyoff kinds get their start point here, from the object's world position.
        return gameObj.transform.position;
    }

    public Vector3 PickRandomPosition(Vector3 centerPos, float innerRad, float outerRad, bool checkTerrain)
    {
        // Get a random travel distance from the target position
        float travelDist = UnityEngine.Random.Range(innerRad, outerRad);

        // Get a random direction to travel in
        // Using 359.99 to prevent the unlikely:tm: starting facing right
        float travelDirDeg = UnityEngine.Random.Range(0, 359.99f);

        // Rotating +x about the y axis keeps the point in the XZ plane, so the result lies in a
        // ring between innerRad and outerRad. Example: distance 3 and angle 90 degrees turn
        // (1,0,0) into (0,0,-1) in Unity's left-handed frame, giving centerPos + (0,0,-3).
        Vector3 vec = new Vector3(1, 0, 0);
        Vector3 travDir = Quaternion.Euler(0, travelDirDeg, 0) * vec;
        Vector3 foundPos = centerPos + (travDir * travelDist);
        // checkTerrain only flattens y to 0; no terrain is sampled.
        if (checkTerrain)
        {
            foundPos.y = 0;
        }

        return foundPos;
    }

    public bool PickRandomPositionPhysics(Vector3 centerPos, float innerRad, float outerRad, float physicsCheckRad, out Vector3 foundPos)
    {
        return PickRandomPositionPhysics(centerPos, innerRad, outerRad, physicsCheckRad, Vector2.zero, out foundPos);
    }

    public bool PickRandomPositionPhysics(Vector3 centerPos, float innerRad, float outerRad, float physicsCheckRad, Vector2 simGridExtents, out Vector3 foundPos)
    {
        // Failsafe - put an upper limit on this thing just in case we couldn't possibly find a position even after checking for above it
        float maxChecks = 10;
        // At most ten random candidates are tried. A free spot is returned at centerPos's height;
        // if all ten are blocked, the method returns false with a zero position.
        for (int i = 0; i < maxChecks; ++i)
        {
            Vector3 checkPos = PickRandomPosition(centerPos, innerRad, outerRad, true);
            // The test sphere is centred at twice its radius, so it spans heights r to 3r and
            // clears the ground plane. Example: radius 0.5 tests a sphere centred at y = 1.
            checkPos.y = physicsCheckRad * 2.0f;
            // Check that this position will be valid
            if (!Physics.CheckSphere(checkPos, physicsCheckRad))
            {
                checkPos.y = centerPos.y;
                foundPos = checkPos;
                return true;
            }
        }

        foundPos = Vector3.zero;
        return false;
    }

    public GameObject DoSpawn(GameObject spawnPrefab, Vector3 spawnPos, GameObject summonedBy)
    {
        // Spawn close to origin and complete later, to avoid animation issues
        GameObject newObj = GameObject.Instantiate(spawnPrefab, spawnPos, Quaternion.identity) as GameObject;
        // A failed instantiate is logged and returns null, so callers have to check the result.
        if (newObj == null)
        {
            ALogger.LogWarning("DoSpawn failed!");
            return null;
        }

        // Summon - key auras and listeners off me
        if (summonedBy != null)
        {
            // The spawn is hooked to its summoner only when it listens for commands and the
            // summoner has an executor to register it with; otherwise it is spawned unlinked.
            if (newObj.GetComponent<ICommandListener>() != null)
            {
                if (summonedBy.GetComponent<ACommandExecutor>() != null)
                {
                    summonedBy.GetComponent<ACommandExecutor>().AddListener(newObj);
                }
            }
        }

        return newObj;
    }

    public bool CheckIsVisible(UnityEngine.GameObject go)
    {
        Renderer rend = go.GetComponent<UnityEngine.Renderer>();
        // An object with no Renderer counts as visible. Renderer.isVisible is true when any camera
        // draws the object, and in the editor that includes the scene view.
        return rend == null ? true : rend.isVisible;
    }

    public void SetRandomRotation(UnityEngine.GameObject go)
    {
        // For gameobjects with meshrenderer on it
        if (go.GetComponent<MeshRenderer>() != null)
        {
            // The root turns about y only if it has a MeshRenderer.
            float travelDirDeg = UnityEngine.Random.Range(0, 359.99f);
            go.transform.rotation = Quaternion.Euler(0, travelDirDeg, 0);
        }

        // If it it has a child mesh object, do a separate rotation
        Transform childTrans = go.transform.Find("ChildMesh");
        GameObject childMesh = childTrans != null ? childTrans.gameObject : null;
        if (childMesh != null)
        {
            // A child named ChildMesh gets its own world rotation, which replaces whatever
            // rotation it inherits from the root.
            float travelDirDeg = UnityEngine.Random.Range(0, 359.99f);
            childMesh.transform.rotation = Quaternion.Euler(0, travelDirDeg, 0);
        }
    }

    public void SetVisibility(UnityEngine.GameObject obj, bool vis)
    {
        // Sprites are hidden by disabling the renderer, which keeps the object and its scripts
        // active. The ChildMesh child is deactivated instead, which hides its whole subtree.
        if (obj.GetComponent<SpriteRenderer>() != null)
        {
            obj.GetComponent<SpriteRenderer>().enabled = vis;
        }

        // If it has a child mesh object, this will have a child mesh
        Transform childTrans = obj.transform.Find("ChildMesh");
        if (childTrans != null)
        {
            childTrans.gameObject.SetActive(vis);
        }
    }

    public bool CheckPlayerGameData(string gdKey, float valThreshold = 0.0f)
    {
        // Reads the input handler's controlled object and compares with strictly greater-than:
        // with the default threshold of 0, a value of 0 gives false and 0.01 gives true.
        if (AInputHandler.Instance.ControlledObj.GetComponent<AGameData>().GetFloatValue(gdKey) > valThreshold)
        {
            return true;
        }
        return false;
    }

    public void CycleNextOrEnd(bool fromUserInput)
    {
        // Ending the turn is the fallback only when nothing was found to cycle to, and
        // DoNextEndTurn does nothing unless the call came from the user.
        if (DoCycleNext(fromUserInput))
        {
            return;
        }
        DoNextEndTurn(fromUserInput);
    }

    protected bool DoCycleNext(bool fromUserInput)
    {
        // Order matters: each step returns true once it has handled or found something, so later
        // steps run only when the earlier ones had nothing.
        if (DoNextForAI(fromUserInput))
        {
            return true;
        }

        // Reached only when DebugViewAIPlayers is on: a watched AI turn still never selects units,
        // opens alerts or ends the turn from here.
        if (CurrPlayer.PlayerType == APlayerType.PT_AI)
        {
            return true;
        }

        if (DoNextMultiTurnMove())
        {
            return true;
        }

        if (SelectNextIdleEntity())
        {
            return true;
        }

        if (SelectNextRequiredAlert(fromUserInput))
        {
            return true;
        }

        return false;
    }

    protected bool DoNextForAI(bool fromUserInput)
    {
        // Covers players that are not real and AI players that are not being watched. Without user
        // input it returns true with no action, which still stops the cycle. With user input the
        // phase advances, and only real players get their debug text cleared.
        if (!CurrPlayer.IsReal() || 
            (CurrPlayer.PlayerType == APlayerType.PT_AI && !DebugViewAIPlayers))
        {
            if (fromUserInput)
            {
                if (CurrPlayer.IsReal())
                {
                    AUIManager.Instance.ClearDebugInfoText();
                }

                NextPhaseSinglePlayer("CycleNextOrEnd A");
                AUIManager.Instance.UpdateNextTurnButton();
            }

            return true;
        }

        return false;
    }

    public bool CanSelectedEntityContinueMove(out AEntityCharacter selectedUnit)
    {
        // selectedUnit stays null when nothing is selected or the selection is not a character.
        // When a character is found but cannot continue, selectedUnit is set and the result is
        // false.
        selectedUnit = null;

        AEntity selectedEntity = AInputHandler.Instance.SelectedEntity;
        if (selectedEntity == null)
        {
            return false;
        }

        selectedUnit = selectedEntity.GetComponent<AEntityCharacter>();
        if (selectedUnit == null)
        {
            return false;
        }

        return selectedUnit.CanContinueMultiTurnMove();
    }

    protected bool DoNextMultiTurnMove()
    {
        AEntityCharacter selectedUnit;
        if (CanSelectedEntityContinueMove(out selectedUnit))
        {
            // The move goes through the command manager as a played card named by
            // cExecuteMultiTurnMoveCardName, not as a direct call on the unit.
            ACard card = selectedUnit.GetActionCard(cExecuteMultiTurnMoveCardName);
            ACommandManager.Instance.CommandPlayCard(selectedUnit, card);
            return true;
        }

        return false;
    }

    protected bool SelectNextIdleEntity()
    {
        AEntity nextEnt = GetNextIdleEntity(AInputHandler.Instance.SelectedEntity);
        if (nextEnt != null)
        {
            AInputHandler.Instance.SetSelection(nextEnt.GetComponent<ASelectable>(), false, true);
            AUIManager.Instance.UpdateNextTurnButton();
            return true;
        }

        return false;
    }

    protected bool SelectNextRequiredAlert(bool fromUserInput)
    {
        AGameAlert nextAlert = AAlertManager.Instance.GetFirstAlert(AGameAlertSeverity.GAS_Required, GetCurrentPlayerNum());
        if (nextAlert != null)
        {
            // The alert is only acted on for user input, but true is returned either way, so an
            // open required alert keeps the turn from ending.
            if (fromUserInput)
            {
                nextAlert.DoTheThing(true);
            }
            AUIManager.Instance.UpdateNextTurnButton();
            return true;
        }

        return false;
    }

    protected bool DoNextEndTurn(bool fromUserInput)
    {
        // We'll only do this for user input; don't force end turns
        if (!fromUserInput)
        {
            // Automatic cycling never ends a turn; only a user-driven call gets past here.
            return false;
        }

        ReadyForNextTurn("CycleNextOrEnd B");
        AUIManager.Instance.UpdateNextTurnButton();
        return true;
    }

    protected bool HasRequiredActionsRemaining()
    {
        // Runs the same unit and alert checks as DoCycleNext, but without selecting, playing or
        // activating anything.
        AEntityCharacter selectedUnit;
        if (CanSelectedEntityContinueMove(out selectedUnit))
        {
            return true;
        }

        AEntity nextEnt = GetNextIdleEntity(AInputHandler.Instance.SelectedEntity);
        if (nextEnt != null)
        {
            return true;
        }

        AGameAlert nextAlert = AAlertManager.Instance.GetFirstAlert(AGameAlertSeverity.GAS_Required, GetCurrentPlayerNum());
        if (nextAlert != null)
        {
            return true;
        }

        return false;
    }

    protected void ReadyForNextTurn(string contextVal)
    {
        AInputHandler.Instance.ClearSelection();
        ASoundManager.Instance.PlaySoundForEvent("EndPlayerPhase");
        AUIManager.Instance.SetMainUIVisibility(false);
        AUIManager.Instance.ClearDebugInfoText();
        AUIManager.Instance.SetAIStatusText("");

        // Online, this client only marks itself ready and locks commands, leaving the phase change
        // to the network side. Offline, the phase advances at once.
        if (ANetworkManager.CheckIsOnline())
        {
            ANetworkManager.Instance.SetReadyForNextPhase();
            ACommandManager.Instance.SetCommandLocked(true);
        }
        else
        {
            NextPhaseSinglePlayer(contextVal);
        }
    }

    public void DoNextThing(bool forceTurn, bool canDoNextAction = true, bool canDoEndTurn = true)
    {
        ALogger.LogStatus("DO NEXT THING");

        // Cancel out of placement or targeting
        if (AInputHandler.Instance.CursorMode != CursorMode.CM_Normal)
        {
            // In placement or targeting mode, the first call only cancels that mode; a second call
            // is needed to act.
            AInputHandler.Instance.SetCursorMode(CursorMode.CM_Normal);
            return;
        }

        if (AInputHandler.Instance.IsInputLocked())
        {
            return;
        }
        ATooltipController.ClearTooltips();

        // forceTurn ends the turn at once, skipping the unit and alert checks.
        if (forceTurn)
        {
            ReadyForNextTurn("UIManager.Start");
            return;
        }

        // Right now we only recognize this UI mode
        if (CurrentPhase == GamePhase.cPhasePlayerAction)
        {
            // Outside the action phase, a non-forced call does nothing beyond clearing tooltips.
            DoPlayerActionCycle(canDoNextAction, canDoEndTurn);
        }
    }

    protected void DoPlayerActionCycle(bool canDoNextAction, bool canDoEndTurn)
    {
        bool didNext = false;
        if (canDoNextAction)
        {
            didNext = DoCycleNext(true);
        }

        if (canDoEndTurn)
        {
            if (!didNext)
            {
                // Optimization: if we displayed the required action button, don't compute it twice
                bool hasRequiredActions = false;
                // When cycling ran, DoCycleNext already checked these things and found none, so
                // the check is repeated only when cycling was not allowed. Example: with
                // canDoNextAction false and an idle unit left, hasRequiredActions is true and the
                // turn does not end.
                if (!canDoNextAction)
                {
                    hasRequiredActions = HasRequiredActionsRemaining();
                }

                if (!hasRequiredActions)
                {
                    DoNextEndTurn(true);
                }
            }
        }
    }

    public bool IsHotseatGame()
    {
        ANetworkManager netMgr = ANetworkManager.Instance;
        // Emergency safety check - if there's a network manager but it thinks its online, we're not in hotseat mode no matter what it says!
        // (This can happen if the network manager gets stuck somewhere with the wrong lobby state, etc.)
        if (netMgr != null && netMgr.IsOnlineGame())
        {
            return false;
        }

        // Counts humans including eliminated ones, so two humans, one of whom is out, still make a
        // hotseat game.
        if (CountPlayers(APlayerType.PT_Human, true) > 1)
        {
            return true;
        }
        return false;
    }

    public List<APlayer> GetRemainingPlayers(bool includeEliminated = false, bool usePlayerType = true, APlayerType plrType = APlayerType.PT_Human)
    {
        List<APlayer> plrs = new List<APlayer>();
        // With the defaults this returns real, living human players; usePlayerType false drops the
        // type filter.
        foreach (APlayer p in Players)
        {
            if (!p.IsReal())
            {
                continue;
            }

            if (usePlayerType && p.PlayerType != plrType)
            {
                continue;
            }

            if (!includeEliminated && p.GetIsEliminated())
            {
                continue;
            }

            plrs.Add(p);
        }

        return plrs;
    }

    public int CountPlayers(APlayerType plrType, bool includeEliminated = false)
    {
        int i = 0;
        int count = 0;
        // Unlike GetRemainingPlayers, this counts players whether or not IsReal holds.
        for (i = 0; i < Players.Count; ++i)
        {
            if (Players[i].PlayerType == plrType)
            {
                if (Players[i].GetIsEliminated() && !includeEliminated)
                {
                    continue;
                }
                count++;
            }
        }

        return count;
    }

    public bool AdvanceToNextPlayer()
    {
        int index = 0;

        bool isHotSeat = IsHotseatGame();
        for (index = 0; index < Players.Count; ++index)
        {
            // The current player is found by reference, and the next index wraps: with three
            // players, index 2 goes to 0. Eliminated players are not skipped. They are switched to
            // without overrides, and DoesPhaseAutoAdvance then moves their phases on.
            if (Players[index] == CurrPlayer)
            {
                // Advance to the next player
                int newIndex = index + 1;

                // Loop around
                if (index == Players.Count - 1)
                {
                    newIndex = 0;
                }

                bool overrideHotSeat = isHotSeat;

                bool hasVisionOverride = true;
                // AI and neutral players get hotseat and vision overrides only when
                // DebugViewAIPlayers is on. Humans under AutoSkipHumanTurns and any eliminated
                // player get neither override.
                if (Players[newIndex].PlayerType == APlayerType.PT_AI ||
                   Players[newIndex].PlayerType == APlayerType.PT_Neutral)
                {
                    overrideHotSeat = DebugViewAIPlayers;
                    hasVisionOverride = overrideHotSeat;
                }
                else if (Players[newIndex].PlayerType == APlayerType.PT_Human &&
                    AutoSkipHumanTurns)
                {
                    overrideHotSeat = false;
                    hasVisionOverride = false;
                }

                if (Players[newIndex].GetIsEliminated())
                {
                    overrideHotSeat = false;
                    hasVisionOverride = false;
                }

                if (HotseatSaveNeeded)
                {
                    ViewFrozen = true;
                }

                SwitchCurrentPlayer(Players[newIndex].PlayerNum, overrideHotSeat, hasVisionOverride);
                return true;
            }
        }

        ALogger.LogWarningFormat("AdvanceToNextPlayer couldn't find the current player {0}, which is bad...", GetCurrentPlayerNum());
        // After logging, this returns true even when the current player is missing from the list;
        // no switch happens then.
        return true;
    }

    public void DoNetworkGamePhase(APlayer networkActivePlayer)
    {
        Instance.SetCurrentPlayer(networkActivePlayer);
        AInputHandler.Instance.ClearSelection();

        // Online, a new turn starts when player 0 is active at turn start; offline, it starts when
        // player 1 leaves turn start.
        if (CurrentPhase == GamePhase.cPhaseTurnStart && CurrPlayer.PlayerNum == 0)
        {
            ProcessNewTurn();
        }

        // The server made us move on, let's do it
        CurrentPhaseBeginTime = Time.fixedTime;
        // Same timing as an offline phase change: a begin time, a target two frames ahead, then
        // the phase broadcast.
        NextPhaseTargetFrame = FrameCount + 2;
        SendPhaseUpdates();
    }

    public void NextPhaseSinglePlayer(string fromSource)
    {
        if (IsGameOver)
        {
            return;
        }

        if (ANetworkManager.CheckIsOnline())
        {
            return;
        }

        // A non-empty card queue is only logged; the phase change still goes ahead.
        if (CardQueue.Count > 0)
        {
            ALogger.LogWarningFormat("NextPhase called while card queue is not empty!! {0} {1}", CardQueue.Count, CurrentPhase.ToString());
            foreach (AQueuedCard q in CardQueue)
            {
                ALogger.LogWarningFormat("   --> {0}", q.Card.ID);
            }
        }

        AInputHandler.Instance.ClearSelection();

        // Wait for all commands to be finished executing, and make sure to process them at the end
        float startTime = Time.realtimeSinceStartup;
        // Drains commands with forced execution until none are queued or pending. The limit uses
        // realtimeSinceStartup because Unity's frame times do not advance within one frame, so
        // only real time can end a loop that never finishes. After 5 seconds the loop logs and
        // gives up.
        float maxWaitSeconds = 5.0f;
        bool isBlocked = true;
        while (isBlocked)
        {
            isBlocked = false;
            if (ACommandManager.Instance.HasAnyQueuedOrPendingCommands())
            {
                ExecuteCommands(true);
                isBlocked = true;
            }

            float waitTime = Time.realtimeSinceStartup - startTime;
            if (waitTime >= maxWaitSeconds)
            {
                ALogger.LogWarning(string.Format("Command execution at phase {0} end took too long!  {1}", CurrentPhase, waitTime));
                break;
            }
        }

        // A second check, with the argument true, only logs what is still outstanding; the phase
        // changes regardless.
        if (ACommandManager.Instance.HasAnyQueuedOrPendingCommands(true))
        {
            ALogger.LogWarning(string.Format("About to update phase away from {0} but command manager is not completed!", CurrentPhase));
            ALogger.LogWarning(string.Format("pending = {0}, queued = {1}", ACommandManager.Instance.PendingCommands.Count, ACommandManager.Instance.QueuedCommands.Count));
            ACommandManager.Instance.DebugLogCommands(ACommandManager.Instance.PendingCommands);
            ACommandManager.Instance.DebugLogCommands(ACommandManager.Instance.QueuedCommands);
        }

        // The new turn starts as player 1 leaves turn start, so TurnCount rises once per round,
        // after player 1's turn start has run.
        if (CurrentPhase == GamePhase.cPhaseTurnStart)
        {
            if (CurrPlayer.PlayerNum == 1)
            {
                ProcessNewTurn();
            }
        }

        if (CurrentPhase == GamePhase.cPhaseEnd)
        {
            CurrentPhase = GamePhase.cPhaseTurnStart;
        }
        else
        {
            int next = (int)CurrentPhase;
            next++;

            // Phases advance by integer, so the values from turn start to end must be consecutive
            // in turn order. On reaching the end phase, the player switches first, so the end
            // phase runs with the next player as CurrPlayer. The end phase auto-advances, and the
            // next call wraps it to turn start.
            if (next == (int)GamePhase.cPhaseEnd)
            {
                // A human's turn ends in a cloud hotseat game: the game goes to the cloud once
                // the next human's turn is reached, and this machine sees none of it
                if (IsCloudHotseatGame() && CurrPlayer.PlayerType == APlayerType.PT_Human)
                {
                    // Marks that a save is due once the next human reaches the action phase;
                    // CheckHotseatSave at the bottom of this method carries it out.
                    HotseatSaveNeeded = true;
                }
                AdvanceToNextPlayer();
            }

            CurrentPhase = (GamePhase)next;
        }

        // SendPhaseUpdates runs before the autosave and hotseat checks, so any save triggered here
        // follows the new phase's entity updates.
        CurrentPhaseBeginTime = Time.fixedTime;
        NextPhaseTargetFrame = FrameCount + 2;
        SendPhaseUpdates();
        CheckAutosave();
        CheckHotseatSave();
    }

    /// <summary>
    /// A hotseat game whose players take their turns on their own machines, passing the save on
    /// through the cloud.
    /// </summary>
    public bool IsCloudHotseatGame()
    {
        // Each null check makes this false when no map controller or map parameters exist.
        return IsHotseatGame() && AMapController.Instance != null && AMapController.Instance.MapParams != null &&
            AMapController.Instance.MapParams.UseHotseatSave;
    }

    /// <summary>
    /// The next human's turn has begun after a cloud hotseat turn ended: the game is saved at this
    /// point and uploaded for that player; the dialog then takes this player back to the lobby.
    /// </summary>
    protected void CheckHotseatSave()
    {
        // Waits until a human who is still in the game stands in the action phase; AI turns and
        // the phases in between leave the flag set.
        if (!HotseatSaveNeeded || IsGameOver || CurrentPhase != GamePhase.cPhasePlayerAction ||
            CurrPlayer.PlayerType != APlayerType.PT_Human || CurrPlayer.GetIsEliminated())
        {
            return;
        }
        // The flag is cleared before uploading, so a failed upload shows the aborted message and
        // is not retried on a later phase.
        HotseatSaveNeeded = false;
        // The first cloud save names the game for its players
        if (string.IsNullOrEmpty(GameID))
        {
            // The GUID in N format is 32 hex digits without hyphens, so the id is its first eight
            // hex digits. It is made once and then reused.
            GameID = Guid.NewGuid().ToString("N").Substring(0, 8);
        }
        AUIManager.Instance.ShowHotseatSaveUI();
        if (!AHotseatLobbyManager.UploadHotseatGame(GameID))
        {
            ASaveGameHelper.UpdateHotseatSaveUI(AStringTable.Instance.GetString("UI-HotSeatSave-UploadAborted"), true, true);
        }
    }

    public void SendPhaseUpdates()
    {
        // Phase updaters are told first, in every phase; entities are updated only at tile upkeep,
        // map upkeep and turn start.
        foreach (IPhaseUpdater u in PhaseUpdates)
        {
            u.UpdatePhase(TurnCount, CurrentPhase);
        }

        bool enableOrdering = false;

        // Entity updates
        if (CurrentPhase == GamePhase.cPhaseTileUpkeep ||
            CurrentPhase == GamePhase.cPhaseMapUpkeep ||
            CurrentPhase == GamePhase.cPhaseTurnStart)
        {
            // Offline, the entity list is narrowed to the current player up front. Online it is
            // left unfiltered (-1), and the loop picks the entities itself.
            int filterPlayer = -1;
            // Don't apply the same player filter online
            if (!ANetworkManager.CheckIsOnline())
            {
                filterPlayer = Instance.GetCurrentPlayerNum();
            }

            // TempEntityListPhaseUpdates is a reusable buffer that GetAllEntities refills on each
            // call.
            GetAllEntities(TempEntityListPhaseUpdates, true, filterPlayer);

            // By update priority - Lower values first!
            if (enableOrdering)
            {
                TempEntityListPhaseUpdates.Sort(
                    delegate (AEntity a, AEntity b)
                    {
                        float aUP = a.UpdatePriority;
                        float bUP = b.UpdatePriority;
                        if (aUP < bUP)
                        {
                            return -1;
                        }
                        else if (aUP > bUP)
                        {
                            return 1;
                        }
                        return 0;
                    }
                );
            }

            foreach (AEntity db in TempEntityListPhaseUpdates)
            {
                if (ANetworkManager.CheckIsOnline())
                {
                    // Update the current player's entities and neutral ones
                    bool doUpdate = false;
                    // Online, updates go to the current player's entities and to entities whose
                    // owning player is neutral; an entity with no player is skipped.
                    if (db.PlayerNum == Instance.GetCurrentPlayerNum())
                    {
                        doUpdate = true;
                    }
                    else
                    {
                        // Also, Avatars are always "player -1" even though they are controlled as neutral player "0"
                        APlayer entPlayer = db.GetPlayer();
                        if (entPlayer != null && entPlayer.PlayerType == APlayerType.PT_Neutral)
                        {
                            doUpdate = true;
                        }
                    }
                    if (doUpdate)
                    {
                        bool updatedNets = true;
                        db.DoPhaseUpdate(CurrentPhase, updatedNets);
                    }
                }
                else
                {
                    // Only update entities owned by the current player
                    if (db.PlayerNum == Instance.GetCurrentPlayerNum())
                    {
                        // Offline, the ownership check repeats the filter already given to
                        // GetAllEntities.
                        bool updatedNets = true;
                        db.DoPhaseUpdate(CurrentPhase, updatedNets);
                    }

                }
            }
        }

        // The UI hears about the phase last, after every entity update.
        AUIManager.Instance.UpdatePhase(TurnCount, CurrentPhase);

    }

    public void ProcessNewTurn()
    {
        // Snapshots are taken before TurnCount rises, so each one captures the state at the close
        // of the previous turn. The collection is created on first use.
        if (ADevConfig.MakeDebugSnapshots)
        {
            if (DebugSnapshots == null)
            {
                DebugSnapshots = AGameSnapshotsUtil.CreateSnapshotCollection(this);
            }
            AGameSnapshotsUtil.TakeTurnSnapshot(DebugSnapshots, this);

            if (ADevConfig.OutputRunningGameSnapshot)
            {
                string path = Application.persistentDataPath + "/RunningGame";
                AApplicationState.Instance.SaveDebugSnapshots(path, false);
            }
        }

        // Per-turn temporary values are reset for every player before the count rises.
        foreach (APlayer p in Players)
        {
            p.ResetTurnTemps();
        }
        TurnCount++;

        // Turn 1 gets no next-turn entry in the result log; every later turn does.
        if (TurnCount != 1)
        {
            GameResultLog.AddEntry(ResultLogEntryType.RLE_NextTurn, -1, -1, TurnCount.ToString(), "", "");
        }

        // The full log line uses the string table's format with the new turn number.
        string logVal = AStringTable.Instance.GetString("UI-FullLog-TurnCountFormat");
        AddToFullLog(string.Format(logVal, TurnCount));

        // Various turn processing
        ACrisisManager.Instance.DoCrisisTurnProcessing();

        // Check for delayed cards
        CheckForDelayedCards(TurnCount);
    }

    public void AddLocation(ALocation newLoc)
    {
        // Appends without checking for duplicates.
        Locations.Add(newLoc);
    }
}
}
