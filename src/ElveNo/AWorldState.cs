/*
 * Snapshots the running game into serializable lists and fields, and rebuilds a game from them.
 * Capture pulls state from the game, map, manager and player singletons in a fixed sequence, and
 * CaptureEntityState gathers per-entity state. Apply tears down the existing locations, then
 * recreates players, game state, terrain, locations and entities. After that it restores decks,
 * combat, cities and towns (which look up their entities by ID), landmarks, network and alerts,
 * and finishes with post-load passes and current-player selection. CaptureInfo and
 * CaptureCloudHotseatInfo fill save-file metadata and touch none of the world fields.
 */
using ElveNo;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

namespace ElveNo
{

/// <summary>
/// The public fields are the saved data. List fields start as empty lists, while SharedAttachments,
/// MapParams and DebugSnapshots stay null until Capture or a load sets them.
/// </summary>
[System.Serializable]
public class AWorldState
{
    public string UserTitle;
    public bool IsAutoSave;
    public List<AEntityState> Entities = new List<AEntityState>();
    /// <summary>
    /// Kept apart from Entities: CaptureEntityState skips the shared attachments object in its loop
    /// and stores it here, and Apply restores it onto the existing object instead of creating a new
    /// one.
    /// </summary>
    public AEntityState SharedAttachments;
    public List<ADeck> ManagedDecks = new  List<ADeck>();
    public List<ALocationState> Locations = new List<ALocationState>();
    public AMapCreateParams MapParams;
    public AGameState GameState = new AGameState();
    public List<APlayerState> PlayerStates = new List<APlayerState>();
    public List<ACityState> CityStates = new List<ACityState>();
    public List<ATownState> TownStates = new List<ATownState>();
    public ACombatManagerState CombatManagerState = new ACombatManagerState();
    public List<AGameAlertState> AlertStates = new List<AGameAlertState>();
    public List<AGameAlertState> PendingAlertStates = new List<AGameAlertState>();
    public List<ALooseMeshState> LooseMeshes = new List<ALooseMeshState>();
    public ALandmarkManagerState LandmarkManagerState = new ALandmarkManagerState();
    public ANetworkManagerState NetworkManagerState = new ANetworkManagerState();
    /// <summary>
    /// Player number switched to at the end of Apply; on a network client Apply overwrites it
    /// before switching.
    /// </summary>
    public int CurrentPlayer;
    public AGameSnapshot DebugSnapshots;
    
    /// <summary>
    /// Empty means no lighting profile was active when captured; Apply then leaves lighting
    /// untouched.
    /// </summary>
    public string CurrentLightingProfileName = "";

    public List<AGoodsInfoLoader> GoodsInfoStates = new List<AGoodsInfoLoader>();
    
    /// <summary>
    /// One list for all players: Capture fills it from a single player, and Apply hands the same
    /// list to every player.
    /// </summary>
    public List<ACulturePower> CulturePowers = new List<ACulturePower>();

    /// <summary>
    /// Fills this instance from the live game. Lists are appended to and never cleared, so calling
    /// Capture twice on one instance stores every entity, location, player, city and town twice.
    /// </summary>
    public void Capture()
    {
        CurrentPlayer = AGame.Instance.GetCurrentPlayerNum();
        MapParams = AMapController.Instance.MapParams;

        // Goods info is captured first; Apply likewise restores it before anything else is
        // rebuilt.
        AGoodsManager.Instance.Capture( GoodsInfoStates );
        
        // Entities
        CaptureEntityState();

        // Managed Decks
        ADeckManager.Instance.Capture(ManagedDecks);
        
        // Combat Manager
        ACombatManager.Instance.Capture(CombatManagerState);
        
        // Alerts
        AAlertManager.Instance.Capture(AlertStates, PendingAlertStates);

        // Loose Meshes
        ALooseMeshManager.Instance.Capture(LooseMeshes);

        // Locations
        foreach(ALocation loc in AMapController.Instance.GetAllLocations())
        {
            // Each location gets a fresh state, appended in the order GetAllLocations yields them;
            // Apply recreates locations in that same order.
            ALocationState state = new ALocationState();
            loc.Capture(state);
            Locations.Add(state);
        }

        // Game Object
        AGame.Instance.Capture(GameState);

        // Players & City/Town Related
        List<ACity> allCities = new List<ACity>();
        List<ATown> allTowns = new List<ATown>();

        // Refresh entity and city caches for all players
        foreach (APlayer iterPlayer in AGame.Instance.Players)
        {
            // Caches for every player are rebuilt in a separate pass before any player is
            // captured. As a result, the Capture, GetAllCities and GetAllTowns calls in the next
            // loop all read caches refreshed during this save.
            iterPlayer.FindPlayerEntitiesSlow();
            iterPlayer.ResetCityCache();
            iterPlayer.GetAllCities();
        }
        
        foreach(APlayer iterPlayer in AGame.Instance.Players)
        {
            APlayerState playerState = new APlayerState();
            iterPlayer.Capture(playerState);
            PlayerStates.Add(playerState);

            // Cities and towns are gathered across all players here and captured after the loop,
            // so CityStates and TownStates hold them grouped player by player.
            allCities.AddRange(iterPlayer.GetAllCities());
            allTowns.AddRange(iterPlayer.GetAllTowns());
            // Filled from the first player whose CaptureCulturePowers adds anything. After that
            // the count is above zero and later players are skipped. For example, if player 0 adds
            // entries, players 1 onward never call it.
            if (CulturePowers is null || CulturePowers.Count == 0)
            {
                iterPlayer.CaptureCulturePowers(CulturePowers);
            }
        }
        
        // City & Town State Data
        foreach (ACity iterCity in allCities)
        {
            // Null city entries are skipped rather than written as empty states.
            if (iterCity == null)
            {
                continue;
            }
            ACityState cityState = new ACityState();
            iterCity.Capture(cityState);
            CityStates.Add(cityState);
        }
        
        foreach (ATown iterTown in allTowns)
        {
            ATownState townState = new ATownState();
            iterTown.Capture(townState);
            TownStates.Add(townState);
        }

        // Landmarks
        LandmarkManagerState = new ALandmarkManagerState();
        ALandmarkManager.Instance.Capture(LandmarkManagerState);

        // Network
        NetworkManagerState = new ANetworkManagerState();
        if (ANetworkManager.Instance != null)
        {
            ANetworkManager.Instance.Capture(NetworkManagerState);
        }

        // Lighting Profile
        CurrentLightingProfileName = "";
        if (ALightingManager.Instance.CurrentLightingProfile != null)
        {
            CurrentLightingProfileName = ALightingManager.Instance.CurrentLightingProfile.name;
        }

        // Debug
        DebugSnapshots = AGame.Instance.DebugSnapshots;
    }

    /// <summary>
    /// Adds one state per saveable entity to Entities, then captures the shared attachments object
    /// into its own field. It skips null entities, the shared attachments object itself, characters
    /// that are not alive, and entities whose captured TypeID is empty (logged with name and player
    /// number).
    /// </summary>
    protected void CaptureEntityState()
    {

        IEnumerable<AEntity> allEntities = AGame.Instance.FindAllEntitiesSlow(false);
        foreach (AEntity iterEnt in allEntities)
        {
            // Skip invalid entities
            if (iterEnt == null || iterEnt.gameObject == AGame.Instance.SharedAttachments)
            {
                continue;
            }

            // Do not save character state for dead characters
            AEntityCharacter iterChar = iterEnt.GetComponent<AEntityCharacter>();
            // Entities without an AEntityCharacter never fail this check.
            if (iterChar)
            {
                if (!iterChar.IsAlive(false))
                {
                    continue;
                }
            }

            // Create the state object
            AEntityState entState = new AEntityState();
            iterEnt.CaptureState(entState);
            
            // Apply rejects states with an empty TypeID, so such states are dropped here with a
            // warning instead of being saved.
            if (string.IsNullOrEmpty(entState.TypeID))
            {
                ALogger.LogWarningFormat("Invalid entity type for iterEnt {0}, player {1}", iterEnt.gameObject.name, iterEnt.PlayerNum);
                continue;
            }

            Entities.Add(entState);
        }

        // Captured after the loop into a new state. This needs AGame.Instance.SharedAttachments to
        // carry an AEntity component.
        SharedAttachments = new AEntityState();
        AGame.Instance.SharedAttachments.GetComponent<AEntity>().CaptureState(SharedAttachments);
    }

    /// <summary>
    /// Static profiling scopes, created once when the class is initialized and kept for the life of
    /// the process. They are constructed with true, unlike the per-call scopes in Apply, which pass
    /// false.
    /// </summary>
    public static AScopedProfile entCreateProfile1 = new AScopedProfile("entcreate1", true);
    public static AScopedProfile entCreateProfile2 = new AScopedProfile("entcreate2", true);
    public static AScopedProfile entCreateProfile3 = new AScopedProfile("entcreate3", true);
    public static AScopedProfile entCreateProfile4 = new AScopedProfile("entcreate4", true);
    public static AScopedProfile entFinishCreateProfile1 = new AScopedProfile("entfinish1", true);
    public static AScopedProfile entFinishCreateProfile2 = new AScopedProfile("entfinish2", true);
    public static AScopedProfile entFinishCreateProfile3 = new AScopedProfile("entfinish3", true);
    public static AScopedProfile entFinishCreateProfile4 = new AScopedProfile("entfinish4", true);
    public static AScopedProfile entFinishCreateProfile5 = new AScopedProfile("entfinish5", true);
    public static AScopedProfile entFinishCreateProfile6 = new AScopedProfile("entfinish6", true);
    
    public static AScopedProfile entFinalCustomizeBase1 = new AScopedProfile("entfinal-base-1", true);
    public static AScopedProfile entFinalCustomizeBase2 = new AScopedProfile("entfinal-base-2", true);
    public static AScopedProfile entFinalCustomizeBase3 = new AScopedProfile("entfinal-base-3", true);
    public static AScopedProfile entFinalCustomizeBase4 = new AScopedProfile("entfinal-base-4", true);
    public static AScopedProfile entFinalCustomizeBase5 = new AScopedProfile("entfinal-base-5", true);
    public static AScopedProfile entFinalCustomizeBase6 = new AScopedProfile("entfinal-base-6", true);
    public static AScopedProfile entFinalCustomizeBase7 = new AScopedProfile("entfinal-base-7", true);
    public static AScopedProfile entFinalCustomizeBase8 = new AScopedProfile("entfinal-base-8", true);
    
    public static AScopedProfile entFinalCustomizeTile1 = new AScopedProfile("entfinal-tile-1", true);
    public static AScopedProfile entFinalCustomizeTile2 = new AScopedProfile("entfinal-tile-2", true);
    public static AScopedProfile entFinalCustomizeTile3 = new AScopedProfile("entfinal-tile-3", true);
    public static AScopedProfile entFinalCustomizeTile4 = new AScopedProfile("rebuildtile-1", true);
    public static AScopedProfile entFinalCustomizeTile5 = new AScopedProfile("entfinal-tile-5", true);
    public static AScopedProfile entFinalCustomizeTile6 = new AScopedProfile("entfinal-tile-6", true);
    public static AScopedProfile entFinalCustomizeTile7 = new AScopedProfile("entfinal-tile-7", true);
    public static AScopedProfile entFinalCustomizeTile8 = new AScopedProfile("rebuildtile-2", true);
    
    public static AScopedProfile entFinalCustomizeBuilding1 = new AScopedProfile("entfinal-building-1", true);
    public static AScopedProfile entFinalCustomizeBuilding2 = new AScopedProfile("entfinal-building-2", true);
    public static AScopedProfile entFinalCustomizeBuilding3 = new AScopedProfile("entfinal-building-3", true);
    public static AScopedProfile entFinalCustomizeBuilding4 = new AScopedProfile("entfinal-building-4", true);
    public static AScopedProfile entFinalCustomizeBuilding5 = new AScopedProfile("entfinal-building-5", true);
    public static AScopedProfile entFinalCustomizeBuilding6 = new AScopedProfile("entfinal-building-6", true);
    public static AScopedProfile entFinalCustomizeBuilding7 = new AScopedProfile("entfinal-building-7", true);
    public static AScopedProfile entFinalCustomizeBuilding8 = new AScopedProfile("entfinal-building-8", true);

    /// <summary>
    /// Rebuilds the game from this snapshot, step by step. Players are recreated before game state.
    /// The terrain is sized and reset before locations are created on it. Entities exist before
    /// cities and towns look them up by ID. Post-load passes run only after cities, towns,
    /// landmarks, network and alerts are restored.
    /// </summary>
    public void Apply()
    {
        // Outer profile for the whole load; the inner scopes time the player, game, entity and
        // city stages separately.
        AScopedProfile applyProfile = new AScopedProfile("WorldState Apply", false);
        int iterPlayerNum = 0;

        // Apply Goods Info
        AGoodsManager.Instance.Apply( GoodsInfoStates );
        
        // Destroy the existing map, get a reference to it
        AMapController mapController = AMapController.Instance;
        // Existing locations are destroyed before MapParams is replaced, so the old map's
        // locations are not mixed with the loaded ones.
        mapController.DestroyAllLocations();
        mapController.MapParams = MapParams;

        // Settings are read from the loaded MapParams, so they are applied only after the
        // assignment above. With no settings manager, this step is skipped.
        if (AGameSettingsManager.Instance != null)
        {
            AGameSettingsManager.Instance.Apply(mapController.MapParams.GameSettings);
        }
        
        AScopedProfile applyPlayerProfile = new AScopedProfile("Player Apply", false);
        // Players are reset and then recreated from PlayerStates in saved order.
        // Players[iterPlayerNum] pairs the Nth state with the Nth created player, which relies on
        // CreatePlayer appending one player per call.
        AGame.Instance.ResetPlayers();
        
        foreach(APlayerState iterState in PlayerStates)
        {
            AGame.Instance.CreatePlayer(iterState.PlayerType, iterState.SetupState, true);
            APlayer iterPlayer = AGame.Instance.Players[iterPlayerNum];
            iterPlayer.Apply(iterState);
            // A saved culture power list is applied to every player. An empty or null list falls
            // back to each player's culture power manager loading its XML data.
            if (CulturePowers is not null && CulturePowers.Count > 0)
            {
                iterPlayer.ApplyCulturePowers(CulturePowers);
            }
            else
            {
                ACulturePowerManager powerManager = iterPlayer.GetComponent<ACulturePowerManager>();
                powerManager.LoadXMLs();
            }

            iterPlayerNum++;
        }
        applyPlayerProfile.Stop();

        // Setup our game
        AScopedProfile applyGameProfile = new AScopedProfile("Game Apply", false);
        // Game state is applied only after every player exists.
        AGame.Instance.Apply(GameState);
        applyGameProfile.Stop();

        // Terrain is sized from the map controller after MapParams and game state are restored,
        // then reset before locations are recreated on it.
        AMeshTerrain.Instance.SetTerrainSize(mapController.Width, mapController.Height);
        AMeshTerrain.Instance.Reset();

        // Create all our locations
        int iterLocNum = 0;
        foreach (ALocationState iterState in Locations)
        {
            // Each location is recreated at its saved tile coordinate. When CreateLocation returns
            // null, the state is logged by ID and skipped.
            ALocation loc = AMapController.Instance.CreateLocation(iterState.TileCoord);
            if(loc == null)
            {
                ALogger.LogWarningFormat("Could not create location {0} when applying location state", iterState.ID);
                continue;
            }
            loc.Apply(iterState);
            iterLocNum++;
        }
                
        // Create all our entities
        int iterEntNum = 0;
        AScopedProfile createEntityProfile = new AScopedProfile("Create Entities", false);
        foreach (AEntityState iterObjState in Entities)
        {
            // Skip invalid entities
            if(string.IsNullOrEmpty(iterObjState.TypeID))
            {
                ALogger.LogWarningFormat("Invalid entity state detected for player {0}", iterObjState.PlayerNum);
                continue;
            }

            AEntity.CreateEntity(iterObjState);
            iterEntNum++;
        }
        createEntityProfile.Stop();
        
        // NOTE: This reference to the Shared Attachments object is here because this object is not created in CreateEntity
        AEntity.ApplyStateToObject(SharedAttachments, AGame.Instance.SharedAttachments);
        AGame.Instance.GreenRoom.AddEntity(AGame.Instance.SharedAttachments.GetComponent<AEntity>(), true);
        
        // Managed Decks
        ADeckManager.Instance.Apply(ManagedDecks);
        
        // Combat Manager
        ACombatManager.Instance.Apply(CombatManagerState);

        // Create City Data
        AScopedProfile applyCityProfile = new AScopedProfile("Cities Apply", false);
        List<ACity> allCities = new List<ACity>();
        foreach (ACityState iterCityState in CityStates)
        {
            // Cities bind to the entities created above through the saved EntityID. An entity
            // tagged as an outpost that lacks ACity gets one added, taking the entity's player
            // number. Any other entity without ACity is skipped, and its city state is dropped.
            AEntity cityEntity = AGame.Instance.FindEntityByID(iterCityState.EntityID);

            ACity iterCity = cityEntity.GetComponent<ACity>();
            if (iterCity == null && cityEntity.HasTag(ACity.cTagOutpost))
            {
                iterCity = cityEntity.gameObject.AddComponent<ACity>();
                iterCity.PlayerNum = cityEntity.PlayerNum;
            }

            if (iterCity != null)
            {
                iterCity.Apply(iterCityState);
                // Only cities that received state are collected, for the PostLoad pass near the
                // end.
                allCities.Add(iterCity);
            }
        }
        applyCityProfile.Stop();

        // Create Towns
        foreach (ATownState iterTownState in TownStates)
        {
            // Towns get no fallback: the entity for each saved EntityID needs to carry an ATown
            // component.
            AEntity townEntity = AGame.Instance.FindEntityByID(iterTownState.EntityID);
            ATown iterTown = townEntity.GetComponent<ATown>();
            iterTown.Apply(iterTownState);
        }
        
        // Landmarks 
        ALandmarkManager.Instance.Apply(LandmarkManagerState);

        // Network
        if (ANetworkManager.Instance != null && NetworkManagerState != null)
        {
            // A load may leave NetworkManagerState null, so both the manager and the state are
            // checked before applying.
            ANetworkManager.Instance.Apply(NetworkManagerState);
        }
        
        // Alerts
        AAlertManager.Instance.Apply(AlertStates, PendingAlertStates);

        // Post-Post Apply for Player Information
        foreach (APlayer iterPlayer in AGame.Instance.Players)
        {
            // Player caches are reset only after cities, towns and network state are in place.
            // PostLoad then runs for each player, and dev value overrides are applied last when
            // configured.
            iterPlayer.ResetCityCache();            
            iterPlayer.ResetTradeCache();
            iterPlayer.PostLoad();

            if (ADevConfig.GameValueOverrides != null)
            {
                iterPlayer.OverrideGameDataValues(ADevConfig.GameValueOverrides);
            }
        }
        
        // Post-Post Apply for cities
        foreach (ACity iterCity in allCities)
        {
            // City PostLoad runs after every player's PostLoad, and only over the cities applied
            // above.
            iterCity.PostLoad();
        }

        // Loose Meshes
        ALooseMeshManager.Instance.SpawnFromState(LooseMeshes);

        // Force the state of the game but attempt to ensure the right player
        ANetworkManager net = ANetworkManager.Instance;
        // A client sets its online player from the local user ID and reports map load. A host
        // becomes local player 1 and reports map load. Online or offline, SwitchCurrentPlayer runs
        // last with CurrentPlayer and both flags false.
        if (net != null)
        {
            if (net.IsClient)
            {
                AGame.Instance.SetOnlinePlayer(net.GetLocalUserID());
                ANetworkManager.Instance.ClientGameMapLoadComplete();
                // On a client the local online player replaces the saved current player (the seat
                // the host gave it when no player carries its platform ID).
                CurrentPlayer = AGame.Instance.CurrPlayer != null ? AGame.Instance.CurrPlayer.PlayerNum : net.LocalPlayerNum;
            }
            else if (net.IsHost)
            {
                // The host is fixed as local player 1 regardless of the saved CurrentPlayer, which
                // is still switched to below.
                ANetworkManager.Instance.SetLocalPlayer(1);
                ANetworkManager.Instance.HostGameMapLoadComplete();
            }

            // Be sure to set the current player after network logic to guarantee PlayerTurn is false.
            AGame.Instance.SwitchCurrentPlayer(CurrentPlayer, false, false);
        }
        else
        {
            // Offline loads switch straight to the saved CurrentPlayer.
            AGame.Instance.SwitchCurrentPlayer(CurrentPlayer, false, false);
        }

        // Update Text
        AUIManager.Instance.UpdateTurnStatusText();
        
        // In a hotseat game the blocker is shown after the turn text has been updated for the
        // restored current player.
        if (AGame.Instance.IsHotseatGame())
        {
            AUIManager.Instance.ShowHotseatBlocker();
        }

        // Load Lighting Profile (if present)
        if (!string.IsNullOrEmpty(CurrentLightingProfileName))
        {
            ALightingManager.Instance.LoadLightingProfile(CurrentLightingProfileName);
        }
        
        // Restore Debug Snapshots
        AGame.Instance.DebugSnapshots = DebugSnapshots;
        
        // During full world state load, undo keeps no history (loses meaning...)
        AUndoManager.ClearForAllPlayers();
        
        applyProfile.Stop();
    }


    /// <summary>
    /// Fills save-file metadata from the live game, independent of the world fields set by Capture.
    /// RealPlayers is cleared first, but ActivePlayerCount is only incremented, so it adds to
    /// whatever count saveInfo already holds. For example, starting from 0 with a neutral player, a
    /// live human and an eliminated non-neutral player, it ends at 1.
    /// </summary>
    public void CaptureInfo(ASaveGameInfo saveInfo, string saveFilename, bool isAutoSave, bool isCloudSave)
    {
        // Game Specific
        saveInfo.GameID = AGame.Instance.GameID;
        // Timestamp is local time from DateTime.Now.
        saveInfo.Timestamp = DateTime.Now;
        saveInfo.TurnCount = AGame.Instance.TurnCount;
        saveInfo.Filename = saveFilename;
        saveInfo.SaveFormat = AGame.cCurrentSaveGameFormat;
        saveInfo.BuildVersion = AUIManager.BuildVersion;
        saveInfo.MapSizeID = AMapController.Instance.MapParams.SizeID;
        saveInfo.MapBiomeID = AMapController.Instance.MapParams.BiomeSetID;
        saveInfo.IsAutoSave = isAutoSave;
        saveInfo.IsCloudSave = isCloudSave;
        saveInfo.CreationBuildVer = AMapController.Instance.MapParams.CreationBuildVer;

        // Age Image
        ACard chosenAgeCard = ATechManager.Instance.GetLatestChosenAgeCard();
        // The image path follows the latest chosen age card, as resolved by the tech manager.
        string ageImagePath = ATechManager.Instance.GetAgeImagePath(chosenAgeCard);
        saveInfo.AgeImagePath = ageImagePath;

        // Player Information Captured
        saveInfo.RealPlayers.Clear();
        foreach (APlayer iterPlayer in AGame.Instance.Players)
        {
            // Real Player Count for high score purposes
            if (iterPlayer.PlayerType != APlayerType.PT_Neutral && !iterPlayer.IsEliminated)
            {
                saveInfo.ActivePlayerCount++;
            }

            // Only human players get an entry. IsCurrentTurn starts false and is set true for the
            // one whose PlayerNum matches the current player.
            if (iterPlayer.PlayerType == APlayerType.PT_Human)
            {

                ASaveGamePlayerEntry entry = new ASaveGamePlayerEntry();

                entry.PlatformID = iterPlayer.PlatformID;
                entry.PlayerName = iterPlayer.GetDisplayName();
                entry.PlayerNum = iterPlayer.PlayerNum;
                entry.PublicSaveURL = iterPlayer.PublicSaveURL;
                entry.PublicSaveInfoURL = iterPlayer.PublicSaveInfoURL;
                entry.IsCurrentTurn = false;
                entry.NationName = iterPlayer.SetupState.ConfigID;

                if (AGame.Instance.CurrPlayer.PlayerNum == iterPlayer.PlayerNum)
                {
                    entry.IsCurrentTurn = true;
                }

                saveInfo.RealPlayers.Add(entry);
            }
        }
        
        // Online Hotseat
        saveInfo.IsOnlineHotseat = AMapController.Instance.MapParams.UseHotseatSave;
    }

    /// <summary>
    /// Builds metadata for an online hotseat save from the caller's game ID, filename and player
    /// entries, with turn count 0. Fields that CaptureInfo takes from the live game, such as map
    /// size, biome or age image, are left unchanged.
    /// </summary>
    public void CaptureCloudHotseatInfo(ASaveGameInfo saveInfo, string gameID, string saveFilename, List<ASaveGamePlayerEntry> playerEntries)
    {
        // Populate just enough to create the hotseat save file
        saveInfo.GameID = gameID;
        saveInfo.Timestamp = DateTime.Now;
        saveInfo.TurnCount = 0;
        saveInfo.Filename = saveFilename;

        // Player Information Captured
        saveInfo.RealPlayers.Clear();
        saveInfo.IsOnlineHotseat = true;
        // A null entry list leaves RealPlayers empty after the clear above.
        if (playerEntries != null)
        {
            foreach (ASaveGamePlayerEntry iterEnt in playerEntries)
            {
                saveInfo.RealPlayers.Add(iterEnt);
            }
        }
    }
}

}
