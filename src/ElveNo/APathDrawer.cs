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
            throw new NotImplementedException("unwritten: APathDrawer.ClearVisuals");
        }
    }
}
