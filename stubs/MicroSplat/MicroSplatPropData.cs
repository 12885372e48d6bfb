// Stand-in for MicroSplat's MicroSplatPropData (headless: the per-texture property texture, created blank on first use).
using UnityEngine;

namespace JBooth.MicroSplat
{
    public class MicroSplatPropData : ScriptableObject
    {
        private const int cSizeX = 32;
        private const int cSizeY = 16;

        private Texture2D m_Texture;

        public Texture2D GetTexture()
        {
            if (m_Texture == null)
            {
                m_Texture = new Texture2D(cSizeX, cSizeY);
            }
            return m_Texture;
        }
    }
}
