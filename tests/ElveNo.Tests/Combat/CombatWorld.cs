/*
 * Builds a minimal combat world in the headless engine: a game with its managers, an 8×8 map
 * controller with the terrain types loaded from the game's data, and two AI players at war. Build
 * resets the engine and all static state and must run first, because Player, Location and Unit
 * read AGame.Instance and AMapController.Instance. Locations exist only where a test creates them,
 * so tile neighbours, and with them retreat targets, are limited to the coordinates a test
 * registers. Units carry health and command with matching max caps, which lets Heal restore them
 * between repeated combats.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo.Tests.Combat
{
    /// <summary>
    /// The few game objects a combat needs, made as the game world would hold them: the game with
    /// its combat manager, two players at war, locations and units with their stats in game data.
    /// </summary>
    internal static class CombatWorld
    {
        /// <summary>
        /// Counts up from 1 after each Build, so units get distinct instance IDs in creation order
        /// within one test.
        /// </summary>
        private static int NextInstanceID;

        public static AGame Build()
        {
            HeadlessEngine.Reset();
            // Makes exceptions thrown inside engine callbacks fail the test instead of only being
            // logged.
            HeadlessEngine.RethrowExceptions = true;
            // A fresh temp folder for each Build, so saved files from one test cannot leak into
            // another.
            Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "ElveNoCombat-" + Guid.NewGuid().ToString("N"));
            NextInstanceID = 0;
            new GameObject("Logger").AddComponent<ALogger>();
            GameObject gameObj = new GameObject("Game");
            gameObj.AddComponent<AGameData>();
            AGame game = gameObj.AddComponent<AGame>();
            // The graveyard location is inactive, like the other created locations, so no Awake
            // runs on it.
            game.Graveyard = Inactive("Graveyard").AddComponent<ALocation>();
            // The minimap panel of the UI, told about every tile whose contents change
            GameObject minimap = new GameObject("MinimapPanel");
            minimap.AddComponent<AMinimapPanel>();
            minimap.SetActive(false);
            // No UI but where a test gives it
            AUIManager.Instance = null;
            new GameObject("CombatManager").AddComponent<ACombatManager>();
            new GameObject("CommandManager").AddComponent<ACommandManager>();
            AMapController map = new GameObject("MapController").AddComponent<AMapController>();
            map.Width = 8;
            map.Height = 8;
            // Terrain types are read from the same XML resource the game uses, and each is
            // initialised before it is stored by ID, so terrain effects such as hills apply as in
            // play.
            XmlSerializer serializer = new XmlSerializer(typeof(List<ATerrainType>));
            using (Stream stream = AGame.GenerateStreamFromString(Resources.Load<TextAsset>("Data/TerrainTypes").text))
            {
                foreach (ATerrainType terrain in (List<ATerrainType>)serializer.Deserialize(stream))
                {
                    terrain.Init();
                    map.Terrains[terrain.ID] = terrain;
                }
            }
            // A fixed engine seed makes any unseeded random draws repeat between runs.
            UnityEngine.Random.InitState(1234);
            Player(1);
            Player(2);
            return game;
        }

        /// <summary>
        /// Objects are made inactive before components are added, so Unity calls no Awake on them
        /// and tests fill in their fields by hand.
        /// </summary>
        private static GameObject Inactive(string name)
        {
            GameObject obj = new GameObject(name);
            obj.SetActive(false);
            return obj;
        }

        // A player object as the player template carries it (its game data), at war with the others;
        // Build makes players 1 and 2
        public static APlayer Player(int playerNum)
        {
            GameObject obj = Inactive("Player" + playerNum);
            obj.AddComponent<AGameData>();
            APlayer player = obj.AddComponent<APlayer>();
            player.PlayerNum = playerNum;
            player.PlayerType = APlayerType.PT_AI;
            AGame.Instance.Players.Add(player);
            // The relationship is written on both players with the other's number appended to the
            // key, so each pair of players ends up at war in both directions.
            foreach (APlayer other in AGame.Instance.Players)
            {
                if (other != player)
                {
                    player.GetComponent<AGameData>().SetBaseValue(APlayer.cDiplomaticRelationship + "-" + other.PlayerNum, (float)DiplomaticRelationship.DR_War);
                    other.GetComponent<AGameData>().SetBaseValue(APlayer.cDiplomaticRelationship + "-" + playerNum, (float)DiplomaticRelationship.DR_War);
                }
            }
            return player;
        }

        public static void SetGameValue(APlayer player, string gameValue, float val)
        {
            // Game values are stored under an internal name that the player derives from the
            // public one, so writing the plain name would not be read back.
            player.GetComponent<AGameData>().SetBaseValue(player.GetGameValueInternalName(gameValue), val);
        }

        public static ALocation Location(int x, int y, string terrainType = "TerrainTypeGrassland")
        {
            ALocation loc = Inactive("Loc" + x + "_" + y).AddComponent<ALocation>();
            loc.TileCoord = new ATileCoord(x, y);
            loc.TerrainType = terrainType;
            // The location is entered into the map under the hash of its coordinate, which is how
            // the combat code finds it and its neighbours.
            AMapController.Instance.Locations[loc.TileCoord.GetHashCode()] = loc;
            return loc;
        }

        public static AEntityCharacter Unit(ALocation loc, int playerNum, string typeID, float health, float command, float attack, float defense, float targetPriority = 1f, float tactics = 0f)
        {
            GameObject obj = new GameObject(typeID);
            AGameData data = obj.AddComponent<AGameData>();
            AEntityCharacter unit = obj.AddComponent<AEntityCharacter>();
            unit.TypeID = typeID;
            unit.InstanceID = ++NextInstanceID;
            unit.PlayerNum = playerNum;
            unit.MoveType = MovementType.MT_Land;
            unit.TagDict.AddTag(AEntityCharacter.cTagUnit);
            // Both the unit and the combatant tags are set; tests that need a non-combatant add
            // that tag on top.
            unit.TagDict.AddTag(AEntityCharacter.cTagCombatant);
            data.SetBaseValue(AEntityCharacter.cStatHealth, health);
            // The max cap equals the starting value, so a unit starts at full health and Heal can
            // restore it later.
            data.SetBaseValue(AEntityCharacter.cStatHealth + AGameData.cCapMax, health);
            data.SetBaseValue(AEntityCharacter.cStatCommand, command);
            data.SetBaseValue(AEntityCharacter.cStatCommand + AGameData.cCapMax, command);
            data.SetBaseValue(ACombatManager.cStatAttack, attack);
            data.SetBaseValue(ACombatManager.cStatDefense, defense);
            data.SetBaseValue(AEntityCharacter.cStatTargetPriority, targetPriority);
            // Combat XP is set to 0 so a winner's award can be checked exactly.
            data.SetBaseValue(ACombatManager.cStatTactics, tactics);
            data.SetBaseValue(AEntityCharacter.cStatCombatXP, 0f);
            loc.Entities.Add(unit);
            unit.CurrentLoc = loc;
            return unit;
        }

        public static List<AEntityCharacter> Army(params AEntityCharacter[] units)
        {
            return new List<AEntityCharacter>(units);
        }

        // The player's move order for the army, run as the game runs its commands
        public static void Move(List<AEntityCharacter> army, ALocation toLoc)
        {
            // The order is issued as army[0]'s player, so an empty army throws an
            // ArgumentOutOfRangeException.
            ACommandManager.Instance.CommandMoveTo(new List<AEntity>(army), toLoc, false, false, false, false, false, army[0].PlayerNum);
            // Executing the queued commands at once makes the move, and any combat it triggers,
            // finish before this call returns.
            ACommandManager.Instance.ExecuteCommands(true);
        }

        public static float Health(AEntityCharacter unit)
        {
            return unit.GetComponent<AGameData>().GetFloatValue(AEntityCharacter.cStatHealth);
        }

        public static float Command(AEntityCharacter unit)
        {
            return unit.GetComponent<AGameData>().GetFloatValue(AEntityCharacter.cStatCommand);
        }

        // Health and command back to full, for a second run of the same combat
        public static void Heal(params AEntityCharacter[] units)
        {
            foreach (AEntityCharacter unit in units)
            {
                AGameData data = unit.GetComponent<AGameData>();
                // Health and command are reset to their max caps, which Unit set to the starting
                // values.
                data.SetBaseValue(AEntityCharacter.cStatHealth, data.GetFloatValue(AEntityCharacter.cStatHealth + AGameData.cCapMax));
                data.SetBaseValue(AEntityCharacter.cStatCommand, data.GetFloatValue(AEntityCharacter.cStatCommand + AGameData.cCapMax));
            }
        }
    }
}
