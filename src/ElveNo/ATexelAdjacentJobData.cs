/*
 * Per-neighbour texel job data: usage and overflow flags, plus distance, fraction and weight
 * values.
 */
namespace ElveNo
{
    public struct ATexelAdjacentJobData
    {
        public bool IsDistanceUpdated;
        public float LinearFrac;
        public bool IsUsed;
        public bool IsOverflowEdge;
        public float AdjDistance;
        public float AdjWeight;
        public float BlendWeight;
    }
}
