using System;
using UnityEngine;

namespace ElveNo {
    /// <summary>
    /// Designer settings for how members are laid out around the unit's center.
    /// </summary>
    [Serializable]
    public class AUnitFormationShape {
        // x = member, o = empty, '.' = new row, g = guard, r = rester, X=scaled up member.
        // e.g. 'xox.xogox' is 2 rows, 2 members in first row, 3 in second and middle one guards.
        [Tooltip("x = member, o = empty, '.' = new row, g = guard, r = rester, X = scaled up leader. So 'xox.xogox' is 2 rows, 2 in first row, 3 in second, middle one also guards")]
        public string Formation = "x";
        /// <summary>
        /// Each range is a min and max pair; equal values, as in the defaults, give a fixed result.
        /// </summary>
        public float ScaleMin = 1.4f;
        public float ScaleMax = 1.4f;
        // Member distance from another
        public float SpacingMin = 1f;
        public float SpacingMax = 1f;
        // Spacing between rows & guards.
        public float RowDepth = 1.0f;
        // Percentage original pos to new pos for wandering
        public float MinMovePct = 0.8f;
        /// <summary>
        /// Both are fractions of the way from the original position to the new one, so 0.8 to 0.9
        /// stops short of the full move.
        /// </summary>
        public float MaxMovePct = 0.9f;
        // Offset from center
        public Vector3 LocalOffset = Vector3.zero;
    }
}
