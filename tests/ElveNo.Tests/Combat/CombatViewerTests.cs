using System.Collections.Generic;
using ElveNo.Start;
using UnityEngine;
using Xunit;

namespace ElveNo.Tests.Combat
{
    /// <summary>
    /// The combat viewer as the UI holds it: opened after a combat of the shown player as the
    /// option says, replaying the captured rounds event by event.
    /// </summary>
    public class CombatViewerTests
    {
        // An object whose Awake has run but that takes no part in the frames
        private static T Resident<T>(string name, System.Action<T> setup = null) where T : Component
        {
            GameObject obj = new GameObject(name);
            obj.SetActive(false);
            T comp = obj.AddComponent<T>();
            setup?.Invoke(comp);
            obj.SetActive(true);
            obj.SetActive(false);
            return comp;
        }

        // The game's options, strings and entity infos, and the viewer as the UI canvas holds it
        private static ACombatViewerNew OpenViewerWorld(AGame game)
        {
            game.gameObject.SetActive(false);
            Resident<AOptionsManager>("Options", o => o.OptionsXML = Resources.Load<TextAsset>("Data/Options"));
            Resident<AStringTable>("StringTable").AddStringsFromXML(Resources.Load<TextAsset>("Text/en_us/UI"));
            // The viewer as the UI canvas holds it: a hidden object with the viewer component
            GameObject viewerObj = new GameObject("CombatViewer");
            viewerObj.SetActive(false);
            ACombatViewerNew viewer = viewerObj.AddComponent<ACombatViewerNew>();
            viewer.EventSeconds = 0f;
            // The unit card the start makes, as a prefab would give it; the display reads the units' infos
            AWorldBuilder.BuildCombatUnitCard(viewer);
            Resident<AEntityInfoManager>("EntityInfo");
            AUIManager.Instance = Resident<AUIManager>("UIManager", ui => ui.CombatViewer = viewer.gameObject);
            return viewer;
        }

        [Fact]
        public void TheViewerOptionDecidesWhetherTheReplayOpens()
        {
            AGame game = CombatWorld.Build();
            ACombatViewerNew viewer = OpenViewerWorld(game);
            game.CurrPlayer = game.GetPlayer(1);
            ALocation from = CombatWorld.Location(0, 0);
            ALocation target = CombatWorld.Location(1, 0);
            // The attack fails: the attacker breaks without losing a unit, so nobody moves
            AEntityCharacter attacker = CombatWorld.Unit(from, 1, "U_WARRIOR", 100, 2, 2, 2);
            AEntityCharacter defender = CombatWorld.Unit(target, 2, "U_SWORDSMAN", 100, 50, 8, 6);

            AOptionsManager.Instance.SetValue(AOptionsManager.cOptionCombatViewerAttackShow, AOptionCombatViewerShow.OptionNever.ToString());
            game.PrepPendingCombat(CombatWorld.Army(attacker), from, target, true, false);
            Assert.Single(ACombatManager.Instance.StoredCombats);
            Assert.False(AUIManager.Instance.IsCombatViewerOpen());

            CombatWorld.Heal(attacker, defender);
            AOptionsManager.Instance.SetValue(AOptionsManager.cOptionCombatViewerAttackShow, AOptionCombatViewerShow.OptionAlways.ToString());
            game.PrepPendingCombat(CombatWorld.Army(attacker), from, target, true, false);
            ACombatCapture capture = ACombatManager.Instance.StoredCombats[1];
            Assert.Equal(2, capture.WinningPlayer);
            Assert.Same(from, attacker.CurrentLoc);
            Assert.True(AUIManager.Instance.IsCombatViewerOpen());
            Assert.Same(capture, viewer.CurrentCapture);

            // The replay plays every recorded event, one per frame here
            for (int i = 0; i < 200 && viewer.IsPlaying; ++i)
            {
                HeadlessEngine.RunFrame();
            }
            Assert.False(viewer.IsPlaying);
            Assert.Equal(capture.CalcCurrentEventIndex(), viewer.GetCurrentEventID());
            ACombatViewerUnit attackerCard = viewer.FindUnit(ACombatCapture.GetUnitProxyID(attacker));
            ACombatViewerUnit defenderCard = viewer.FindUnit(ACombatCapture.GetUnitProxyID(defender));
            Assert.True(attackerCard.IsRouted && attackerCard.gameObject.activeInHierarchy);
            // The card's display shows how each unit ended: ours routed, theirs standing
            Assert.True(attackerCard.Display.ShowIsRouted.activeInHierarchy && !attackerCard.Display.ShowIsDead.activeSelf);
            Assert.False(defenderCard.Display.ShowIsRouted.activeSelf || defenderCard.Display.ShowIsDead.activeSelf);
            Assert.Equal(CombatWorld.Health(attacker), attackerCard.Health, 3);
            Assert.True(attackerCard.transform.localPosition.x < 0f && defenderCard.transform.localPosition.x > 0f);
            Assert.True(attackerCard.IsComplete && defenderCard.IsComplete);

            AUIManager.Instance.CloseCombatViewer();
            Assert.False(AUIManager.Instance.IsCombatViewerOpen());
        }

        [Fact]
        public void AUnitKilledInTheLastRoundShowsDeadOnItsCard()
        {
            AGame game = CombatWorld.Build();
            ACombatViewerNew viewer = OpenViewerWorld(game);
            AOptionsManager.Instance.SetValue(AOptionsManager.cOptionCombatViewerAttackShow, AOptionCombatViewerShow.OptionAlways.ToString());
            game.CurrPlayer = game.GetPlayer(1);
            ALocation from = CombatWorld.Location(0, 0);
            ALocation target = CombatWorld.Location(1, 0);
            // Far more command than health: the first strike kills the defender before it breaks
            AEntityCharacter defender = CombatWorld.Unit(target, 2, "U_WARRIOR", 1, 50, 2, 2);
            string defenderID = ACombatCapture.GetUnitProxyID(defender);
            game.PrepPendingCombat(CombatWorld.Army(CombatWorld.Unit(from, 1, "U_SWORDSMAN", 100, 50, 8, 6)), from, target, true, false);
            for (int i = 0; i < 200 && viewer.IsPlaying; ++i)
            {
                HeadlessEngine.RunFrame();
            }
            ACombatUnitDisplay display = viewer.FindUnit(defenderID).Display;
            Assert.True(display.ShowIsDead.activeSelf && !display.ShowIsRouted.activeSelf);
        }
    }
}
