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
        public void SetMaterialProperties(Material mat)
        {
            throw new NotImplementedException("unwritten: AWindData.SetMaterialProperties");
        }
    }
}
