using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// The combat viewer dialog, which replays a captured combat; with static helpers for the bonus icons.
    /// </summary>
    public class ACombatViewerNew : MonoBehaviour
    {
        public static string cAttackTooltip_Title = "AttackTooltip_Title";
        public static string cDefenseTooltip_Title = "DefenseTooltip_Title";
        public static string cDefenseTooltip_TacticsBonusFormat = "DefenseTooltip_TacticsBonusFormat";
        public static string cAttackBonusText = "AttackBonusText";
        public static string cDefenseBonusText = "DefenseBonusText";

        public GameObject BonusPrefab;
        public GameObject LeaderBonusPrefab;
        public GameObject NoBonusesPrefab;
        public GameObject EffectOverlayPanel;
        public GameObject CVUnitPrefab;
        public ABattlefieldManager BattlefieldManager;
        public GameObject TargetingArrowPrefab;
        public GameObject DamageFlyoffPrefab;
        public Sprite DamageTakenSprite;

        public static void AddLeaderIcon(ACombatCapture combatCapture, int playerID, GameObject bonusAnchor, GameObject leaderBonusPrefab)
        {
            throw new NotImplementedException("unwritten: ACombatViewerNew.AddLeaderIcon");
        }

        public static void AddTotalBonusAndTooltip(float totalBonus, string cAttackBonusText, StringBuilder tooltipSB, GameObject bonusPanel, GameObject bonusLabel, GameObject bonusValue)
        {
            throw new NotImplementedException("unwritten: ACombatViewerNew.AddTotalBonusAndTooltip");
        }

        public static void AddNoBonusIconIfNeeded(GameObject bonusAnchor, GameObject noBonusesPrefab)
        {
            throw new NotImplementedException("unwritten: ACombatViewerNew.AddNoBonusIconIfNeeded");
        }

        public void ReplayCombat(int combatCaptureID)
        {
            throw new NotImplementedException("unwritten: ACombatViewerNew.ReplayCombat");
        }

        public void CloseDialog()
        {
            throw new NotImplementedException("unwritten: ACombatViewerNew.CloseDialog");
        }

        public static float AddTerrainBonusIcon(ACombatCapture combatCapture, string iD, ref StringBuilder tooltipSB, GameObject bonusAnchor, GameObject bonusPrefab)
        {
            throw new NotImplementedException("unwritten: ACombatViewerNew.AddTerrainBonusIcon");
        }

        public static float AddRiverBonusIcon(ACombatCapture combatCapture, ref StringBuilder tooltipSB, GameObject bonusAnchor, GameObject bonusPrefab)
        {
            throw new NotImplementedException("unwritten: ACombatViewerNew.AddRiverBonusIcon");
        }

        public static float AddFortificationBonus(ACombatCapture combatCapture, ref StringBuilder tooltipSB, GameObject bonusAnchor, GameObject bonusPrefab)
        {
            throw new NotImplementedException("unwritten: ACombatViewerNew.AddFortificationBonus");
        }

        public int GetCurrentEventID()
        {
            throw new NotImplementedException("unwritten: ACombatViewerNew.GetCurrentEventID");
        }

        public static void ClearBonuses(GameObject bonusAnchor)
        {
            throw new NotImplementedException("unwritten: ACombatViewerNew.ClearBonuses");
        }

        public Sprite GetPromotionLevelSprite(int promotionLevel)
        {
            throw new NotImplementedException("unwritten: ACombatViewerNew.GetPromotionLevelSprite");
        }
    }
}
