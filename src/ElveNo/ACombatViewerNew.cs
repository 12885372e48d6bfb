/*
 * Replays a stored combat capture in a dialog and supplies static helpers that build bonus icons
 * and tooltips for it. ReplayCombat fetches the capture, makes sure the battlefield and both sides
 * exist, sets both sides from the first round and starts the PlayCombat coroutine. The coroutine
 * walks the rounds and their events. It refreshes the sides from each later round and passes every
 * event to the units it names, using CurrentEventIndex as a running event ID across all rounds.
 * CloseDialog stops the coroutine and closes both sides. The bonus helpers add one icon per
 * nonzero bonus and return the bonus so a caller can total them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// The combat viewer dialog, which replays a captured combat; with static helpers for the bonus icons.
    /// A replay sets up both sides from the first round, then plays the recorded events one by
    /// one (EventSeconds apart), updating the units from each later round's snapshot.
    /// </summary>
    public class ACombatViewerNew : MonoBehaviour
    {
        public static string cAttackTooltip_Title = "AttackTooltip_Title";
        public static string cDefenseTooltip_Title = "DefenseTooltip_Title";
        public static string cDefenseTooltip_TacticsBonusFormat = "DefenseTooltip_TacticsBonusFormat";
        public static string cAttackBonusText = "AttackBonusText";
        public static string cDefenseBonusText = "DefenseBonusText";
        /// <summary>
        /// Format keys read through AStringTable in AddDefenseBonus; each format is given the bonus
        /// as a percentage.
        /// </summary>
        public static string cTerrainBonusFormat = "UI-Combat-TerrainBonusFormat";
        public static string cRiverBonusFormat = "UI-Combat-RiverBonusFormat";
        public static string cFortificationBonusFormat = "UI-Combat-FortificationBonusFormat";

        public GameObject BonusPrefab;
        public GameObject LeaderBonusPrefab;
        public GameObject NoBonusesPrefab;
        public GameObject EffectOverlayPanel;
        public GameObject CVUnitPrefab;
        public ABattlefieldManager BattlefieldManager;
        public GameObject TargetingArrowPrefab;
        public GameObject DamageFlyoffPrefab;
        public Sprite DamageTakenSprite;

        public ACombatViewerSide AttackerSide;
        public ACombatViewerSide DefenderSide;
        public GameObject AttackerPanel;
        public GameObject DefenderPanel;
        public AUILayoutHelper LayoutHelper;
        public List<Sprite> PromotionLevelSprites = new List<Sprite>();
        /// <summary>
        /// Pause after each played event; a replay of N events takes about N times this long.
        /// </summary>
        public float EventSeconds = 0.5f;

        /// <summary>
        /// Replay state; CurrentEventIndex is reset only by ReplayCombat, not between rounds.
        /// </summary>
        public ACombatCapture CurrentCapture;
        public int CurrentRoundIndex;
        public int CurrentEventIndex;
        public bool IsPlaying;
        /// <summary>
        /// Kept so CloseDialog can stop a running replay.
        /// </summary>
        private Coroutine PlaybackRoutine;

        public static void AddLeaderIcon(ACombatCapture combatCapture, int playerID, GameObject bonusAnchor, GameObject leaderBonusPrefab)
        {
            // The attacker's leader name goes with the attacker player ID and any other ID gets
            // the defender's; an empty name means no icon.
            string leaderName = (playerID == combatCapture.AttackerPlayer) ? combatCapture.AttackerLeaderDisplayName : combatCapture.DefenderLeaderDisplayName;
            if (string.IsNullOrEmpty(leaderName))
            {
                return;
            }
            AddBonusIcon(bonusAnchor, leaderBonusPrefab, leaderName);
        }

        public static void AddTotalBonusAndTooltip(float totalBonus, string cAttackBonusText, StringBuilder tooltipSB, GameObject bonusPanel, GameObject bonusLabel, GameObject bonusValue)
        {
            // The key comes from the parameter, which hides the static field of the same name, so
            // the caller picks the wording; a total of 1.25 shows as "x1.25".
            AUIHelpers.SetUIText(bonusLabel, AStringTable.Instance.GetString(cAttackBonusText));
            AUIHelpers.SetUIText(bonusValue, string.Format("x{0:0.00}", totalBonus));
            if (bonusPanel != null)
            {
                ATooltip tooltip = bonusPanel.GetComponent<ATooltip>();
                if (tooltip != null)
                {
                    tooltip.RawText = tooltipSB.ToString();
                }
            }
        }

        public static void AddNoBonusIconIfNeeded(GameObject bonusAnchor, GameObject noBonusesPrefab)
        {
            // A placeholder goes in only when the anchor has no children, so it belongs after all
            // bonus icons have been added.
            if (bonusAnchor == null || noBonusesPrefab == null || bonusAnchor.transform.childCount > 0)
            {
                return;
            }
            Instantiate(noBonusesPrefab, bonusAnchor.transform);
        }

        // An icon under the anchor with the given text (on it and its tooltip)
        private static void AddBonusIcon(GameObject bonusAnchor, GameObject prefab, string text)
        {
            if (bonusAnchor == null || prefab == null)
            {
                return;
            }
            GameObject icon = Instantiate(prefab, bonusAnchor.transform);
            AUIHelpers.SetUIText(icon, text);
            ATooltip tooltip = icon.GetComponent<ATooltip>();
            if (tooltip != null)
            {
                tooltip.RawText = text;
            }
        }

        // Adds the icon and tooltip line of one defense bonus when it is not zero; returns it
        private static float AddDefenseBonus(float bonus, string formatKey, ref StringBuilder tooltipSB, GameObject bonusAnchor, GameObject bonusPrefab)
        {
            // A zero bonus adds nothing and returns 0, so summing the returns totals only the
            // shown bonuses; 0.25 with a format such as "{0:0}%" gives "25%".
            if (bonus == 0f)
            {
                return 0f;
            }
            string line = string.Format(AStringTable.Instance.GetString(formatKey), bonus * 100f);
            tooltipSB.AppendLine(line);
            AddBonusIcon(bonusAnchor, bonusPrefab, line);
            return bonus;
        }

        /// <summary>
        /// Opens the viewer on a stored combat and starts its replay.
        /// </summary>
        public void ReplayCombat(int combatCaptureID)
        {
            // A missing combat manager or unknown ID logs a warning and leaves the dialog as it
            // was.
            ACombatCapture capture = ACombatManager.Instance != null ? ACombatManager.Instance.GetStoredCombat(combatCaptureID) : null;
            if (capture == null)
            {
                ALogger.LogWarning(string.Format("CombatViewer: no stored combat {0}", combatCaptureID));
                return;
            }

            CurrentCapture = capture;
            CurrentRoundIndex = 0;
            CurrentEventIndex = 0;
            // The object is activated before StartCoroutine, which Unity refuses on an inactive
            // object.
            gameObject.SetActive(true);
            // The sides must exist before Initialize is called, so any missing part is created
            // first.
            EnsureParts();
            if (BattlefieldManager != null)
            {
                // Slots are cleared before the sides place their units.
                BattlefieldManager.ResetSlots();
            }
            AttackerSide.Initialize(this, capture, LayoutHelper, AttackerPanel, true);
            DefenderSide.Initialize(this, capture, LayoutHelper, DefenderPanel, false);
            IsPlaying = true;
            PlaybackRoutine = StartCoroutine(PlayCombat());
        }

        // The battlefield and the two sides a scene gives the viewer; made here as plain children
        // when it gave none
        private void EnsureParts()
        {
            if (BattlefieldManager == null)
            {
                BattlefieldManager = CreatePart("Battlefield").AddComponent<ABattlefieldManager>();
            }
            if (AttackerSide == null)
            {
                AttackerSide = CreatePart("AttackerSide").AddComponent<ACombatViewerSide>();
            }
            if (DefenderSide == null)
            {
                DefenderSide = CreatePart("DefenderSide").AddComponent<ACombatViewerSide>();
            }
        }

        private GameObject CreatePart(string name)
        {
            GameObject part = new GameObject(name);
            part.transform.SetParent(transform);
            return part;
        }

        private IEnumerator PlayCombat()
        {
            // Round 0 was already applied by Initialize in ReplayCombat, so only later rounds
            // refresh the sides here.
            for (int r = 0; r < CurrentCapture.Rounds.Count; ++r)
            {
                CurrentRoundIndex = r;
                ACombatCaptureRound round = CurrentCapture.Rounds[r];
                if (r > 0)
                {
                    AttackerSide.UpdateForCombatRound(round, false, GetCurrentEventID());
                    DefenderSide.UpdateForCombatRound(round, false, GetCurrentEventID());
                }
                // Every event waits EventSeconds after playing; a round with no events adds no
                // delay.
                foreach (ACombatCaptureEvent evt in round.Events)
                {
                    PlayEvent(evt);
                    // The index advances after the event plays. With three events in round 0, they
                    // get IDs 0 to 2, and both the round 1 refresh and round 1's first event get
                    // ID 3.
                    ++CurrentEventIndex;
                    yield return new WaitForSeconds(EventSeconds);
                }
            }
            // Reached only when the coroutine runs to the end; when CloseDialog stops it, these
            // calls are skipped and CloseDialog clears the state itself.
            AttackerSide.CombatComplete();
            DefenderSide.CombatComplete();
            IsPlaying = false;
            PlaybackRoutine = null;
        }

        private void PlayEvent(ACombatCaptureEvent evt)
        {
            ACombatViewerUnit source = FindUnit(evt.EventSourceID);
            ACombatViewerUnit target = FindUnit(evt.EventTargetID);
            // The source reacts only to attack events; the target receives every event type,
            // deaths included.
            if (source != null && evt.EventType == ACombatCaptureEventType.CCE_Attack)
            {
                source.ApplyCaptureEvent(evt, false, GetCurrentEventID());
            }
            if (target != null)
            {
                target.ApplyCaptureEvent(evt, true, GetCurrentEventID());
            }
        }

        public ACombatViewerUnit FindUnit(string proxyID)
        {
            if (string.IsNullOrEmpty(proxyID))
            {
                return null;
            }
            // A throwaway proxy carrying only the ID is the search key; the attacker side is
            // searched first, then the defender side.
            ACombatProxy key = new ACombatProxy { ID = proxyID };
            ACombatViewerUnit unit = AttackerSide.FindCombatUnit(key);
            return unit != null ? unit : DefenderSide.FindCombatUnit(key);
        }

        public void CloseDialog()
        {
            // Stopping the coroutine first keeps later events from playing onto closed
            // battlefields.
            if (PlaybackRoutine != null)
            {
                StopCoroutine(PlaybackRoutine);
                PlaybackRoutine = null;
            }
            IsPlaying = false;
            AttackerSide.CloseBattlefield();
            DefenderSide.CloseBattlefield();
            gameObject.SetActive(false);
        }

        public static float AddTerrainBonusIcon(ACombatCapture combatCapture, string iD, ref StringBuilder tooltipSB, GameObject bonusAnchor, GameObject bonusPrefab)
        {
            // The terrain bonus is looked up from the terrain ID through ACombatManager.
            return AddDefenseBonus(ACombatManager.GetTerrainDefenseBonus(iD), cTerrainBonusFormat, ref tooltipSB, bonusAnchor, bonusPrefab);
        }

        public static float AddRiverBonusIcon(ACombatCapture combatCapture, ref StringBuilder tooltipSB, GameObject bonusAnchor, GameObject bonusPrefab)
        {
            return AddDefenseBonus(combatCapture.RiverCrossingBonus, cRiverBonusFormat, ref tooltipSB, bonusAnchor, bonusPrefab);
        }

        public static float AddFortificationBonus(ACombatCapture combatCapture, ref StringBuilder tooltipSB, GameObject bonusAnchor, GameObject bonusPrefab)
        {
            return AddDefenseBonus(combatCapture.FortificationBonus, cFortificationBonusFormat, ref tooltipSB, bonusAnchor, bonusPrefab);
        }

        /// <summary>
        /// The index of the event being played, counted over all rounds.
        /// </summary>
        public int GetCurrentEventID()
        {
            return CurrentEventIndex;
        }

        public static void ClearBonuses(GameObject bonusAnchor)
        {
            if (bonusAnchor == null)
            {
                return;
            }
            // Destroy takes effect at the end of the frame, so destroying children while iterating
            // the transform doesn't disturb the loop.
            foreach (Transform child in bonusAnchor.transform)
            {
                Destroy(child.gameObject);
            }
        }

        public Sprite GetPromotionLevelSprite(int promotionLevel)
        {
            // Negative levels and levels past the end of the list give null instead of throwing.
            if (promotionLevel < 0 || promotionLevel >= PromotionLevelSprites.Count)
            {
                return null;
            }
            return PromotionLevelSprites[promotionLevel];
        }
    }
}
