using System;

namespace ElveNo 
{
    // Enum for different location selections, currently used in the policy lock menu, but can be reused
    public enum AOverlayLocSelectionType
    {
        /// <summary>
        /// Limits the choice to locations that the player owns.
        /// </summary>
        OLS_PlayerOwned,
        /// <summary>
        /// Limits the choice to locations that the player can see.
        /// </summary>
        OLS_Visible,
    }
}
