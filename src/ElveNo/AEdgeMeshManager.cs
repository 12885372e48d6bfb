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

        /// <summary>
        /// The objects on each edge (a corner mesh is listed by each location that shares it).
        /// </summary>
        public Dictionary<int, List<GameObject>> EdgeObjects = new Dictionary<int, List<GameObject>>();

        public void AddObjectOnEdge(int edgeDir, GameObject spawnedPrefab)
        {
            List<GameObject> objs;
            if (!EdgeObjects.TryGetValue(edgeDir, out objs))
            {
                objs = new List<GameObject>();
                EdgeObjects[edgeDir] = objs;
            }
            if (spawnedPrefab != null && !objs.Contains(spawnedPrefab))
            {
                objs.Add(spawnedPrefab);
            }
        }

        public void UpdateMeshesOnEdge(int edgeDir, bool isOnscreen)
        {
            // Shown while the edge is revealed and on screen (objects destroyed meanwhile are dropped)
            List<GameObject> objs;
            if (!EdgeObjects.TryGetValue(edgeDir, out objs))
            {
                return;
            }
            objs.RemoveAll(o => o == null);
            foreach (GameObject obj in objs)
            {
                obj.SetActive(isOnscreen);
            }
        }

        public void DestroyObjectsOnEdge(int edgeDir, bool p1)
        {
            // The edge forgets its objects; p1 destroys them too (a mesh shared with the other locations
            // at the corner goes for them as well)
            List<GameObject> objs;
            if (!EdgeObjects.TryGetValue(edgeDir, out objs))
            {
                return;
            }
            EdgeObjects.Remove(edgeDir);
            if (!p1)
            {
                return;
            }
            foreach (GameObject obj in objs)
            {
                if (obj != null)
                {
                    UnityEngine.Object.Destroy(obj);
                }
            }
        }

        public bool HasMeshOnEdge(int edgeDir)
        {
            List<GameObject> objs;
            if (!EdgeObjects.TryGetValue(edgeDir, out objs))
            {
                return false;
            }
            foreach (GameObject obj in objs)
            {
                if (obj != null)
                {
                    return true;
                }
            }
            return false;
        }
    }
}
