/*
 * Builds a debug record of a game. CreateSnapshotCollection starts the record with the game ID,
 * the map size and each player's fixed setup. Each TakeTurnSnapshot call then appends one entry
 * holding every player's resources, research, unit counts, cities and events. The turn entry is
 * labelled with TurnCount, so the caller decides how often snapshots are taken. Each call empties
 * the players' pending snapshot event lists, so every event lands in exactly one turn entry.
 */
using System;
using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// Fills the debug snapshot collection of a game (see ADevConfig.MakeDebugSnapshots).
    /// </summary>
    public static class AGameSnapshotsUtil
    {
        /// <summary>
        /// Written into every new collection as its Version.
        /// </summary>
        public static int cSnapshotVersion = 1;

        /// <summary>
        /// A new collection with the game's fixed information: map size and the players.
        /// </summary>
        public static AGameSnapshot CreateSnapshotCollection(AGame game)
        {
            AGameSnapshot snapshots = new AGameSnapshot();
            snapshots.Version = cSnapshotVersion;
            snapshots.GameID = game.GameID;
            // Without a map controller the map size keeps its default values.
            if (AMapController.Instance != null)
            {
                snapshots.MapSizeX = AMapController.Instance.Width;
                snapshots.MapSizeY = AMapController.Instance.Height;
            }
            foreach (APlayer player in game.Players)
            {
                AGameSnapshot_BasePlayerInfo info = new AGameSnapshot_BasePlayerInfo();
                info.ID = player.PlayerNum;
                info.PlayerType = player.PlayerType.ToString();
                info.Name = player.GetDisplayName();
                // Players without setup state keep default nation, personality and difficulty
                // fields.
                if (player.SetupState != null)
                {
                    info.Nation = player.SetupState.ConfigID;
                    info.AIPersonality = player.SetupState.Personality;
                    info.AIDifficulty = player.SetupState.AIDifficulty;
                }
                snapshots.BasePlayerInfos.Add(info);
            }
            return snapshots;
        }

        /// <summary>
        /// Adds the state of every player at the current turn, with the events they gathered
        /// since the last snapshot.
        /// </summary>
        public static void TakeTurnSnapshot(AGameSnapshot snapshots, AGame game)
        {
            AGameSnapshot_TurnSnapshot turn = new AGameSnapshot_TurnSnapshot();
            turn.TurnNumber = game.TurnCount;
            foreach (APlayer player in game.Players)
            {
                AGameSnapshot_PerTurnPlayerInfo info = new AGameSnapshot_PerTurnPlayerInfo();
                AGameData gameData = player.GetComponent<AGameData>();
                if (gameData != null)
                {
                    List<AGameDataEntry> resources = gameData.FindAllWithPrefix(AGame.cGameDataResourcePrefix, true);
                    if (resources != null)
                    {
                        foreach (AGameDataEntry entry in resources)
                        {
                            info.Resources[entry.Key] = entry.Value;
                        }
                    }
                }
                ACard tech = player.GetCurrentTech();
                // An empty string stands for no current tech, so the field is never null.
                info.CurrentTech = (tech != null) ? tech.ID : "";
                // Copies the unlock entries as they are at this moment; later unlocks do not
                // change this snapshot.
                info.Techs.AddRange(player.Unlocks);
                foreach (AEntity ent in player.Entities)
                {
                    // Only entities carrying an AEntityCharacter count toward the unit totals.
                    if (ent == null || ent.GetComponent<AEntityCharacter>() == null)
                    {
                        continue;
                    }
                    int count;
                    // TryGetValue gives 0 for a type seen for the first time, so two units of one
                    // type count 1 and then 2.
                    info.Units.TryGetValue(ent.TypeID, out count);
                    info.Units[ent.TypeID] = count + 1;
                }
                foreach (ACity city in player.GetAllCities())
                {
                    if (city == null)
                    {
                        continue;
                    }
                    AGameSnapshot_PerTurnCityInfo cityInfo = new AGameSnapshot_PerTurnCityInfo();
                    // A city is named by the unique ID of its AEntity, which this line expects to
                    // be present on the same object.
                    cityInfo.Name = city.GetComponent<AEntity>().GetUniqueID();
                    // TileArea is the number of locations the city controls.
                    cityInfo.TileArea = city.GetControlledLocations().Count;
                    info.Cities.Add(cityInfo);
                }
                if (player.Turn_SnapshotEvents != null)
                {
                    info.Events.AddRange(player.Turn_SnapshotEvents);
                    // The events are copied before the list is cleared, so the snapshot keeps them
                    // and the next turn starts from an empty list.
                    player.Turn_SnapshotEvents.Clear();
                }
                // A repeated PlayerNum would overwrite the earlier player's entry for this turn.
                turn.PlayerInfos[player.PlayerNum] = info;
            }
            snapshots.TurnSnapshots.Add(turn);
        }
    }
}
