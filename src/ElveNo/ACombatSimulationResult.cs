using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// Result of one simulated combat (kept per attack target in ACombatSimulation).
    /// </summary>
    public class ACombatSimulationResult
    {
        public int Seed;
        public int AttackerPlayer;
        public int DefenderPlayer;
        public int WinningPlayer;
        public bool AttackerWon;
        public int RoundCount;
        public float AttackerHealthLost;
        public float DefenderHealthLost;
        // Units after the combat, in army order
        public List<AUnitStatus> AttackerStatus = new List<AUnitStatus>();
        public List<AUnitStatus> DefenderStatus = new List<AUnitStatus>();

        /// <summary>
        /// The share of the simulated combats under resultKey that the attacker won (0 when there
        /// are none).
        /// </summary>
        public static float GetAttackerWinChance(ACombatSimulation simulation, string resultKey)
        {
            if (simulation == null || !simulation.Results.TryGetValue(resultKey, out List<ACombatSimulationResult> results) || results.Count == 0)
            {
                return 0f;
            }
            int wins = 0;
            foreach (ACombatSimulationResult result in results)
            {
                if (result.AttackerWon)
                {
                    ++wins;
                }
            }
            return (float)wins / results.Count;
        }

        /// <summary>
        /// The key under which the simulations of an attack on targetLoc are stored.
        /// </summary>
        public static string GetResultKey(ALocation targetLoc)
        {
            return targetLoc.TileCoord.GetHashCode().ToString();
        }
    }
}
