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

        public ARoad(ALocation location)
        {
            Location = location;
        }

        public void UpdateRoads(bool forceCreate)
        {
            throw new NotImplementedException("unwritten: ARoad.UpdateRoads");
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
            throw new NotImplementedException("unwritten: ARoad.ClearBridgeOnEdge");
        }

        public void AddBridgeObjectToEdge(int edgeIndex, GameObject bridgeObj)
        {
            throw new NotImplementedException("unwritten: ARoad.AddBridgeObjectToEdge");
        }

        public void Reset()
        {
            throw new NotImplementedException("unwritten: ARoad.Reset");
        }
    }
}
