using System.IO;
using ElveNo.Start;
using ElveNo.Tests.Turns;
using UnityEngine;

namespace ElveNo.Tests.UI
{
    /// <summary>
    /// A one-human, one-AI game from the start's templates (TurnWorld) at the human's action phase,
    /// with a map location holding what the tests select, and typed input through the start's
    /// Program helpers.
    /// </summary>
    internal static class UIWorld
    {
        public static AGame CreateAtHumanTurn()
        {
            AGame game = TurnWorld.Create(1, 1);
            TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1));
            return game;
        }

        /// <summary>A map location under the locations root, at the position.</summary>
        public static ALocation AddLocation(string name, Vector3 pos)
        {
            GameObject obj = new GameObject(name);
            obj.transform.SetParent(AGame.Instance.LocationsRoot.transform, false);
            obj.transform.position = pos;
            return obj.AddComponent<ALocation>();
        }

        /// <summary>A selectable unit of the player, standing at the location.</summary>
        public static AEntityCharacter AddUnit(APlayer plr, ALocation loc, string name)
        {
            GameObject obj = new GameObject(name);
            obj.SetActive(false);
            obj.transform.SetParent(loc.transform, false);
            obj.AddComponent<AGameData>();
            AEntityCharacter unit = obj.AddComponent<AEntityCharacter>();
            unit.PlayerNum = plr.PlayerNum;
            unit.TypeID = "U_SETTLER";
            unit.CurrentLoc = loc;
            obj.AddComponent<ASelectable>();
            loc.Entities.Add(unit);
            plr.Entities.Add(unit);
            obj.SetActive(true);
            return unit;
        }

        /// <summary>A selectable city of the player on the location.</summary>
        public static AEntityTile AddCity(APlayer plr, ALocation loc, string cityName)
        {
            GameObject obj = new GameObject(cityName);
            obj.SetActive(false);
            obj.transform.SetParent(loc.transform, false);
            AGameData gd = obj.AddComponent<AGameData>();
            AEntityTile tile = obj.AddComponent<AEntityTile>();
            tile.PlayerNum = plr.PlayerNum;
            tile.TypeID = "B_HOMELAND";
            tile.CurrentLoc = loc;
            ACity city = obj.AddComponent<ACity>();
            city.PlayerNum = plr.PlayerNum;
            obj.AddComponent<ASelectable>();
            loc.Entities.Add(tile);
            plr.Entities.Add(tile);
            obj.SetActive(true);
            // Named once on the map (its start names a new city), as a rename does
            HeadlessEngine.RunFrame();
            gd.SetBaseValue(AEntity.cEntityName, cityName);
            return tile;
        }

        /// <summary>A click on the object, as the start's `click` line does.</summary>
        public static string Click(GameObject target)
        {
            StringWriter output = new StringWriter();
            Program.Click(target, target.name, output);
            HeadlessEngine.RunFrame();
            return output.ToString();
        }

        /// <summary>A key down for one frame, as the start's `key` line does.</summary>
        public static void Key(KeyCode key)
        {
            Input.PressKey(key);
            HeadlessEngine.RunFrame();
        }

        /// <summary>The texts under the object, as the start's `show` line prints them.</summary>
        public static string Show(GameObject target)
        {
            StringWriter output = new StringWriter();
            Program.Show(target, output, "");
            return output.ToString();
        }
    }
}
