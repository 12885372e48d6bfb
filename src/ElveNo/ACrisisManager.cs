using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Runs the crises: their charge each turn and the crisis ages they lead to.
    /// </summary>
    public class ACrisisManager : MonoBehaviour
    {
        public static ACrisisManager Instance;

        /// <summary>
        /// Card tag of an age advance that leads into a crisis age.
        /// </summary>
        public static string cCardTagCrisisAgeAdvance = "CrisisAgeAdvance";
        /// <summary>
        /// Card tag of a crisis age.
        /// </summary>
        public static string cCardTagCrisisAge = "CrisisAge";
        /// <summary>
        /// Game data key prefix ("CrisisSetup-&lt;crisis&gt;") marking a crisis as set up.
        /// </summary>
        public static string cCrisisSetup = "CrisisSetup";

        void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// What happened to the crises so far (saved with the game): charge added, starts, ends.
        /// </summary>
        public List<ACrisisHistoryEntry> CrisisHistory = new List<ACrisisHistoryEntry>();

        /// <summary>
        /// Names of the crises set up in this game (game data "CrisisSetup-&lt;crisis&gt;" set).
        /// </summary>
        public List<string> GetSetupCrises()
        {
            List<string> crises = new List<string>();
            AGameData gameData = AGame.Instance.GetComponent<AGameData>();
            string prefix = cCrisisSetup + "-";
            foreach (AGameDataEntry entry in gameData.FindAllWithPrefix(prefix))
            {
                if (entry.Value != 0.0f)
                {
                    crises.Add(entry.Key.Substring(prefix.Length));
                }
            }
            return crises;
        }

        /// <summary>
        /// The crisis meter: the charge added so far, where 1 is full.
        /// </summary>
        public float GetCrisisCharge(string crisisName)
        {
            float charge = 0.0f;
            foreach (ACrisisHistoryEntry entry in CrisisHistory)
            {
                if (entry.EntryType == ACrisisHistoryEntryType.CHE_Charge && entry.CrisisName == crisisName)
                {
                    charge += entry.ChargeDelta;
                }
            }
            return charge;
        }

        public void AddCrisisHistory(ACrisisHistoryEntryType entryType, string crisisName, float chargeDelta, string source)
        {
            ACrisisHistoryEntry entry = new ACrisisHistoryEntry();
            entry.EntryType = entryType;
            entry.CrisisName = crisisName;
            entry.ChargeDelta = chargeDelta;
            entry.Source = source;
            entry.TurnCount = AGame.Instance.TurnCount;
            CrisisHistory.Add(entry);
        }

        /// <summary>
        /// Once a turn: a charging crisis whose meter is full breaks out, and every nation is told.
        /// </summary>
        public void DoCrisisTurnProcessing()
        {
            AGameData gameData = AGame.Instance.GetComponent<AGameData>();
            foreach (string crisisName in GetSetupCrises())
            {
                if (!ATechManager.Instance.CheckAgeStage(crisisName, AAgeStage.AS_ChargingCrisis))
                {
                    continue;
                }
                if (GetCrisisCharge(crisisName) < 1.0f)
                {
                    continue;
                }
                gameData.SetBaseValue(ATechManager.cAgeActive + "-" + crisisName, 1.0f);
                AddCrisisHistory(ACrisisHistoryEntryType.CHE_Started, crisisName, 0.0f, "");
                foreach (APlayer plr in AGame.Instance.Players)
                {
                    if (plr.IsReal() && !plr.GetIsEliminated())
                    {
                        AGameAlert alert = AAlertManager.Instance.AddPendingGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_CrisisActive, plr.PlayerNum, true, true);
                        alert.TargetStringParam = crisisName;
                    }
                }
            }
        }

        /// <summary>
        /// A new age was chosen: the crises still charging are called off.
        /// </summary>
        public void ClearAllChargingCrises()
        {
            AGameData gameData = AGame.Instance.GetComponent<AGameData>();
            foreach (string crisisName in GetSetupCrises())
            {
                if (!ATechManager.Instance.CheckAgeStage(crisisName, AAgeStage.AS_ChargingCrisis))
                {
                    continue;
                }
                gameData.SetBaseValue(ATechManager.cAgeSunset + "-" + crisisName, 1.0f);
                AddCrisisHistory(ACrisisHistoryEntryType.CHE_Ended, crisisName, 0.0f, "");
                AAlertManager.Instance.ClearMatchingAlertTypeByParam(AGameAlertType.GAT_CrisisCharging, crisisName, AGame.Instance.GetVisualizedPlayerNum());
            }
        }

        /// <summary>
        /// Status text of the crisis behind a crisis age card; empty when there is none.
        /// </summary>
        public string GetCrisisStatus(ACard crisisAgeCard)
        {
            string crisisName = crisisAgeCard.ID;
            AAgeStage stage = ATechManager.Instance.GetAgeStage(crisisName);
            if (stage == AAgeStage.AS_None)
            {
                return "";
            }
            string format = AStringTable.Instance.GetString("UI-Crisis-Status-" + stage.ToString());
            return string.Format(format, Mathf.RoundToInt(Mathf.Clamp01(GetCrisisCharge(crisisName)) * 100.0f));
        }
    }
}
