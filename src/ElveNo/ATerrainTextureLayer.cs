using System;

namespace ElveNo
{
    /// <summary>
    /// One texture layer of a terrain variation, with its noise and height blending.
    /// </summary>
    [Serializable]
    public class ATerrainTextureLayer
    {
        public string LayerID;
        public string Variation;
        public int InternalIndex;
        public float BlendWeight;
        public float NoiseBlendWeightMax;
        public float NoiseBlendThreshold;
        public float HeightBlendMinHeight;
        public float HeightBlendMaxHeight;
        public float HeightBlendMaxWeight;
    }
}
