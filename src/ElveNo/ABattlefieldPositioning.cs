namespace ElveNo
{
    /// <summary>
    /// Slot of a unit on the combat viewer's battlefield.
    /// </summary>
    public enum ABattlefieldPositioning
    {
        BP_None,
        BP_LineSlot,
        BP_RangedSlot,
        BP_WallSlot,
        BP_TowerSlot,
        BP_AirBomberSlot,
        BP_AirCombatSlot,
        BP_AirDefenseSlot,
        BP_NavalBomberSlot,
    }
}
