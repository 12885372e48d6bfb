/*
 * Enumerates every hotkey action, from camera movement and hint keys to overlays, tooltip locking
 * and region cycling.
 */
namespace ElveNo
{
    /// <summary>
    /// Defines the list of hotkey action types available.
    /// </summary>
    public enum HotkeyType
    {
        MoveCameraLeft,
        MoveCameraRight,
        MoveCameraUp,
        MoveCameraDown,
        MoveCameraAccelerator,
        BasicSelectHintKey,
        BasicMoveHintKey, 
        AttackWithoutMoveHintKey,
        DoNextKey, 
        EndTurn,
        ToggleGridKey,
        ToggleGoodsKey,
        ToggleInfluenceView,
        UndoKey,
        LookAtSelectionKey,
        InfopediaKey, 
        TechDialogKey,
        UnitActionGuardKey, 
        UnitActionSkipKey,
        AirOverlay,
        ExpansionOverlay,
        EconOverlay,
        ReligionOverlay,
        TooltipLock,
        SetReminder,
        AddToQueue,
        NextRegionKey,
        PrevRegionKey,
        /// <summary>
        /// Declared last, so its implicit value is 28, above every real action; inserting hotkeys
        /// above it raises that value by one each.
        /// </summary>
        Invalid
    };
}
