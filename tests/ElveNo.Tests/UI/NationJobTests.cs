/*
 * Tests nation-specific mechanics from the player's data through to what the UI and turn flow do
 * with them. The special power panel turns the culture stock into a charge percentage and arms a
 * fire button at full charge. The research dialog offers two next ages and drops one once another
 * player has taken the other path, and an AI researches toward the age already taken. Most tests
 * start at the human's turn through UIWorld and mark techs researched directly. The domain test
 * uses CityWorld and a turn start instead.
 */
using ElveNo.Tests.Cities;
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

            // A stock of 15 culture reads as 50% charged, so full charge here is 30 culture, which
            // the second step sets.
            human.GetComponent<AGameData>().SetBaseValue(APlayer.cResCulture, 15f);
            human.RefreshDisplay();
            // Both the player display and all panels are refreshed, and frames are run, before the
            // panel's text is read.
            ui.RefreshAllPanels();
            HeadlessEngine.RunFrames(3);
            Assert.True(ui.SpecialPowerPanel.activeSelf);
            Assert.Equal("Rally: 50% charged", panel.ChargingText.GetComponent<TextMeshProUGUI>().text);
            // Below full charge the fire button stays hidden, so the power cannot be aimed yet.
            Assert.False(panel.FireButton.activeSelf);

            human.GetComponent<AGameData>().SetBaseValue(APlayer.cResCulture, 30f);
            ui.RefreshAllPanels();
            HeadlessEngine.RunFrames(3);
            Assert.Equal("Rally: 100% charged", panel.ChargingText.GetComponent<TextMeshProUGUI>().text);
            // Firing selects the nation's power and puts the cursor into culture-target mode, the
            // same state from which InputRuleTests aims a power.
            UIWorld.Click(panel.FireButton);
            Assert.Equal("CP_RALLY", human.GetSelectedCulturePower());
            Assert.Equal(CursorMode.CM_CultureTarget, AInputHandler.Instance.CursorMode);
        }

        [Fact]
        public void TheResearchDialogOffersBothNextAgesAndTheOneChosenLocksTheOther()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            foreach (APlayer plr in game.Players)
            {
                // Every real player gets the first age's base tech, so each one stands at the
                // first age before the dialog is opened.
                if (plr.IsReal())
                {
                    plr.SetResearched("TECHAGE1-BASE");
                }
            }
            AUIManager ui = AUIManager.Instance;
            GameObject researchButton = ui.MiscButtonPanel.GetComponent<AMiscButtonPanel>().ResearchButton.gameObject;

            UIWorld.Click(researchButton);
            string shown = UIWorld.Show(ui.ResearchDialog);
            Assert.Contains("Advance to the Age of Kingdoms", shown);
            Assert.Contains("Advance to the Age of Warlords", shown);
            // The research button toggles the dialog, so this second click closes it and the next
            // click reopens it with fresh contents.
            UIWorld.Click(researchButton);

            // The other player reaches the variant age first: it is the only way on
            game.GetPlayer(2).SetResearched("TECHAGE1-ADVANCE_AGE2V");
            // Researching the advance tech moves player 2 into the variant age, which GetAge then
            // reports as that age's base tech.
            Assert.Equal("TECHAGE2V-BASE", game.GetPlayer(2).GetAge());
            UIWorld.Click(researchButton);
            shown = UIWorld.Show(ui.ResearchDialog);
            // After player 2 has taken the variant path, the human's dialog no longer offers
            // Kingdoms, and Warlords remains the only way on.
            Assert.DoesNotContain("Advance to the Age of Kingdoms", shown);
            Assert.Contains("Advance to the Age of Warlords", shown);
        }

        [Fact]
        public void AnAIGoesOnlyForTheAgeAlreadyChosen()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            APlayer ai = game.GetPlayer(2);
            foreach (APlayer plr in game.Players)
            {
                if (plr.IsReal())
                {
                    plr.SetResearched("TECHAGE1-BASE");
                }
            }
            foreach (string tech in new[] { "AGRICULTURE", "TOOLMAKING", "ARCHERY", "MYSTICISM" })
            {
                ai.SetResearched("TECHAGE1-" + tech);
            }
            // The human takes the variant advance first, so the AI's research pick must be that
            // same advance.
            game.GetPlayer(1).SetResearched("TECHAGE1-ADVANCE_AGE2V");

            // Ending the human's turn hands control to the AI; the test then polls until the AI
            // has a current tech.
            UIWorld.Click(AUIManager.Instance.NextTurnButton);
            Assert.True(TurnWorld.RunUntil(() => ai.GetCurrentTech() != null), "the AI picked no research");
            Assert.Equal("TECHAGE1-ADVANCE_AGE2V", ai.GetCurrentTech().ID);
        }

        [Fact]
        public void DomainExperienceARegionYieldsOpensTheDomainsLensAtTheTurnStart()
        {
            CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            ADomainManager dm = plr.GetComponent<ADomainManager>();
            // The domain manager starts (its domains listed)
            HeadlessEngine.RunFrame();
            // A region yielding Arts experience, as a temple does
            CityWorld.City(1, 3, 3, 1, ("ResDomainArts", 1f));
            // Before any turn start, the region's yield has not been counted, so Arts is still
            // locked.
            Assert.False(dm.IsDomainUnlocked(ADomainManager.cDomainArts));

            // The turn start adds the region's 1 Arts point to the domain manager, and that single
            // point is already enough to unlock Arts.
            CityWorld.TurnStart(plr);
            Assert.Equal(1f, dm.GetDomainXP(ADomainManager.cDomainArts));
            Assert.True(dm.IsDomainUnlocked(ADomainManager.cDomainArts));
        }
    }
}
