/*
 * Stores an ordered list of Bézier control points in the object's local space and evaluates
 * positions, tangents and directions along them in world space. Public curve queries take a
 * normalized distance in [0, 1]. GetSplinePointDistanceFraction turns that distance into a pair of
 * neighbouring points plus a local fraction, which GetPoint and GetTangent pass to Bezier and then
 * transform with the cached LocalToWorldMatrix. That matrix is a snapshot refreshed only by
 * UpdateMatrix, so moving the object needs another UpdateMatrix call. Per-point cumulative
 * distances change only when UpdateDistances runs, which the editing methods never call.
 */
using ElveNo;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace ElveNo
{
    public class ASpline : MonoBehaviour
    {
        /// <summary>
        /// When true, the last point joins back to the first, so n points make n segments instead
        /// of n - 1 and index neighbours wrap around.
        /// </summary>
        [SerializeField]
        protected bool IsLooped;

        /// <summary>
        /// Local-space control points in curve order; the indexed accessors throw on out-of-range
        /// indices, and GetSplinePoints and CreateSpline hand this list over by reference.
        /// </summary>
        [SerializeField]
        protected List<ASplinePoint> SplinePoints;

        /// <summary>
        /// Cached transform used for every local/world conversion; it stays identity until
        /// UpdateMatrix runs.
        /// </summary>
        [SerializeField]
        protected Matrix4x4 LocalToWorldMatrix = Matrix4x4.identity;

        /// <summary>
        /// Seeds two points one unit apart on X, so an open spline has one valid segment to
        /// evaluate from the start.
        /// </summary>
        public ASpline()
        {
            // Create the minimum number of points
            SplinePoints = new List<ASplinePoint>(2);
            SplinePoints.Add(new ASplinePoint(Vector3.right));
            SplinePoints.Add(new ASplinePoint(Vector3.right * 2.0f));
        }

        public void Awake()
        {
            UpdateMatrix();
        }

        public void UpdateMatrix()
        {
            // Captures the transform as it is right now; later moves, rotations or scaling are not
            // seen until this runs again.
            LocalToWorldMatrix = transform.localToWorldMatrix;
        }

        public Vector3 GetWorldSpacePosition(Vector3 localPos)
        {
            return LocalToWorldMatrix.MultiplyPoint(localPos);
        }

        public List<ASplinePoint> GetSplinePoints()
        {
            return SplinePoints;
        }

        /// <summary>
        /// Adopts the caller's list itself rather than a copy, so later changes to that list change
        /// the spline; null gives an empty spline.
        /// </summary>
        public void CreateSpline(List<ASplinePoint> splinePoints)
        {
            if (splinePoints == null)
            {
                SplinePoints = new List<ASplinePoint>();
            }
            else
            {
                SplinePoints = splinePoints;
            }

            UpdateMatrix();
            UpdateDistances();
        }

        public bool GetIsLooped()
        {
            return IsLooped;
        }

        public void SetIsLooped(bool isLooped)
        {
            IsLooped = isLooped;
        }

        // Spline Point functions
        public int GetSplinePointCount()
        {
            return SplinePoints.Count;
        }

        public ASplinePoint GetSplinePoint(int index)
        {
            return SplinePoints[index];
        }

        public ASplinePoint GetWorldSplinePoint(int index)
        {
            return SplinePoints[index].GetTransformedPoint(LocalToWorldMatrix);
        }

        public Vector3 GetSplinePointPosition(int index)
        {
            return SplinePoints[index].GetPosition();
        }

        /// <summary>
        /// Appends one entry per point to each list without clearing them, in local space; position
        /// w carries the cumulative distance from UpdateDistances, and tangent w is fixed at 1.
        /// </summary>
        public void GetControlPoints(ref List<Vector4> controlPositions, ref List<Vector4> controlInTangents, ref List<Vector4> controlOutTangents)
        {
            foreach (ASplinePoint point in SplinePoints)
            {
                float distance = point.GetDistance();
                Vector3 position = point.GetPosition();
                Vector3 inTangent = point.GetInTangent();
                Vector3 outTangent = point.GetOutTangent();

                controlPositions.Add(new Vector4(position.x, position.y, position.z, distance));
                controlInTangents.Add(new Vector4(inTangent.x, inTangent.y, inTangent.z, 1.0f));
                controlOutTangents.Add(new Vector4(outTangent.x, outTangent.y, outTangent.z, 1.0f));
            }
        }

        /// <summary>
        /// Stores on each point the running sum of straight-line gaps between consecutive
        /// positions, ignoring tangents and the closing segment of a loop; positions (1,0,0),
        /// (2,0,0), (2,3,0) get 0, 1 and 4.
        /// </summary>
        public void UpdateDistances()
        {
            if (SplinePoints.Count == 0)
            {
                return;
            }

            // The first distance is always zero
            SplinePoints[0].SetDistance(0.0f);
            for (int i = 1; i < SplinePoints.Count; i++)
            {
                ASplinePoint currentSplinePoint = SplinePoints[i];
                ASplinePoint previousSplinePoint = SplinePoints[i - 1];
                float previousDistance = previousSplinePoint.GetDistance();
                float distanceToPrevious = Vector3.Distance(currentSplinePoint.GetPosition(), previousSplinePoint.GetPosition());
                currentSplinePoint.SetDistance(previousDistance + distanceToPrevious);
            }
        }

        public void SetSplinePoint(int index, ASplinePoint splinePoint)
        {
            SplinePoints[index] = splinePoint;
        }

        public void SetSplinePointPosition(int index, Vector3 position, bool transformTangents = true)
        {
            SplinePoints[index].SetPosition(position, transformTangents);
        }

        public void SetSplinePointOutTangent(int index, Vector3 position)
        {
            SplinePoints[index].SetOutTangent(position);
        }

        public void SetSplinePointInTangent(int index, Vector3 position)
        {
            SplinePoints[index].SetInTangent(position);
        }

        public SplinePointMode GetControlPointMode(int index)
        {
            return SplinePoints[index].GetMode();
        }

        public void SetControlPointMode(int index, SplinePointMode mode)
        {
            SplinePoints[index].SetMode(mode);
        }

        // Add one point to the end, advancing the current position one unit along the X axis
        public void AddPoint()
        {
            // With an empty list Count - 1 is -1 and the indexer throws; the new point's distance
            // stays unset until UpdateDistances runs.
            Vector3 newPosition = SplinePoints[SplinePoints.Count - 1].GetPosition() + Vector3.right;
            ASplinePoint newSplinePoint = new ASplinePoint(newPosition);
            SplinePoints.Add(newSplinePoint);
        }

        // Range operattions
        public List<ASplinePoint> GetRange(int startIndex, int count)
        {
            // Returns a new list and throws if the range runs past the end.
            List<ASplinePoint> splinePoints = SplinePoints.GetRange(startIndex, count);
            return splinePoints;
        }

        public void RemovePoint(int atIndex)
        {
            SplinePoints.RemoveAt(atIndex);
        }

        public void RemoveRange(int startIndex, int numToRemove)
        {
            SplinePoints.RemoveRange(startIndex, numToRemove);
        }

        public void InsertPoint(int atIndex, ASplinePoint pointToAdd)
        {
            SplinePoints.Insert(atIndex, pointToAdd);
        }

        public void InsertRange(int startIndex, List<ASplinePoint> splinePointsToAdd)
        {
            SplinePoints.InsertRange(startIndex, splinePointsToAdd);
        }

        // Spline selection functions
        public int GetNearestSplinePointIndex(Vector3 position, bool isWorldPos = false)
        {
            // A world-space query is moved into local space with the inverse cached matrix,
            // because the stored positions are local.
            if (isWorldPos)
            {
                position = LocalToWorldMatrix.inverse.MultiplyPoint(position);
            }

            // An empty list returns 0; the strict comparison below keeps the lower index when two
            // points tie.
            int index = 0;
            float shortestDistance = float.PositiveInfinity;

            // Use squared distance competition for speed
            for (int i = 0; i < GetSplinePointCount(); i++)
            {
                Vector3 splinePointPos = GetSplinePointPosition(i);
                float squaredDistanceToPoint = Vector3.SqrMagnitude(position - splinePointPos);
                if (squaredDistanceToPoint < shortestDistance)
                {
                    shortestDistance = squaredDistanceToPoint;
                    index = i;
                }
            }
            return index;
        }

        public ASplinePoint GetNearestSplinePoint(Vector3 position)
        {
            // The position is always treated as local space here.
            int nearestSplinePointIndex = GetNearestSplinePointIndex(position);
            return SplinePoints[nearestSplinePointIndex];
        }

        /// <summary>
        /// Wraps or clamps only below zero; with 5 points, index 0 gives 4 when looped and 0 when
        /// open.
        /// </summary>
        public int GetPreviousIndex(int currentIndex)
        {
            int previousIndex = currentIndex - 1;
            if (IsLooped && previousIndex < 0)
            {
                previousIndex = GetSplinePointCount() - 1;
            }
            else if (!IsLooped && previousIndex < 0)
            {
                previousIndex = 0;
            }
            return previousIndex;
        }

        /// <summary>
        /// With 5 points, index 4 gives 0 when looped and stays 4 when open.
        /// </summary>
        public int GetNextIndex(int currentIndex)
        {
            int totalCount = GetSplinePointCount();
            int nextIndex = currentIndex + 1;
            if (IsLooped && nextIndex >= totalCount)
            {
                nextIndex = 0;
            }
            else if (!IsLooped && nextIndex >= totalCount)
            {
                nextIndex = totalCount - 1;
            }
            return nextIndex;
        }

        // This uses a linear approximation: the distance is calculated based on the two closest points.
        public float GetDistanceForPosition(Vector3 position)
        {
            // Check for the degenerate case
            if (GetSplinePointCount() <= 1)
            {
                return 0.0f;
            }

            // Find the two closest spline points to the specified transforms
            int closestSplinePointIndex = GetNearestSplinePointIndex(position);

            // Find the distance to the previous point
            float distanceToPreviousSqr = float.MaxValue;
            float distanceToNextSqr = float.MaxValue;
            int previousIndex = GetPreviousIndex(closestSplinePointIndex);

            // When the neighbour index clamps back to the closest point, as at the ends of an open
            // spline, its distance stays at MaxValue so that side is never picked.
            if (previousIndex != closestSplinePointIndex)
            {
                distanceToPreviousSqr = Vector3.SqrMagnitude(position - GetSplinePointPosition(previousIndex));
            }

            int nextIndex = GetNextIndex(closestSplinePointIndex);
            if (nextIndex != closestSplinePointIndex)
            {
                distanceToNextSqr = Vector3.SqrMagnitude(position - GetSplinePointPosition(nextIndex));
            }

            // Get the indices for a valid surrounding segment
            int indexA;
            int indexB;
            // The segment runs toward whichever neighbour is nearer.
            if (distanceToPreviousSqr > distanceToNextSqr)
            {
                indexA = closestSplinePointIndex; indexB = nextIndex;
            }
            else if (distanceToNextSqr > distanceToPreviousSqr)
            {
                indexA = previousIndex;
                indexB = closestSplinePointIndex;
            }
            else
            {
                // Equidistant case, just return the distance at the closest point
                return GetDistanceAtIndex(closestSplinePointIndex);
            }

            // Now that we know the two points that form the test segment, get the positions for them
            Vector3 positionA = SplinePoints[indexA].GetPosition();
            Vector3 positionB = SplinePoints[indexB].GetPosition();
            Vector3 toPosition = positionB - positionA;

            // The distance per segment, in the range [0, 1]
            float segmentDistance = 1.0f / (IsLooped ? GetSplinePointCount() : GetSplinePointCount() - 1);

            // Project the test position onto the segment to calculate the hit distance
            float projectedDistance = Mathf.Clamp01(Vector3.Dot(position - positionA, toPosition.normalized) / toPosition.magnitude);

            // Return the combination of the initial segment distance and the projected distance
            float additionalDistance = projectedDistance * segmentDistance;
            return indexA * segmentDistance + additionalDistance;
        }

        // Get the distance along the spline (in the range [0, 1]) at the specified point index.
        public float GetDistanceAtIndex(int index)
        {
            // On an open 5-point spline, index 2 gives 2/4 = 0.5; looped, it gives 2/5 = 0.4.
            if (!IsLooped)
            {
                return (float)index / (SplinePoints.Count - 1);
            }
            else
            {
                return (float)index / (SplinePoints.Count);
            }
        }

        public int GetPreviousIndex(float distance)
        {
            // Looped distances wrap with Mathf.Repeat, so 1.25 is treated as 0.25.
            if (!IsLooped && distance >= 1.0f)
            {
                return SplinePoints.Count - 1;
            }

            if (IsLooped)
            {
                distance = Mathf.Repeat(distance, 1.0f);
            }

            // Clamp the value to [0,count], rounding down to get the previous control point.
            // 0.0f maps to point 0, 1.0f maps to point n
            distance = Mathf.Clamp01(distance) * (SplinePoints.Count - 1);

            // Rounds down; on 5 points a distance of 0.6 scales to 2.4 and gives index 2.
            return Mathf.FloorToInt(distance);
        }

        public int GetNextIndex(float distance)
        {
            int previousIndex = GetPreviousIndex(distance);
            // The last point has no successor here, so it returns itself.
            if (previousIndex < SplinePoints.Count - 1)
            {
                return previousIndex + 1;
            }
            else
            {
                // The zero fraction maps to the current point
                return previousIndex;
            }
        }

        // Given a distance, get the two points that bound it
        private float GetSplinePointDistanceFraction(float distance, out ASplinePoint previousPoint, out ASplinePoint nextPoint)
        {
            int previousIndex;
            float fraction = distance;

            // Test for the end of the spline
            if (distance >= 1.0f)
            {
                fraction = 1.0f;
                // Any distance of 1 or more evaluates the far end of a segment with a fraction of
                // exactly 1.
                previousIndex = GetSplinePointCount() - 1;
            }
            else
            {
                fraction = Mathf.Clamp01(distance) * (IsLooped ? GetSplinePointCount() : GetSplinePointCount() - 1);
                previousIndex = (int)fraction;
                fraction -= previousIndex;
            }

            int nextIndex = previousIndex + 1;

            // If the spline isn't looped, then clamp the next index to the last index, otherwise wrap around
            if (!IsLooped && nextIndex >= GetSplinePointCount())
            {
                // For an open spline this is reached only when distance is at least 1, so the last
                // segment is used at fraction 1, which needs at least two points.
                previousIndex = GetSplinePointCount() - 2;
                nextIndex = GetSplinePointCount() - 1;

            }
            else if (IsLooped && nextIndex >= GetSplinePointCount())
            {
                // For a looped spline at distance 1 or more, this makes the closing segment end on
                // point 0.
                nextIndex = 0;
            }

            previousPoint = SplinePoints[previousIndex];
            nextPoint = SplinePoints[nextIndex];

            return fraction;
        }

        // Given the control points and the fractional distance [0, 1] get the point along the spline
        public Vector3 GetPoint(float distance, ASplinePoint startPoint, ASplinePoint endPoint)
        {
            // Passes the start position, start out-tangent, end in-tangent and end position in
            // that order, so the tangents go in as local-space positions alongside the endpoints.
            Vector3 localPoint = Bezier.GetPoint(
                startPoint.GetPosition(), startPoint.GetOutTangent(), endPoint.GetInTangent(), endPoint.GetPosition(), distance);
            Vector3 worldPoint = LocalToWorldMatrix.MultiplyPoint(localPoint);

            return worldPoint;
        }

        // Given the control points and the fractional distance [0, 1] get the tangent at that point
        // The tangent should have no translation, so use a vector instead of a point to transform it
        public Vector3 GetTangent(float distance, ASplinePoint startPoint, ASplinePoint endPoint)
        {
            Vector3 localTangent = Bezier.GetFirstDerivative(
                startPoint.GetPosition(), startPoint.GetOutTangent(), endPoint.GetInTangent(), endPoint.GetPosition(), distance);
            // The transform's rotation and scale still change the vector's direction and length.
            Vector3 worldTangent = LocalToWorldMatrix.MultiplyVector(localTangent);

            return worldTangent;
        }

        // Given a distance, get the closest neighboring spline points and calculate and return a position on the curve
        public Vector3 GetPositionAtDistance(float distance)
        {
            float distanceFraction;
            ASplinePoint previousPoint, nextPoint;

            // Get the fractional distance and the bounding spline points.
            distanceFraction = GetSplinePointDistanceFraction(distance, out previousPoint, out nextPoint);

            // Get the position with that fractional distance
            Vector3 position = GetPoint(distanceFraction, previousPoint, nextPoint);
            return position;
        }

        // Given a distance along the spline in [0, 1], get the nearest neighboring spline points and calculate the velocity at intersecting that spline.
        public Vector3 GetVelocity(float distance)
        {
            float distanceFraction;
            ASplinePoint previousPoint, nextPoint;

            // Get the fractional distance and the bounding spline points.
            distanceFraction = GetSplinePointDistanceFraction(distance, out previousPoint, out nextPoint);

            // Get the tangent with that fractional distance
            Vector3 velocity = GetTangent(distanceFraction, previousPoint, nextPoint);
            return velocity;
        }

        public Vector3 GetDirection(float distance)
        {
            // Unity returns a zero vector when the velocity is too small to normalize.
            return GetVelocity(distance).normalized;
        }
    }
}
