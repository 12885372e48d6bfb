using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace ElveNo.Tests.Combat
{
    /// <summary>
    /// The human's order on the map: a right click on an enemy next to the selected army attacks it;
    /// the army of another player's turn, or a unit without moves, is not ordered.
    /// </summary>
    public class CombatOrderTests
    {
        private static PointerEventData RightClick()
        {
            PointerEventData eventData = new PointerEventData(null);
            eventData.button = PointerEventData.InputButton.Right;
            return eventData;
        }

        private static AEntityCharacter Selectable(AEntityCharacter unit, float moves)
        {
            unit.gameObject.AddComponent<ASelectable>();
            unit.GetComponent<AGameData>().SetBaseValue(AEntityCharacter.cStatMovement, moves);
            return unit;
        }

        [Fact]
        public void RightClickOnAnAdjacentEnemyOrdersTheSelectedArmyToAttack()
        {
            AGame game = CombatWorld.Build();
            AInputHandler input = new GameObject("InputHandler").AddComponent<AInputHandler>();
            game.CurrPlayer = game.GetPlayer(1);
            game.CurrPlayer.PlayerType = APlayerType.PT_Human;
            game.CurrentPhase = GamePhase.cPhasePlayerAction;
            ALocation from = CombatWorld.Location(0, 0);
            ALocation target = CombatWorld.Location(1, 0);
            AEntityCharacter attacker = Selectable(CombatWorld.Unit(from, 1, "U_SWORDSMAN", 30, 8, 8, 6), 2f);
            AEntityCharacter defender = Selectable(CombatWorld.Unit(target, 2, "U_WARRIOR", 20, 5, 6, 4), 2f);

            // Another player's unit selected: no order
            input.SetSelection(defender.GetComponent<ASelectable>(), true);
            attacker.GetComponent<ASelectable>().OnPointerClick(RightClick());
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Empty(ACombatManager.Instance.StoredCombats);

            // Our army selected, out of moves: no order
            input.SetSelection(attacker.GetComponent<ASelectable>(), true);
            attacker.GetComponent<AGameData>().SetBaseValue(AEntityCharacter.cStatMovement + AGameData.cCapMax, 2f);
            attacker.GetComponent<AGameData>().SetBaseValue(AEntityCharacter.cStatMovement, 0f);
            defender.GetComponent<ASelectable>().OnPointerClick(RightClick());
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Empty(ACombatManager.Instance.StoredCombats);

            // With moves, the right click on the enemy is an attack: fought, and the winner takes the tile
            attacker.GetComponent<AGameData>().SetBaseValue(AEntityCharacter.cStatMovement, 2f);
            defender.GetComponent<ASelectable>().OnPointerClick(RightClick());
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.Single(ACombatManager.Instance.StoredCombats);
            Assert.Equal(1, ACombatManager.Instance.StoredCombats[0].WinningPlayer);
            Assert.Same(target, attacker.CurrentLoc);
            Assert.True(defender == null || defender.CurrentLoc != target);
        }
    }
}
