using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Draws (and clears) the path visuals of a unit.
    /// </summary>
    public static class APathDrawer
    {
        public static void ClearVisuals(AEntityCharacter pathingEntity, string reason)
        {
            // Headless no path is drawn (nothing in the game draws one), so there is nothing to clear: the
            // request is only logged
            if (pathingEntity != null)
            {
                ALogger.LogStatus(string.Format("ClearVisuals {0}: {1}", pathingEntity.GetUniqueID(), reason));
            }
        }
    }
}
