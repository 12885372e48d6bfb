using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Roads and bridges of one location, one bit per hex direction.
    /// </summary>
    public class ARoad
    {
        public ALocation Location;

        /// <summary>
        /// One bit per hex direction (0-5) that has a road; saved as ALocationState.RoadState.
        /// </summary>
        public ushort RoadBits;

        /// <summary>
        /// The laid road: per direction with a road, the segment from the hex centre to the middle
        /// of that side (headless, roads are data); BuiltRoadBits are the bits they were laid for.
        /// </summary>
        public Dictionary<int, AEdgeVector3> Segments = new Dictionary<int, AEdgeVector3>();
        public ushort BuiltRoadBits;

        /// <summary>
        /// The bridge object on each side that has one.
        /// </summary>
        public Dictionary<int, GameObject> Bridges = new Dictionary<int, GameObject>();

        public ARoad(ALocation location)
        {
            Location = location;
        }

        public void UpdateRoads(bool forceCreate)
        {
            // Headless a road is its segments: one from the hex centre to the middle of each side with a road
            // (the side toward the neighbour in that direction). They are laid again when the road bits
            // changed since they were last laid, or when forced; a changed road changes the location's move
            // cost.
            if (!forceCreate && BuiltRoadBits == RoadBits)
            {
                return;
            }
            Segments.Clear();
            if (Location != null && AMapController.Instance != null)
            {
                Vector3 center = Location.transform.position;
                for (int dir = 0; dir < 6; dir++)
                {
                    if (!HasRoadOnDir(dir))
                    {
                        continue;
                    }
                    AEdgeVector3 edge = AMapController.Instance.CreateEdgeVector(Location, dir);
                    Segments[dir] = new AEdgeVector3(center, (edge.v1 + edge.v2) * 0.5f);
                }
                // The players' move cost tables (what their paths read) take the new cost
                Location.ResetMoveCostCache();
                if (AGame.Instance != null && AGame.Instance.Players.Count > 0)
                {
                    Location.UpdateMoveCostForPlayer(-1);
                }
            }
            BuiltRoadBits = RoadBits;
        }

        public bool HasRoadOnDir(int dir)
        {
            return (RoadBits & (1 << dir)) != 0;
        }

        public void AddRoadOnDir(int dir)
        {
            RoadBits = (ushort)(RoadBits | (1 << dir));
        }

        public void RemoveRoadOnDir(int dir)
        {
            RoadBits = (ushort)(RoadBits & ~(1 << dir));
        }

        public bool HasAnyRoad()
        {
            return RoadBits != 0;
        }

        public void ClearBridgeOnEdge(int edgeIndex)
        {
            GameObject bridge;
            if (Bridges.TryGetValue(edgeIndex, out bridge))
            {
                Bridges.Remove(edgeIndex);
                if (bridge != null)
                {
                    UnityEngine.Object.Destroy(bridge);
                }
            }
        }

        public void AddBridgeObjectToEdge(int edgeIndex, GameObject bridgeObj)
        {
            // One bridge per side: a new one replaces the old
            if (Bridges.ContainsKey(edgeIndex) && Bridges[edgeIndex] != bridgeObj)
            {
                ClearBridgeOnEdge(edgeIndex);
            }
            Bridges[edgeIndex] = bridgeObj;
        }

        public void Reset()
        {
            // The terrain under the location changed: the segments are laid again on it
            UpdateRoads(true);
        }
    }
}
