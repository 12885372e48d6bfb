namespace ElveNo
{
    /// <summary>
    /// Task an AI army group carries out.
    /// </summary>
    public enum AArmyGroupTaskType
    {
        AGT_None,
        AGT_Move,
        AGT_Attack,
        AGT_Defend,
        AGT_Gather,
    }
}
