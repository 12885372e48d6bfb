using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
  public class AMusicTrackInfo
  {
    public string MusicID;
    public string AuthorID;
    public string ClipName;
    public string Era;
    public bool IsAgeIntro;
    public string Age;
    public string ForCustom;
  }

  /// <summary>
  /// Singleton music player. A newer instance destroys the older one in Awake, so only the
  /// last-awoken manager survives.
  /// </summary>
  public class AMusicManager : MonoBehaviour
  {
    public static AMusicManager Instance;
    public List<AMusicTrackInfo> MusicTrackInfo = new List<AMusicTrackInfo>();
    public Dictionary<string, AudioClip> MusicTracksByID = new Dictionary<string, AudioClip>();
    public bool IsActive = true;

    // music volume 
    public float BaseVolume = 1.0f;

    // random delay before playing each new track
    public float SilenceInterval = 0.0f;
    public float InitialDelay = 0.0f;
    public bool HasPlayedAgeIntro = false;

    protected string CurrentTrackID;
    protected float LastTrackEndedTime;

    protected bool KillSelfOnFadeOut = false;
    protected float FadeOutStartTime = 0.0f;
    protected float FadeOutInterval;

    protected bool UseInitialDelay = true;
    protected bool IsReadyForAgeIntro = true;

    // Duck music

    protected bool UseDuckDuration = false;
    protected float DuckDurationSeconds = 0.0f;

    // FadeOut Delay 
    protected float DuckIntervalSeconds;

    // How much each update() changes the volume to get to the target
    protected float DuckVolumeStep; // this gets set

    // Start of ducking volume 
    protected float DuckVolumeStartTime = 0.0f;

    /// <summary>
    /// Negative means no duck target is set, so the first DuckMusicVolume call always passes its
    /// guard.
    /// </summary>
    protected float DuckVolume = -1f;

    public bool FadeThroughTransition = false;

    public TextAsset MusicTrackInfoXML;

    // Name of custom track to look up through GetCustomMusicTracks()
    public string CustomSelection;

    public static bool MusicLogging = false;

    public void Awake()
    {
      if (AMusicManager.Instance != null)
      {
        Destroy(AMusicManager.Instance.gameObject);
        AMusicManager.Instance = null;
      }
      AMusicManager.Instance = this;

      // hook OnOptionFloatChanged event
      AOptionsManager.AddFloatChangedListener(AOptionsManager.cOptionMusicVolume, value => SetVolume(value / 100.0f));
    }

    // This gets called exactly once when the game is loaded and all game objects have awoken
    public void Start()
    {
      if (this.FadeThroughTransition)
      {
        // we're being constructed in a loading game screen
        // we want to keep this until it is picked up by the next game world
        GameObject.DontDestroyOnLoad(this.gameObject);
      }

      AOptionsManager.Invoke(AOptionsManager.cOptionMusicVolume);
    }

    // we kick off some loading of music tracks here, 
    // so if the particular game we are loading never gets to BeginMusic(), then 
    // we never actually load the info
    public void Init()
    {
      // load the MusicTrackInfo
      LoadMusicTrackInfo(MusicTrackInfoXML);

      // this will cause a delay before the main intro track
      UseInitialDelay = true;
    }

    private void LoadMusicTrackInfo(TextAsset trackInfoText)
    {
      XmlSerializer ser = new XmlSerializer(typeof(List<AMusicTrackInfo>));
      List<AMusicTrackInfo> trackinfos;
      // Clips missing from Resources/Music and repeated MusicIDs are skipped with a warning, so
      // MusicTrackInfo and MusicTracksByID stay one-to-one.
      using (Stream s = AGame.GenerateStreamFromString(trackInfoText.text))
      {
        trackinfos = ser.Deserialize(s) as List<AMusicTrackInfo>;
      }

      MusicTrackInfo.Clear();
      MusicTracksByID.Clear();
      for (int i = 0; i < trackinfos.Count; ++i)
      {
        AMusicTrackInfo info = trackinfos[i];

        // find the music track
        string path = string.Format("Music/{0}", info.ClipName);
        AudioClip clip = Resources.Load(path) as AudioClip;
        if (clip == null)
        {
          ALogger.LogWarning("Could not find music track " + path + " from " + info.MusicID);
          continue;
        }
        if (MusicTracksByID.ContainsKey(info.MusicID))
        {
          ALogger.LogWarning("Duplicate music ID " + info.MusicID);
          continue;
        }
        MusicTrackInfo.Add(info);
        MusicTracksByID.Add(info.MusicID, clip);
      }
    }

    /// <summary>
    /// Start playing music
    /// </summary>
    public void BeginMusic()
    {
      AudioSource src = GetComponent<AudioSource>();

      if (src != null)
      {
        if (!src.isPlaying)
        {
          // volume update - adjust af different levels using sliders
          float value = AOptionsManager.Instance.GetValue(AOptionsManager.cOptionMusicVolume);  // SETTING VALUE FOR MUSIC
          // The option is stored as 0–100 and BaseVolume as 0–1; 75 becomes 0.75.
          SetVolume(value / 100.0f);

          // we just came from the main menu and are about to play
          // the first track on the map screen
          IsReadyForAgeIntro = true;

          PlayRandomTrack(InitialDelay);  // delay before the first track
        }
      }
    }

    // ---------------------------------  Fade Out ---------------------------------------
    // we call this to initiate music fading out as we go from
    // the main menu to the map screen
    public void Update()
    {
      ALogger.LogSpamStatus("UPDATE BEGIN AMusicManager");

      if (IsActive == false)
      {
        ALogger.LogSpamStatus("UPDATE END A AMusicManager");
        return;
      }

      AudioSource src = GetComponent<AudioSource>();

      if (src.isPlaying)
      {
        // While ducking, fade-out handling is skipped for that frame.
        if (DuckVolumeStartTime > 0 && ProcessDuckVolume(src))
        {
          return;
        }

        if (FadeOutStartTime > 0.0f)
        {
          // we're fading out
          float ellapsedTime = Time.fixedTime - FadeOutStartTime;
          // Linear fade: with a 2 s interval, 1 s in the scale is 0.5. Stopping at below 0.05
          // avoids waiting for an exact zero.
          float volumeScale = 1 - (ellapsedTime / FadeOutInterval);
          src.volume = GetVolume() * volumeScale;
          if (volumeScale < 0.05f)
          {
            if (MusicLogging)
            {
              Debug.Log("MusicManager: Fading out " + src.clip.name);
            }
            FadeOutStartTime = 0f;

            if (KillSelfOnFadeOut)
            {
              Destroy(this.gameObject);
            }
            else
            {
              src.Stop();
            }
          }
        }

        ALogger.LogSpamStatus("UPDATE END B AMusicManager");
        return;
      }

      if (KillSelfOnFadeOut)
      {
        Destroy(this.gameObject);
        ALogger.LogSpamStatus("UPDATE END C AMusicManager");
        return;
      }

      // The first idle frame only stamps the end time, so the silence delay is measured from when
      // playback actually stopped.
      if (LastTrackEndedTime == 0)
      {
        LastTrackEndedTime = Time.fixedTime;
        ALogger.LogSpamStatus("UPDATE END D AMusicManager");
        return;
      }

      float delta = Time.fixedTime - LastTrackEndedTime;

      float playDelay = SilenceInterval;
      if (UseDuckDuration)
      {
        playDelay = DuckDurationSeconds;
      }
      else if (UseInitialDelay || HasPlayedAgeIntro == false)
      { // give initial delay at startup after a bit of silence
        playDelay = InitialDelay;
      }

      if (delta > playDelay)
      {
        UseInitialDelay = false;
        UseDuckDuration = false;

        bool playRandom = true;
        if (!HasPlayedAgeIntro)
        {
          // Waits without playing anything until SetReadyForAgeIntro(true), so no random track
          // covers the coming intro.
          if (!IsReadyForAgeIntro)
          {
            playRandom = false;
          }
          else
          {
            if (PlayAgeIntro())
            {
              playRandom = false;
            }
            // Marked played even when no intro exists, so the manager does not retry the intro
            // every frame.
            HasPlayedAgeIntro = true;
          }
        }

        if (playRandom)
        {
          PlayRandomTrack(0f);
        }

        // Resetting to 0 makes the next idle period re-stamp its own start time.
        LastTrackEndedTime = 0;
      }

      ALogger.LogSpamStatus("UPDATE END E AMusicManager");
    }

    public void DuckMusic(float duckDuration, float fadeOutInterval = 0.15f)
    {
      // kick off fade out
      this.BeginFadeOut(fadeOutInterval, false);

      this.UseDuckDuration = true;
      this.DuckDurationSeconds = duckDuration;

      // fade back up over that period after DuckDurationSeconds pass, by modifying this "speed" of increase, specifed in terms of volume percentage
      this.DuckVolumeStep = 0.01f;
    }

    public void DuckMusicVolume(float duckDuration, float duckVolume, float duckInterval = 0.15f)
    {
      // set the different of the current volume and destination volume to be lerped over the interval
      // anything over the duration will go DIRECTLY to the full unducked volume

      float currentVolume = GetVolume();
      AudioSource src = GetComponent<AudioSource>();

      if (src != null && src.isPlaying && DuckVolume < currentVolume)
      {
        // set current volume to duck volume
        float differenceVolume = currentVolume - duckVolume;

        // convert duck interval into how many frames this will take
        float frameDelta = Time.fixedDeltaTime;
        // Step per fixed frame: dropping from 1.0 to 0.4 over 0.15 s at 0.02 s per frame gives 0.6
        // / 7.5 = 0.08.
        float frameCount = duckInterval / frameDelta;
        this.DuckVolumeStep = differenceVolume / frameCount;

        // set up volume management in Update
        this.DuckVolume = duckVolume;
        this.DuckVolumeStartTime = Time.fixedTime;
        this.DuckDurationSeconds = duckDuration;
      }
    }

    protected bool ProcessDuckVolume(AudioSource src)
    {
      bool isProcessingDuck = true; // we are in the DuckVolume routine

      float currentSrcVolume = src.volume;

      // Once the duck time has run out, the volume rises by DuckVolumeStep each frame until it
      // reaches GetVolume, and then the duck is released.
      if ((Time.fixedTime - this.DuckVolumeStartTime) > this.DuckDurationSeconds)
      {
        // we're done with the delay to bring the music back up
        float volume = GetVolume();
        if (currentSrcVolume < volume)
        {
          src.volume = currentSrcVolume + DuckVolumeStep;

          if (MusicLogging)
          {
            ALogger.Log(string.Format("Volume back up to {0}", src.volume));
          }
        }

        if (src.volume >= volume)
        {
          // we're all done
          this.DuckVolumeStartTime = 0;
          isProcessingDuck = false; // we are not in the DuckVolume routine anymore
          if (MusicLogging)
          {
            ALogger.Log("Releasing Ducking");
          }
          UpdateAudioSourceVolume();
        }
      }
      else if (this.DuckVolume < currentSrcVolume)
      {
        src.volume = currentSrcVolume - DuckVolumeStep;

        if (MusicLogging)
        {
          ALogger.Log(string.Format("Volume down to {0}", src.volume));
        }
      }
      return isProcessingDuck;
    }

    public void PlayRandomTrack(float onDelay)
    {
      AudioSource src = GetComponent<AudioSource>();
      src.Stop();

      if (MusicTrackInfo.Count == 0)
      {
        return;
      }

      List<string> possibleTracks = null;

      // need this null check after initial loading of scene
      if (AGame.Instance != null)
      {
        // find candidate tracks for this era
        APlayer player = AGame.Instance.GetVisualizedPlayer();
        if (player != null)
        {
          string era = player.GetMusicEra();
          possibleTracks = GetMusicTracksByEra(era);
          // Returning here leaves the source stopped, because Stop was already called above.
          if (possibleTracks.Count == 0)
          {
            ALogger.LogWarning("No music tracks found for music era " + era + "!");
            return;
          }
        }
      }
      else if (!string.IsNullOrEmpty(this.CustomSelection))
      {
        possibleTracks = GetCustomMusicTracks(this.CustomSelection);
      }

      // use the non-era tracks if AGame Instance is NULL (e.g. epitaph, after battle)
      if ((possibleTracks != null) && (possibleTracks.Count > 0))
      {
        PlayTrackInternal(onDelay, possibleTracks);
      }
    }

    // returns true if there was an intro and we played it
    public bool PlayAgeIntro()
    {
      if (MusicTrackInfo.Count == 0)
      {
        return false;
      }

      List<string> possibleTracks = null;

      // may be null at startup
      if (AGame.Instance != null)
      {
        // find candidate tracks for this era
        APlayer player = AGame.Instance.GetVisualizedPlayer(); // this is the player for the Map and also the players you are spying on
        if (player == null)
        {
          return false;
        }

        // find candidate tracks for this age
        string age = player.GetAge();

        possibleTracks = GetIntroTracksByAge(age);

        if (possibleTracks.Count == 0)
        {
          // 1 is a special age name for soundtrack tool, skipping intros intentionally
          if (player.GetMusicEra() == "1")
          {
            return false; // no age intro, but that's OK during soundtrack authoring
          }

          ALogger.LogWarning("No intro tracks found for age " + age + "!");
          return false;
        }
      }

      if (possibleTracks == null || possibleTracks.Count == 0)
      {
        return false;
      }

      float delay = 0f;
      PlayTrackInternal(delay, possibleTracks);

      this.FadeOutStartTime = 0.0f; // just in case we got stuck fading out
      return true;
    }

    protected void PlayTrackInternal(float onDelay, List<string> possibleTracks)
    {
      AudioSource src = GetComponent<AudioSource>();
      src.Stop();

      if (possibleTracks.Count > 1)
      {
        // don't repeat current track
        possibleTracks.Remove(CurrentTrackID);
      }

      // choose random track
      int candidates = possibleTracks.Count;
      // The int overload of Random.Range excludes the maximum, so the index is always valid.
      int which = UnityEngine.Random.Range(0, candidates);
      string trackID = possibleTracks[which];

      // lookup music file
      src.clip = MusicTracksByID[trackID];

      // set volume
      src.volume = GetVolume();

      // play it
      if (onDelay > 0f)
      {
        src.PlayDelayed(onDelay);
      }
      else
      {
        src.Play();
      }
      // Track start logging
      if (MusicLogging)
      {
        Debug.Log(string.Format("MusicManager: Playing music track {0} (volume={1}, delay={2}s)", src.clip.name, src.volume, onDelay));
      }

      CurrentTrackID = trackID;

      // update UI
      if (AUIManager.Instance != null)
      {
        AUIManager.Instance.OnMusicTrackChanged(trackID);
      }
    }

    public List<string> GetMusicTracksByEra(string useEra)
    {
      List<string> ret = new List<string>();
      foreach (AMusicTrackInfo t in MusicTrackInfo)
      {
        if (!t.IsAgeIntro && t.Era == useEra)
        {
          ret.Add(t.MusicID);
        }
      }
      return ret;
    }

    public List<string> GetCustomMusicTracks(string customName)
    {
      List<string> ret = new List<string>();
      foreach (AMusicTrackInfo info in MusicTrackInfo)
      {
        if (info.ForCustom == customName)
        {
          ret.Add(info.MusicID);
        }
      }
      return ret;
    }

    public List<string> GetIntroTracksByAge(string ageTechName)
    {
      List<string> ret = new List<string>();

      string ageTechNameUpper = ageTechName.ToUpperInvariant();

      // look in music tool XML
      foreach (AMusicTrackInfo t in MusicTrackInfo)
      {
        // Age names are matched without regard to case.
        if (t.IsAgeIntro && t.Age.ToUpperInvariant().CompareTo(ageTechNameUpper) == 0)
        {
          ret.Add(t.MusicID);
        }
      }
      return ret;
    }

    #region Cosmetic Stuff

    /// <summary>
    /// Effective volume is the music slider times the global master volume.
    /// </summary>
    public float GetVolume()
    {
      return BaseVolume * ASoundManager.MasterVolume;
    }

    public void SetVolume(float v)
    {
      this.BaseVolume = v;
      UpdateAudioSourceVolume();
    }

    public void UpdateAudioSourceVolume()
    {
      // when we're fading out, we naturally still want to set the volume on each frame
      // update for the fade out interval
      AudioSource src = GetComponent<AudioSource>();
      // Skipped while fading so the slider does not overwrite the fade level; Update applies the
      // new base volume on the next fade step.
      if (this.FadeOutStartTime == 0f && src != null)
      {
        src.volume = GetVolume();
      }

      // update the Gui Slider too, if we're on that screen
      if (AMainMenuPanel.Instance != null)
      {
        AMainMenuPanel.Instance.UpdateVolume();
      }
    }

    public void BeginFadeOut(float fadeTime, bool killAtEnd = false)
    {
      // this will initiate the music fading out over time until it dies in Update()
      FadeOutStartTime = Time.fixedTime;
      this.FadeOutInterval = fadeTime;
      this.KillSelfOnFadeOut = killAtEnd;

      // logging
      if (MusicLogging)
      {
        AudioSource src = GetComponent<AudioSource>();
        if (src.isPlaying == true)
        { // logging
          ALogger.Log(string.Format("MusicManager: beginning fade out of {0}", src.clip));
        }
        else
        {
          ALogger.Log("MusicManager: Setting fade out for next clip");
        }
      }

      // if we are killed, we want to make it so nobody can get to our zombie
      // instance, the next guy will construct a fresh instance ( after we are
      // killed off )
      if (KillSelfOnFadeOut)
      {
        // Cleared at once, so callers stop using this instance before it is destroyed.
        AMusicManager.Instance = null;
      }
    }

    // this is when the game is over and music should stop
    public void Disable()
    {
      AudioSource src = GetComponent<AudioSource>();
      src.Stop();
      IsActive = false;
    }

    public AMusicTrackInfo GetTrackInfo(string musicID)
    {
      for (int i = 0; i < MusicTrackInfo.Count; ++i)
      {
        AMusicTrackInfo info = MusicTrackInfo[i];
        if (info.MusicID.CompareTo(musicID) == 0)
        {
          return info;
        }
      }
      return null;
    }

    // This flag gets flipped to false when we're playing a game
    // and there's actually an "age" transition pertinent to this moment
    // in time.  When we switch like that, the AMusicManager starts
    // and its state gets initialized, and when the age intro is played
    // the flag gets flipped
    public void SetReadyForAgeIntro(bool isReadyForAgeIntro)
    {
      this.IsReadyForAgeIntro = isReadyForAgeIntro;
    }

    /// <summary>
    /// Fades out now, then Update waits for SetReadyForAgeIntro(true) and plays the intro with no
    /// delay.
    /// </summary>
    public void OnAgeEntered()
    {
      this.BeginFadeOut(0.5f, false);
      this.HasPlayedAgeIntro = false;
      this.IsReadyForAgeIntro = false;
      this.InitialDelay = 0f; // don't pause when we play the next age intro music track
    }

    #endregion
  }
}
