/*
 * Holds per-direction state about one neighbouring location: the neighbour and the transition to
 * it, plus flags and weights worked out for each texel. The location links and the per-texel
 * numbers are reset separately, so texel data can be cleared while the neighbour lookup is kept.
 */
using System.Collections.Concurrent;
 
using UnityEngine;

namespace ElveNo
{
    public class AAdjacentData
    {
        public ALocation                AdjLoc;
        public ATerrainTransition       AdjTransition; 
        public bool                     IsDistanceUpdated;
        public bool                     IsUsed;
        public bool                     IsOverflowEdge;
        public float                    DistanceWeight;
        public float                    AdjDist;

        // This has nothing to do with overflows.
        // This causes terrain to more deeply filter just next to the tranision line (,even the primary terrain).
        public float                    LinearFrac;
        public float                    DirWeight;

        /// <summary>
        /// Clears both halves. It runs when the source location changes, before the new neighbour
        /// is looked up.
        /// </summary>
        public void Reset()
        {
            ResetLocationData();
            ResetTexelData();
        }

        public void ResetLocationData()
        {
            AdjLoc              = null;
            AdjTransition       = null;
        }

        public void ResetTexelData()
        {
            IsDistanceUpdated   = false;
            IsUsed              = false;
            IsOverflowEdge      = false;
            DistanceWeight      = 0.0f;
            AdjDist             = 0.0f;
            LinearFrac          = 0.0f;
            DirWeight           = 0.0f;
        }
    }
}
