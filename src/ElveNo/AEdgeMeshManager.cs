using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Objects placed on the six edges of a location (e.g. bridges).
    /// </summary>
    public class AEdgeMeshManager
    {
        public ALocation Location;

        public void AddObjectOnEdge(int edgeDir, GameObject spawnedPrefab)
        {
            throw new NotImplementedException("unwritten: AEdgeMeshManager.AddObjectOnEdge");
        }

        public void UpdateMeshesOnEdge(int edgeDir, bool isOnscreen)
        {
            throw new NotImplementedException("unwritten: AEdgeMeshManager.UpdateMeshesOnEdge");
        }

        public void DestroyObjectsOnEdge(int edgeDir, bool p1)
        {
            throw new NotImplementedException("unwritten: AEdgeMeshManager.DestroyObjectsOnEdge");
        }

        public bool HasMeshOnEdge(int edgeDir)
        {
            throw new NotImplementedException("unwritten: AEdgeMeshManager.HasMeshOnEdge");
        }
    }
}
