// Stand-in for MicroSplat's MicroSplatTerrain (headless: holds the template material and per-texture property data).
using UnityEngine;

namespace JBooth.MicroSplat
{
    public class MicroSplatTerrain : MonoBehaviour
    {
        public Material templateMaterial;
        public MicroSplatPropData propData;
    }
}
