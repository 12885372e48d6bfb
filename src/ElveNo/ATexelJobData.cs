/*
 * Per-texel job input: an index, wrapped and world positions, a sculpt direction, and flags
 * controlling whether and how the texel is updated.
 */
using UnityEngine;

namespace ElveNo
{
    public struct ATexelJobData
    {
        public int Index;
        public Vector3 WrappedPosition;
        public Vector3 WorldPosition;
        public bool UseBlackmap;
        public bool ShouldUpdateTexel;
        public int LocToSculptDirection;
        public bool IsInOverflow;
        public bool IsTexelInTransition;
    }
}
