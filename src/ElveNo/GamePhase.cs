namespace ElveNo
{
    /// <summary>
    /// Turn phases in the order they run; code may step through them by ordinal.
    /// </summary>
    public enum GamePhase
    {
        cPhaseTurnStart,//BY NOT DOING ANYTHING (i.e. on day 0, there is no turn start phase)
        cPhasePlayerAction,//single player's
        cPhasePostAction,
        cPhaseTileUpkeep,
        cPhaseMapUpkeep,
        cPhasePostProduction,
        cPhasePopulationUpkeep,
        /// <summary>
        /// Last phase of the turn.
        /// </summary>
        cPhaseEnd,
    }
}
