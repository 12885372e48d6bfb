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
    }
}
