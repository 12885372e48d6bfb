using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Cuts holes in the terrain for the colliders below it.
    /// </summary>
    public class ACarveHolesForColliders : MonoBehaviour
    {
        public void CutHolesForColliders()
        {
            throw new NotImplementedException("unwritten: ACarveHolesForColliders.CutHolesForColliders");
        }
    }
}
