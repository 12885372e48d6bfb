using System.Linq;
using UnityEngine;

namespace ElveNo
{
    public static class Bezier
    {
        /// <summary>
        /// Compute a point on a Bezier curve for parameter t
        /// </summary>
        public static Vector3 GetPoint(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            // t outside 0..1 is clamped, so the curve never extrapolates past its end points.
            t = Mathf.Clamp01(t);
            float oneMinusT = 1f - t;
            // Cubic Bernstein form: at t = 0.5 the weights are 0.125, 0.375, 0.375 and 0.125,
            // which sum to 1.
            Vector3 
                    a = oneMinusT * oneMinusT * oneMinusT * p0,
                    b = 3f * oneMinusT * oneMinusT * t * p1,
                    c = 3f * oneMinusT * t * t * p2,
                    d = t * t * t * p3;
            return a + b + c + d;
        }

        /// <summary>
        /// first derivative, i.e. the tangent direction
        /// </summary>
        public static Vector3 GetFirstDerivative(Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t)
        {
            t = Mathf.Clamp01(t);
            float oneMinusT = 1f - t;
            // Derivative with respect to t, so its length depends on the spacing of the control
            // points; normalise it to get a direction only.
            Vector3
                a = 3f * oneMinusT * oneMinusT * (p1 - p0),
                b = 6f * oneMinusT * t * (p2 - p1),
                c = 3f * t * t * (p3 - p2);
            return a + b + c;
        }
    }

    /// <summary>
    /// Defines a control point on a Bezier Spline
    /// </summary>
    [System.Serializable]
    public class ASplinePoint
    {
        /// <summary>
        /// The point's position operation mode
        /// </summary>
        [SerializeField]
        private SplinePointMode Mode = SplinePointMode.Free;

        /// <summary>
        /// The point's position
        /// </summary>
        [SerializeField]
        private Vector3 Position = Vector3.zero;

        /// <summary>
        /// distance from beginning to end of spline at this point
        /// </summary>
        [SerializeField]
        private float Distance = -1f;

        /// <summary>
        /// The point's out tangent
        /// </summary>
        [SerializeField]
        private Vector3 OutTangent = Vector3.right;

        /// <summary>
        /// The point's in tangent
        /// </summary>
        [SerializeField]
        private Vector3 InTangent = Vector3.left;

        /// <summary>
        /// Creates a new spline point
        /// </summary>
        public ASplinePoint()
        {
        }

        /// <summary>
        /// Creates a new spline point
        /// </summary>
        /// <param name="position">The point's position</param>
        public ASplinePoint(Vector3 position)
        {
            SetPosition(position);
        }

        /// <summary>
        /// Creates a copy of the given spline point
        /// </summary>
        /// <param name="copyFrom">The spline point to copy</param>
        public ASplinePoint(ASplinePoint copyFrom)
        {
            SplinePointMode copiedMode = copyFrom.GetMode();
            Vector3 copiedPosition = copyFrom.GetPosition();
            Vector3 copiedOutTangent = copyFrom.GetOutTangent();
            Vector3 copiedInTangent = copyFrom.GetInTangent();

            SetMode(copiedMode);
            SetPosition(copiedPosition);
            SetOutTangent(copiedOutTangent);
            SetInTangent(copiedInTangent);
        }

        /// <summary>
        /// Creates a new spline point
        /// </summary>
        /// <param name="position">The point's new position</param>
        /// <param name="outTangent">The point's new out tangent</param>
        /// <param name="inTangent">The point's new in tangent</param>
        /// <param name="mode">The points's new position operation mode (how it mirrors the out and in tangents, if at all)</param>
        public ASplinePoint(Vector3 position, Vector3 outTangent, Vector3 inTangent, SplinePointMode mode = SplinePointMode.Free)
        {
            SetMode(mode);
            SetPosition(position);
            // Tangents are assigned directly so FixTangents runs only once, with the out tangent
            // as the base, after position and both tangents are in place.
            OutTangent = outTangent;
            InTangent = inTangent;

            FixTangents();
        }

        public float GetDistance()
        {
            return Distance;
        }

        /// <summary>
        /// Gets the point's position
        /// </summary>
        /// <returns>The point's position</returns>
        public Vector3 GetPosition()
        {
            return Position;
        }

        /// <summary>
        /// Tangents are stored as world points rather than offsets, so MultiplyPoint is right for
        /// them too, and translation moves them together with the position.
        /// </summary>
        public ASplinePoint GetTransformedPoint(Matrix4x4 transform)
        {
            ASplinePoint tp = new ASplinePoint(this);

            tp.SetPosition(transform.MultiplyPoint(Position));
            tp.SetOutTangent(transform.MultiplyPoint(OutTangent));
            tp.SetInTangent(transform.MultiplyPoint(InTangent));

            return tp;
        }

        public void SetDistance(float distAtPoint)
        {
            Distance = distAtPoint;
        }

        public void SetPosition(Vector3 position, bool transformTangents = true)
        {
            // Tangent offsets are taken before Position changes so that the whole handle moves
            // rigidly with the point.
            Vector3 outTangentOffset = OutTangent - Position;
            Vector3 inTangentOffset = InTangent - Position;

            Position = position;

            if (transformTangents)
            {
                OutTangent = position + outTangentOffset;
                InTangent = position + inTangentOffset;
            }
        }

        /// <summary>
        /// Gets the point's out tangent
        /// </summary>
        /// <returns>The point's out tangent</returns>
        public Vector3 GetOutTangent()
        {
            return OutTangent;
        }

        /// <summary>
        /// Gets the point's in tangent
        /// </summary>
        /// <returns>The point's in tangent</returns>
        public Vector3 GetInTangent()
        {
            return InTangent;
        }
        
        /// <summary>
        /// Sets the point's out tangent
        /// </summary>
        /// <param name="outTangent">The point's new out tangent</param>
        public void SetOutTangent(Vector3 outTangent)
        {
            OutTangent = outTangent;
            FixTangents();
        }

        /// <summary>
        /// Sets the point's in tangent
        /// </summary>
        /// <param name="inTangent">The point's new in tangent</param>
        public void SetInTangent(Vector3 inTangent)
        {
            InTangent = inTangent;
            // When the in tangent is edited it becomes the base, and the out tangent is rebuilt
            // from it.
            FixTangents(false);
        }

        /// <summary>
        /// Swaps the two tangents without calling FixTangents; in a mirrored mode they are mirrors
        /// of each other, so the pair stays consistent.
        /// </summary>
        public void SwitchTangents()
        {
            Vector3 tempOut = OutTangent;
            OutTangent = InTangent;
            InTangent = tempOut;
        }

        /// <summary>
        /// Gets the point's operation mode
        /// </summary>
        /// <returns>The point's operation mode</returns>
        public SplinePointMode GetMode()
        {
            return Mode;
        }

        /// <summary>
        /// Sets the point's operation mode
        /// </summary>
        /// <param name="mode">The point's new operation mode</param>
        public void SetMode(SplinePointMode mode)
        {
            Mode = mode;
            FixTangents();
        }

        /// <summary>
        /// Rebuilds the non-base tangent as the reflection of the base tangent through Position. In
        /// Aligned mode the reflection keeps the other tangent's former length: with Position at 0,
        /// base at (1,0,0) and the other tangent at distance 3, the result is (-3,0,0). In any
        /// other non-Free mode the length matches the base.
        /// </summary>
        public void FixTangents(bool isBasedOnOutTangent = true)
        {
            if (Mode == SplinePointMode.Free)
                return;

            Vector3 baseTangent = OutTangent;
            Vector3 otherTangent = InTangent;

            if (!isBasedOnOutTangent)
            {
                baseTangent = InTangent;
                otherTangent = OutTangent;
            }

            Vector3 midTangent = Position - baseTangent;

            if (Mode == SplinePointMode.Aligned)
            {
                float distance = Vector3.Distance(Position, otherTangent);
                // When the base tangent sits on Position the direction is zero, and the other
                // tangent collapses onto the point.
                midTangent = midTangent.normalized * distance;
            }

            if (isBasedOnOutTangent)
            {
                InTangent = Position + midTangent;
            }
            else
            {
                OutTangent = Position + midTangent;
            }
        }
    }
}
