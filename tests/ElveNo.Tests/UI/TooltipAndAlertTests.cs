/*
 * These tests check the in-game UI on a game prepared by UIWorld.CreateAtHumanTurn, using
 * TurnWorld's RunUntil and IsActing to wait for turns. Input goes through Input.SetMousePosition
 * and UIWorld.Click, and panels are read back as text through UIWorld.Show. The tests cover the
 * hover tooltip, the alert panel after a full turn round, the two age dialogs opened from their
 * alerts, and a city's attack from its frame icon over two turns.
 */
using System.Collections.Generic;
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
            // The tile at (3,4) is made directly by the map controller, and the camera is then
            // pointed at it.
            ALocation loc = AMapController.Instance.CreateLocation(new ATileCoord(3, 4));
            // Player 1's settler stands on the tile, and the tooltip is expected to contain its
            // display name.
            AEntityCharacter unit = UIWorld.AddUnit(game.GetPlayer(1), loc, "Settler");
            // With the camera centred on the tile, the middle of the screen points at it.
            AInputHandler.Instance.CameraLookAt(loc);

            // "mouse 960 540": the middle of the screen, where the camera looks
            Input.SetMousePosition(960f, 540f);
            // A frame must run before the tooltip reacts to the new pointer position.
            HeadlessEngine.RunFrame();

            Assert.True(ATooltipController.Instance.TooltipPanel.activeSelf);
            Assert.Contains(unit.GetDisplayName(), ATooltipController.Instance.TooltipText.text);

            // Off the map there is nothing to tell
            Input.SetMousePosition(0f, 540f);
            // The panel only hides after a frame has processed the pointer at the left edge.
            HeadlessEngine.RunFrame();
            Assert.False(ATooltipController.Instance.TooltipPanel.activeSelf);
        }

        [Fact]
        public void AfterTheTurnTheAlertPanelListsTheHumansAlerts()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            AUIManager ui = AUIManager.Instance;

            // Ending the turn must first hand control to the AI (player 2) and then back to player
            // 1. Each wait gives up after RunUntil's default 500 frames.
            UIWorld.Click(ui.NextTurnButton);
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 2)), "the AI never got its turn");
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)), "the turn never came back");
            HeadlessEngine.RunFrames(2);

            // No tech is being researched: the panel says so, once
            string shown = UIWorld.Show(ui.AlertPanel);
            // The expected text is looked up by a key built from the enum name,
            // "UI-Alert-GAT_NoTechSelected-Tooltip".
            string noTech = AStringTable.Instance.GetString("UI-Alert-" + AGameAlertType.GAT_NoTechSelected + "-Tooltip");
            Assert.Contains(noTech, shown);
            // Contains has already passed, so matching first and last positions mean the text
            // appears exactly once.
            Assert.Equal(shown.IndexOf(noTech), shown.LastIndexOf(noTech));
        }

        [Fact]
        public void AnotherNationLeadingIntoAnAgeAndTheOwnAgeOpenTheirDialogsFromTheAlerts()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            AUIManager ui = AUIManager.Instance;

            // The AI leads into the second age, the human follows it
            foreach (string age in new[] { "TECHAGE1-BASE", "TECHAGE2-BASE" })
            {
                // For each age the AI is marked as researching it before the human.
                game.GetPlayer(2).SetResearched(age);
                game.GetPlayer(1).SetResearched(age);
            }
            List<AGameAlert> alerts = AAlertManager.Instance.GetAllAlertsOfType(AGameAlertType.GAT_LeadingAge, 1);
            // The human gets two GAT_LeadingAge alerts. The first is for the AI leading and opens
            // LeadingAgeDialog, and the second is for the human's own age and opens
            // AgeResearchCompleteDialog.
            Assert.Equal(2, alerts.Count);

            alerts[0].DoTheThing(true);
            // The dialog should name player 2's nation and "Age of Kingdoms", the name expected
            // for TECHAGE2-BASE.
            Assert.Contains(game.GetPlayer(2).GetNationName(true) + " leads into Age of Kingdoms", UIWorld.Show(ui.LeadingAgeDialog));
            // Both dialogs list the age's rules
            Assert.Contains("RulesText \"+10 knowledge.", UIWorld.Show(ui.LeadingAgeDialog));
            // The dialog is closed through its child named "CloseButton" before the second alert
            // opens the other dialog.
            UIWorld.Click(ui.LeadingAgeDialog.transform.Find("CloseButton").gameObject);
            Assert.False(ui.LeadingAgeDialog.activeSelf);
            alerts[1].DoTheThing(true);
            Assert.Contains("TitleText \"Age of Kingdoms\"", UIWorld.Show(ui.AgeResearchCompleteDialog));
            Assert.Contains("RulesText \"+10 knowledge.", UIWorld.Show(ui.AgeResearchCompleteDialog));
        }

        [Fact]
        public void ACityStrikesAnEnemyBesideItOnceATurnFromItsFrame()
        {
            AGame game = UIWorld.CreateAtHumanTurn();
            APlayer me = game.GetPlayer(1);
            ALocation cityLoc = AMapController.Instance.CreateLocation(new ATileCoord(3, 4));
            cityLoc.PlayerNum = me.PlayerNum;
            // The city is created on a location owned by player 1, using the prefab name resolved
            // from the B_CITY entity info.
            ACity city = AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(AEntityInfoManager.Instance.Get("B_CITY"), me, cityLoc), "B_CITY", cityLoc, me.PlayerNum, false).GetComponent<ACity>();
            HeadlessEngine.RunFrame();
            ALocation beside = AMapController.Instance.CreateLocation(new ATileCoord(4, 4));
            // Land the AI's warrior can stand and look around on
            cityLoc.TerrainType = beside.TerrainType = "TerrainTypeGrassland";
            // Registering grassland with the "Land" tag gives the warrior terrain it can stand on.
            AMapController.Instance.Terrains[beside.TerrainType] = new ATerrainType { ID = beside.TerrainType, Tags = { "Land" } };
            // The AI's warrior is placed on the adjacent tile (4,4).
            AEntityCharacter enemy = (AEntityCharacter)AEntity.CreateEntity(AEntity.GetPrefabNameForEntityType(AEntityInfoManager.Instance.Get("U_WARRIOR"), game.GetPlayer(2), beside), "U_WARRIOR", beside, 2, false);
            // War between players 1 and 2 makes the warrior an enemy target.
            me.SetDiplomaticRelationship(2, DiplomaticRelationship.DR_War, false);
            // Without Archery the city can't attack
            Assert.False(city.HasCityAttackAvailable());
            // With Archery researched and an enemy at war beside the city, an attack becomes
            // available.
            me.SetResearched("TECHAGE1-ARCHERY");

            // Unused, the attack has its alert and the frame's icon
            me.GenerateCityAttackAlerts();
            // The frame is refreshed so its StatusCanDoCityAttack icon reflects the available
            // attack.
            city.UpdateFrame();
            GameObject icon = city.GetCityFrame().StatusCanDoCityAttack;
            Assert.Equal(AGameAlertType.GAT_CityAttackAvailable, AAlertManager.Instance.GetFirstAlert(AGameAlertSeverity.GAS_Required, 1).AlertType);
            Assert.True(icon.activeSelf);

            // Aimed at the city itself, it strikes nothing and its alert stays listed
            UIWorld.Click(icon);
            // Clicking the city itself does not use up the attack.
            UIWorld.Click(city.gameObject);
            Assert.Contains(AStringTable.Instance.GetString("UI-Alert-GAT_CityAttackAvailable-Tooltip"), UIWorld.Show(AUIManager.Instance.AlertPanel));

            // The icon aims it, a click on the enemy strikes: 5 health, once this turn
            UIWorld.Click(icon);
            UIWorld.Click(enemy.gameObject);
            // After one strike the warrior is expected at 15 health, the alert is gone, the icon
            // is hidden and no action is left pending.
            Assert.Equal(15f, enemy.GetComponent<AGameData>().GetFloatValue(AEntityCharacter.cStatHealth));
            Assert.Null(AAlertManager.Instance.GetFirstAlert(AGameAlertSeverity.GAS_Required, 1));
            Assert.False(icon.activeSelf);
            Assert.Null(me.PendingAction);

            // The next turn, the enemy still beside it, the icon is back and strikes again: left with no health, it dies
            UIWorld.Click(AUIManager.Instance.NextTurnButton);
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 2)), "the AI never got its turn");
            Assert.True(TurnWorld.RunUntil(() => TurnWorld.IsActing(game, 1)), "the turn never came back");
            Assert.True(icon.activeSelf);
            // Health is set to 5 so that one 5-point strike leaves the warrior at 0.
            enemy.GetComponent<AGameData>().SetBaseValue(AEntityCharacter.cStatHealth, 5f);
            UIWorld.Click(icon);
            Assert.Equal("", UIWorld.Click(enemy.gameObject));
            // A frame runs so that removing the dead warrior can take effect.
            HeadlessEngine.RunFrame();
            // Unity's overloaded == reports a destroyed object as null, which Assert.Null would
            // not detect.
            Assert.True(enemy == null);
        }
    }
}
