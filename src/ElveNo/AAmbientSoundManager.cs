using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace ElveNo
{
  //----------------------------------------------------

  public class AAmbientChannel
  {
    /// <summary>
    /// State for one looping ambient layer: the current type, the track waiting to play, fade
    /// progress, and how the zoom scales its volume.
    /// </summary>
    public string Name;
    public float EventVolume;
    /// <summary>
    /// A fixedTime in seconds. The scan runs once fixedTime goes past it.
    /// </summary>
    public float NextScanTime = 0;
    public float FadeInterval = 0;
    /// <summary>
    /// 0 means the clip never shuffles; otherwise it is the fixedTime after which the same type may
    /// pick a new sample.
    /// </summary>
    public float LoopShuffleTime = 0;
    public bool IsFadingOut = false;
    public float Volume = 1.0f;
    public AudioSource Source = null;


    public float ScanTimeInterval = 8.0f;
    public string PendingEventKey = "";
    public string PendingEventCustomization = "";
    public float NearZoomVolumeAdj = 1.0f;
    public float FarZoomVolumeAdj = 1.0f;
    /// <summary>
    /// A negative value means no fade is running.
    /// </summary>
    public float FadeStartTime = -1.0f;
    public bool IsEnabled = true;
    public string CurrAmbientType = "";
    public string AmbientOverride = "";
    public string AmbientOverrideCustom = "";
  } // end of AAmbientChannel

  //----------------------------------------------------

  // This class must be on object with an AudioSource component,
  // typically the AmbientDummy at the top of the Hierarchy.
  public class AAmbientSoundManager : MonoBehaviour
  {
    /// <summary>
    /// Only one manager is allowed; later copies destroy their own GameObject in Awake.
    /// </summary>
    static public AAmbientSoundManager Instance = null;

    static public bool AmbientLogging = false;

    static public string cAmbientType = "AmbientType";

    // This is the default if nothing else matches, since it has a weight of 0.
    static public string cDefaultAmbientType = "Default";

    // This ambient doesn't use the location reader, and requires some external caller to use
    // AAmbientMainUI.PlayAmbientOverride. When this Wind ambient is specified as an ambient override
    // then we cause the upper layer to be disabled whether there is a post process volume or not.
    static public string cAmbientTypeWind = "Wind";

    // When we play an override & then clear it, wait until this interval before attempting a fallback ambient.
    static public float cDelayScanSecondsAfterOverride = 1.0f;

    //<summary> Public attributes </summary>
    public float BaseVolume;
    public AudioSource AmbientWindSource;
    public float FadeInterval;
    public float AmbientScanTimeInterval = 0.5f;
    public float RescanIntervalAfterSet = 5.0f;
    public int CenterHexBonusWeight = 6;
    public int InnerCircleProbes = 4;
    public float InnerCircleRadius = 0.06f;
    public int OuterCircleProbes = 8;
    public float OuterCircleRadius = 0.125f;
    public bool DrawDebugGizmos;
    public bool ShowAmbientWeighting;

    //<summary> Protected attributes </summary>
    protected AAmbientChannel CenterAmbient = new AAmbientChannel();
    protected AAmbientChannel UpperAmbient = new AAmbientChannel();
    protected bool UseDuckDuration = false;       // Used to record when ducking has completed.
    protected float DuckDurationSeconds = 0.0f;   // How long to wait before checking.
    protected float DuckIntervalSeconds = 0.0f;   // How long to wait between ducking and regular approach.
    protected float DuckVolume = -1.0f;           // Reduced value, can't EXCEED base volume.
    protected float DuckVolumeStep = 0.0f;        // This will vary to fit the duration.
    // This is to prevent constant recalculation. If it's a positive value, then it is the start time
    // for a fade in.
    protected float DuckVolumeStartTime = -1.0f;
    protected List< Vector3 > DebugPoints = new List< Vector3 >();


    private class LocAmbientInfo
    {
      public int Count;
      public string AmbientType;
    } // end of LocAmbientInfo class


    //-----------------------------------------------

    public void Awake()
    {
      // see if there is already an instance
      if (Instance != null)
      {
        Destroy(gameObject);
        return;
      }

      Instance = this;
      AOptionsManager.AddFloatChangedListener(AOptionsManager.cOptionAmbientVolume, value => SetVolume(value / 100.0f));
      InitializeAmbientSources();
    }


    public void Start()
    {
      // this means Awake failed to initialize the sources (incorrect execution order)
      if (UpperAmbient.Source == null)
      {
        InitializeAmbientSources();
      }
    }


    protected void InitializeAmbientSources()
    {
      CenterAmbient.Name = "Center";
      CenterAmbient.Source = GetComponent< AudioSource >();
      CenterAmbient.FadeInterval = FadeInterval;
      // A low value so the first scan fires as soon as Update starts running.
      CenterAmbient.NextScanTime = 0.5f;                            // Action on first call.
      CenterAmbient.ScanTimeInterval = AmbientScanTimeInterval;

      UpperAmbient.Name = "Upper";
      UpperAmbient.Source = AmbientWindSource;
      UpperAmbient.FadeInterval = FadeInterval;
      UpperAmbient.NextScanTime = 0.5f;                             // Action on first call.
      UpperAmbient.ScanTimeInterval = AmbientScanTimeInterval;
      // To enabled wind, call PlayAmbientOverride(Wind)
      UpperAmbient.AmbientOverride = cAmbientTypeWind;
    } // end of InitializeAmbientSources()


    //-----------------------------------------------

    public void Update()
    {
      // Skipped while loading and on the first fixed-time frame, so scans never sample an unready
      // map.
      if (AApplicationState.IsGameLoading() || Time.fixedTime == 0)
        return;

      UpdateAmbientSource(CenterAmbient);
      UpdateAmbientSource(UpperAmbient);
    } // end of Update()

    //-----------------------------------------------

    protected void CheckScanTime(AAmbientChannel source)
    {
      float currTime = Time.fixedTime;
      // After a scan, the next one is scheduled one ScanTimeInterval later. SetAmbientType may
      // then push it back again.
      if (currTime - source.NextScanTime > 0)
      {
        source.NextScanTime = currTime + source.ScanTimeInterval;
        string ambientID = GetDominantAmbientType(source);
        SetAmbientType(source, ambientID);
      }
    }


    //-----------------------------------------------

    protected void UpdateAmbientSource(AAmbientChannel source)
    {
      if (source.IsEnabled)
      {
        // NOTE: It quicker to do this at the start of the update than on triggers
        // because we can do one location analysis during this rescan;
        CheckScanTime(source);
      }

      // While ducking is active, fade and pending-clip handling wait until the volume is back to
      // normal. DuckVolumeStartTime is reset to 0 when ducking ends, which stops this check.
      if (source.Source.isPlaying && DuckVolumeStartTime > 0)
      {
        if (ProcessDuckVolume(source))
        {
          // Just exit until duck has returned to regular volume.
          return;
        }
      }

      if (source.FadeStartTime >= 0)
      {
        ALogger.LogSpamStatus("UPDATE AAmbientSoundManager C");
        // Doing a fade
        float fadeTime = Time.fixedTime - source.FadeStartTime;
        // Progress through the fade, from 0 to 1. For example, 0.1 s into a 0.25 s fade gives 0.4.
        float fadePercent = fadeTime / source.FadeInterval;
        if (fadePercent > 1.0f)
        {
          // fade is done
          fadePercent = 1.0f;
          source.FadeStartTime = -1.0f;
          // Once a fade ends, the interval goes back to the default so custom fade times do not
          // carry over.
          source.FadeInterval = FadeInterval; // default
        }

        // If fading out, invert percentage
        if (source.IsFadingOut)
        {
          fadePercent = 1.0f - fadePercent;
        }

        // Reaching zero ends a fade-out. A duck requested earlier starts its hold time only from
        // this point.
        if (fadePercent <= 0)
        {
          fadePercent = 0;
          // Done, not fading out or in.
          // If we are reducing volume to start a DUCK, the duck duration has NOW started.
          if (UseDuckDuration)
          {
            DuckVolumeStartTime = Time.fixedTime;
            UseDuckDuration = false;
            if (AmbientLogging)
              ALogger.Log(LogType.LT_SUPPRESSED, $"AmbientSound: Starting DuckVolume at {DuckVolumeStartTime}s");
          }
        }

        UpdateAudioSourceVolume(source, fadePercent);
        ALogger.LogSpamStatus("UPDATE END A AAmbientSoundManager");
        // While a fade is still running, the pending clip waits, so a new clip starts only after
        // the old one has faded.
        return;
      }

      // Do we have pending audio clip to play?
      if (!string.IsNullOrEmpty(source.PendingEventKey))
      {
        ALogger.LogSpamStatus("UPDATE AAmbientSoundManager D");

        // Transition to new clip
        SetClipInternal(source);
        // Cleared even if the clip could not be found, so a missing clip is not retried every
        // frame.
        source.PendingEventKey = "";
        source.PendingEventCustomization = "";
        ALogger.LogSpamStatus("UPDATE AAmbientSoundManager E");
      }

      return;
    } // end of UpdateAmbientSource()


    //-----------------------------------------------

    public void ClearAmbientOverride()
    {
      CenterAmbient.AmbientOverride = "";
      CenterAmbient.AmbientOverrideCustom = "";
      // The center channel rescans shortly after the override is cleared, so the map-based ambient
      // comes back without waiting a full interval.
      CenterAmbient.NextScanTime = Time.fixedTime + cDelayScanSecondsAfterOverride;
      EnableChannel(UpperAmbient);
    }


    //-----------------------------------------------

    // You do NOT need to call this to use custom dialog ambient track.
    // However, if your PopUpDialog-derived class overrides the functions the PopUpDialogManager
    // will call this function (if this AmbientManager exists) with the details.
    // If ambientOverride is empty the Center ambient source is set to a track based on
    // current state.

    public void PlayAmbientOverride(string ambientOverride="", string ambientCustom="", float fadeTime=0.25f)
    {
      if (AmbientLogging)
        ALogger.Log(LogType.LT_SUPPRESSED, "AmbientSound: Playing ambient override " + ambientOverride + " custom=" + ambientCustom);

      // We only override the lower channel.
      CenterAmbient.AmbientOverride = ambientOverride;
      CenterAmbient.AmbientOverrideCustom = ambientCustom;
      SetAmbientType(CenterAmbient, ambientOverride, fadeTime);
      // The next scan waits until the fade is over. Scanning again would just return the override
      // while it is set.
      CenterAmbient.NextScanTime = Time.fixedTime + fadeTime;

      // If ambient override is specified and present, don't use the upper layer.
      if (!string.IsNullOrEmpty(ambientOverride))
        DisableChannel(UpperAmbient, fadeTime);
      else
        EnableChannel(UpperAmbient);
    } // end of PlayAmbientOverride()


    //-----------------------------------------------

    // Only way to resume specific channel - because channel name isn't serialized to prefab -
    // ClearAmbientOverride() does NOT use this mechanism.
    protected void EnableChannel(AAmbientChannel source)
    {
      source.IsEnabled = true;
    }


    //-----------------------------------------------

    protected void DisableChannel(AAmbientChannel source, float fadeTime)
    {
      // If it's already playing, fade out over the fadeTime value
      if (! IsQuiet(source))
      {
        // A silent channel is only disabled, because starting a fade on it would just hold it at
        // zero.
        BeginFadeOut(source, fadeTime);
      }
      source.IsEnabled = false;
    }


    //-----------------------------------------------

    protected bool IsQuiet(AAmbientChannel source)
    {
      // A missing channel or source counts as not quiet.
      if (source != null && source.Source != null)
      {
        if (! source.Source.isPlaying)
          return true;
        if (source.Source.volume <= 0)
          return true;
      }
      return false;
    }


    //-----------------------------------------------

    public void SetAmbientType(AAmbientChannel source, string ambientTypeID, float triggerSeconds = -1, bool setRescan = true)
    {
      // Currently using the requested clip?
      if (source.CurrAmbientType == ambientTypeID)
      {
        // A same-type request is ignored while the track is audible. When the loop-shuffle time
        // has passed, it goes on and queues the same type again so a new sample can be chosen.
        if (source.LoopShuffleTime == 0 || Time.fixedTime < source.LoopShuffleTime)
        {  // Yes
          // If not quiet, we don't need/want to change anything - we are using the right track & it has
          // a reasonable volume - of it is a non-empty string (i.e. don't recheck Quiet for something
          // we are currently playing) then it's just that it hasn't started playing yet. In either case
          // we can just exit here.
          if (!IsQuiet(source))
            return;
          // An empty type with a quiet source means there is nothing to play.
          if (string.IsNullOrEmpty(ambientTypeID))
            return;
        }
      }

      if (!string.IsNullOrEmpty(ambientTypeID))
      {
        // We want the schema name with all this info filled out.
        if (ambientTypeID == source.AmbientOverride)
          source.PendingEventCustomization = source.AmbientOverrideCustom;
        else
          source.PendingEventCustomization = "";        // No custom sounds for this type, override differs from current
        // Sound events are looked up as "Ambient-" followed by the type. For example, Wind becomes
        // "Ambient-Wind".
        string key = string.Format("Ambient-{0}", ambientTypeID);
        // Already scheduled this track.
        if (key == source.PendingEventKey)
          return;

        source.PendingEventKey = key;
      }

      // An empty type leaves any queued key as it is but still fades out what is playing.
      source.CurrAmbientType = ambientTypeID;

      // We're not done if we are currently playing something - if we are it needs to fade out.
      if (!IsQuiet(source))
      {
        // The fade-out uses the channel's current FadeInterval, not triggerSeconds.
        source.FadeStartTime = Time.fixedTime;
        source.IsFadingOut = true;
      }

      // Set the trigger to rescan
      if (triggerSeconds == -1)
      {
        // -1 is the marker for the default rescan delay.
        triggerSeconds = RescanIntervalAfterSet;
      }
      if (setRescan)
        source.NextScanTime = Time.fixedTime + triggerSeconds;

      if (AmbientLogging)
      {
        ALogger.Log(LogType.LT_SUPPRESSED, string.Format("AmbientSound: Setting {0} ambient type to {1} custom={2} re-scanning in {3}",
          source.Name, ambientTypeID, source.PendingEventCustomization, triggerSeconds));
      }
    }
    // SetAmbientType()


    //-----------------------------------------------

    public string GetDominantAmbientType(AAmbientChannel source)
    {
      // Return override value if it has one.
      if (!string.IsNullOrEmpty(source.AmbientOverride))
      {
        // An override skips all sampling of the map.
        return source.AmbientOverride;
      }

      // Screen pos: This location is directly between info box and motor palette.
      Vector3 screenPos = new Vector3(Screen.width * 0.5f, Screen.height * 0.40f, 0);
      // Probes are taken around a point at half the screen width and 40% of its height, not around
      // the cursor.
      Vector3 wpos = AInputHandler.Instance.GetWorldPosFromScreen(screenPos);
      ALocation hitLoc = AMapController.Instance.GetLocationFromWorldPos(wpos);
      string dominantAmbientType = "";
      string currAmbientType = source.AmbientOverride;

      if (string.IsNullOrEmpty(currAmbientType))
      {
        // If we did not specify an override to the auto system, check selection first.
        ALocation selLoc = AInputHandler.Instance.SelectedLocation;
        // A selected on-screen location chooses the ambient only through its tile data, and only
        // when the screen center is over the map.
        if (selLoc != null && selLoc.IsOnscreen && hitLoc != null)
        {
          currAmbientType = GetAmbientType(selLoc, true);
          dominantAmbientType = currAmbientType;
        }
      }

      if (string.IsNullOrEmpty(currAmbientType))
      {
        // Position of directly under the current cursor position.
        List< ALocation > locs = new List<ALocation>();
        DebugPoints.Clear();
        DebugPoints.Add(wpos);

        // Center bonus probe
        if (hitLoc != null)
        {
          // The center hex is added CenterHexBonusWeight times, so by default it counts for 6
          // votes against at most 12 probes.
          for (int i = 0; i < CenterHexBonusWeight; ++i)
          {
            locs.Add(hitLoc);
          }
        }

        // Two circles of probes - inner, outer
        int[] probeCounts = new int[2] { InnerCircleProbes, OuterCircleProbes };
        float[] rads = new float[2] { InnerCircleRadius, OuterCircleRadius };

      
        for (int i = 0; i < probeCounts.Length; ++i)
        {
          // Probes are spread evenly around each circle. For example, 4 inner probes sit at 0, 90,
          // 180 and 270 degrees.
          float degIncrement = 360.0f / probeCounts[i];
          // Fractional value of screen half width/height.
          float useRad = rads[i];
          for (int k = 0; k < probeCounts[i]; ++k)
          {
            float useDeg = degIncrement * k;
            // Normalise direction to unit radius in X.
            Vector3 dir = new Vector3(1, 0, 0);
            // Rotate about the screen's Z axis.
            dir = Quaternion.Euler(0, 0, useDeg) * dir;
            // Scale direction up to radius.
            Vector3 scale = Vector3.one * useRad;
            // Radii are fractions of screen size. Scaling x by width and y by height makes the
            // circles ellipses on screens that are not square.
            dir.Scale(scale);

            // Normal to aspect.
            dir = new Vector3(Screen.width * dir.x, Screen.height * dir.y, 0);
            // Position sample near selection on screen.
            Vector3 checkPos = screenPos + dir;

            // World pos of probe.
            Vector3 sampleWpos = AInputHandler.Instance.GetWorldPosFromScreen(checkPos);
            // Location under world pos of probe.
            ALocation sampleLoc = AMapController.Instance.GetLocationFromWorldPos(sampleWpos);
            if (sampleLoc != null)
            {
              // Add probe location.
              locs.Add(sampleLoc);
            }
            DebugPoints.Add(sampleWpos);
          }
        }

        if (locs.Count == 0)
        {
          // No probe hit the map, so nothing is chosen and the caller may clear the current type.
          return "";      // Out of bounds?
        }

        // We found a dominant ambient for the surrounding area.
        Dictionary< int, LocAmbientInfo > debugLocMap = new Dictionary<int, LocAmbientInfo>();
        Dictionary< string, float > ambientTypes = new Dictionary< string, float>();

        foreach(ALocation iterLoc in locs)
        {
          string iterType = GetAmbientType(iterLoc as ALocation, false);
          if (! string.IsNullOrEmpty(iterType))
          {
            if (!ambientTypes.ContainsKey(iterType))
            {
              ambientTypes.Add(iterType, 0.0f);
            }

            // May contextually weight some ambients - for example Stone could weight more
            // in the hills than Dirt.
            float weight = 1.0f;    // Will eventually be set to location weight.
            float value = ambientTypes[iterType];
            ambientTypes[iterType] = value + weight;

            // Counts per tile are used only for the debug markers; they do not affect which type
            // wins.
            int locHash = iterLoc.TileCoord.GetHashCode();
            if (! debugLocMap.ContainsKey(locHash))
            {
              LocAmbientInfo info = new LocAmbientInfo();
              info.AmbientType = iterType;
              debugLocMap.Add(locHash, info);
            }
            debugLocMap[locHash].Count++;
          }
        }

        // Find dominant member.
        float bestCount = 0.0f;
        foreach(string key in ambientTypes.Keys)
        {
          float value = ambientTypes[key];
          // Only a strictly higher total wins, so on a tie the type seen first in dictionary order
          // stays. Types with no votes never win.
          if (value > bestCount)
          {
            dominantAmbientType = key;
            bestCount = value;
          }
        }

        if (ShowAmbientWeighting)
        {
          AGame.Instance.ClearAllDebugMarkers();
          foreach(int locHash in debugLocMap.Keys)
          {
            ATileCoord tile = ATileCoord.FromHash(locHash);
            LocAmbientInfo info = debugLocMap[locHash];
            string lbl = string.Format("{0} {1}", info.Count, info.AmbientType);
            AGame.Instance.AddDebugMarker(tile, lbl);
            if (info.AmbientType.Equals(dominantAmbientType))
              AGame.Instance.SetMarkerColor(tile, Color.red);
          }
        }
      } // end of if currAmbientType == ""

      // Now we are a non-empty default value.
      if (string.IsNullOrEmpty(dominantAmbientType))
        return cDefaultAmbientType;
      return dominantAmbientType;
    }
    // GetDominantAmbientType()

    //-----------------------------------------------

    public string GetAmbientType(ALocation iterLoc, bool forSelection)
    {
      int vizPlayer = AGame.Instance.GetVisualizedPlayerNum();
      // Unrevealed locations give no ambient, so hidden terrain cannot be heard.
      if (! iterLoc.GetIsRevealed(vizPlayer))
      {
        return "";  // Player can't see this location?
      }

      // If the location has a tile, the tile sets the ambient (e.g. garden tiles etc).
      AEntityTile iterTile = iterLoc.GetTile();
      if (iterTile != null)
      {
        // Look for an AmbientType AGameData member on the tile.
        // In general, we don't expect bespoke content to exist on tiles, but
        // we will support it. Towns can also have AGameData because they can
        // have a different type from the center hex.
        if (iterTile.IsTown() && iterTile.CityCenter != null)
        {
          // Town tiles take their ambient from their city center when they have one.
          iterTile = iterTile.CityCenter;
        }
        // Every tile is assumed to have an AGameData component; there is no null check here.
        AGameData tileData = iterTile.GetComponent< AGameData >();
        string ambientType = tileData.GetStringValue(cAmbientType);
        if (!string.IsNullOrEmpty(ambientType))
        {
          return ambientType;
        }
      }

      // A selection only responds to tile properties.
      if (forSelection)
      {
        return "";
      }

      // No direct respons to tile properties, so we will use more obscure terrain properties.
      ATerrainType terrType = iterLoc.GetTerrainType();
      if (terrType != null)
      {
        // If the terrain type has a custom ambient response, it is set in the terrain type data
        string ambientType = terrType.GetStringData(cAmbientType);
        if (!string.IsNullOrEmpty(ambientType))
        {
          return ambientType;
        }
      }
      return "";
    } // end of GetAmbientType()

    //-----------------------------------------------
    // Takes a clip from the pending key/customization and assigns it.
    // Starts playing it from the beginning.
    protected void SetClipInternal(AAmbientChannel source)
    {
      // A null clip leaves the channel silent. The pending key is cleared by the caller anyway.
      UnityEngine.AudioClip chosenClip = ASoundManager.Instance.GetCustomizedAudioClip(source.PendingEventKey, source.PendingEventCustomization, out ASoundEventMapping context, out var audioPath, out var sampleListSize);
      if (chosenClip == null)
      {
        if (AmbientLogging)
          ALogger.Log(LogType.LT_SUPPRESSED, $"AmbientSoundManager: Unable to resolve {source.PendingEventKey} with custom={source.PendingEventCustomization}");

        return;     // Silence
      }

      source.EventVolume = context.Volume;
      source.NearZoomVolumeAdj = context.NearZoomVolumeAdj;
      source.FarZoomVolumeAdj = context.FarZoomVolumeAdj;
      source.LoopShuffleTime = 0;

      // If an ambient event has more than one sample, shuffle between them using
      // LoopShuffleTime as the time limit for transitioning.
      if (sampleListSize > 1)
      {
        // LoopShuffleTime is the current fixedTime + clipLength.
        source.LoopShuffleTime = Time.fixedTime + chosenClip.length;
      }

      source.Source.clip = chosenClip;
      // Starts silent and fades in from the current fixedTime.
      source.Source.volume = 0.0f;
      source.Source.Play();
      source.FadeStartTime = Time.fixedTime;
      source.IsFadingOut = false;
      if (AmbientLogging)
      {
        ALogger.Log(LogType.LT_SUPPRESSED, $"AmbientSoundManager: Playing {audioPath} using {chosenClip.name}");
      }
    }


    //-----------------------------------------------
    // If the dialog is open, we reduce the ambient sound source volume to make room for dialog speech
    protected bool ProcessDuckVolume(AAmbientChannel src)
    {
      bool stillDucking = true;
      bool isDebug = false;
      // The volume changes by DuckVolumeStep once per Update, so how long a duck takes depends on
      // the frame rate.
      float currVolume = src.Source.volume;

      // Increase volume
      if ((Time.fixedTime - DuckVolumeStartTime) > DuckDurationSeconds)
      {
        float regularVolume = GetVolume();
        if (currVolume < regularVolume)
        {
          src.Source.volume = currVolume + DuckVolumeStep;
          if (AmbientLogging && isDebug && currVolume != src.Source.volume)
            ALogger.Log($"Volume back up to {src.Source.volume}");
        }

        // Are we done with duck volume yet?
        if (src.Source.volume >= regularVolume)
        {
          // Done with fading up
          DuckDurationSeconds = 0.0f;
          // Zero, not -1, also ends ducking, because the caller checks for a value greater than 0.
          DuckVolumeStartTime = 0;
          UseDuckDuration = false;
          stillDucking = false;
          if (AmbientLogging)
            ALogger.Log("Releasing Ducking");
          // Restores the full computed volume, including zoom and event scaling, not just the base
          // level.
          UpdateAudioSourceVolume(src, 1.0f);
        }
      }
      // Reduce volume
      else
      {
        // Reducing source volume
        if (DuckVolume < currVolume)
        {
          src.Source.volume = currVolume - DuckVolumeStep;
          if (AmbientLogging && isDebug && currVolume != src.Source.volume)
            ALogger.Log($"Volume down to {src.Source.volume}");
        }
      }

      return stillDucking;
    }


    // NOTE: FadeOut time must be less than duckDuration to prevent negative wait time for ducking.
    public void DuckAmbient(float duckDuration, float fadeOutInterval=0.15f)
    {
      // Reduce ambient volume while it is being played (e.g. adjusting number of juxtaposed hexes)
      BeginFadeOut(CenterAmbient, fadeOutInterval);
      // The center channel always fades. The upper one fades only if it can be heard.
      if (!IsQuiet(UpperAmbient))
      {
        BeginFadeOut(UpperAmbient, fadeOutInterval);
      }
      // The hold time starts only when the center channel's fade-out reaches zero in
      // UpdateAmbientSource.
      UseDuckDuration = true;              // causes DuckVolume to begin processing
      DuckDurationSeconds = duckDuration;  // wait until this time passes before checking volume levels
      DuckVolumeStep = 0.01f;              // increment/decrement volume
      if (AmbientLogging)
        ALogger.Log($"Ducking volume for {duckDuration} seconds (first fading out over {fadeOutInterval})");
    }


    //-----------------------------------------------

    public float GetVolume()
    {
      // The target level for ducking. It leaves out the event and zoom factors that
      // UpdateAudioSourceVolume uses.
      return BaseVolume * ASoundManager.MasterVolume;
    }


    //-----------------------------------------------

    public void SetVolume(float v)
    {
      BaseVolume = v;
      UpdateAudioSourceVolume();
    }


    //-----------------------------------------------

    public void UpdateAudioSourceVolume()
    {
      UpdateAudioSourceVolume(CenterAmbient);
      UpdateAudioSourceVolume(UpperAmbient);
    } // end of UpdateAudioSourceVolume()


    //-----------------------------------------------

    protected void UpdateAudioSourceVolume(AAmbientChannel src, float fadeFraction=1.0f)
    {
      if (src != null && src.Source != null)
      {
        // This scales the source volume down the larger the zoom value so that sounds are not too loud when not zoomed in
        float zoomAdj = CalcZoomVolumeAdjustment(src);
        // All factors multiply together. For example, master 1, base 0.8, event 0.5, zoom 0.9 and
        // fade 0.4 give 0.144.
        src.Source.volume = ASoundManager.MasterVolume * BaseVolume * src.Volume * src.EventVolume * zoomAdj * fadeFraction;
      }
    } // end of UpdateAudioSourceVolume()


    //-----------------------------------------------

    // Sound volume is scaled by the camera zoom.
    public float CalcZoomVolumeAdjustment(AAmbientChannel source)
    {
      float zoomAdjust = 1.0f;
      if (AInputHandler.Instance != null && AInputHandler.Instance.GameCamera != null)
      {
        // When both adjustments are 1, the camera zoom is not read at all.
        if (source.NearZoomVolumeAdj != 1.0f || source.FarZoomVolumeAdj != 1.0f)
        {
          // This mehtod can be called as early as OnAssetsDoneLoading, which occurs just after scene changes in splash
          float zoomPercent = AInputHandler.Instance.GetZoomPercent( AInputHandler.Instance.GameCamera );

          if (source.NearZoomVolumeAdj > source.FarZoomVolumeAdj)
          {
            // if near is 1 and far is 0 then:
            float diff = source.NearZoomVolumeAdj - source.FarZoomVolumeAdj; //         1 - 0 = 1
            zoomAdjust = source.NearZoomVolumeAdj - (diff * zoomPercent); //     1 - (1 * .1) = 0.9
          }
          else
          {
            float diff = source.FarZoomVolumeAdj - source.NearZoomVolumeAdj;
            // Linear between the near value at zoom 0 and the far value at zoom 1. Both branches
            // work out to the same formula.
            zoomAdjust = source.NearZoomVolumeAdj + (diff * zoomPercent);
          }
        }
      }
      return zoomAdjust;
    } // end of CalcZoomVolumeAdjustment()


    //-----------------------------------------------

    // When specifying a fade, it's important to remember that the clip effectively stops
    // by it's real end time is fadeTime later.
    public void BeginFadeOut(AAmbientChannel source, float fadeTime)
    {
      // A fade-out set on a silent channel still runs, and it holds the next clip back until it
      // ends.
      source.FadeStartTime = Time.fixedTime;
      source.FadeInterval = fadeTime;
      source.IsFadingOut = true;

      if (AmbientLogging)
      {
        // Just for debugging
        AudioSource src = GetComponent<AudioSource>();
        if (src.isPlaying)
        {
          Debug.Log($"AmbientManager: beginning fade out of {src.clip}");
        }
        else
        {
          Debug.Log("AmbientManager: Setting fade out for next clip");
        }
      }
    } // end of BeginFadeOut()


    //-----------------------------------------------
    //-----------------------------------------------

    static public void NotifyOfDialogStateChange(ADialogBase dialog)
    {
      if (Instance != null)
      {
        // Dialogs without custom ambient sounds change nothing, and any override already set stays
        // in place.
        if (dialog != null && dialog.UsesCustomAmbientSounds())
        {
          dialog.UpdateAmbientOverrides(out var ambientOverride, out var ambientCustom);
          if (!string.IsNullOrEmpty(ambientOverride))
          {
            Instance.PlayAmbientOverride(ambientOverride, ambientCustom);
            if (AmbientLogging)
              ALogger.Log(LogType.LT_SUPPRESSED, $"AmbientManager: Dialog {dialog.name} AmbientOverride={ambientOverride} Custom={ambientCustom}");
          }
          else
          {
            Instance.ClearAmbientOverride();
          }
        }
      }
    } // end of NotifyOfDialogStateChange()


    //-----------------------------------------------

  } // end of AAmbientSoundManager class

} // end of ElveNo namespace
