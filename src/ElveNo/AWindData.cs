using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Wind settings passed to materials.
    /// </summary>
    [Serializable]
    public class AWindData
    {
        /// <summary>
        /// The direction the wind blows toward (ground plane), how hard and how fast it sways.
        /// </summary>
        public Vector3 WindDirection = Vector3.right;
        public float WindStrength = 1f;
        public float WindSpeed = 1f;

        public void SetMaterialProperties(Material mat)
        {
            if (mat == null)
            {
                return;
            }
            Vector3 dir = WindDirection.normalized;
            mat.SetVector("_WindDirection", new Vector4(dir.x, dir.y, dir.z, 0f));
            mat.SetFloat("_WindStrength", WindStrength);
            mat.SetFloat("_WindSpeed", WindSpeed);
        }
    }
}
