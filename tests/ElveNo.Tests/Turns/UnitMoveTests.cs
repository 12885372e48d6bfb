/*
 * Moves units on a small grassland field that Field reveals to one player. Orders are sent through
 * OrderGroupTowardsLocation and carried out by RunCommands, which executes the queued commands and
 * steps a frame, ten times over. A warrior with 5 move points takes two 2.5-cost steps a turn and
 * keeps a multi-turn target until it arrives. An air unit flies no further than its air range, and
 * undo takes back a multi-turn order. Other tests cover the AI's own turn, the refusals CanMoveTo
 * returns, and units pushed out when open borders are cancelled.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using ElveNo.Tests.Cards;
using ElveNo.Tests.UI;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Turns
{
    /// <summary>
    /// Units moving as the game orders them: a path over several turns by move points, and the
    /// rules that refuse a move (terrain, units of a player at peace, a ship on land).
    /// </summary>
    public class UnitMoveTests
    {
        // A revealed block of grassland, x 0..w-1, y 0..h-1
        private static void Field(int w, int h, int playerNum)
        {
            AMapController map = AMapController.Instance;
            // Terrain types are parsed from Data/TerrainTypes only while the map controller holds
            // none, so later calls reuse them.
            if (map.Terrains.Count == 0)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<ATerrainType>));
                using (Stream stream = AGame.GenerateStreamFromString(Resources.Load<TextAsset>("Data/TerrainTypes").text))
                {
                    foreach (ATerrainType terrain in (List<ATerrainType>)serializer.Deserialize(stream))
                    {
                        // Init is run on each deserialized type before it is stored under its ID.
                        terrain.Init();
                        map.Terrains[terrain.ID] = terrain;
                    }
                }
            }
            // The map wraps east-west: kept wider than the field so its ends don't meet
            map.Width = w * 2;
            map.Height = h;
            for (int x = 0; x < w; x++)
            {
                for (int y = 0; y < h; y++)
                {
                    // Every tile of the field is revealed to playerNum, and the rest of the map is
                    // left as it is.
                    CardWorld.Location(x, y).SetRevealed(true, playerNum);
                }
            }
        }

        private static void RunCommands()
        {
            // Executes the queued commands and steps a frame ten times, so orders that need more
            // than one pass finish before the asserts.
            for (int i = 0; i < 10; i++)
            {
                AGame.Instance.ExecuteCommands();
                HeadlessEngine.RunFrame();
            }
        }

        [Fact]
        public void AnAirUnitFliesWithinItsAirRangeAndNoFurther()
        {
            AGame game = CardWorld.Create(1, 1);
            Field(8, 3, 1);
            ALocation start = AMapController.Instance.GetLocation(new ATileCoord(0, 1));
            // The balloon starts in this city, at (0,1).
            UIWorld.AddCity(game.GetPlayer(1), start, "Home");
            AEntityCharacter balloon = (AEntityCharacter)AEntity.CreateEntity(null, "U_BALLOON", start, 1, false);
            List<AEntityCharacter> group = balloon.GetArmyUnits(false, false);

            // Selected in its city, it shows the air overlay, which goes once it is deselected
            AInputHandler.Instance.SetSelection(balloon.gameObject.AddComponent<ASelectable>(), true);
            Assert.NotNull(GameObject.Find("AirOverlayObject(Clone)"));
            AInputHandler.Instance.ClearSelection();
            HeadlessEngine.RunFrame();
            Assert.Null(GameObject.Find("AirOverlayObject(Clone)"));

            // Its air range is 3: a flight of 5 is refused, one of 3 made at once
            ALocation far = AMapController.Instance.GetLocation(new ATileCoord(5, 1));
            // The last argument is the order's distance: 5 tiles from (0,1) to (5,1).
            AEntityCharacter.OrderGroupTowardsLocation(group, far, MoveResult.MV_AllowedAir, 5);
            RunCommands();
            // The flight is refused, so the balloon is still on its start tile.
            Assert.Same(start, balloon.CurrentLoc);
            ALocation near = AMapController.Instance.GetLocation(new ATileCoord(3, 1));
            AEntityCharacter.OrderGroupTowardsLocation(group, near, MoveResult.MV_AllowedAir, 3);
            RunCommands();
            Assert.Same(near, balloon.CurrentLoc);

            // It flies again the next turn
            balloon.DoPhaseUpdate(GamePhase.cPhaseTurnStart, true);
            AEntityCharacter.OrderGroupTowardsLocation(group, start, MoveResult.MV_AllowedAir, 3);
            RunCommands();
            Assert.Same(start, balloon.CurrentLoc);
        }

        [Fact]
        public void UnitWalksAPathOverTurnsByItsMovePoints()
        {
            AGame game = CardWorld.Create(1, 1);
            Field(6, 3, 1);
            ALocation start = AMapController.Instance.GetLocation(new ATileCoord(0, 1));
            ALocation target = AMapController.Instance.GetLocation(new ATileCoord(5, 1));
            AEntityCharacter unit = (AEntityCharacter)AEntity.CreateEntity(null, "U_WARRIOR", start, 1, false);
            // Five move points a turn; a grassland step costs the location's move cost (2.5)
            CardWorld.Set(unit, "StatMovement" + AGameData.cCapMax, 5f);
            CardWorld.Set(unit, "StatMovement", 5f);
            Assert.Equal(2.5f, start.GetMoveCost(unit, true));
            List<AEntityCharacter> group = unit.GetArmyUnits(false, false);

            // The order's distance is 5 tiles; at 2.5 a step, 5 points pay for two steps this
            // turn.
            AEntityCharacter.OrderGroupTowardsLocation(group, target, MoveResult.MV_Allowed, start.TileCoord.TileDistance(target.TileCoord));
            RunCommands();

            // 5 divided by 2.5 is 2 steps taken, leaving 0 points and the target kept for later
            // turns.
            Assert.Equal(2, start.TileCoord.TileDistance(unit.CurrentLoc.TileCoord));
            Assert.Equal(0f, unit.GetMoveStat());
            Assert.True(unit.GetMultiTurnMoveTarget(out ATileCoord mtm));
            Assert.Equal(target.TileCoord, mtm);

            // The three remaining steps take two more turns, two and then one; the loop stops
            // early once the target is reached.
            for (int turn = 0; turn < 2 && unit.CurrentLoc != target; turn++)
            {
                unit.DoPhaseUpdate(GamePhase.cPhaseTurnStart, true);
                Assert.True(unit.CanContinueMultiTurnMove());
                AEntityCharacter.OrderGroupTowardsLocation(group, target, MoveResult.MV_Allowed, unit.CurrentLoc.TileCoord.TileDistance(target.TileCoord));
                RunCommands();
            }

            Assert.Same(target, unit.CurrentLoc);
            // Arriving clears the multi-turn target.
            Assert.False(unit.GetMultiTurnMoveTarget(out mtm));
        }

        [Fact]
        public void AnUndoneMultiTurnOrderLeavesTheUnitWithoutItsTargetAndAnOrderThatTakesNoStepIsNotUndone()
        {
            CardWorld.Create(1, 1);
            Field(6, 3, 1);
            ALocation start = AMapController.Instance.GetLocation(new ATileCoord(0, 1));
            AEntityCharacter unit = (AEntityCharacter)AEntity.CreateEntity(null, "U_WARRIOR", start, 1, false);
            AEntityCharacter.OrderGroupTowardsLocation(unit.GetArmyUnits(false, false), AMapController.Instance.GetLocation(new ATileCoord(5, 1)), MoveResult.MV_Allowed, 5);
            RunCommands();
            Assert.True(unit.GetMultiTurnMoveTarget(out ATileCoord mtm));

            // Undoing the order puts the unit back at (0,1) and drops the target that came with
            // it.
            ACommandManager.Instance.CommandUndo();
            RunCommands();
            Assert.Same(start, unit.CurrentLoc);
            Assert.False(unit.GetMultiTurnMoveTarget(out mtm));

            // With no moves left, an order takes no step and resets the target; the next move's undo leaves it so
            unit.SetMultiTurnMoveTarget(new ATileCoord(5, 1), true);
            CardWorld.Set(unit, "StatMovement", 0f);
            // With 0 move points, this order takes no step but still resets the target set just
            // above.
            AEntityCharacter.OrderGroupTowardsLocation(unit.GetArmyUnits(false, false), AMapController.Instance.GetLocation(new ATileCoord(3, 1)), MoveResult.MV_Allowed, 3);
            RunCommands();
            Assert.False(unit.GetMultiTurnMoveTarget(out mtm));
            AEntityCharacter other = (AEntityCharacter)AEntity.CreateEntity(null, "U_WARRIOR", AMapController.Instance.GetLocation(new ATileCoord(0, 2)), 1, false);
            // A one-step move by another unit makes a new undo step.
            AEntityCharacter.OrderGroupTowardsLocation(other.GetArmyUnits(false, false), AMapController.Instance.GetLocation(new ATileCoord(1, 2)), MoveResult.MV_Allowed, 1);
            RunCommands();
            ACommandManager.Instance.CommandUndo();
            RunCommands();
            // Undoing that move does not bring back the first unit's target.
            Assert.False(unit.GetMultiTurnMoveTarget(out mtm));
        }

        [Fact]
        public void MultiTurnMoveActionWalksOnTowardTheTarget()
        {
            AGame game = CardWorld.Create(1, 1);
            Field(6, 3, 1);
            ALocation start = AMapController.Instance.GetLocation(new ATileCoord(0, 1));
            AEntityCharacter unit = (AEntityCharacter)AEntity.CreateEntity(null, "U_WARRIOR", start, 1, false);
            unit.SetMultiTurnMoveTarget(new ATileCoord(5, 1), true);

            // The Next button's action for a unit with a target left (DoNextMultiTurnMove)
            ACommandManager.Instance.CommandPlayCard(unit, unit.GetActionCard(AGame.cExecuteMultiTurnMoveCardName));
            RunCommands();

            Assert.NotSame(start, unit.CurrentLoc);
        }

        [Fact]
        public void AIUnitsExploreAndItsSettlerFoundsACityInItsTurn()
        {
            AGame game = CardWorld.Create(1, 1);
            Field(8, 3, 2);
            APlayer ai = game.GetPlayer(2);
            ALocation home = AMapController.Instance.GetLocation(new ATileCoord(1, 1));
            AEntityCharacter warrior = (AEntityCharacter)AEntity.CreateEntity(null, "U_WARRIOR", home, 2, false);
            AEntity.CreateEntity(null, "U_SETTLER", AMapController.Instance.GetLocation(new ATileCoord(6, 1)), 2, false);

            // The AI's action phase: it plays its turn over the next frames
            game.CurrentPhase = GamePhase.cPhasePlayerAction;
            game.SetCurrentPlayer(ai, true, false);
            ai.GetComponent<APlayerAI>().BeginTurn();
            HeadlessEngine.RunFrames(3);

            Assert.NotSame(home, warrior.CurrentLoc);
            // The settler at (6,1) founds the AI's only city.
            Assert.Single(ai.GetAllCities());
        }

        [Fact]
        public void MovesAreRefusedByTerrainByUnitsAtPeaceAndForShipsOnLand()
        {
            AGame game = CardWorld.Create(1, 1);
            Field(3, 3, 1);
            ALocation here = AMapController.Instance.GetLocation(new ATileCoord(1, 1));
            // Three neighbours of (1,1), all inside the 3 by 3 field: one is blocked, one holds a
            // player 2 warrior and one is open.
            List<ATileCoord> adj = AMapController.GetAdjacentCoords(here.TileCoord);
            ALocation blocked = AMapController.Instance.GetLocation(adj[0]);
            ALocation occupied = AMapController.Instance.GetLocation(adj[1]);
            ALocation open = AMapController.Instance.GetLocation(adj[2]);
            blocked.BlockMovement = true;
            AEntityCharacter unit = (AEntityCharacter)AEntity.CreateEntity(null, "U_WARRIOR", here, 1, false);
            AEntity.CreateEntity(null, "U_WARRIOR", occupied, 2, false);

            Assert.Equal(MoveResult.MV_Allowed, unit.CanMoveTo(open, true, false));
            Assert.Equal(MoveResult.MV_Invalid, unit.CanMoveTo(blocked, true, false));
            game.GetPlayer(1).SetDiplomaticRelationship(2, DiplomaticRelationship.DR_Peace, true);
            // At peace, stepping onto player 2's unit is refused for diplomacy; at war, the same
            // step begins combat.
            Assert.Equal(MoveResult.MV_Diplomacy, unit.CanMoveTo(occupied, true, false));
            game.GetPlayer(1).SetDiplomaticRelationship(2, DiplomaticRelationship.DR_War, true);
            Assert.Equal(MoveResult.MV_BeginCombat, unit.CanMoveTo(occupied, true, false));

            CardWorld.Set(unit, "StatMovement", 0f);
            // With the second argument true, 0 move points refuse the move; with it false, the
            // same move is allowed.
            Assert.Equal(MoveResult.MV_NoActionPoints, unit.CanMoveTo(open, true, false));
            Assert.Equal(MoveResult.MV_Allowed, unit.CanMoveTo(open, false, false));

            AEntityCharacter ship = (AEntityCharacter)AEntity.CreateEntity(null, "U_WARRIOR", here, 1, false);
            ship.MoveType = MovementType.MT_Water;
            // With water movement, the unit cannot enter the grassland tile, even without the
            // move-point check.
            Assert.Equal(MoveResult.MV_Invalid, ship.CanMoveTo(open, false, false));
        }

        [Fact]
        public void CancellingOpenBordersPushesTheOtherArmyOutButNotAWorker()
        {
            AGame game = CardWorld.Create(1, 1);
            Field(4, 3, 1);
            // Player 2's land: x 2 and 3
            foreach (ALocation loc in AMapController.Instance.GetAllLocations())
            {
                // Columns x 2 and 3 belong to player 2; the rest belong to no one (0).
                loc.PlayerNum = loc.TileCoord.X >= 2 ? 2 : 0;
            }
            ALocation outside = AMapController.Instance.GetLocation(new ATileCoord(1, 1));
            ALocation inside = AMapController.Instance.GetLocation(new ATileCoord(2, 1));
            AEntityCharacter warrior = (AEntityCharacter)AEntity.CreateEntity(null, "U_WARRIOR", outside, 1, false);
            AEntityCharacter worker = (AEntityCharacter)AEntity.CreateEntity(null, "U_WORKER", AMapController.Instance.GetLocation(new ATileCoord(3, 1)), 1, false);
            game.GetPlayer(1).SetDiplomaticRelationship(2, DiplomaticRelationship.DR_Peace, true);
            // At peace and without open borders, player 2's land is closed to player 1's warrior.
            Assert.Equal(MoveResult.MV_Diplomacy, warrior.CanMoveTo(inside, false, false));

            // Sending the open borders card from player 1 to player 2 and forcing execution sets
            // player 2's relationship toward player 1 to open borders.
            ACommandManager.Instance.CommandSendPlayerAction(1, CardWorld.Card(APlayerViewDialog.cOpenBordersCard), 2);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal(DiplomaticRelationship.DR_OpenBorders, game.GetPlayer(2).GetDiplomaticRelationship(1));
            // The warrior can now move into player 2's land at (2,1).
            warrior.MoveTo(inside, false, false, false, true, false, out MoveResult result, true);
            Assert.Same(inside, warrior.CurrentLoc);

            // Cancelled: the warrior goes to the nearest tile it may stand on; the worker stays and may go on
            ACommandManager.Instance.CommandSendPlayerAction(1, CardWorld.Card(APlayer.cCancelTreatyAction), 2);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Equal(DiplomaticRelationship.DR_Peace, game.GetPlayer(2).GetDiplomaticRelationship(1));
            // The warrior is pushed onto an unowned tile one step from where it stood.
            Assert.Equal(0, warrior.CurrentLoc.PlayerNum);
            Assert.Equal(1, inside.TileCoord.TileDistance(warrior.CurrentLoc.TileCoord));
            // The worker is left at (3,1), inside player 2's land, and can still move within it.
            Assert.Equal(new ATileCoord(3, 1), worker.CurrentLoc.TileCoord);
            Assert.Equal(MoveResult.MV_Allowed, worker.CanMoveTo(AMapController.Instance.GetLocation(new ATileCoord(3, 2)), false, false));
        }
    }
}
