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
            throw new NotImplementedException("unwritten: AEdgeTransition.GetPositionAtLinearFraction");
        }

        public void DestroySplineEdge()
        {
            throw new NotImplementedException("unwritten: AEdgeTransition.DestroySplineEdge");
        }

        public void UpdateWorldToLocalMatrix()
        {
            throw new NotImplementedException("unwritten: AEdgeTransition.UpdateWorldToLocalMatrix");
        }
    }
}
