using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Decal projected on the terrain.
    /// </summary>
    public class ATerrainDecal : MonoBehaviour
    {
        public void Reset()
        {
            throw new NotImplementedException("unwritten: ATerrainDecal.Reset");
        }
    }
}
