using UnityEngine;

namespace ElveNo
{
    // Many generators/stamps have anchor points for biomization
    public class AMapGenAnchor
    {
        /// <summary>
        /// Fractions of half the map size added to a base tile.
        /// </summary>
        public Vector2 Offset;
        /// <summary>
        /// Half-width of the random range added to Offset on each axis; zero on both disables
        /// randomness.
        /// </summary>
        public Vector2 Variance;
    }
}
