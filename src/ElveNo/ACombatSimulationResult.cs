namespace ElveNo
{
    /// <summary>
    /// Result of one simulated combat (kept per attack target in ACombatSimulation).
    /// </summary>
    public class ACombatSimulationResult
    {
    }
}
