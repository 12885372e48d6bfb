namespace ElveNo
{
    /// <summary>
    /// What a combat modifier condition tests.
    /// </summary>
    public enum ACombatModifierType
    {
        CMT_None,
        CMT_UnitType,
        CMT_Tag,
        CMT_Terrain,
        CMT_Role,
        /// <summary>
        /// The holder's game data has the flag named by ModParam (e.g. IsFortified).
        /// </summary>
        CMT_GameData,
        /// <summary>
        /// The attack goes from water onto land.
        /// </summary>
        CMT_Amphibious,
    }
}
