/*
 * Records one hex edge crossed along a path, keyed by tile coordinate and edge index, and caches
 * the map data that edge implies. A traversal is built or copied first, then UpdateEdgeData looks
 * up the location, terrain and edge vector from AMapController, and AddSplineEdge decides whether
 * the edge follows a spline and which spline point indices bound it. The runtime fields are only
 * meaningful after UpdateEdgeData has run. Equality looks only at coordinate and edge index.
 */
using UnityEngine;


namespace ElveNo {
    public class AEdgeTraversal
    {
        public ATileCoord TileCoord;
        public int EdgeIndex;

        public bool DidTraverse = true;

        //runtime only
        public ALocation Location;
        public ATerrainType TerrainType;
        public AEdgeVector3 EdgeVector;

        public bool IsSplineEdge;
        public int SplineTraversalDir = 1;
        public int StartSplineIndex;
        public int EndSplineIndex;
        public bool IsSplineStartOnHexCorner;
        public bool IsSplineEndOnHexCorner;

        /// <summary>
        /// An empty traversal uses an invalid tile coordinate and edge -1, so it matches no real
        /// edge until it is set.
        /// </summary>
        public AEdgeTraversal()
        {
            TileCoord = ATileCoord.MakeInvalid();
            EdgeIndex = -1;
        }

        /// <summary>
        /// All other fields keep their initializers, so DidTraverse starts true and
        /// SplineTraversalDir starts at 1.
        /// </summary>
        public AEdgeTraversal(ATileCoord tc, int edge)
        {
            TileCoord = tc;
            EdgeIndex = edge;
        }

        public AEdgeTraversal(AEdgeTraversal copyFrom)
        {
            Set(copyFrom);
        }

        /// <summary>
        /// Copies every field one by one, the runtime spline data included, so a copy needs no
        /// second UpdateEdgeData call.
        /// </summary>
        public void Set(AEdgeTraversal copyFrom)
        {
            TileCoord = copyFrom.TileCoord;
            EdgeIndex = copyFrom.EdgeIndex;

            DidTraverse = copyFrom.DidTraverse;
            Location = copyFrom.Location;
            TerrainType = copyFrom.TerrainType;
            EdgeVector = copyFrom.EdgeVector;
            IsSplineEdge = copyFrom.IsSplineEdge;
            SplineTraversalDir = copyFrom.SplineTraversalDir;
            StartSplineIndex = copyFrom.StartSplineIndex;
            EndSplineIndex = copyFrom.EndSplineIndex;
            IsSplineStartOnHexCorner = copyFrom.IsSplineStartOnHexCorner;
            IsSplineEndOnHexCorner = copyFrom.IsSplineEndOnHexCorner;
        }

        public void UpdateEdgeData(bool isClockwiseTraversal, bool useSplineEdges)
        {
            Location = AMapController.Instance.GetLocation(TileCoord);
            // If there is no location at TileCoord, the method stops here and the terrain, edge
            // vector and spline fields keep whatever values they had.
            if (Location == null)
            {
                return;
            }

            TerrainType = AMapController.Instance.GetTerrain(Location.TerrainType);

            EdgeVector = AMapController.Instance.CreateEdgeVector(Location, EdgeIndex, 1.0f, isClockwiseTraversal);

            AddSplineEdge(useSplineEdges, isClockwiseTraversal);
        }

        private void AddSplineEdge(bool useSplineEdges, bool isClockwiseTraversal)
        {
            // AddSplineEdge depends on Location having been set just before, so it is only called
            // from UpdateEdgeData after the null check.
            AEdgeTransition et = Location.GetOrCreateCachedEdgeTransitionValues(EdgeIndex, true);

            if (et == null)
            {
                ALogger.LogWarningFormat("No AEdgeTransition at {0} on edge {1}", TileCoord, EdgeIndex);
                return;
            }

            // An edge counts as a spline edge only when its transition has a spline and the caller
            // asked for spline edges.
            IsSplineEdge = (et.SplineEdge != null) && useSplineEdges;

            if (!IsSplineEdge)
                return;

            //ok this is a spline edge, setup the spline traversal length
            bool isOtherLocationWater = false;
            ALocation adjacentLocation = Location.GetAdjacentLocation(EdgeIndex);
            if (adjacentLocation != null)
            {
                ATerrainType otherTerrainType = adjacentLocation.GetTerrainType();
                if (otherTerrainType != null)
                {
                    isOtherLocationWater = otherTerrainType.HasTag(ATerrainType.cTerrainTagUseWaterHexOverlay);
                }
            }

            bool isThisLocationWater = TerrainType.HasTag(ATerrainType.cTerrainTagUseWaterHexOverlay);

            //we dont draw a spline for water -> water edges (ocean -> ocean, lake -> ocean)
            if (isThisLocationWater && isOtherLocationWater)
            {
                IsSplineEdge = false;
                return;
            }

			//the start/end first/last spline points always apply to the HEX location, not the path that was taken to get here. that means if you arrive from a non raised edge to a raised hex, the points are in the opposite order, as you're passing over the reverse direction. 
			if (isClockwiseTraversal && !isThisLocationWater)
			{
				// The direction table gives -1 for a clockwise pass over land and for a
				// counter-clockwise pass over water, and 1 otherwise.
				SplineTraversalDir = -1;
			}
			else if (!isClockwiseTraversal && isThisLocationWater)
			{
				SplineTraversalDir = -1;
			}
			else
			{
				SplineTraversalDir = 1;
			}

            // Six edge locations means a plain hex edge, so the indices come from a fixed table
            // instead of a point search. For water, clockwise at edge 5 gives start 5 and end
            // (5+1)%6 = 0. Counter-clockwise at edge 0 gives end (0+5)%6 = 5. Land ignores
            // EdgeIndex and runs 0 to 5 or 5 to 0.
            bool isSimpleHexEdge = et.EdgeLocations.Count == 6;
            if (isSimpleHexEdge)
            {

                if (isThisLocationWater && isClockwiseTraversal)
                {
                    StartSplineIndex = EdgeIndex;
                    EndSplineIndex = (EdgeIndex + 1) % 6;
                }
                else if (isThisLocationWater && !isClockwiseTraversal)
                {
                    StartSplineIndex = EdgeIndex;
                    EndSplineIndex = (EdgeIndex + 5) % 6;
                }
                else if (!isThisLocationWater && isClockwiseTraversal)
                {
                    StartSplineIndex = 0;
                    EndSplineIndex = 5;
                }
                else
                {
                    //! is_water && ! is_water_d
                    StartSplineIndex = 5;
                    EndSplineIndex = 0;
                }

                IsSplineStartOnHexCorner = false;
                IsSplineEndOnHexCorner = false;

                return;
            }

            ASpline spline = et.SplineEdge;
            // For other edges the bounds are the spline points nearest the edge vector's two ends,
            // v1 and v2.
            StartSplineIndex = spline.GetNearestSplinePointIndex(EdgeVector.v1, true);
            EndSplineIndex = spline.GetNearestSplinePointIndex(EdgeVector.v2, true);

            // A bound sits on a hex corner when it is the spline's first or last point. With 8
            // points, index 7 or index 0 counts as a corner.
            IsSplineStartOnHexCorner = (StartSplineIndex == 0 || StartSplineIndex == spline.GetSplinePointCount() - 1) && !isSimpleHexEdge;

            IsSplineEndOnHexCorner = (EndSplineIndex == 0 || EndSplineIndex == spline.GetSplinePointCount() - 1) && !isSimpleHexEdge;

        }

        /// <summary>
        /// This is an overload rather than an override of object.Equals, so collections that use
        /// the default equality will not call it.
        /// </summary>
        public bool Equals(AEdgeTraversal comp)
        {
            if (TileCoord.IsEqual(comp.TileCoord) && EdgeIndex == comp.EdgeIndex)
                return true;
            return false;
        }

    }
}
