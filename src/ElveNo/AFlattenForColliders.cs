using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// At load-time, flattens terrain in locations, or other complex additions to the map (not really
    /// anything else!).
    /// </summary>
    public class AFlattenForColliders : MonoBehaviour
    {
        /// <summary>
        /// The list of colliders to analyze for terrain flattening.
        /// </summary>
        public List<Collider> FlattenColliders;

        /// <summary>
        /// If this is a flatten, return the worldspace bounds of all colliders.
        /// </summary>
        [HideInInspector]
        public Bounds WorldBounds;

        /// <summary>
        /// A dictionary of chunk index -> terrain heights for that chunk. Holds the pending flattened heights
        /// until they are applied.
        /// </summary>
        private static Dictionary<int, float[,]> TerrainChunkHeights = new Dictionary<int, float[,]>();

        public void UpdateWorldBounds()
        {
            // Resetting the centre has no lasting effect, since SetMinMax below overwrites the
            // bounds.
            WorldBounds.center = Vector3.zero;

            // The bounds start at the infinities so the first collider defines them. With no valid
            // colliders they stay inverted.
            Vector3 newMin = Vector3.positiveInfinity;
            Vector3 newMax = Vector3.negativeInfinity;

            foreach (Collider collider in FlattenColliders)
            {
                if (collider == null)
                {
                    ALogger.LogWarningFormat("Unnecessary Flattener entry on {0}", gameObject.name);
                    continue;
                }

                Vector3 min = collider.bounds.min;
                Vector3 max = collider.bounds.max;

                if (max.x > newMax.x)
                {
                    newMax.x = max.x;
                }

                if (max.y > newMax.y)
                {
                    newMax.y = max.y;
                }

                if (max.z > newMax.z)
                {
                    newMax.z = max.z;
                }

                if (min.x < newMin.x)
                {
                    newMin.x = min.x;
                }

                if (min.y < newMin.y)
                {
                    newMin.y = min.y;
                }

                if (min.z < newMin.z)
                {
                    newMin.z = min.z;
                }

                // Colliders that are used for flattening should never provide raycast collisions.
                collider.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
            }

            WorldBounds.SetMinMax(newMin, newMax);
        }

        public List<Collider> GetFlattenColliders()
        {
            return FlattenColliders;
        }

        public void AddCollidersToList(List<Collider> colliderList)
        {
            if (colliderList == null)
            {
                colliderList = new List<Collider>();
            }

            colliderList.AddRange(FlattenColliders);
        }

        /// <summary>
        /// Records the flattened terrain heights under each flatten collider for the given location.
        /// </summary>
        /// <param name="locToFlatten"></param>
        public void FlattenTerrainInBounds(ALocation locToFlatten)
        {
            UpdateWorldBounds();

            bool toBarrier = false;
            // Reused for each collider and cleared before each pass.
            List<TerrainCoord> changedCoords = new List<TerrainCoord>(); // for garbage reasons only, stored this way.

            foreach (Collider flattenCollider in FlattenColliders)
            {
                if (flattenCollider == null)
                {
                    continue;
                }

                changedCoords.Clear();

                // Heights are read from the shared static pending data, so an earlier flatten that
                // is not yet applied affects this average.
                float fracHeight = GetChangedCoordsForCollider(TerrainChunkHeights, changedCoords, flattenCollider, locToFlatten);

                // Only a flatten that changes terrain sets the coords to the average height.
                if (changedCoords.Count > 0)
                {
                    toBarrier = true;

                    foreach(TerrainCoord revisedCoord in changedCoords)
                    {
                        // Heights are indexed [Y, X], matching TerrainData.GetHeights. Every
                        // changed coord, including those in other chunks, gets the same average.
                        TerrainChunkHeights[revisedCoord.ChunkIndex][revisedCoord.Y, revisedCoord.X] = fracHeight;
                    }
                }
            }

            if(toBarrier)
            {
                // This only flags the location. The terrain is written later by
                // ApplyFlattenedHeights.
                SetTerrainChunkHeights(TerrainChunkHeights, locToFlatten);
            }
        }

        private void SetTerrainChunkHeights(Dictionary<int, float[,]> chunkHeights, ALocation locToFlatten)
        {
            // The location has been flattened, flag it.
            locToFlatten.IsFlattened = true;
        }

        /// <summary>
        /// Based on the terrain chunk heights and the collider passed to the function, returns the
        /// heights it would change in that chunk, and the average frac height of those changed points.
        /// </summary>
        /// <param name="chunkHeights"></param>
        /// <param name="changedCoords"></param>
        /// <param name="flattenCollider"></param>
        /// <param name="locToFlatten"></param>
        /// <returns></returns>
        private float GetChangedCoordsForCollider(Dictionary<int, float[,]> chunkHeights, List<TerrainCoord> changedCoords, Collider flattenCollider, ALocation locToFlatten)
        {
            int totalCoordCount = 0;
            float totalFracHeight = 0;
            bool anyChangedCoords = false; // console warning purposes

            // Returns a list of the chunks this collider overlaps.
            List<int> chunkIndices = AMeshTerrain.Instance.GetTerrainOverlapChunksForBounds(flattenCollider.bounds);

            // Now iterate over all the chunks in the array, select the points within the bounds of the collider, and
            // guarantee that said points also exist within the bounds of this terrain.
            for (int w = 0; w < chunkIndices.Count; w++)
            {
                int currChunkIndex = chunkIndices[w];

                int fromChunkCoordCount;
                float fromChunkHeight;

                if (AddTerrainCoordHeights(chunkHeights, changedCoords, flattenCollider, locToFlatten, currChunkIndex, out fromChunkCoordCount, out fromChunkHeight))
                {
                    totalFracHeight += fromChunkHeight;
                    totalCoordCount += fromChunkCoordCount;
                    anyChangedCoords = true;
                }
            }

            // Returns 0 and clears changedCoords when no coords belong to their own chunks, so
            // callers apply nothing.
            if (totalCoordCount == 0)
            {
                changedCoords.Clear();
                if(anyChangedCoords)
                {
                    ALogger.LogWarning($"No coords found for flatten collider {gameObject.name} on {locToFlatten}");
                }

                return 0;
            }

            // For example, heights 0.2 and 0.4 in one chunk and 0.6 in another give 1.2 / 3 = 0.4.
            return totalFracHeight / totalCoordCount;
        }

        /// <summary>
        /// Adds chunk heights to the provided dictionary if they don't already exist.
        /// </summary>
        /// <param name="chunkHeights"></param>
        /// <param name="chunkIndex"></param>
        private void AddChunkHeights(Dictionary<int, float[,]> chunkHeights, int chunkIndex)
        {
            if(chunkHeights.ContainsKey(chunkIndex))
            {
                return;
            }

            TerrainData tData = AMeshTerrain.Instance.GetTerrainData(chunkIndex);
            int resolution = tData.heightmapResolution;

            // The whole heightmap is copied once per chunk. Later flattens reuse this pending
            // copy, so overlapping flattens stack.
            chunkHeights.Add(chunkIndex, tData.GetHeights(0, 0, resolution, resolution));
        }

        /// <summary>
        /// Adds all the scene-space terrain coords represented from the given chunk index and its associated terrain chunk heights to the changed coords, and
        /// returns whether any there was a valid terrain change (for purposes of console warnings, etc).
        /// </summary>
        /// <param name="chunkHeights">The dictionary of terrain coords and their heights.</param>
        /// <param name="changedCoords">The list that will be populated with coords unique to this chunk that have changed.</param>
        /// <param name="flattenCollider">The collider being altered.</param>
        /// <param name="locToFlatten">The location we're altering when we flatten.</param>
        /// <param name="chunkIndex">The chunk we're grabbing near-this-chunk coords from</param>
        /// <param name="coordCount">How many unique coords we have from *this terrain chunk*</param>
        /// <param name="totalHeightFrac">The final height fraction of all coords primary to this chunk</param>
        /// <returns></returns>
        private bool AddTerrainCoordHeights(Dictionary<int, float[,]> chunkHeights, List<TerrainCoord> changedCoords, Collider flattenCollider, ALocation locToFlatten, int chunkIndex, out int coordCount, out float totalHeightFrac)
        {
            TerrainData tData = AMeshTerrain.Instance.GetTerrainData(chunkIndex);

            // Everything is relative to the same chunk resolution, for now!
            int resolution = tData.heightmapResolution;

            coordCount = 0;
            totalHeightFrac = 0;
            List<TerrainCoord> uniqueCoords = AMeshTerrain.Instance.GetTerrainCoordsInWorldBounds(chunkIndex, resolution, flattenCollider.bounds, locToFlatten);
            if (uniqueCoords.Count == 0)
            {
                return false;
            }

            foreach (TerrainCoord coord in uniqueCoords)
            {
                // Make sure this coord doesn't overlap with other locations, or the actual bounds of the terrain
                if (AMeshTerrain.Instance.IsTerrainCoordUnderWrap(coord) == true)
                {
                    continue;
                }

                bool isLocInBounds = AMeshTerrain.Instance.IsTerrainCoordInLocation(coord, locToFlatten);
                // The chunk's edge rows and columns are changed even outside the location.
                bool isBoundsCoord = coord.X == 0 || coord.X == resolution - 1 ||
                                     coord.Y == 0 || coord.Y == resolution - 1;
                if (isLocInBounds || isBoundsCoord)
                {
                    // Coord from a different chunk, ensure that we have the chunk we're adding from in the chunk heights continer,
                    // and record both the fraction height if from the chunk we're currently checking in this function (for the sake of later finding
                    // the average, as well as all changed coords
                    AddChunkHeights(chunkHeights, coord.ChunkIndex);

                    // We use the custom chunk ID here and *not* the coord chunk id, since
                    // we're adding heights to chunk currChunkIndex, but the coords may be from
                    // other chunks.
                    if (coord.ChunkIndex == chunkIndex)
                    {
                        // Only coords owned by this chunk are averaged, so coords on a shared edge
                        // are not counted twice.
                        float currFracHeight = chunkHeights[chunkIndex][coord.Y, coord.X];
                        totalHeightFrac += currFracHeight;
                        ++coordCount;
                    }

                    // This list of coords is handled later.
                    changedCoords.Add(coord);
                }
            }

            // Returns true even if every coord was skipped. The coord count is then 0, which
            // triggers the warning in the caller.
            return true;
        }

        /// <summary>
        /// Takes the chunk heights and sets them in order to local space, flattening them in place.
        /// </summary>
        public static void ApplyFlattenedHeights()
        {
            // In reality we're less likely to change multiple chunks than a single one,
            // but we should be safe when down here.
            foreach (int chunkIndex in TerrainChunkHeights.Keys)
            {
                // We need to get a new tdata here to flatten it properly
                TerrainData tData = AMeshTerrain.Instance.GetTerrainData(chunkIndex);

                // The full pending array is written from the chunk origin.
                AMeshTerrain.Instance.SetHeights(chunkIndex, tData, 0, 0, TerrainChunkHeights[chunkIndex]);
            }

            // Finally, clear out the chunk heights.
            TerrainChunkHeights.Clear();
        }
    }
}
