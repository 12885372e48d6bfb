/*
 * Runs small game worlds built by CityWorld through the city, trade, religion, vassal and
 * megaproject rules, and checks each result and each refusal text. Every test starts with
 * CityWorld.Create, which builds a new game, then reads players and regions from that world.
 * Values are set straight on AGameData, and the test either calls the rule method itself or runs a
 * turn start and reads the stored values back. Refusals are compared with AStringTable strings, so
 * a changed key in the string table fails these tests as well.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Cities
{
    /// <summary>
    /// The rules the city and economy jobs rest on: needs and unrest, growth and rush costs, the
    /// trade limits, the religion and vassal refusals, the social fabric spend.
    /// </summary>
    public class CityRuleTests
    {
        [Fact]
        public void UnmetNeedsRaiseUnrestAndGoodsThatMeetThemCalmItDown()
        {
            CityWorld.Create(2);
            // Five people: three beyond the two a region keeps without supply
            ACity city = CityWorld.City(1, 3, 3, 5);
            // The false argument is passed on every call in this file; each call adds one turn's
            // change to the stored unrest.
            city.ComputeUnrest(false);
            Assert.Contains("Unmet need: Food", city.GetUnrestDeltaTooltip());
            // Food, housing and happiness all unmet: 3 unrest, level 1
            Assert.Equal(3f, city.GetComponent<AGameData>().GetFloatValue(ACity.cUnrest));
            // A total of 3 gives level 1 and a total of 5 gives level 2, so each level here spans
            // more than one point.
            Assert.Equal(1, city.GetUnrestLevel());

            // Two grain feed 4 (of 3 wanted), a granary's adjust adds to it; housing and
            // happiness still short: +2 a turn
            city.GetComponent<AGameData>().SetBaseValue(AGame.cGameDataGoodsPrefix + "Grain", 2f);
            // Unrest is not reset between calls, so 3 plus the 2 from the two needs still unmet
            // gives the 5 checked below.
            city.ComputeUnrest(false);
            Assert.DoesNotContain("Unmet need: Food", city.GetUnrestDeltaTooltip());
            Assert.Equal(5f, city.GetComponent<AGameData>().GetFloatValue(ACity.cUnrest));
            Assert.Equal(2, city.GetUnrestLevel());

            // Everything met: unrest falls by one a turn, never below zero
            AGameData gd = city.GetComponent<AGameData>();
            gd.SetBaseValue(ACity.cNeedAdjust + "-Housing", 3f);
            gd.SetBaseValue(ACity.cNeedAdjust + "-Happiness", 3f);
            // Once no need is short the change turns negative, so 5 falls to 4.
            city.ComputeUnrest(false);
            Assert.DoesNotContain("Unmet need", city.GetUnrestDeltaTooltip());
            Assert.Equal(4f, gd.GetFloatValue(ACity.cUnrest));
            // Setting 0.5 checks the lower bound: 0.5 minus 1 would be -0.5, and the result is
            // held at 0.
            gd.SetBaseValue(ACity.cUnrest, 0.5f);
            city.ComputeUnrest(false);
            Assert.Equal(0f, gd.GetFloatValue(ACity.cUnrest));
        }

        [Fact]
        public void StoredCoinEarnsItsInterestAtTheTurnStartUpToTheCap()
        {
            CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            AGameData gd = plr.GetComponent<AGameData>();
            // 5% of 59, floored
            gd.SetBaseValue(APlayer.cResCoin, 59f);
            // The worked case: 5% of 59 is 2.95, and flooring gives 2, so 59 becomes 61.
            CityWorld.TurnStart(plr);
            Assert.Equal(61f, CityWorld.Res(plr, APlayer.cResCoin));
            // No more than the cap (100)
            gd.SetBaseValue(APlayer.cResCoin, 5000f);
            // 5% of 5000 would be 250, but the cap stops it at 100, so 5000 becomes 5100.
            CityWorld.TurnStart(plr);
            Assert.Equal(5100f, CityWorld.Res(plr, APlayer.cResCoin));
        }

        [Fact]
        public void AnEventThatChangesARegionsYieldShowsInItsIncomeAtOnce()
        {
            CityWorld.Create(2);
            ACity city = CityWorld.Player(1).GetAllCities()[0];
            // The tag is added before the refresh so that the event's target filter on city
            // centres matches this region.
            city.GetTile().TagDict.AddTag("CityCenter");
            city.FullRefreshEconomy(false);
            // Good Harvest: +5 food on the player's city centres
            ADeckManager.Instance.FindCardAuto("EVENTS-GOODHARVEST").Play(null, null, CityWorld.Player(1));
            // No refresh runs after Play, so playing the card must update the projected food
            // income by itself.
            Assert.Equal(5f, city.GetProjectedIncome(ACity.cResCityFood));
        }

        [Fact]
        public void GrowthStopsAtTheRegionLimitAndRushCostsCoinForWhatIsMissing()
        {
            CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            // The trailing pair seeds 100 stored food. That is far more than the growth cost, so
            // only the population limit can stop growth.
            ACity city = CityWorld.City(1, 3, 3, 5, (ACity.cResCityFood, 100f));
            Assert.Equal(5, city.GetMaximumPopulation());
            Assert.Equal(35f, city.GetGrowthCost());
            CityWorld.TurnStart(plr);
            Assert.Equal(5, city.GetPopulation());
            // Population stays at its limit of 5, and the stored food is not spent on growth that
            // cannot happen.
            Assert.Equal(100f, city.GetFoodStored());

            // Rushing is locked until the player may; then 30 points cost 60 coin at 2 a point
            AEntityInfo granary = AEntityInfoManager.Instance.Get("B_GRANARY");
            city.PrimaryProductionQueue.AddToProductionQueue("B_GRANARY", 0);
            // This call comes before cCanRushProduction is set, so the refusal comes from the rush
            // lock and not from the cost.
            Assert.False(plr.RushProduction(granary, city, out string failure));
            AGameData gd = plr.GetComponent<AGameData>();
            gd.SetBaseValueAsBool(APlayer.cCanRushProduction, true);
            // With the 0.5 argument the quoted cost is 30 coin. The rushes below take 60 coin, so
            // 59 fails and exactly 60 succeeds.
            plr.GetRushCost(granary, 0.5f, city, out string costRes, out float costVal);
            Assert.Equal(APlayer.cResCoin, costRes);
            Assert.Equal(30f, costVal);
            gd.SetBaseValue(APlayer.cResCoin, 59f);
            Assert.False(plr.RushProduction(granary, city, out failure));
            Assert.Equal(AStringTable.Instance.GetString("UI-Rush-CannotAfford"), failure);
            gd.SetBaseValue(APlayer.cResCoin, 60f);
            // The interest buff is refreshed first so that the projected coin baseline includes
            // the interest on the 60 held.
            plr.UpdateInterestBuff();
            string projected = AGame.cProjectedResource + "-" + APlayer.cResCoin;
            float before = CityWorld.Res(plr, projected);
            Assert.True(plr.RushProduction(granary, city, out failure), failure);
            Assert.Equal(0f, gd.GetFloatValue(APlayer.cResCoin));
            // A progress of 1 means the rush completed the queued granary.
            Assert.Equal(1f, city.PrimaryProductionQueue.GetProgress(granary));
            // The 3 interest (5% of the 60 held) goes off the projected income with the coin
            Assert.Equal(before - 3f, CityWorld.Res(plr, projected));
        }

        [Fact]
        public void TradeRefusesGoodsNobodyOffersOrThatAreAllTakenAndExportsOfGoodsNotMade()
        {
            CityWorld.Create(3);
            APlayer seller = CityWorld.Player(1);
            APlayer buyer = CityWorld.Player(2);
            APlayer late = CityWorld.Player(3);
            // Peace with the seller gives both other players trade access. The third player's
            // relation is changed later to check that war cuts access.
            CityWorld.Meet(seller, buyer, DiplomaticRelationship.DR_Peace);
            CityWorld.Meet(seller, late, DiplomaticRelationship.DR_Peace);
            ACity maker = CityWorld.City(1, 3, 3, 1, (AGame.cGameDataGoodsPrefix + "Gems", 1f));
            ACity user = CityWorld.City(2, 8, 8, 1);
            ACity other = CityWorld.City(3, 12, 8, 1);

            // Slot 1 is used for exports and slot 0 for imports. The maker holds Gems but no
            // Tools, so exporting Tools is refused.
            Assert.False(maker.SetTradeEntry(1, "Tools", out string failure));
            Assert.Equal(AStringTable.Instance.GetString("UI-Trade-NothingToExport"), failure);
            // No export of Gems exists yet, so the import has nothing to draw on.
            Assert.False(user.SetTradeEntry(0, "Gems", out failure));
            Assert.Equal(AStringTable.Instance.GetString("UI-Trade-NoImportAccess"), failure);
            // Slot 5 does not exist, and the slot check gives its own refusal text.
            Assert.False(user.SetTradeEntry(5, "Gems", out failure));
            Assert.Equal(AStringTable.Instance.GetString("UI-Trade-NoSuchSlot"), failure);

            Assert.True(maker.SetTradeEntry(1, "Gems", out failure), failure);
            Assert.True(user.SetTradeEntry(0, "Gems", out failure), failure);
            // One export serves one import
            Assert.False(other.SetTradeEntry(0, "Gems", out failure));
            Assert.Equal(AStringTable.Instance.GetString("UI-Trade-ImportLimit"), failure);
            // At war, the goods are out of reach
            late.SetDiplomaticRelationship(seller.PlayerNum, DiplomaticRelationship.DR_War, false);
            // The trade cache is reset after the relationship changes so that import access is
            // checked again.
            late.ResetTradeCache();
            Assert.False(late.HasTradeImportAccess("Gems"));
        }

        [Fact]
        public void AnImportsCostIsProjectedAndTheCoinHeldMustPayItWholeOrTheImportStops()
        {
            CityWorld.Create(2);
            APlayer buyer = CityWorld.Player(2);
            CityWorld.Meet(CityWorld.Player(1), buyer, DiplomaticRelationship.DR_Peace);
            ACity maker = CityWorld.City(1, 3, 3, 1, (AGame.cGameDataGoodsPrefix + "Tools", 2f));
            ACity user = CityWorld.City(2, 8, 8, 1);
            buyer.GetComponent<AGameData>().SetBaseValue(APlayer.cResCoin, 5f);
            Assert.True(maker.SetTradeEntry(1, "Tools", out string failure), failure);
            Assert.True(user.SetTradeEntry(0, "Tools", out failure), failure);
            // Tools cost 6 a turn
            Assert.Equal(-6f, CityWorld.Res(buyer, AGame.cProjectedResource + "-" + APlayer.cResCoin), 3);

            // The buyer holds 5 coin, short of the 6 owed. No partial payment is made, so the coin
            // stays at 5 and the import stops.
            CityWorld.TurnStart(buyer);
            Assert.Equal(5f, CityWorld.Res(buyer, APlayer.cResCoin));
            Assert.Equal(0f, user.GetProjectedIncome(AGame.cGameDataGoodsPrefix + "Tools"));
        }

        [Fact]
        public void ReligionCannotBeFoundedTwiceNorInAnotherPlayersRegionNorBySecularPlayers()
        {
            AGame game = CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            ACity mine = CityWorld.City(1, 3, 3, 2);
            ACity theirs = CityWorld.City(2, 6, 3, 2);
            game.GetDefaultReligionInfo("REL_RIVER", out AReligionInfo river);

            // The region owner is checked first: founding in player 2's region fails before
            // anything is founded.
            Assert.False(game.FoundReligion(river, theirs, plr, out string failure));
            Assert.Equal(AStringTable.Instance.GetString("UI-Religion-InvalidRegion"), failure);
            Assert.True(game.FoundReligion(river, mine, plr, out failure), failure);
            // The second attempt with the same religion fails because the first attempt succeeded.
            Assert.False(game.FoundReligion(river, mine, plr, out failure));
            Assert.Equal(AStringTable.Instance.GetString("UI-Religion-AlreadyFounded"), failure);

            APlayer secular = CityWorld.Player(2);
            // A nonzero secularism game value bars player 2 from founding any religion, even a
            // religion not yet founded.
            secular.GetComponent<AGameData>().SetBaseValue(secular.GetGameValueInternalName(ACity.cGameValueReligionSecularism), 1f);
            game.GetDefaultReligionInfo("REL_STARS", out AReligionInfo stars);
            Assert.False(game.FoundReligion(stars, theirs, secular, out failure));
            Assert.Equal(AStringTable.Instance.GetString("UI-Religion-CannotCreate"), failure);

            // A custom religion takes an icon no founded religion uses
            AReligionInfo custom = game.CreateNewCustomReligion(plr);
            Assert.StartsWith(AGame.cCustomReligionRoot, custom.ID);
            // The river religion is founded at this point, so the new custom religion must get a
            // different icon.
            Assert.NotEqual(river.IconName, custom.IconName);
        }

        [Fact]
        public void ARegionIsReleasedAsVassalOnlyWhileAnotherFullRegionStays()
        {
            CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            ACity home = plr.GetAllCities()[0];

            // With one region the release is refused
            ACommandManager.Instance.CommandReleaseRegionAsVassal(home);
            // Release and destroy are queued as commands, so nothing changes until ExecuteCommands
            // runs them. A refusal is read back from LastRefusalText.
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.False(home.IsVassal());
            Assert.Equal(AStringTable.Instance.GetString("UI-Vassal-CannotRelease"), ACommandManager.Instance.LastRefusalText);

            // The new region has 4 people. Those 4 set the vassal's integration rate and the
            // culture cost of taking it back.
            ACity second = CityWorld.City(1, 3, 3, 4);
            ACommandManager.Instance.CommandReleaseRegionAsVassal(second);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.True(second.IsVassal());
            // After the release only the home region is left, so releasing further regions is
            // blocked.
            Assert.False(plr.CanReleaseRegions());
            Assert.Equal(1f, plr.GetComponent<AGameData>().GetFloatValue(APlayer.cStatVassalCount));

            // Vassals grow toward integration by their people times their prosperity (a fraction) each turn
            Assert.Equal(1f, second.GetVassalProsperity());
            CityWorld.TurnStart(plr);
            second.GetIntegrationProgress(out float cur, out float total, out float perTurn);
            // 4 people times a prosperity of 1 gives 4 a turn. After one turn start the progress
            // is 4 of 100.
            Assert.Equal(4f, perTurn);
            Assert.Equal(4f, cur);
            Assert.Equal(100f, total);

            // Taking it back costs whole culture by its people
            Assert.False(second.CheckCanDestroyVassal(out string failure));
            plr.GetComponent<AGameData>().SetBaseValue(APlayer.cResCulture, 100f);
            Assert.True(second.CheckCanDestroyVassal(out failure), failure);
            ACommandManager.Instance.CommandDestroyVassal(second);
            ACommandManager.Instance.ExecuteCommands(true);
            Assert.False(second.IsVassal());
            // Taking back a vassal with 4 people costs 21 culture, leaving 79.
            Assert.Equal(100f - 21f, plr.GetComponent<AGameData>().GetFloatValue(APlayer.cResCulture));
        }

        [Fact]
        public void AMegaprojectStageIsRefusedWhenUnaffordableAndOnlyOnceATurn()
        {
            CityWorld.Create(2);
            APlayer plr = CityWorld.Player(1);
            AGameData gd = plr.GetComponent<AGameData>();
            gd.SetBaseValue(APlayer.cResCoin, 10f);
            Assert.False(plr.AttemptMegaprojectStage("MEGAPROJECT_GREATLIBRARY", "MEGAPROJECTS-GREATLIBRARY_STAGE1", out string failure));
            Assert.Equal(AStringTable.Instance.GetString("UI-Megaprojects-CannotAfford"), failure);
            // The coin check shows that a refused stage takes no coin.
            Assert.Equal(10f, gd.GetFloatValue(APlayer.cResCoin));
            // Stage 2 is locked until stage 1 is done, and that check gives a different refusal
            // from the cost check.
            Assert.False(plr.AttemptMegaprojectStage("MEGAPROJECT_GREATLIBRARY", "MEGAPROJECTS-GREATLIBRARY_STAGE2", out failure));
            Assert.Equal(AStringTable.Instance.GetString("UI-Megaprojects-StageLocked"), failure);

            gd.SetBaseValue(APlayer.cResCoin, 500f);
            Assert.True(plr.AttemptMegaprojectStage("MEGAPROJECT_GREATLIBRARY", "MEGAPROJECTS-GREATLIBRARY_STAGE1", out failure), failure);
            // Stage 1 succeeded this turn, so stage 2 is blocked by the one-stage-per-turn rule
            // even with enough coin.
            Assert.False(plr.AttemptMegaprojectStage("MEGAPROJECT_GREATLIBRARY", "MEGAPROJECTS-GREATLIBRARY_STAGE2", out failure));
            Assert.Equal(AStringTable.Instance.GetString("UI-Megaprojects-Cooldown"), failure);
            // Raising TurnCount directly moves past the cooldown without running a full turn.
            AGame.Instance.TurnCount++;
            Assert.True(plr.AttemptMegaprojectStage("MEGAPROJECT_GREATLIBRARY", "MEGAPROJECTS-GREATLIBRARY_STAGE2", out failure), failure);
            // With this data, finishing stage 2 completes the Great Library project.
            Assert.True(plr.IsMegaprojectComplete("MEGAPROJECT_GREATLIBRARY"));
        }
    }
}
