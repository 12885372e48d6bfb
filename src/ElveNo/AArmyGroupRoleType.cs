namespace ElveNo
{
    /// <summary>
    /// Role of an AI army group.
    /// </summary>
    public enum AArmyGroupRoleType
    {
        AGR_Offense,
        AGR_Behavior,
    }
}
