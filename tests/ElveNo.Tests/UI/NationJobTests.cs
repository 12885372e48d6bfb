using ElveNo.Tests.Turns;
using TMPro;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.UI
{
    /// <summary>
    /// The nation's mechanics the data reaches: its special power, the ages to choose between,
    /// domain experience.
    /// </summary>
    public class NationJobTests
    {
        [Fact]
        public void TheSpecialPowerPanelShowsItsChargeAndAtFullChargeFireAimsThePower()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            APlayer human = game.GetPlayer(1);
            AUIManager ui = AUIManager.Instance;
            ASpecialPowerPanel panel = ui.SpecialPowerPanel.GetComponent<ASpecialPowerPanel>();
            // The first age and the nation's starting data, as the game's preparation gives them
            human.SetResearched("TECHAGE1-BASE");
            human.ImportStartingData();

            human.GetComponent<AGameData>().SetBaseValue(APlayer.cResCulture, 15f);
            human.RefreshDisplay();
            ui.RefreshAllPanels();
            HeadlessEngine.RunFrames(3);
            Assert.True(ui.SpecialPowerPanel.activeSelf);
            Assert.Equal("Rally: 50% charged", panel.ChargingText.GetComponent<TextMeshProUGUI>().text);
            Assert.False(panel.FireButton.activeSelf);

            human.GetComponent<AGameData>().SetBaseValue(APlayer.cResCulture, 30f);
            ui.RefreshAllPanels();
            HeadlessEngine.RunFrames(3);
            Assert.Equal("Rally: 100% charged", panel.ChargingText.GetComponent<TextMeshProUGUI>().text);
            UIWorld.Click(panel.FireButton);
            Assert.Equal("CP_RALLY", human.GetSelectedCulturePower());
            Assert.Equal(CursorMode.CM_CultureTarget, AInputHandler.Instance.CursorMode);
        }
    }
}
