/*
 * Unity components and helpers for a game shell: a per-frame input router for keys and pointer
 * hover, small behaviours that move, animate or expire objects, a lighting manager, a logger, math
 * utilities and serialisable terrain and mesh state. Most managers publish themselves through a
 * static Instance set in Awake or Start. Other classes reach each other only through those
 * statics, so a manager must be in the scene before its callers run. Logging fans out from
 * ALogger.DoLog: the log type chooses the outputs, and each entry then goes to Unity's console,
 * the in-game console, an on-screen panel or a rolling status file. Input runs only while the
 * application state reports focus, and registered key handlers get the first claim on each frame's
 * keys, before the Escape cascade.
 */
using System;
using System.Collections.Generic;
using Random = System.Random;
using System.IO;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Per-frame input router: it owns the list of open dialogs and the registered key handlers,
    /// and on each focused frame it handles keys first and then pointer hover.
    /// </summary>
    public class AInputHandlerSimple : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; the last instance to wake takes the static, with no duplicate check.
        /// </summary>
        public static AInputHandlerSimple Instance;

        public Camera GameCamera;
        /// <summary>
        /// Dialogs enter through DialogOpened and leave through DialogClosed; CloseAllDialogs reads
        /// this list.
        /// </summary>
        public List<ADialogBase> OpenDialogs = new List<ADialogBase>();

        /// <summary>
        /// GameObjects whose IKeyHandler component sees input before the built-in keys, in
        /// registration order; AddKeyHandler keeps the entries unique.
        /// </summary>
        private List<GameObject> KeyHandlers = new List<GameObject>();

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            // Nothing is processed when the application state is missing or reports the app
            // unfocused, so keys pressed in another window are ignored.
            if ((AApplicationState.Instance != null) && (AApplicationState.Instance.IsAppFocused))
            {
                ALogger.LogSpamStatus("UPDATE BEGIN AInputHandlerSimple");

                // Keys run before hover, so any dialog closed or menu opened by this frame's keys
                // is already in place when the tooltip is refreshed.
                DoKeys();
                DoMouseover();

                ALogger.LogSpamStatus("UPDATE END AInputHandlerSimple");
            }
        }

        /// <summary>
        /// A second add of the same object is ignored, so a handler runs at most once per frame and
        /// a single RemoveKeyHandler call fully unregisters it.
        /// </summary>
        public void AddKeyHandler(GameObject o)
        {
            if (!KeyHandlers.Contains(o))
            {
                KeyHandlers.Add(o);
            }
        }

        public void RemoveKeyHandler(GameObject o)
        {
            if (KeyHandlers.Contains(o))
            {
                KeyHandlers.Remove(o);
            }
        }

        protected void DoMouseover()
        {
            // A new RaycastHit has a zero point, so outside a game the tooltip gets a null target
            // and the world origin.
            RaycastHit hit = new RaycastHit();
            Vector3 mousePos = Input.mousePosition;

            // In a game, the ray from the pointer meets the map at the location under it
            // (with an army selected, an enemy next to it shows the odds of an attack instead)
            GameObject hitObj = null;
            string extraText = "";
            // The camera is needed for the screen-to-world projection and the map controller for
            // the location lookup; if either singleton is missing the hover target stays null.
            if (AInputHandler.Instance != null && AInputHandler.Instance.GameCamera != null && AMapController.Instance != null)
            {
                hit.point = AInputHandler.Instance.GetWorldPosFromScreen(mousePos);
                ALocation loc = AMapController.Instance.GetLocationFromWorldPos(hit.point);
                // A pointer off the map yields no location, and the hover object becomes null
                // instead of failing.
                hitObj = loc != null ? loc.gameObject : null;
                extraText = AInputHandler.Instance.GetAttackOddsText(loc);
            }

            // Runs on every focused frame even outside a game, so ATooltipController.Instance must
            // exist; the extra text is passed with the replacing purpose.
            ATooltipController.Instance.SetMouseoverText(hitObj,mousePos, hit.point, extraText, ATooltipController.TooltipExtraTextPurpose.TETP_Replaces);
        }

        public void DialogOpened(ADialogBase dialog)
        {
            // Opening an already listed dialog does not list it twice.
            if (!OpenDialogs.Contains(dialog))
            {
                OpenDialogs.Add(dialog);
            }
        }

        public void DialogClosed(ADialogBase dialog)
        {
            // Removing a dialog that is not listed is a no-op.
            OpenDialogs.Remove(dialog);
        }

        /// <summary>
        /// Returns how many dialogs reported a successful close. It iterates a snapshot, so a
        /// removal from OpenDialogs during a close, such as DialogClosed makes, cannot break the
        /// enumeration. Example: with three open dialogs, one of which refuses, the result is 2.
        /// </summary>
        public int CloseAllDialogs()
        {
            int retval = 0;

            // With no open dialogs the copy stays null; the next foreach then runs zero times and
            // the null check skips the close loop, so the result is 0.
            List<ADialogBase> copy = OpenDialogs.Count > 0 ? new List<ADialogBase>() : null;
            foreach (ADialogBase d in OpenDialogs)
            {
                copy.Add(d);
            }

            if (copy != null)
            {
                foreach (ADialogBase d in copy)
                {
                    if (d.CloseDialog())
                    {
                        retval++;
                    }
                }
            }

            return retval;
        }

        /// <summary>
        /// Stops at the first handler that consumes input, so later handlers miss that frame's
        /// keys. Every listed object is expected to carry an IKeyHandler component.
        /// </summary>
        private bool DoKeyHandlers()
        {
            foreach (GameObject o in KeyHandlers)
            {
                IKeyHandler handler = o.GetComponent<IKeyHandler>();
                if (handler.ProcessInput())
                {
                    return true;
                }
            }

            return false;
        }

        protected void DoKeys()
        {
            // A consumed key ends this frame's key processing, including the Escape and Alt+F4
            // checks below.
            if (DoKeyHandlers())
            {
                return;
            }

            // Read once, before any Escape handling, so the console panel decision uses the
            // panel's state at the start of the frame.
            bool cmdPanelUp = AConsoleCommandPanel.IsUp();

            // Escape goes to one target at a time in priority order: console panel, main menu,
            // message dialog, options dialog, then the in-game UI, with closing every registered
            // dialog as the fallback. Each branch that handles the key returns.
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (cmdPanelUp)
                {
                    AConsoleCommandPanel.Instance.Close();
                    return;
                }
                if ((AMainMenuPanel.Instance != null) && (AMainMenuPanel.Instance.HandleEscapePressed()))
                {
                    return;
                }
                if ((AMessageDialog.Instance != null) && (AMessageDialog.Instance.IsDialogOpen()))
                {
                    // A message dialog that forbids closing swallows Escape completely, so nothing
                    // behind it is closed either.
                    if (!AMessageDialog.Instance.AllowClose())
                    {
                        return;
                    }

                    // try to close the dialog
                    if (AMessageDialog.Instance.CloseDialog())
                    {
                        return;
                    }
                }
                // Reached when no message dialog is open or when its close attempt failed.
                if ((AOptionsDialog.Instance != null))
                {
                    // The options dialog first gets the chance to use Escape itself; if it
                    // declines while open, Escape either closes it or reports the refused close,
                    // so an open options dialog always consumes the key.
                    if (AOptionsDialog.Instance.HandleEscapePressed())
                    {
                        return;
                    }
                    else if (AOptionsDialog.Instance.IsDialogOpen())
                    {
                        if (AOptionsDialog.Instance.AllowClose())
                        {
                            AOptionsDialog.Instance.CloseDialog();
                            return;
                        }
                        else
                        {
                            AOptionsDialog.Instance.OnCloseDialogPrevented();
                            return;
                        }
                    }
                }

                // now try to close the regular dialogs; in a game they are the UI's, and with none
                // open the game menu comes up
                if (AUIManager.Instance != null)
                {
                    // With a UI manager present, Escape never reaches CloseAllDialogs: the manager
                    // either handles the key or the game menu is shown, and the method returns in
                    // both cases.
                    if (!AUIManager.Instance.HandleEscapePressed())
                    {
                        AUIManager.Instance.ShowGameMenu();
                    }
                    return;
                }
                // Fallback when there is no UI manager: every registered dialog is asked to close,
                // the count is ignored, and execution continues to the F4 check.
                CloseAllDialogs();

            }

            // Both the press and the release of F4 are checked, so Alt held at either moment
            // quits.
            if ((Input.GetKeyDown(KeyCode.F4)) || (Input.GetKeyUp(KeyCode.F4)))
            {
                if (AInputHandler.IsAltActive())
                {
                    AApplicationState.Quit();
                }
            }
        }

    }

    /// <summary>
    /// Moves its GameObject over InterpLength seconds from where it stands at StartInterpolation
    /// toward a fixed point or a followed object, optionally on a sine arc and optionally turned
    /// toward the game camera, then removes itself. Nothing moves until StartInterpolation sets
    /// StartTime, so callers fill in the fields first and then call it.
    /// </summary>
    public class AInterpolateTo : MonoBehaviour
    {
        public Vector3 TargetPos;
        /// <summary>
        /// Added to the target object's flyoff position on every frame; ignored while TargetObj is
        /// null.
        /// </summary>
        public Vector3 TargetObjOffset;
        /// <summary>
        /// When set, the destination is read again on every frame, so the object follows a moving
        /// target; when null, TargetPos is used.
        /// </summary>
        public GameObject TargetObj;
        /// <summary>
        /// Duration in seconds on the fixed-time clock; the elapsed fraction divides by it, so a
        /// positive value is expected.
        /// </summary>
        public float InterpLength;
        /// <summary>
        /// Extra height above the straight path at the halfway point; zero or a negative value
        /// gives a straight path.
        /// </summary>
        public float ArcHeight;
        /// <summary>
        /// On completion, destroy the whole GameObject as well as this component.
        /// </summary>
        public bool KillObject;

        public bool FaceCamera;
        /// <summary>
        /// Extra yaw in degrees, added after turning toward the camera.
        /// </summary>
        public float FaceRotYAng;

        public OnCompleteDelegate OnComplete;
        public OnInterpolationUpdateDelegate OnInterpolationUpdate;

        /// <summary>
        /// Zero means not started; Update does nothing until StartInterpolation sets it from
        /// Time.fixedTime.
        /// </summary>
        protected float StartTime;
        protected Vector3 StartPos;

        private void Start()
        {
        }

        private void Update()
        {
            ALogger.LogSpamStatus("UPDATE BEGIN AInterpolateTo");

            if (StartTime > 0)
            {
                DoFaceCamera();

                bool completed;
                DoInterp(out completed);
                // On the completing frame the object is already at the final position when
                // OnComplete runs, and OnInterpolationUpdate is not called for that frame.
                if (completed)
                {
                    CompleteInterp();
                }
                else
                {
                    if (OnInterpolationUpdate != null)
                    {
                        OnInterpolationUpdate();
                    }
                }
            }

            ALogger.LogSpamStatus("UPDATE END AInterpolateTo");
        }

        /// <summary>
        /// Public so callers can end the move early, leaving the object wherever the last DoInterp
        /// put it. OnComplete runs first; Unity defers Destroy to the end of the frame, so the
        /// component can still be used inside the callback.
        /// </summary>
        public void CompleteInterp()
        {
            if (OnComplete != null)
            {
                OnComplete();
            }
            UnityEngine.Object.Destroy(this);
            if (KillObject)
            {
                UnityEngine.Object.Destroy(gameObject);
            }
        }

        protected void DoInterp(out bool completed)
        {
            Vector3 targetPos;

            completed = false;

            // compute the percentage of the interp time elapsed
            var tMod = (Time.fixedTime - StartTime) / InterpLength;
            // Example: started at 2.0 s with InterpLength 0.5, at fixedTime 2.25 the fraction is
            // 0.5; at 2.5 or later it clamps to 1 and completion is flagged.
            if (tMod >= 1.0f)
            {
                completed = true;
                tMod = 1.0f;
            }

            if (TargetObj != null)
            {
                // AGame.Instance must exist while a target object is set.
                targetPos = AGame.Instance.GetFlyoffPosition(TargetObj) + TargetObjOffset;
            }
            else
            {
                targetPos = TargetPos;
            }

            // interpolate between the start position and the target position
            Vector3 newPos = Vector3.Lerp(StartPos, targetPos, tMod);
            if (ArcHeight > 0)
            {
                // The sine of the fraction times pi is 0 at both ends and 1 at the middle, so the
                // arc adds nothing at the start and end and the full ArcHeight halfway.
                float sineMod = Mathf.Sin(tMod * Mathf.PI);
                float standardInterp = (targetPos.y - StartPos.y)*tMod;

                // The height is rebuilt as the straight rise plus the arc, replacing Lerp's y.
                // Example: start y 0, target y 2, ArcHeight 3 and fraction 0.5 give 0 + 1 + 3 = 4.
                newPos.y = StartPos.y + standardInterp + (sineMod * ArcHeight);

            }
            transform.position = newPos;
        }

        /// <summary>
        /// LookAt points the forward axis at the camera; the roll is then zeroed, 90 degrees are
        /// added to the pitch and FaceRotYAng to the yaw. It needs AInputHandler.Instance and its
        /// GameCamera whenever FaceCamera is set.
        /// </summary>
        protected void DoFaceCamera()
        {
            if (this.FaceCamera)
            {
                transform.LookAt(AInputHandler.Instance.GameCamera.transform);

                Vector3 newRotation = transform.rotation.eulerAngles;
                newRotation.z = 0;
                newRotation.x += 90;
                newRotation.y += FaceRotYAng;

                transform.rotation = Quaternion.Euler(newRotation);
            }
        }

        /// <summary>
        /// Records the current position and fixed time as the start, so calling it again restarts
        /// the move from wherever the object is now. Camera facing is applied at once so the object
        /// starts with the right orientation.
        /// </summary>
        public void StartInterpolation()
        {
            StartTime = Time.fixedTime;
            StartPos = transform.position;

            DoFaceCamera();
        }

    }

    /// <summary>
    /// Destroys its GameObject once Lifespan seconds of fixed time have passed since Init, which
    /// Start calls; calling Init again restarts the countdown.
    /// </summary>
    public class ALifespan : MonoBehaviour
    {
        public float Lifespan = 0.1f;
        protected float SpawnTime;

        // Start is called before the first frame update
        void Start()
        {
            Init();
        }

        public void Init()
        {
            SpawnTime = Time.fixedTime;
        }

        // Update is called once per frame
        void Update()
        {
            ALogger.LogSpamStatus("UPDATE BEGIN ALifespan");

            // The test is strictly greater: with the default 0.1 s and a spawn at 5.0, the object
            // survives a frame at exactly 5.1 and goes on a later one.
            if (Time.fixedTime > (SpawnTime + Lifespan))
            {
                UnityEngine.Object.Destroy(gameObject);
            }

            ALogger.LogSpamStatus("UPDATE END ALifespan");
        }

    }

   /// <summary>
   /// Pushes a lighting profile onto the directional light, skybox, both cloud materials, the UI
   /// fog image and every listed water material. A default profile, applied at Start and on
   /// destroy, is kept apart from a current override that can be restored later.
   /// </summary>
   public class ALightingManager : MonoBehaviour
    {
        public static ALightingManager Instance;
        public Light DirectionalLight;
        public Material CloudMaterial;
        public Material BattlefieldCloudMaterial;
        public List<Material> WaterMaterials;
        public GameObject UIFogObject;
        /// <summary>
        /// Cached from UIFogObject by SetUIFogImage; it stays null when no fog object is assigned,
        /// and that null is passed on to profiles.
        /// </summary>
        private UnityEngine.UI.Image UIFogImage;

        public ALightingProfile DefaultLightingProfile;
        /// <summary>
        /// The last profile applied that was neither the default nor temporary;
        /// ResetLightingProfile either reapplies it or clears it.
        /// </summary>
        public ALightingProfile CurrentLightingProfile;
        /// <summary>
        /// Profile names are appended directly to this Resources prefix, so the trailing slash is
        /// required.
        /// </summary>
        private const string cLightingProfilesPath = "Entities/Environment/LightingProfiles/";

        // Start is called before the first frame update
        protected void Start()
        {
            // A second manager only logs a warning and then takes over the static.
            if (Instance != null)
            {
                ALogger.LogWarning("*** Only one instance of ALightingManager is allowed!");
            }
            Instance = this;

            SetUIFogImage();

            // The fog image is cached first because the reset passes it to the profile.
            ResetLightingProfile();
        }

        protected void OnDestroy()
        {
            // Leaving the scene restores the default profile and, with no argument, forgets the
            // current override.
            ResetLightingProfile();
        }

        public void SetUIFogImage()
        {
            if (UIFogObject == null)
            {
                return;
            }

            UIFogImage = UIFogObject.GetComponent<UnityEngine.UI.Image>();
        }

        /// <summary>
        /// The default itself and temporary profiles are applied without being recorded, so a later
        /// ResetLightingProfile(true) returns to the last permanent override. The profile must not
        /// be null.
        /// </summary>
        public void SetLightingProfile(ALightingProfile lightingProfile, bool isTempProfile = false)
        {
            if ((lightingProfile != DefaultLightingProfile) && (isTempProfile == false))
            {
                CurrentLightingProfile = lightingProfile;
            }

            lightingProfile.SetLightingData(DirectionalLight);
            lightingProfile.SetSkyboxData();
            lightingProfile.SetCloudData(CloudMaterial);
            lightingProfile.SetBattlefieldCloudData(BattlefieldCloudMaterial);
            lightingProfile.SetUIData(UIFogImage);
            // Every water material receives the same profile data.
            foreach (Material mat in WaterMaterials)
            {
                lightingProfile.SetWaterData(mat);
            }
        }

        /// <summary>
        /// Always applies the default first. With setToCurrentProfile true and an override
        /// recorded, that override is applied on top and kept; otherwise the override is cleared.
        /// </summary>
        public void ResetLightingProfile(bool setToCurrentProfile=false)
        {
            SetLightingProfile(DefaultLightingProfile);
            if ((setToCurrentProfile) && (CurrentLightingProfile != null))
            {
                SetLightingProfile(CurrentLightingProfile);
            }
            else
            {
                CurrentLightingProfile = null;
            }
        }

        /// <summary>
        /// Loads a prefab from Resources under the profile path, takes its ALightingProfile
        /// component and applies it as a permanent override. Returns false with a warning when the
        /// prefab or the component is missing, and the lighting is then left untouched.
        /// </summary>
        public bool LoadLightingProfile(string lightingProfileName)
        {
            string resourceString;
            resourceString = cLightingProfilesPath + lightingProfileName;
            var profilePrefab = Resources.Load(resourceString, typeof(GameObject)) as GameObject;
            if (profilePrefab == null)
            {
                ALogger.LogWarningFormat("Unable to load lighting profile {0} at {1}", lightingProfileName, cLightingProfilesPath);
                return false;
            }
            var lightingProfile = profilePrefab.GetComponent<ALightingProfile>();
            if (lightingProfile == null)
            {
                ALogger.LogWarningFormat("No lighting profile found on object at {0}{1}", cLightingProfilesPath, lightingProfileName);
                return false;
            }
            // Goes through the static Instance rather than this; the two are the same object when
            // only one manager exists.
            Instance.SetLightingProfile(lightingProfile);

            return true;
        }
    }

    /// <summary>
    /// One log record: the type chooses the outputs, the severity chooses the Unity log level, and
    /// DisplayText receives the turn-stamped text once DoEntryActions formats it.
    /// </summary>
    public class ALoggerEntry
    {
        public LogType EntryType;
        public LogSeverity Severity;
        public string RawText;
        public string DisplayText;
        /// <summary>
        /// The game's turn count when the entry was logged, or -1 when no game exists.
        /// </summary>
        public int TurnTimestamp;

    }

    /// <summary>
    /// Persistent singleton that routes log messages. The static helpers forward to Instance; DoLog
    /// builds an entry, GetActionsByLogType chooses the outputs and DoEntryActions performs them.
    /// Status lines go to a fixed-size ring buffer, and the whole buffer is rewritten to a
    /// per-session file on every status write.
    /// </summary>
    public class ALogger : MonoBehaviour
    {
        public static ALogger Instance;

        private List<ALoggerEntry> Entries = new List<ALoggerEntry>();
        /// <summary>
        /// Capacity of the status ring; the status file holds at most this many of the most recent
        /// lines.
        /// </summary>
        private static int cStatusTextLength = 22;
        private string[] StatusText = new string[cStatusTextLength];
        /// <summary>
        /// Slot for the next status line; once the buffer has wrapped, it is also the oldest entry.
        /// </summary>
        private int NextStatusIndex;
        /// <summary>
        /// Assigned on the first status write; it names the status file.
        /// </summary>
        private string SessionID;
        private DateTime SessionStartTime;
        private bool SessionIDAssigned;

        /// <summary>
        /// Both switches start off, so status logging does nothing until they are turned on, and
        /// spam also needs the status file switch.
        /// </summary>
        private bool StatusFileEnabled = false;
        private bool StatusFileSpamEnabled = false;

        public void Awake()
        {
            // A later duplicate destroys its own GameObject, keeping the first logger, which
            // survives scene loads.
            if (Instance != null)
            {
                GameObject.Destroy(this.gameObject);
                return;
            }

            Instance = this;
            DontDestroyOnLoad(this);

        }

        /// <summary>
        /// Ordinary types go to the Unity log, the in-game console and the screen panel, but not
        /// the status file. Suppressed messages skip only the screen, and status messages go only
        /// to the status file, and only when it is enabled.
        /// </summary>
        public void GetActionsByLogType(LogType messageLogType, out bool unityDebug, out bool writeToConsole, out bool echoToScreen, out bool writeToStatusFile)
        {
            unityDebug = true;
            writeToConsole = true;
            echoToScreen = true;
            writeToStatusFile = false;

            if (messageLogType == LogType.LT_SUPPRESSED)
            {
                unityDebug = true;
                writeToConsole = true;
                echoToScreen = false;
                return;
            }
            else if (messageLogType == LogType.LT_StatusLog)
            {
                unityDebug = false;
                writeToConsole = false;
                echoToScreen = false;
                if (StatusFileEnabled)
                {
                    writeToStatusFile = true;
                }
                return;
            }
        }

        public void DoEntryActions(ALoggerEntry logEntry, bool unityDebug, bool writeToConsole, bool echoToScreen, bool writeToStatusFile)
        {
            // Example: turn 12 and the text "Saved" give "[12] Saved"; with no game running the
            // stamp reads [-1].
            string formattedText = string.Format("[{0}] {1}", logEntry.TurnTimestamp, logEntry.RawText);
            logEntry.DisplayText = formattedText;

            if (unityDebug)
            {
                if (logEntry.Severity == LogSeverity.LS_Warning)
                {
                    Debug.LogWarning(formattedText);
                }
                else if (logEntry.Severity == LogSeverity.LS_Exception)
                {
                    Debug.LogError(formattedText);
                }
                else
                {
                    Debug.Log(formattedText);
                }
            }
            if ((writeToConsole) && (AConsole.Instance != null))
            {
                AConsole.Instance.AddToLog(formattedText, false);
            }
            // On-screen echo needs the developer window option, a UI manager with an active canvas
            // and an active panel object; otherwise the entry is skipped, not queued.
            if ((echoToScreen) && (ADevConfig.EnableLoggerWindow) && (AUIManager.Instance != null) && (AUIManager.Instance.UICanvas.activeSelf))
            {
                ALoggerOutputPanel panel = AUIManager.Instance.LoggerOutputPanel.GetComponent<ALoggerOutputPanel>();
                if (panel.gameObject.activeSelf)
                {
                    panel.AddLoggerEntry(logEntry);
                }
            }
            if (writeToStatusFile)
            {
                // The line is stored in its ring slot, prefixed with elapsed milliseconds, and
                // then the whole file is rewritten.
                int nextIndex = GetAndIncrementStatusIndex();
                TimeSpan deltaT = DateTime.Now - SessionStartTime;
                string spamText = deltaT.TotalMilliseconds.ToString() + " " + formattedText;
                StatusText[nextIndex] = spamText;
                WriteStatus();
            }
        }

        public void DoLog(LogType messageLogType, LogSeverity sev, string s)
        {
            ALoggerEntry newEntry = new ALoggerEntry();

            newEntry.EntryType = messageLogType;
            newEntry.Severity = sev;
            newEntry.RawText = s;
            newEntry.DisplayText = s;

            if (AGame.Instance == null)
            {
                newEntry.TurnTimestamp = -1;
            }
            else
            {
                newEntry.TurnTimestamp = AGame.Instance.TurnCount;
            }

            bool unityDebug, writeToConsole, echoToScreen, writeToStatusFile;
            GetActionsByLogType(newEntry.EntryType, out unityDebug, out writeToConsole, out echoToScreen, out writeToStatusFile);

            DoEntryActions(newEntry, unityDebug, writeToConsole, echoToScreen, writeToStatusFile);
        }

        public void DoLogFormat(LogType messageLogType, LogSeverity sev, string formatText, params object[] args)
        {
            // Formatting happens before routing, so a bad format string throws here, before
            // anything is written.
            string tempString = string.Format(formatText, args);
            DoLog(messageLogType, sev, tempString);
        }


        /// <summary>
        /// AUIManager.Instance must be non-null here; the panel is refreshed only when its
        /// reference is set.
        /// </summary>
        public void ClearLog()
        {
            Entries.Clear();
            if (AUIManager.Instance.LoggerOutputPanel != null)
            {
                ALoggerOutputPanel panel = AUIManager.Instance.LoggerOutputPanel.GetComponent<ALoggerOutputPanel>();
                panel.ForceRefresh(true);
            }
        }

        /// <summary>
        /// Clears the log and then puts one entry straight onto the panel, bypassing DoLog, so it
        /// has no turn stamp and reaches no other output.
        /// </summary>
        public void DebugOverride(string debugText)
        {
            ClearLog();

            ALoggerOutputPanel panel = AUIManager.Instance.LoggerOutputPanel.GetComponent<ALoggerOutputPanel>();
            ALoggerEntry newEntry = new ALoggerEntry();
            newEntry.Severity = LogSeverity.LS_Default;
            newEntry.DisplayText = debugText;
            panel.AddLoggerEntry(newEntry);
        }

        /// <summary>
        /// Example with the 22-slot buffer: 21 is returned and the next index wraps to 0.
        /// </summary>
        private int GetAndIncrementStatusIndex()
        {
            int retval = NextStatusIndex;

            NextStatusIndex++;
            if (NextStatusIndex >= cStatusTextLength)
            {
                NextStatusIndex = 0;
            }
            return retval;
        }

        /// <summary>
        /// Only the first call creates a GUID and a start time, so every status write in a session
        /// goes to the same file.
        /// </summary>
        private void SafeAssignSessionID()
        {
            if (SessionIDAssigned)
            {
                return;
            }
            Guid g = Guid.NewGuid();
            SessionID = g.ToString();
            SessionIDAssigned = true;
            SessionStartTime = DateTime.Now;
        }

        private void WriteStatus()
        {
            SafeAssignSessionID();

            // The file under Unity's persistent data path is overwritten on each call, since a
            // StreamWriter opened on a path does not append.
            StreamWriter writer = new StreamWriter(string.Format("{0}/Status-{1}.log", Application.persistentDataPath, SessionID));
            for (int i = 0; i < cStatusTextLength; i++)

            {
                // Starting at NextStatusIndex walks the ring from oldest to newest, and empty
                // slots from before the first wrap are skipped. Example: after 25 writes
                // NextStatusIndex is 3, so slots 3 to 21 and then 0 to 2 are written.
                int index = (i + NextStatusIndex) % cStatusTextLength;
                string entry = StatusText[index];

                if (!string.IsNullOrEmpty(entry))
                {
                    writer.WriteLine(entry);
                }
            }
            writer.Close();
        }

        /// <summary>
        /// These static helpers need Instance to exist; only LogStatus, LogSpamStatus and both
        /// LogException overloads return early when it is null.
        /// </summary>
        public static void Log(string s)
        {
            Instance.DoLog(LogType.LT_Default, LogSeverity.LS_Default, s);
        }

        public static void LogFormat(string s, params System.Object[] args)
        {
            Instance.DoLogFormat(LogType.LT_Default, LogSeverity.LS_Default, s, args);
        }

        public static void Log(LogType messageLogType, string s)
        {
            Instance.DoLog(messageLogType, LogSeverity.LS_Default, s);
        }

        /// <summary>
        /// Passes the text through unformatted, exactly like Log with the same arguments.
        /// </summary>
        public static void LogFormat(LogType messageLogType, string s)
        {
            Instance.DoLog(messageLogType, LogSeverity.LS_Default, s);
        }

        public static void LogWarning(string s)
        {
            Instance.DoLog(LogType.LT_Default, LogSeverity.LS_Warning, s);
        }

        public static void LogWarningFormat(string s, params System.Object[] args)
        {
            Instance.DoLogFormat(LogType.LT_Default, LogSeverity.LS_Warning, s, args);
        }

        public static void LogWarning(LogType messageLogType, string s)
        {
            Instance.DoLog(messageLogType, LogSeverity.LS_Warning, s);
        }

        public static void LogWarningFormat(LogType messageLogType, string s)
        {
            Instance.DoLog(messageLogType, LogSeverity.LS_Warning, s);
        }

        public static void LogStatus(string s)
        {
            if (Instance == null)
            {
                return;
            }
            if (!Instance.StatusFileEnabled)
            {
                return;
            }

            Instance.DoLog(LogType.LT_StatusLog, LogSeverity.LS_Status, s);
        }

        /// <summary>
        /// The Update tracing in this file calls this on every frame; both the spam and the status
        /// file switches must be on.
        /// </summary>
        public static void LogSpamStatus(string s)
        {
            if (Instance == null)
            {
                return;
            }
            if (Instance.StatusFileSpamEnabled == false)
            {
                return;
            }
            if (Instance.StatusFileEnabled == false)
            {
                return;
            }

            Instance.DoLog(LogType.LT_StatusLog, LogSeverity.LS_Status, s);
        }

        /// <summary>
        /// Logs only while the status file is enabled, and then with the default type, so the
        /// message goes to the normal outputs rather than the status file.
        /// </summary>
        public static void LogException(string s)
        {
            if (Instance == null)
            {
                return;
            }

            if (!Instance.StatusFileEnabled)
            {
                return;
            }

            Instance.DoLog(LogType.LT_Default, LogSeverity.LS_Exception, s);
        }

        /// <summary>
        /// The exception text is always logged as a warning to the normal outputs; with the status
        /// file enabled it is logged a second time at exception severity, which Unity's console
        /// shows as an error.
        /// </summary>
        public static void LogException(Exception e)
        {
            if (e == null)
            {
                return;
            }
            if (Instance == null)
            {
                return;
            }

            System.Text.StringBuilder b = new System.Text.StringBuilder();

            b.AppendLine("!!!! EXCEPTION !!!!");
            b.Append(e);

            ALogger.LogWarning(b.ToString());

            if (!Instance.StatusFileEnabled)
            {
                return;
            }

            Instance.DoLog(LogType.LT_Default, LogSeverity.LS_Exception, b.ToString());
        }

        public static void LogExceptionFormat(string s, params System.Object[] args)
        {
            Instance.DoLogFormat(LogType.LT_Default, LogSeverity.LS_Exception, s, args);
        }
    }

    /// <summary>
    /// Serialisable placement and prefab path of one loose mesh, with the transform stored as float
    /// arrays, the form AMath's Vector3 and Quaternion conversion helpers produce.
    /// </summary>
    [System.Serializable]
    public class ALooseMeshState
    {
        public float[] Position;
        public float[] Rotation;
        public float[] Scale;
        public string PrefabPath;

    }

    public class ALooseMeshManager : MonoBehaviour
    {
        public static ALooseMeshManager Instance;

        public GameObject TestObj;

        public void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Empties the list the caller owns and passes in; no states are added to it.
        /// </summary>
        public void Capture(List<ALooseMeshState> retval)
        {
            retval.Clear();
        }

        public void SpawnFromState(List<ALooseMeshState> meshState)
        {


        }

        public static List<string> GetPrefabPathFromObjectName(string objName)
        {
            List<string> retval = new List<string>();


            return retval;
        }

        public void Test()
        {

        }
    }

    /// <summary>
    /// Scrolls the main texture offset of its renderer's material along AnimVec. The class has no
    /// Update of its own, so something else must call UpdateMaterial.
    /// </summary>
    public class AMaterialAnimator : UnityEngine.MonoBehaviour
    {
        public float Period = 1.0f;
        public float AnimSpeed;
        public Vector2 AnimVec;

        /// <summary>
        /// Fetched on the first UpdateMaterial call and reused afterwards.
        /// </summary>
        private MeshRenderer Mesh;

        public void UpdateMaterial()
        {
            float curTime = Time.fixedTime;

            if (Mesh == null)
            {
                MeshRenderer meshRend = this.GetComponent<MeshRenderer>();
                Mesh = meshRend;
            }

            Vector2 animVec = new Vector2();
            // Scaled time wraps into the range from 0 to Period, so the offset ramps up toward
            // AnimVec times Period and then jumps back. Example: time 7, speed 0.5 and period 1
            // give 3.5 mod 1 = 0.5, half of AnimVec.
            float animTime = (curTime * AnimSpeed) % Period;

            animVec.x = AnimVec.x * animTime;
            animVec.y = AnimVec.y * animTime;

            // Reading .material gives this renderer its own material instance, so the scroll does
            // not affect other renderers that share the asset.
            Mesh.material.SetTextureOffset("_MainTex", animVec);
        }

    }

    /// <summary>
    /// Static math helpers. Only cSqrt3 depends on the component: it is set in Awake and reads 0
    /// until an AMath has woken.
    /// </summary>
    public class AMath : MonoBehaviour
    {
        public static AMath Instance;

        public static float cSqrt3;

        public void Awake()
        {
            Instance = this;
            cSqrt3 = Mathf.Sqrt(3.0f);
        }

        // method to get interpolation, known as CatmullRom Spline
        public static Vector3 CatmullRom(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4, float t)
        {
            // Uniform form: t = 0 gives p2 and t = 1 gives p3, while p1 and p4 only shape the
            // tangents.
            return 0.5f * (2f * p2 + (-p1 + p3) * t + (2f * p1 - 5f * p2 + 4f * p3 - p4) * Mathf.Pow(t, 2) + (-p1 + 3f * p2 - 3f * p3 + p4) * Mathf.Pow(t, 3));
        }

        /// <summary>
        /// The result runs from the first source point to the last, with the given number of
        /// interpolated points between each neighbouring pair; ptStart and ptEnd serve only as
        /// outer control points. Example: three source points and segments 2 give 3 + 2 × 2 = 7
        /// points. With one source point the result is that point alone; with none it is just
        /// ptStart.
        /// </summary>
        public static List<Vector3> Splinify(Vector3 ptStart, List<Vector3> sourcePoints, Vector3 ptEnd, int segments)
        {
            List<Vector3> newPoints = new List<Vector3>();
            List<Vector3> retval = new List<Vector3>();

            newPoints.Add(ptStart);
            newPoints.AddRange(sourcePoints);
            newPoints.Add(ptEnd);

            for (int pSeg = 1; pSeg < newPoints.Count - 2; pSeg++)
            {
                retval.Add(newPoints[pSeg]);

                int ptsSeg;
                // The spacing leaves out both ends, so segments 2 gives t = 1/3 and 2/3; each
                // pair's end point comes from the next pass or from the final add.
                float segSpace = 1f / (segments + 1);

                for (ptsSeg = 0; ptsSeg < segments; ptsSeg++)
                {
                    float t = segSpace * (ptsSeg + 1);
                    Vector3 newPoint = CatmullRom(newPoints[pSeg - 1], newPoints[pSeg], newPoints[pSeg + 1], newPoints[pSeg + 2], t);
                    retval.Add(newPoint);
                }
            }

            retval.Add(newPoints[newPoints.Count - 2]);

            return retval;
        }

        public static float GetRandomRange(Random sysRand, float minVal, float maxVal)
        {
            double sysValue = sysRand.NextDouble();
            float range = maxVal - minVal;
            // NextDouble lies in [0, 1), so the value runs from minVal toward maxVal. Example:
            // 0.25 with bounds 2 and 6 gives 3; swapped bounds map downward from minVal.
            float finalVal = minVal + ((float)sysValue) * range;

            return finalVal;
        }

        public static int GetRandomRangeInt(Random sysRand, int minValInclusive, int maxValExclusive)
        {
            // Max is exclusive, per System.Random; equal bounds return minVal, and a max below the
            // min throws.
            return sysRand.Next(minValInclusive, maxValExclusive);
        }

        public static float[] Vector3ToFloatArray(Vector3 v)
        {
            return new float[3] { v.x, v.y, v.z };
        }

        public static Vector3 FloatArrayToVector3(float[] farray)
        {
            // Needs at least three elements; any extra ones are ignored.
            return new Vector3(farray[0], farray[1], farray[2]);
        }

        public static float[] QuaternionToFloatArray(Quaternion q)
        {
            return new float[4] { q.x, q.y, q.z, q.w };
        }

        public static Quaternion FloatArrayToQuaternion(float[] farray)
        {
            // Reads x, y, z, w in the order QuaternionToFloatArray writes them, so at least four
            // elements are needed.
            return new Quaternion(farray[0], farray[1], farray[2], farray[3]);
        }

        /// <summary>
        /// Operator names match case-sensitively; an unknown name logs a warning and returns false,
        /// which callers cannot tell from a false comparison.
        /// </summary>
        public static bool CompareIntFromString(string comparison, int lhs, int rhs)
        {
            if (comparison == "LT")
            {
                return (lhs < rhs);
            }
            else if (comparison == "LTE")
            {
                return (lhs <= rhs);
            }
            else if (comparison == "GT")
            {
                return (lhs > rhs);
            }
            else if (comparison == "GTE")
            {
                return (lhs >= rhs);
            }
            else if (comparison == "EQ")
            {
                return (lhs == rhs);
            }
            else if (comparison == "NEQ")
            {
                return (lhs != rhs);
            }

            ALogger.LogWarningFormat("Invalid compare operator {0}", comparison);
            return false;
        }

        public static float RangeMap(float inStart, float inEnd, float outStart, float outEnd, float t)
        {
            float inRange = inEnd - inStart;
            float outRange = outEnd - outStart;

            // A linear map of t from the input range to the output range, without clamping.
            // Example: 5 in 0 to 10 mapped onto 100 to 200 gives 150, and 15 gives 250.
            return outStart + (outRange * ((t - inStart) / inRange));
        }
    
        /// <summary>
        /// The absolute difference is tested inclusively against the tolerance. Infinities need
        /// their own tests because their difference is NaN or infinite; any two infinite values
        /// compare equal here whatever their signs, and NaN never does.
        /// </summary>
        public static bool IsApproximatelyEqual(float lhs, float rhs, float precision = 0.001f)
        {
            if (Mathf.Abs(lhs - rhs) <= precision)
            {
                return true;
            }

            if ((float.IsNegativeInfinity(lhs) && float.IsNegativeInfinity(rhs)))
            {
                return true;
            }

            if ((float.IsInfinity(lhs) && (float.IsInfinity(rhs))))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each axis must pass on its own, so this is a box test rather than a distance test.
        /// </summary>
        public static bool IsApproximatelyEqual(Vector3 lhs, Vector3 rhs, float precision = 0.001f)
        {
            bool retvalX = IsApproximatelyEqual(lhs.x, rhs.x, precision);
            bool retvalY = IsApproximatelyEqual(lhs.y, rhs.y, precision);
            bool retvalZ = IsApproximatelyEqual(lhs.z, rhs.z, precision);

            if (retvalX && retvalY && retvalZ)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Rejects any NaN or infinite component; finite values of any size pass.
        /// </summary>
        public static bool IsVectorValidPosition(Vector3 value)
        {
            if (float.IsNaN(value.x) || (float.IsInfinity(value.x)))
            {
                return false;
            }

            if (float.IsNaN(value.y) || (float.IsInfinity(value.y)))
            {
                return false;
            }

            if (float.IsNaN(value.z) || (float.IsInfinity(value.z)))
            {
                return false;
            }

            return true;
        }

        public static Vector3 GetRotated90XZ(Vector3 toRotate)
        {
            // A quarter turn in the XZ plane with y kept: (1,0,0) becomes (0,0,-1) and (0,0,1)
            // becomes (1,0,0).
            return new Vector3(toRotate.z, toRotate.y, -toRotate.x);
        }

        public static Vector3 GetRotatedNegative90XZ(Vector3 toRotate)
        {
            // The inverse of GetRotated90XZ: (1,0,0) becomes (0,0,1).
            return new Vector3(-toRotate.z, toRotate.y, toRotate.x);
        }
    }

    /// <summary>
    /// Two lists kept in step by position; the constructor starts both empty rather than null, so a
    /// new state can be appended to straight away.
    /// </summary>
    [System.Serializable]
    public class ATerrainAlphaMapState
    {
        public List<int> ChunkAlphaMapIndex;
        public List<float> ChunkAlphaMapValue;

        public ATerrainAlphaMapState()
        {
            ChunkAlphaMapIndex = new List<int>();
            ChunkAlphaMapValue = new List<float>();
        }
    }

    [System.Serializable]
    public class ATerrainState
    {
        /// <summary>
        /// One height grid per chunk, in the form AMeshTerrain's capture returns and its apply
        /// takes back.
        /// </summary>
        public List<float[,]> ChunkHeights;
        public List<ATerrainAlphaMapState> ChunkAlphaMapData;

        /// <summary>
        /// Snapshots heights and then alpha maps from the terrain singleton, timing each phase.
        /// Example: 40 ms and 15 ms are logged as 55 total, 40 for heights and 15 for alphas.
        /// </summary>
        public void Capture()
        {
            DateTime heightStartTime = System.DateTime.Now;
            ChunkHeights = AMeshTerrain.Instance.CaptureHeights();
            DateTime mapStartTime = System.DateTime.Now;
            ChunkAlphaMapData = AMeshTerrain.Instance.CaptureAlphaMaps();
            DateTime endTime = System.DateTime.Now;

            TimeSpan spHeight = mapStartTime.Subtract(heightStartTime);
            TimeSpan spMAP = endTime.Subtract(mapStartTime);

            ALogger.LogFormat("Capture terrain took {0} ms\nHeights took {1} ms\nAlphas took {2} ms\n",
                spHeight.TotalMilliseconds + spMAP.TotalMilliseconds,
                spHeight.TotalMilliseconds, spMAP.TotalMilliseconds);
        }

        /// <summary>
        /// Pushes the stored data back, heights before alpha maps, and logs the duration only when
        /// it is over 10000 ms.
        /// </summary>
        public void Apply()
        {
            DateTime heightStartTime = System.DateTime.Now;

            AMeshTerrain.Instance.ApplyHeights(ChunkHeights);
            AMeshTerrain.Instance.ApplyAlphaMaps(ChunkAlphaMapData);

            DateTime endTime = System.DateTime.Now;

            TimeSpan sp = endTime.Subtract(heightStartTime);
            var elapsedTimeMS = sp.TotalMilliseconds;
            if (elapsedTimeMS > 10000)
            {
                ALogger.LogFormat(string.Format("Apply terrain took {0} ms", elapsedTimeMS));
            }
        }
    }

    /// <summary>
    /// Runtime data for one terrain chunk: three per-frame change flags, its TerrainData and
    /// object, and an optional width override.
    /// </summary>
    public class ATerrainChunk
    {
        public bool IsHeightMapNewThisFrame;
        public bool IsTextureMapNewThisFrame;
        public bool IsDecalMapNewThisFrame;

        public TerrainData Data;
        public Vector3 TerrainSizeUnit;
        public float PartialWidth;
        public int PartialTexelWidth;
        public GameObject TerrainObj;

        /// <summary>
        /// Any positive PartialWidth overrides the bounds width; zero or a negative value falls
        /// back to Data.bounds.size.x. Example: bounds of 128 and a PartialWidth of 40 give 40.
        /// </summary>
        public float GetDisplayWidth()
        {
            float retval = Data.bounds.size.x;
            if (PartialWidth > 0)
            {
                retval = PartialWidth;
            }
            return retval;
        }
    }
    }
