using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Terrain transition along one edge of a location.
    /// </summary>
    public class AEdgeTransition
    {
        public ALocation SourceLocation;
        public ATerrainTransition Transition;
        public int EdgeDir;
        public List<ALocation> EdgeLocations = new List<ALocation>();
        public bool IsWeightedEdge;
        public ASpline SplineEdge;
        public ALocation TransitionLocation;

        public AEdgeTransition(ALocation location, ATerrainTransition transition, int edgeDir)
        {
            SourceLocation = location;
            Transition = transition;
            EdgeDir = edgeDir;
        }

        public Vector3 GetPositionAtLinearFraction(float linearFrac, bool p1)
        {
            // p1: the point at that fraction along the hex side; otherwise the matching point on the inner
            // boundary of the transition (on the spline edge when there is one, else the side's point moved
            // toward the centre by the transition's length on this hex)
            AEdgeVector3 edge = AMapController.Instance.CreateEdgeVector(SourceLocation, EdgeDir);
            Vector3 onEdge = Vector3.Lerp(edge.v1, edge.v2, linearFrac);
            if (p1)
            {
                return onEdge;
            }
            if (SplineEdge != null && SplineEdge.GetSplinePointCount() > 1)
            {
                float length = SplineEdge.GetDistanceAtIndex(SplineEdge.GetSplinePointCount() - 1);
                return SplineEdge.GetPositionAtDistance(linearFrac * length);
            }
            float depth = (Transition != null) ? Transition.GetTransitionLengthOnHex() : 0f;
            Vector3 inward = SourceLocation.transform.position - (edge.v1 + edge.v2) * 0.5f;
            inward.y = 0f;
            return onEdge + inward.normalized * depth;
        }

        public void DestroySplineEdge()
        {
            if (SplineEdge != null)
            {
                UnityEngine.Object.Destroy(SplineEdge.gameObject);
            }
            SplineEdge = null;
        }

        public void UpdateWorldToLocalMatrix()
        {
            // The spline edge's points are kept in its own space: its matrix follows its transform
            if (SplineEdge != null)
            {
                SplineEdge.UpdateMatrix();
            }
        }
    }
}
