/*
 * Drives the national spirit and government picks through the UI as a player makes them. Reaching
 * the second age raises alerts in the alert panel, clicking an alert opens the selection dialog,
 * and clicking an entry there makes the pick. Helpers build a game at the human's turn with both
 * players' starting data imported, click alert rows by their text, and click dialog entries by
 * name. The tests cover the first-pick bonus and its count, a pick missed and asked for again at
 * the next turn, an undone pick, the reward shop opened from the command column, and the
 * show-dialog card effect.
 */
using ElveNo.Tests.UI;
using TMPro;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Turns
{
    /// <summary>
    /// National spirits and governments (the SAGES spirit and the GOVCHIEFDOM government of the
    /// second age), their first-pick bonus and the spirit's reward shop.
    /// </summary>
    public class DomainSpecializationTests
    {
        // A game whose players have their starting data (as the pregame gives it)
        private static AGame CreateGame()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            // Starting data is imported for both players, so the resources checked below
            // (knowledge, coin, culture) start from their pregame values.
            game.GetPlayer(1).ImportStartingData();
            game.GetPlayer(2).ImportStartingData();
            return game;
        }

        // The human reaches the second age and clicks the alert panel's entry that reads the text
        private static APlayer ReachSecondAgeAndClickAlert(string alertText)
        {
            AGame game = CreateGame();
            APlayer human = game.GetPlayer(1);
            human.SetResearched("TECHAGE2-BASE");
            ClickAlert(alertText);
            return human;
        }

        private static void ClickAlert(string alertText)
        {
            // The panels are refreshed and two frames run so that the alert rows exist before they
            // are searched.
            AUIManager.Instance.RefreshAllPanels();
            HeadlessEngine.RunFrames(2);
            foreach (TextMeshProUGUI text in AUIManager.Instance.AlertPanel.GetComponentsInChildren<TextMeshProUGUI>())
            {
                // Rows are matched by exact text; the click goes to the label's parent, which is
                // the row object itself.
                if (text.text == alertText)
                {
                    UIWorld.Click(text.transform.parent.gameObject);
                    return;
                }
            }
            // Fails the test when no row carries the text.
            Assert.Fail("no alert " + alertText);
        }

        private static void ClickChoice(string spec)
        {
            // Entries are named by their spec id, for example Entries/SAGES or
            // Entries/GOVCHIEFDOM.
            UIWorld.Click(AUIManager.Instance.NationalSpiritSelectDialog.transform.Find("Entries/" + spec).gameObject);
        }

        [Fact]
        public void TheSpiritAlertOfTheSecondAgeOpensTheSelectorWhosePickPlaysTheAutomaticCardAndGivesTheFirstPickBonus()
        {
            APlayer human = ReachSecondAgeAndClickAlert("A national spirit can be chosen.");
            AGameData gd = human.GetComponent<AGameData>();
            float knowledge = gd.GetFloatValue(APlayer.cResKnowledge);
            Assert.True(AUIManager.Instance.NationalSpiritSelectDialog.activeSelf);

            ClickChoice("SAGES");
            Assert.True(human.GetComponent<ADomainManager>().HasDomainSpecialization("SAGES"));
            // The pick adds 20 knowledge, and the first-pick bonus gives 1 ResDomainArts.
            Assert.Equal(knowledge + 20f, gd.GetFloatValue(APlayer.cResKnowledge));
            Assert.Equal(1f, gd.GetFloatValue("ResDomainArts"));
            // The game counts each pick of a spirit, and this is the first pick of SAGES.
            Assert.Equal(1, AGame.Instance.GetDomainSelectionCount("SAGES"));
            Assert.False(AUIManager.Instance.NationalSpiritSelectDialog.activeSelf);
        }

        // The human's turn ends and the next one comes
        private static void NextHumanTurn()
        {
            int turn = AGame.Instance.TurnCount;
            AUIManager.Instance.NextTurnButton.GetComponent<ANextTurnButton>().OnNextTurnClicked();
            // Waits until player 1 acts in the turn after the one it ended, so the AI's turn has
            // gone by.
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(AGame.Instance, 1) && AGame.Instance.TurnCount == turn + 1));
        }

        [Fact]
        public void ASpiritNotPickedInTheTurnItsAgeCameIsAskedForAtTheNextTurnAndPicked()
        {
            APlayer human = ReachSecondAgeAndClickAlert("A national spirit can be chosen.");
            // Closing the dialog without a pick leaves the spirit to be asked for again at the
            // next turn.
            UIWorld.Click(AUIManager.Instance.NationalSpiritSelectDialog.transform.Find("CloseButton").gameObject);
            NextHumanTurn();

            ClickAlert("A national spirit can be chosen.");
            ClickChoice("SAGES");
            Assert.True(human.GetComponent<ADomainManager>().HasDomainSpecialization("SAGES"));
            // Making the pick removes the specialization alert.
            Assert.Empty(AAlertManager.Instance.GetAllAlertsOfType(AGameAlertType.GAT_SpecializationAvailable, 1));
        }

        [Fact]
        public void AnUndonePickIsAskedForAgainAndLeavesTheDomainsModule()
        {
            AGame game = CreateGame();
            // Picked at the next turn: the age set here, outside a command, is not in that turn's undo
            game.GetPlayer(1).SetResearched("TECHAGE2-BASE");
            NextHumanTurn();
            ClickAlert("A national spirit can be chosen.");
            ClickChoice("SAGES");
            Assert.Empty(AAlertManager.Instance.GetAllAlertsOfType(AGameAlertType.GAT_SpecializationAvailable, 1));
            HeadlessEngine.RunFrames(2);
            // The Z key undoes the pick, so the spec is lost, its SAGES entry in the command
            // column is hidden and the alert is raised again.
            UIWorld.Key(KeyCode.Z);
            HeadlessEngine.RunFrames(2);

            Assert.False(game.GetPlayer(1).GetComponent<ADomainManager>().HasDomainSpecialization("SAGES"));
            Assert.False(AUIManager.Instance.CommandColumn.transform.Find("CCM_Domains/DomainArts/Specs/SAGES").gameObject.activeSelf);
            Assert.Single(AAlertManager.Instance.GetAllAlertsOfType(AGameAlertType.GAT_SpecializationAvailable, 1));
        }

        [Fact]
        public void TheFirstPickBonusIsGivenOnceSoASecondPickerCannotPayTheRewardAndIsRefused()
        {
            APlayer human = ReachSecondAgeAndClickAlert("A national spirit can be chosen.");
            ClickChoice("SAGES");
            APlayer other = AGame.Instance.GetPlayer(2);
            ADomainManager domains = other.GetComponent<ADomainManager>();
            // Player 1 took the first-pick bonus, so player 2 does not get it and its
            // ResDomainArts stays 0.
            Assert.False(domains.ShouldGiveFirstPickReward("SAGES"));
            domains.SelectDomainSpecialization("SAGES", false, domains.ShouldGiveFirstPickReward("SAGES"));
            Assert.Equal(0f, other.GetComponent<AGameData>().GetFloatValue("ResDomainArts"));

            ACard reward = ADeckManager.Instance.FindCardAuto("SAGES-SCRIBES", DeckZone.DZ_Definition);
            // With no ResDomainArts to pay with, the reward is refused and is not marked as
            // claimed by player 2.
            Assert.False(domains.ApplyDomainSpecializationReward("SAGES", reward));
            Assert.False(domains.IsRewardClaimed(reward, 2));
        }

        [Fact]
        public void ARewardIsBoughtForItsCostFromTheSpiritsEntryInTheCommandColumnAndOnlyOnce()
        {
            APlayer human = ReachSecondAgeAndClickAlert("A national spirit can be chosen.");
            ClickChoice("SAGES");
            HeadlessEngine.RunFrames(2);
            AGameData gd = human.GetComponent<AGameData>();
            float culture = gd.GetFloatValue(APlayer.cResCulture);
            // Opens the spirit's dialog from its entry in the command column; its Rewards list has
            // one object per reward card.
            UIWorld.Click(AUIManager.Instance.CommandColumn.transform.Find("CCM_Domains/DomainArts/Specs/SAGES/SpecButton").gameObject);
            GameObject reward = AUIManager.Instance.DomainDialogPanel.transform.Find("Rewards/SAGES-SCRIBES").gameObject;

            UIWorld.Click(reward);
            // SAGES-SCRIBES gives 15 culture for the 1 ResDomainArts from the first pick, leaving
            // 0.
            Assert.Equal(culture + 15f, gd.GetFloatValue(APlayer.cResCulture));
            Assert.Equal(0f, gd.GetFloatValue("ResDomainArts"));
            // A second click buys nothing: culture is unchanged and the message dialog opens.
            UIWorld.Click(AUIManager.Instance.DomainDialogPanel.transform.Find("Rewards/SAGES-SCRIBES").gameObject);
            Assert.Equal(culture + 15f, gd.GetFloatValue(APlayer.cResCulture));
            Assert.True(AUIManager.Instance.MessageDialog.activeSelf);
        }

        [Fact]
        public void TheGovernmentAlertOpensTheGovernmentBrowserWhosePickIsTheGovernment()
        {
            APlayer human = ReachSecondAgeAndClickAlert("A government can be chosen.");
            float coin = human.GetComponent<AGameData>().GetFloatValue(APlayer.cResCoin);

            ClickChoice("GOVCHIEFDOM");
            Assert.True(human.GetComponent<ADomainManager>().HasAnyGovernment());
            // The GOVCHIEFDOM pick adds 20 coin.
            Assert.Equal(coin + 20f, human.GetComponent<AGameData>().GetFloatValue(APlayer.cResCoin));
        }

        [Fact]
        public void TheShowDialogCardEffectOpensTheGovernmentBrowser()
        {
            AGame game = CreateGame();
            ACardEffect effect = new ACardEffect();
            effect.EffectType = CardEffectType.CE_ShowDialog;
            effect.Payload = "DialogPanelBrowser";
            bool clearUndo;
            // Only the payload and the player are given; every other argument is null or 0.
            effect.DoCardEffectShowDialog(null, null, 0, 0, 0, null, game.GetPlayer(1), out clearUndo);
            // The DialogPanelBrowser payload opens the same selection dialog, listing the
            // governments.
            Assert.True(AUIManager.Instance.NationalSpiritSelectDialog.activeSelf);
            Assert.NotNull(AUIManager.Instance.NationalSpiritSelectDialog.transform.Find("Entries/GOVCHIEFDOM"));
        }
    }
}
