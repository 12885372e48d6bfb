using ElveNo.Tests.Turns;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.UI
{
    public class TooltipAndAlertTests
    {
        [Fact]
        public void ThePointerOverATileShowsTheArmiesOnItInTheTooltip()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            ALocation loc = AMapController.Instance.CreateLocation(new ATileCoord(3, 4));
            AEntityCharacter unit = UIWorld.AddUnit(game.GetPlayer(1), loc, "Settler");
            AInputHandler.Instance.CameraLookAt(loc);

            // "mouse 960 540": the middle of the screen, where the camera looks
            Input.SetMousePosition(960f, 540f);
            HeadlessEngine.RunFrame();

            Assert.True(ATooltipController.Instance.TooltipPanel.activeSelf);
            Assert.Contains(unit.GetDisplayName(), ATooltipController.Instance.TooltipText.text);

            // Off the map there is nothing to tell
            Input.SetMousePosition(0f, 540f);
            HeadlessEngine.RunFrame();
            Assert.False(ATooltipController.Instance.TooltipPanel.activeSelf);
        }

        [Fact]
        public void AfterTheTurnTheAlertPanelListsTheHumansAlerts()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            AUIManager ui = AUIManager.Instance;

            UIWorld.Click(ui.NextTurnButton);
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 2)), "the AI never got its turn");
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)), "the turn never came back");
            HeadlessEngine.RunFrames(2);

            // No tech is being researched: the panel says so, once
            string shown = UIWorld.Show(ui.AlertPanel);
            string noTech = AStringTable.Instance.GetString("UI-Alert-" + AGameAlertType.GAT_NoTechSelected + "-Tooltip");
            Assert.Contains(noTech, shown);
            Assert.Equal(shown.IndexOf(noTech), shown.LastIndexOf(noTech));
        }
    }
}
