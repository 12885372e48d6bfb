/*
 * Plays named sound events as one-shot clips or looping sources, picking among the variant clips
 * that an XML mapping file assigns to each event name. In Start the XML is deserialized into
 * mappings, and each mapping is cached by loading its clip from Resources. The clip goes into
 * SoundEventDict and the mapping into SoundMappingDict at the same list position, so one random
 * index selects a clip together with its volume, repeat interval and ducking settings. Play
 * requests pass through PlaySoundForEvent. It can defer a request to a queue that Update drains,
 * throttle repeats using LastEventTimes, and duck music or ambient audio. Customized lookups build
 * keys such as "Event-Custom-Era" and fall back to shorter keys.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;

namespace ElveNo
{
    // Monobehavior defining a singleton instance to manage sound effects
    public class ASoundManager : MonoBehaviour
    {
        /// <summary>
        /// Read once in Start. Its text must deserialize as a list of ASoundEventMapping, and
        /// leaving it unassigned throws when the text is read.
        /// </summary>
        public TextAsset SoundMappingXML;
        /// <summary>
        /// Disable counter, not a flag: sound plays only while it is zero or below, so nested
        /// disables need the same number of enables.
        /// </summary>
        protected int SoundDisabled = 0;
        public GameObject DialogLooper;


        /// <summary>
        /// Every mapping loaded from XML or added through CreateSoundMapping. Playback reads the
        /// dictionaries below, not this list.
        /// </summary>
        protected List<ASoundEventMapping> SoundEvents = new List<ASoundEventMapping>();
        /// <summary>
        /// Per event, one entry per cached variant. A mapping with no sound file adds a null entry
        /// so that indexes keep matching SoundMappingDict.
        /// </summary>
        protected Dictionary<string, List<AudioClip>> SoundEventDict = new Dictionary<string, List<AudioClip>>();
        /// <summary>
        /// Parallel to SoundEventDict: the mapping at index i describes the clip at index i. Both
        /// lists are appended together or not at all.
        /// </summary>
        protected Dictionary<string, List<ASoundEventMapping>> SoundMappingDict = new Dictionary<string, List<ASoundEventMapping>>();
        /// <summary>
        /// Time.fixedTime of the last accepted play per event. It is written only for variants
        /// whose MinRepeatInterval is above zero.
        /// </summary>
        protected Dictionary<string, float> LastEventTimes = new Dictionary<string, float>();

        /// <summary>
        /// Deferred plays, checked each frame in Update.
        /// </summary>
        protected List<ASoundDelayEntry> SoundDelayEntries = new List<ASoundDelayEntry>();

        /// <summary>
        /// Codes already used by PlaySoundForUniqueEvent. Nothing in this class removes them, so
        /// each code plays at most once while the manager lives.
        /// </summary>
        protected Dictionary<string, float> UniqueSoundCodeTable = new Dictionary<string, float>();

        /// <summary>
        /// Assigned by the first manager to wake. Later duplicates destroy their own GameObject.
        /// </summary>
        [HideInInspector]
        public static ASoundManager Instance;

        /// <summary>
        /// Effect volume in 0..1, set from the effect-volume option divided by 100.
        /// </summary>
        public float BaseVolume = 1f;
        /// <summary>
        /// Static and shared by every manager. It multiplies BaseVolume here and is pushed to the
        /// music and ambient managers by SetMasterVolume.
        /// </summary>
        public static float MasterVolume = 1f;

        /// <summary>
        /// When true, playback choices are written to the log.
        /// </summary>
        public static bool SoundLogging = false;

        // Built-in sounds.  The rest are designer defined through the XML event mapping file.
        public static string cFXBasicButton = "BasicButton";
        /// <summary>
        /// These constants are only lookup keys; an event makes no sound unless the XML maps it.
        /// </summary>
        public static string cFXNewGameLaunch = "NewGameLaunch";
        public static string cFXCardFlip = "CardFlip";

        public static string cFXEnemyTierAdvance = "EnemyTierAdvance";
        public static string cFXEventCard = "EventCard";
        public static string cFXAdventureChoice = "AdventureChoice";
        public static string cFXAdventureDrawAgain = "AdventureDrawAgain";
        public static string cFXAdventureStart = "AdventureStart";

        public static string cFXMoveCommand = "MoveCommand";
        public static string cFXMoveFailed = "MoveFailed";
        public static string cFXDialogOpen = "DialogOpen";
        public static string cFXDialogClose  = "DialogClose";
        public static string cFXEntityClicked = "EntityClicked"; 

        public static string cFXChallengeDieLanded = "ChallengeDieLanded";
        public static string cFXCombatDieResisted = "CombatDieResisted";

        public static string cFXCombatAttack = "CombatAttack";
        public static string cFXCombatStart = "CombatStart";
        public static string cFXCombatWin = "CombatWin";
        public static string cFXCombatLoss  = "CombatLoss";
        public static string cFXCombatInitiate  = "CombatInit";

        public static string cFXCardCollection = "CardCollection";
        public static string cFXStoryObjectiveComplete = "StoryObjectiveComplete";
        public static string cFXEnemyCard = "EnemyCard";

        public static string cFXTechSelected = "TechSelected";
        public static string cFXResearchComplete = "ResearchComplete";
        public static string cFXUIFailure = "UIFailure";
        public static string cFXUICancel = "UICancel";
        public static string cFXUIPointerEnter = "UIPointerEnter";
        
        public static string cFXImprovementBuilt = "ImprovementBuilt";
        public static string cFXCapitalRushBuy = "CapitalRushBuy";
        public static string cFXCapitalViewOpened = "CapitalViewOpened";
        public static string cFXCapitalViewClosed = "CapitalViewClosed";
        public static string cFXDiplomaticEventNegative = "DiplomaticEventNegative";
        
        public static string cFXMapCreateComplete = "MapCreateComplete";
        public static string cFXMapLoadComplete = "MapLoadComplete";
        public static string cFXCityAttackPrepare = "CityAttackPrepare";
        public static string cFXCityAttackExecute = "CityAttackExecute";
        public static string cFXUICityTabButtonPressed = "CityTabButtonPressed";
        public static string cFXCultureMeterFull = "CultureMeterFull";
        public static string cFXCulturePowerPanelOpen = "CulturePowerPanelOpen";
        public static string cFXDirectPowerPanelOpen = "DirectPowerPanelOpen";
        public static string cFXDomainNodePurchased = "DomainNodePurchased";
        public static string cFXDomainSelected = "DomainSelected";
        /// <summary>
        /// The hyphen matches the suffix format of the customized lookups, so
        /// PlayCustomizedSoundEvent("DomainBrowser", "Standard") builds this same key.
        /// </summary>
        public static string cFXDomainBrowserStandard = "DomainBrowser-Standard";
        public static string cFXDomainBrowserGovernment = "DomainBrowser-Government";
        public static string cFXDomainViewerOpen = "DomainViewerOpen";
        public static string cFXPowerPickerLensSelected = "PowerPickerLensSelected";
        public static string cFXPowerPickerButtonClicked = "PowerPickerButtonClicked";
        public static string cFXPowerPickerClosed = "PowerPickerClosed";
        public static string cFXImprovementPickerOpen = "ImprovementPickerOpen";
        public static string cFXImprovementPickerClose = "ImprovementPickerClose";
        public static string cFXImprovementPickerSelection = "ImprovementPickerSelection";   
        public static string cFXUndoButtonPressed = "UndoButtonPressed";
        public static string cFXCulturePowerValidTarget = "CulturePower-ValidTarget";
        public static string cFXImpassableTerrain = "ImpassableTerrain";
        public static string cFXUATransportLoaded = "UnitActionTransportLoaded";
        public static string cFXUATransportUnloaded = "UnitActionTransportUnloaded";
        public static string cFXImprovementRazed = "ImprovementRazed";
        public static string cFXBuildSelect = "BuildSelect";
        public static string cFXTownSpecializationSet = "TownSpecializationSet";
        public static string cFXReligionCreated = "ReligionCreated";
        public static string cFXWorkerLocked = "WorkerLocked";
        public static string cFXWorkerUnlocked = "WorkerUnlocked";
        public static string cFXEntityDelete = "EntityDelete";
        public static string cFXVassalIntegrate = "VassalIntegrate";
        /// <summary>
        /// Shares the "EntityDelete" key with cFXEntityDelete, so both play whatever that event is
        /// mapped to.
        /// </summary>
        public static string cFXVassalDestroy = "EntityDelete";

        /// <summary>
        /// Only the surviving instance registers option listeners, so volume option changes reach
        /// only that one.
        /// </summary>
        public void Awake()
        {
            if (Instance != null)
            {
                Destroy(this.gameObject);
            }
            else
            {
                Instance = this;
                DontDestroyOnLoad(this);

                // Options report 0..100. For example, 75 becomes a BaseVolume of 0.75.
                AOptionsManager.AddFloatChangedListener(AOptionsManager.cOptionEffectVolume, value => SetVolume(value / 100.0f));
                AOptionsManager.AddFloatChangedListener(AOptionsManager.cOptionMasterVolume, value => SetMasterVolume(value / 100.0f));
            }
        }

        // Start is called before the first frame update
        void Start()
        {
            // Mappings are built in Start, after every Awake. Any request made earlier finds no
            // key and returns false.
            CreateEventDictionary();
        }

        protected void CreateEventDictionary()
        {
            // Replaces SoundEvents. Runtime mappings added before this point drop out of the list
            // but stay cached in the dictionaries.
            LoadSoundMappings(SoundMappingXML);

            // Several mappings with the same EventName each append a variant to that event.
            foreach (ASoundEventMapping sem in SoundEvents)
            {
                string eventName = sem.EventName;
                CacheSoundForSoundEventMapping(eventName, sem);
            }
        }

        /// <summary>
        /// Adds a runtime variant to evName. Any other settings keep the defaults of a new
        /// ASoundEventMapping.
        /// </summary>
        public void CreateSoundMapping(string evName, string soundFXName)
        {
            ASoundEventMapping sem = new ASoundEventMapping();
            sem.EventName = evName;
            sem.SoundFXName = soundFXName;

            SoundEvents.Add(sem);
            CacheSoundForSoundEventMapping(evName, sem);
        }

        public void CacheSoundForSoundEventMapping(string eventName, ASoundEventMapping sem)
        {
            // A mapping without an event name cannot be looked up, so it is logged and skipped.
            if (String.IsNullOrEmpty(eventName))
            {
                string audioName = (string.IsNullOrEmpty(sem.SoundFXName)) ? "empty" : sem.SoundFXName;
                ALogger.LogWarning("SoundManager: Trying to cache sound with empty event name.  Audio was " + audioName + ".");
                return;
            }

            // The key is created before the clip is known to load. If the load then fails, the
            // event can exist with zero variants.
            if (!SoundEventDict.ContainsKey(eventName))
            {
                SoundEventDict.Add(eventName, new List<AudioClip>());
                SoundMappingDict.Add(eventName, new List<ASoundEventMapping>());
            }

            if (string.IsNullOrEmpty(sem.SoundFXName))
            {
                // The null slot keeps clip and mapping indexes aligned, and the mapping still
                // counts as a variant.
                SoundEventDict[eventName].Add(null);
                SoundMappingDict[eventName].Add(sem);
            }
            else
            {
                // A SoundFXName of "UI/Click", for example, loads the resource at Sounds/UI/Click.
                string path = String.Format("Sounds/{0}", sem.SoundFXName);
                AudioClip clip = Resources.Load(path) as AudioClip;

                // On a missing clip neither list grows, which preserves alignment but drops that
                // variant.
                if (clip == null)
                {
                    ALogger.LogWarningFormat("Could not find sound effect {0}", path);
                    return;
                }
                else
                {
                    SoundEventDict[eventName].Add(clip);
                    SoundMappingDict[eventName].Add(sem);
                }
            }
        }

        /// <summary>
        /// Deserialization throws on malformed XML. The result is copied into SoundEvents after
        /// clearing it.
        /// </summary>
        private void LoadSoundMappings(TextAsset soundMapText)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(List<ASoundEventMapping>));

            List<ASoundEventMapping> soundEvents;

            using (Stream stream = AGame.GenerateStreamFromString(soundMapText.text))
            {
                soundEvents = serializer.Deserialize(stream) as List<ASoundEventMapping>;
            }

            SoundEvents.Clear();
            for (int i = 0; i< soundEvents.Count; i++)
            {
                SoundEvents.Add(soundEvents[i]);
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Due entries are collected first and removed afterwards, because removing from the
            // list inside its own foreach would throw.
            List<ASoundDelayEntry> removalList = new List<ASoundDelayEntry>();

            foreach (ASoundDelayEntry entry in SoundDelayEntries)
            {
                // Uses the same Time.fixedTime clock as AddDelayedPlaySound, so an entry fires on
                // the first frame whose fixed time reaches PlayTime.
                if (Time.fixedTime >= entry.PlayTime)
                {
                    // A zero delay never re-queues, so the list is not changed while it is being
                    // enumerated. The loading and enabled checks apply again here, so a deferred
                    // sound is dropped if sound is off when it comes due.
                    PlaySoundForEvent(entry.SoundEvent, 0.0f);
                    removalList.Add(entry);
                }
            }

            foreach (ASoundDelayEntry entry in removalList)
            {
                SoundDelayEntries.Remove(entry);
            }
        }

        /// <summary>
        /// Nothing checks for duplicates. Queuing the same event twice plays it twice.
        /// </summary>
        public void AddDelayedPlaySound(string evType, float delayTime)
        {
            ASoundDelayEntry newEntry = new ASoundDelayEntry();
            newEntry.SoundEvent = evType;
            // For example, at a fixed time of 10.0 a delay of 0.5 gives a PlayTime of 10.5.
            newEntry.PlayTime = Time.fixedTime + delayTime;

            SoundDelayEntries.Add(newEntry);

        }

        public void PlaySoundForUniqueEvent(string soundCode, string evType, float delayTime = 0f)
        {
            // Check for sound code
            if (UniqueSoundCodeTable.ContainsKey(soundCode))
                return;

            // The code is recorded before playing, so it is used up even when PlaySoundForEvent
            // declines because the game is loading or sound is off.
            UniqueSoundCodeTable.Add(soundCode, Time.fixedTime);

            PlaySoundForEvent(evType, delayTime);
        }

        /// <summary>
        /// The enum member's name is the lookup key.
        /// </summary>
        public void PlaySoundForEvent(SoundEventType evType, float delayTime = 0.0f)
        {
            PlaySoundForEvent(evType.ToString(), delayTime);
        }

        /// <summary>
        /// Checks run in order: loading, then disabled, then delay, then whether the event has any
        /// variants. It returns false if nothing will play and true if a clip was played, queued,
        /// or skipped for the repeat interval.
        /// </summary>
        public bool PlaySoundForEvent(string evType, float delayTime = 0.0f)
        {
            if (AApplicationState.IsGameLoading())
            {
                return false;
            }
            else if (!IsSoundEnabled())
            {
                return false;
            }
            else if (delayTime > 0.01f)
            {
                // Delays of 0.01 seconds or less play at once. A queued play reports true before
                // anything is heard.
                AddDelayedPlaySound(evType, delayTime);
                return true;
            }
            else if (!SoundEventDict.ContainsKey(evType) || (SoundEventDict[evType] == null) || SoundEventDict[evType].Count == 0)
                return false;

            List<AudioClip> clipList = SoundEventDict[evType];

            // With a single variant, index 0 is used and no random number is drawn.
            int rndClipIndex = 0;
            if (clipList.Count > 1)
            {
                // The integer Random.Range excludes its upper bound, so the index falls in
                // 0..Count-1.
                rndClipIndex = UnityEngine.Random.Range(0, clipList.Count);
            }

            // Relies on SoundMappingDict being aligned with the clip list, so the settings belong
            // to the chosen clip.
            ASoundEventMapping sem = SoundMappingDict[evType][rndClipIndex];

            // The manager's own AudioSource. Its volume is BaseVolume * MasterVolume, set by
            // UpdateAudioSourceVolume.
            AudioSource audioSource = GetComponent<AudioSource>();

            // Passed to PlayOneShot as a scale on the source volume. For example, 0.8 with a
            // source volume of 0.5 is heard at 0.4.
            float vol = sem.Volume;

            // The interval comes from the randomly chosen variant, but the timestamp is shared by
            // the whole event.
            if (sem.MinRepeatInterval > 0f)
            {
                // An event never played counts as last played at time 0. For example, with an
                // interval of 0.5 and a last play at 3.0, a request at 3.2 gives 0.2 and is
                // skipped.
                float lastTimeSince = Time.fixedTime - GetLastTimePlayed(evType);

                if (lastTimeSince < sem.MinRepeatInterval)
                {
                    if (SoundLogging)
                        Debug.Log(String.Format("SoundManager: PlaySoundForEvent chose {0} but already playing ({1} seconds before repeat allowed)", evType, lastTimeSince));

                    // A throttled request still returns true, so callers cannot tell it apart from
                    // a real play.
                    return true;
                }
                else
                {
                    // The timestamp advances only when the sound actually plays, so rapid repeats
                    // do not keep extending the block.
                    UpdateEventTime(evType);
                }   
            }

            // Ducking starts before the clip plays and is skipped when the relevant manager is
            // absent.
            if (sem.DuckMusicSeconds > 0f)
            {
                if (AMusicManager.Instance != null)
                {
                    AMusicManager.Instance.DuckMusic(sem.DuckMusicSeconds, 0.15f);
                }
            }

            if (sem.DuckAmbientSeconds > 0f)
            {
                if (AAmbientSoundManager.Instance != null)
                {
                    AAmbientSoundManager.Instance.DuckAmbient(sem.DuckAmbientSeconds, 0.15f);
                }
            }

            AudioClip clip = clipList[rndClipIndex];
            if (SoundLogging)
                ALogger.Log(LogType.LT_SUPPRESSED, "SoundManager: PlaySoundForEvent " + evType + " using " + clip.name);

            // The chosen clip plays on the manager's source without replacing any one-shots
            // already playing.
            audioSource.PlayOneShot(clip, vol);

            return true;
        }

        /// <summary>
        /// Tries "eventName-entTypeID", then a random tag found under the root eventName + "Sound",
        /// then the plain eventName. For example, "Attack" with entity type "Archer" tries
        /// "Attack-Archer", then a tag under "AttackSound", then "Attack".
        /// </summary>
        public bool PlaySoundForEntityCheckingTags(string eventName, AEntityInfo entityInfo, string entTypeID, float delayTime)
        {
            string finalEventName = String.Format("{0}-{1}", eventName, entTypeID);
            // Only the key's existence is checked here. An entity key with no variants returns
            // false without falling back, unlike the tag branch below, which also requires
            // variants.
            if (SoundEventDict.ContainsKey(finalEventName))
            {
                return PlaySoundForEvent(finalEventName, delayTime);
            }

            List<String> tagList = entityInfo.GetTagsFromRoot(eventName + "Sound");

            // If the randomly chosen tag has no usable entry, the other tags are not tried and the
            // plain event plays instead.
            if (tagList.Count > 0)
            {
                int rndIndex = UnityEngine.Random.Range(0, tagList.Count);

                finalEventName = tagList[rndIndex];

                if (SoundEventDict.ContainsKey(finalEventName))
                {
                    if ((SoundEventDict[finalEventName] != null) && SoundEventDict[finalEventName].Count > 0)
                    {
                        return PlaySoundForEvent(finalEventName, delayTime);
                    }
                }
            }

            return PlaySoundForEvent(eventName, delayTime);
        }

        /// <summary>
        /// A non-empty "EntityAudioEvent-evType" value in the entity's game data is played in
        /// addition to the customized event, not instead of it. The return value reflects only the
        /// customized event.
        /// </summary>
        public bool PlaySoundForEntityEvent(string evType, AEntity ent, float delayTime = 0.0f, bool allowEraSpecific = false)
        {
            AGameData gameData = ent.GetComponent<AGameData>();

            string eventOverrideName = string.Format("EntityAudioEvent-{0}", evType);

            string overrideVal = gameData.GetStringValue(eventOverrideName);

            if (!string.IsNullOrEmpty(overrideVal))
                PlaySoundForEvent(overrideVal, delayTime);

            return PlayCustomizedSoundEvent(evType, ent.TypeID, delayTime, allowEraSpecific);
        }

        /// <summary>
        /// Checks only the custom key and its era variant, not the generic fallbacks
        /// PlayCustomizedSoundEvent would use. An empty customName is not special-cased here, so
        /// that key ends in a bare hyphen.
        /// </summary>
        public bool HasCustomizedSoundEvent(string evType, string customName, bool allowEraSpecific)
        {
            string finalEventName = string.Format("{0}-{1}", evType, customName);

            Era era = Era.Stone;
            // Without a tech manager the current era cannot be found, so era keys are skipped.
            if (ATechManager.Instance == null)
                allowEraSpecific = false;

            if (allowEraSpecific)
            {
                int ageNumber = ATechManager.Instance.GetLatestChosenAgeNumber();
                era = ATechManager.Instance.GetEraOfAge(ageNumber);

                string eraEventName = string.Format("{0}-{1}", finalEventName, era);
                if (SoundEventDict.ContainsKey(eraEventName))
                    return true;
            }

            if (SoundEventDict.ContainsKey(finalEventName))
                return true;

            return false;

        }

        /// <summary>
        /// The lookup order is evType-custom-era, evType-custom, evType-era, then evType. For
        /// example, "Build" and "Farm" in the Stone era try "Build-Farm-Stone", "Build-Farm",
        /// "Build-Stone", then "Build".
        /// </summary>
        public bool PlayCustomizedSoundEvent(string evType, string customName, float delayTime = 0.0f, bool allowEraSpecific = false)
        {
            // An empty customName makes the first two keys the same plain event name.
            string finalEventName = string.IsNullOrEmpty(customName) ? evType : string.Format("{0}-{1}", evType, customName);

            Era era = Era.Stone;
            if (ATechManager.Instance == null)
                allowEraSpecific = false;

            if (allowEraSpecific)
            {
                int ageNumber = ATechManager.Instance.GetLatestChosenAgeNumber();
                era = ATechManager.Instance.GetEraOfAge(ageNumber);

                string eraEventName = string.Format("{0}-{1}", finalEventName, era);
                // The first key that exists wins, even if it has no playable variants, in which
                // case PlaySoundForEvent returns false.
                if (SoundEventDict.ContainsKey(eraEventName))
                    return PlaySoundForEvent(eraEventName, delayTime);
            }

            if (SoundEventDict.ContainsKey(finalEventName))
                return PlaySoundForEvent(finalEventName, delayTime);

            // Fall back on generic
            if (SoundLogging)
                ALogger.Log(LogType.LT_SUPPRESSED, "SoundManager: No entry for " + finalEventName);

            if (allowEraSpecific)
            {
                string eraEventName = string.Format("{0}-{1}", evType, era);
                if (SoundEventDict.ContainsKey(eraEventName))
                    return PlaySoundForEvent(eraEventName, delayTime);
            }

            // The last resort returns false if even the generic event is unmapped.
            return PlaySoundForEvent(evType, delayTime);

            
        }
        
        /// <summary>
        /// A zero fade kills the source's tweens and stops it at once. Otherwise the volume tweens
        /// to 0 and the source is left playing silently until it is stopped or reused.
        /// </summary>
        public void StopLoopedSound(GameObject audioSourceObj, float fadeOutDuration)
        {
            if (audioSourceObj == null)
            {
                ALogger.LogWarning("StopLoopedSound called with null object!");
                return;
            }
            
            AudioSource audioSource = audioSourceObj.GetComponent<AudioSource>();

            if (fadeOutDuration == 0.0f)
            {
                audioSource.DOKill();
                audioSource.Stop();
            }
            else
                DOTweenModuleAudio.DOFade(audioSource, 0.0f, fadeOutDuration);
        }

        /// <summary>
        /// Resolves the clip with the same fallback order as PlayCustomizedSoundEvent, but eraName
        /// can force a particular era suffix. The source is always stopped first, so an unresolved
        /// event leaves it silent.
        /// </summary>
        public void PlayLoopedSound(GameObject audioSourceObj, string evType, string customName, float fadeInTime, string eraName = "")
        {
            if (!IsSoundEnabled())
                return;

            ASoundEventMapping sem;
            string resolvedEventName;
            int numVariants;
            // Debug output is off here. sem comes back null when the event or its mapping list
            // cannot be resolved.
            AudioClip clip = GetCustomizedAudioClip(evType, customName, out sem, out resolvedEventName, out numVariants, false, eraName);

            // Stopping with zero fade also ends any fade-out still running from an earlier stop,
            // since it kills the source's tweens before halting playback.
            StopLoopedSound(audioSourceObj, 0.0f); // Stop any currently playing

            if (sem == null)
                return;

            // This is the caller's source, not the manager's, so its volume must include every
            // factor explicitly.
            AudioSource audioSource = audioSourceObj.GetComponent<AudioSource>();

            audioSource.loop = true;

            // For example, a mapping volume of 0.8, BaseVolume 0.5 and MasterVolume 1 give 0.4.
            float vol = sem.Volume * BaseVolume * MasterVolume;
            if (fadeInTime == 0.0f)
            {
                audioSource.volume = vol;
            }
            else
            {
                // Starting from silence makes the fade-in audible from the first frame.
                audioSource.volume = 0.0f;
                DOTweenModuleAudio.DOFade(audioSource, vol, fadeInTime);
            }

           

            audioSource.clip = clip;

            audioSource.Play();

            if (SoundLogging)
                ALogger.Log(LogType.LT_SUPPRESSED, string.Format("SoundManager: LoopedSound {0} using {1} volume={2}", resolvedEventName, clip.name, vol));
        }

        /// <summary>
        /// Resolves like PlayCustomizedSoundEvent but returns the clip and its mapping instead of
        /// playing it. eraName is honoured only when a tech manager exists, because era keys are
        /// skipped otherwise.
        /// </summary>
        public AudioClip GetCustomizedAudioClip(string evType, string customName, out ASoundEventMapping sem, out string resolvedEventName, out int numVariants, bool showDebug = false, string eraName = "")
        {
            numVariants = 0;
            string finalEventName = string.IsNullOrEmpty(customName) ? evType : string.Format("{0}-{1}", evType, customName);

            Era era = Era.Stone;
            bool allowEraSpecific = true;

            if (ATechManager.Instance == null)
                allowEraSpecific = false;

            if (allowEraSpecific)
            {              

                int ageNumber = ATechManager.Instance.GetLatestChosenAgeNumber();
                era = ATechManager.Instance.GetEraOfAge(ageNumber);

                // An empty eraName means the current era. A supplied name such as "Stone" forces
                // that suffix in both era lookups.
                if (string.IsNullOrEmpty(eraName))
                    eraName = string.Format("{0}", era);
                
                string eraEventName = finalEventName + "-" + eraName;
                if (SoundEventDict.ContainsKey(eraEventName))
                {
                    resolvedEventName = eraEventName;                  
                    if (showDebug)
                        ALogger.Log(LogType.LT_SUPPRESSED, "SoundManager: Playing CustomizedAudioClip " + eraEventName);

                    return GetClipForEvent(eraEventName, out sem, out numVariants);
                }
            }

            if (SoundEventDict.ContainsKey(finalEventName))
            {
                resolvedEventName = finalEventName;

                if (showDebug)
                    ALogger.Log(LogType.LT_SUPPRESSED, "SoundManager: Playing CustomizedAudioClip " + finalEventName);

                return GetClipForEvent(finalEventName, out sem, out numVariants);
            }

            if (allowEraSpecific)
            {
                // The era fallback without the custom part uses the same eraName, forced or
                // current.
                string eraEventName = evType + "-" + eraName;
                if (SoundEventDict.ContainsKey(eraEventName))
                {
                    resolvedEventName = eraEventName;                   
                    if (showDebug)
                        ALogger.Log(LogType.LT_SUPPRESSED, "SoundManager: Playing CustomizedAudioClip " + eraEventName);

                    return GetClipForEvent(eraEventName, out sem, out numVariants);
                }
            }

            // resolvedEventName is set to evType even when that key is missing; sem then comes
            // back null and the clip is null.
            resolvedEventName = evType;
            if (showDebug)
            {
                if (SoundEventDict.ContainsKey(resolvedEventName))
                {
                    ALogger.Log(LogType.LT_SUPPRESSED, "SoundManager: Playing CustomizedAudioClip " + resolvedEventName);
                }
                else
                {
                    ALogger.Log(LogType.LT_SUPPRESSED, "SoundManager: NO MATCH for CustomizedAudioClip " + resolvedEventName);
                }
            }

            return GetClipForEvent(evType, out sem, out numVariants);
        }

        /// <summary>
        /// Picks a random variant and returns its clip with the matching mapping. numVariants
        /// reports the clip count even on the paths that then return null.
        /// </summary>
        public AudioClip GetClipForEvent(string evType, out ASoundEventMapping sem, out int numVariants)
        {
            numVariants = 0;
            if (!SoundEventDict.ContainsKey(evType) || (SoundEventDict[evType] == null))
            {
                sem = null;
                return null;
            }

            List<AudioClip> clipList = SoundEventDict[evType];
            // An event key with no variants gives a count of 0 and index 0. The bounds check below
            // then catches this and returns null.
            numVariants = clipList.Count;            

            int rndClipIndex = 0;
            if (clipList.Count > 1)
            {
                rndClipIndex = UnityEngine.Random.Range(0, clipList.Count);
            }

            if (!SoundMappingDict.ContainsKey(evType))
            {
                ALogger.LogWarning("SoundMappingDict does not have key " + evType);
                sem = null;
                return null;
            }

            List<ASoundEventMapping> semList = SoundMappingDict[evType];

            // Triggers when the two lists are shorter than expected, including the zero-variant
            // case.
            if (rndClipIndex >= semList.Count)
            {
                ALogger.LogWarning(string.Format("SoundMappingDict for {0} has {1} entries, clip index {2} is out of bounds!", evType, semList.Count, rndClipIndex));
                sem = null;
                return null;
            }

            sem = semList[rndClipIndex];

            AudioClip clip = clipList[rndClipIndex];
            if (SoundLogging)
                ALogger.Log("SoundManager: GetClipForEvent " + evType + " using " + clip.name);

            return clip;
        }

        /// <summary>
        /// 0 for an event never played, which makes the repeat check measure from game start.
        /// </summary>
        public float GetLastTimePlayed(string evType)
        {
            if (LastEventTimes.ContainsKey(evType))
                return LastEventTimes[evType];

            return 0f;
        }

        public void UpdateEventTime(string evType)
        {
            if (LastEventTimes.ContainsKey(evType))
            {
                LastEventTimes[evType] = Time.fixedTime;

            }
            else
            {
                LastEventTimes.Add(evType, Time.fixedTime);
            }
        }

        /// <summary>
        /// Turns a stat change on an entity into "StatChange-Up-name" or "StatChange-Down-name". A
        /// non-empty "SoundOverride-" value stored under that event name in the entity's game data
        /// replaces it. Objects without AEntity, and data names without the stat prefix, are
        /// ignored.
        /// </summary>
        public void OnGameDataChange(GameObject changeObj, string dataName, float deltaVal)
        {
            AEntity entity = changeObj.GetComponent<AEntity>();
                
            bool entityIsValid = false;
            if (entity != null)
                entityIsValid = true;
          
            if (!entityIsValid)
                return;
            
            if (!dataName.StartsWith(AGame.cGameDataStatPrefix))
                return;

            string soundEvent = "";

            // A delta of exactly zero counts as Down.
            if (deltaVal > 0f)
            {
                soundEvent = String.Format("StatChange-Up-{0}", dataName);
            }
            else
            {
                soundEvent = String.Format("StatChange-Down-{0}", dataName);
            }

            // Assumes the object also carries AGameData.
            string soundOverride = changeObj.GetComponent<AGameData>().GetStringValue(String.Format("SoundOverride-{0}", soundEvent));
            if (!string.IsNullOrEmpty(soundOverride))
            {
                soundEvent = soundOverride;
            }

            PlaySoundForEvent(soundEvent, 0f);
        }

        /// <summary>
        /// Master volume reaches this manager's source and, when they exist, the ambient and music
        /// managers.
        /// </summary>
        public void SetMasterVolume(float v)
        {
            MasterVolume = v;

            UpdateAudioSourceVolume();
            if (AAmbientSoundManager.Instance != null)
                AAmbientSoundManager.Instance.UpdateAudioSourceVolume();

            if (AMusicManager.Instance != null)
                AMusicManager.Instance.UpdateAudioSourceVolume();
        }

        /// <summary>
        /// Affects only this manager's source.
        /// </summary>
        public void SetVolume(float v)
        {
            BaseVolume = v;

            UpdateAudioSourceVolume();
        }

        /// <summary>
        /// One-shot volumes scale from this value, so changing it also changes later PlayOneShot
        /// levels.
        /// </summary>
        public void UpdateAudioSourceVolume()
        {
            AudioSource audioSource = GetComponent<AudioSource>();

            if (audioSource != null)
                audioSource.volume = BaseVolume * MasterVolume;
        }

        public bool IsSoundEnabled()
        {
            if (SoundDisabled > 0)
                return false;
            
            return true;
        }

        /// <summary>
        /// A disable adds one and an enable subtracts one. An unmatched enable takes the counter
        /// below zero, which is logged but still counts as enabled. For example, from -1 a single
        /// disable gives 0, and sound keeps playing.
        /// </summary>
        public void SetSoundEnabled(bool v)
        {
            if (!v)
                SoundDisabled++;
            else
            {
                SoundDisabled--;
                if (SoundDisabled < 0)
                {
                    ALogger.LogWarning(string.Format("SoundDisabled went negative ({0})!", SoundDisabled));
                }
            }
        }
    }
}
