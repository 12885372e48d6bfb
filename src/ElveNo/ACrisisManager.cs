using System;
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

        public void DoCrisisTurnProcessing()
        {
            throw new NotImplementedException("unwritten: ACrisisManager.DoCrisisTurnProcessing");
        }

        public void ClearAllChargingCrises()
        {
            throw new NotImplementedException("unwritten: ACrisisManager.ClearAllChargingCrises");
        }

        /// <summary>
        /// Status text of the crisis behind a crisis age card; empty when there is none.
        /// </summary>
        public string GetCrisisStatus(ACard crisisAgeCard)
        {
            throw new NotImplementedException("unwritten: ACrisisManager.GetCrisisStatus");
        }
    }
}
