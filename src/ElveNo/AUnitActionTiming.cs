namespace ElveNo
{
    /// <summary>
    /// Specifies timing rules for an action, in relation to a formation's
    /// member animations. These are echoed by parameters published for
    /// corresponding animation clips
    /// </summary>
    public enum AUnitActionTiming
    {
        /// <summary>
        /// Explicit values match the animation clip parameters, so they must not be renumbered.
        /// </summary>
        UAT_Immediately = 0,
        UAT_AtFixedTime = 1,
        /// <summary>
        /// The action fires once the unit's move has finished.
        /// </summary>
        UAT_UponMoveComplete = 2,
        UAT_UponPrevActionComplete = 3,
        UAT_UponMyAnimComplete = 4
    }
}
