namespace ElveNo
{
    /// <summary>
    /// Culture data refers to effects by ordinal, so append new effect types.
    /// </summary>
    public enum CultureEffectType
    {
        CET_None,                       // No effect.
        CET_SpawnTown,                  // Create a new Town Entity at a given location.
        CET_AddBuff,                    // Adds a buff to a town or unit.
        CET_TownPromote,
        CET_TownRebuild,
        CET_SpawnUnit,                  // Create a new Unit at a given location.
        CET_HealStack,                  // Heal units in the selected stack.
        CET_RefreshMovement,            // Refreshes the movement of all units selected.
        CET_SpawnLeader,                // Spawns a leader on the target tile, or promotes an existing unit on that tile.
        CET_RevealMap,                  // Reveal the map tiles around the target tile.
        CET_ExpandTerritory,            // Claim a tile already in a contesting region.
        CET_ClaimTerritory,             // Claim a new tile.
        CET_PlayCard,                   // Plays a card on a target.
        /// <summary>
        /// Plays an event card instead of a normal card.
        /// </summary>
        CET_PlayEventCard,
        CET_RegionInfluence,
        CET_AddResource,
        CET_AdjustPopulation,           // Increases or decreases the population of the selected city.
        CET_EnforcePeace,
        CET_ReligionCreate,
        CET_ReligionAdopt,
        CET_ConvertOutpostToSettlement,
        /// <summary>
        /// Final conversion option; add new effect types after it.
        /// </summary>
        CET_ConvertOutpostToTown,
    }
}
