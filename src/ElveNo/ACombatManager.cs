using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Runs combats between armies; keeps the combat simulation seeds and captures.
    /// </summary>
    public class ACombatManager : MonoBehaviour
    {
        public static string cTagNonCombatant = "NonCombatant";
        public static ACombatManager Instance;
        public static string cStatTactics = "StatTactics";
        public static string cTagActInNavalBombardRound = "ActInNavalBombardRound";

        public int NextCombatID;
        public List<ACombatCapture> StoredCombats = new List<ACombatCapture>();

        public void Awake()
        {
            Instance = this;
        }

        public static void ExtractNonCombatUnits(List<AEntityCharacter> list, List<AEntityCharacter> list2)
        {
            throw new NotImplementedException("unwritten: ACombatManager.ExtractNonCombatUnits");
        }

        public void SafeSetupCombatSimulationSeeds()
        {
            throw new NotImplementedException("unwritten: ACombatManager.SafeSetupCombatSimulationSeeds");
        }

        public static void DetermineAttackingArmyUnits(List<AEntityCharacter> tempCombatSimUseArmy, ALocation targetLoc, bool p2, out bool isAirAttack, out ALocation useLoc)
        {
            throw new NotImplementedException("unwritten: ACombatManager.DetermineAttackingArmyUnits");
        }

        public void Capture(ACombatManagerState state)
        {
            state.NextCombatID = NextCombatID;
            state.StoredCombats = new List<ACombatCapture>(StoredCombats);
        }

        public void Apply(ACombatManagerState state)
        {
            NextCombatID = state.NextCombatID;
            StoredCombats = state.StoredCombats != null ? new List<ACombatCapture>(state.StoredCombats) : new List<ACombatCapture>();
        }
    }
}
