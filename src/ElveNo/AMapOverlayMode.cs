using System;

namespace ElveNo
{
    // Enum for different map modes
    public enum AMapOverlayMode
    {
        /// <summary>
        /// Normal view with no overlay; each other mode has a matching minimap filter.
        /// </summary>
        MOM_Normal,
        MOM_Economy,
        MOM_Religion,
        MOM_Air,
        MOM_Expansion,
        /// <summary>
        /// Debug view of AI data.
        /// </summary>
        MOM_AI
    }
}
