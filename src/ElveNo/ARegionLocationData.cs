using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Used by the MapSystem's adjacency algorithm to determine paths between tiles, resource slots, and/or regions
    /// </summary>
    public struct ARegionLocationData
    {
        /// <summary>
        /// Distance in tiles from the region's settlement.
        /// </summary>
        public int TileDistanceToSettlement;
        /// <summary>
        /// Together with TotalExpansionCost, gives how far expansion has got; for example, 30
        /// progress out of a total cost of 120 is one quarter.
        /// </summary>
        public float ExpansionProgress;
        /// <summary>
        /// Zero means the progress ratio cannot be worked out.
        /// </summary>
        public float TotalExpansionCost;
    }
}
