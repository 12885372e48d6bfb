/*
 * TerrainCoord addresses one sample in a terrain chunk's heightmap or alphamap, as chosen by
 * IsAlpha. It carries a weight, which defaults to 1, and a chunk index, which defaults to -1. It
 * can check its bounds against the chunk's TerrainData, convert itself to a world position through
 * AMeshTerrain, and express its offset from an ALocation in hex-radius units. ADecorPrefabEntry is
 * a plain serializable record of a decor prefab's weight and scale settings.
 */
using System;
using UnityEngine;

namespace ElveNo
{
    public struct TerrainCoord
    {
        // The XY here are in TERRAIN COORDINATES
        public int X;
        public int Y;
        public float Weight;
        public bool IsAlpha;
        public int ChunkIndex;

        public TerrainCoord(int x, int y)
        {
            X = x;
            Y = y;
            Weight = 1.0f;
            IsAlpha = false;
            ChunkIndex = -1;
        }

        public TerrainCoord(int x, int y, int chunkIndex)
        {
            X = x;
            Y = y;
            Weight = 1.0f;
            IsAlpha = false;
            ChunkIndex = chunkIndex;
        }

        public TerrainCoord(int x, int y, int chunkIndex, bool isAlpha)
        {
            X = x;
            Y = y;
            Weight = 1.0f;
            IsAlpha = isAlpha;
            ChunkIndex = chunkIndex;
        }

        public TerrainCoord(int x, int y, float w, bool isAlpha)
        {
            X = x;
            Y = y;
            Weight = w;
            IsAlpha = isAlpha;
            ChunkIndex = -1;
        }

        /// <summary>
        /// Heightmaps are square at heightmapResolution, while alphamaps have their own width and
        /// height. With a resolution of 513, the valid indices are 0 to 512.
        /// </summary>
        public bool IsValid()
        {
            if (X < 0 || Y < 0)
            {
                return false;
            }

            TerrainData td = AMeshTerrain.Instance.GetTerrainData(ChunkIndex);
            int w;
            int h;
            if (IsAlpha)
            {
                w = td.alphamapWidth;
                h = td.alphamapHeight;
            }
            else
            {
                w = td.heightmapResolution;
                h = td.heightmapResolution;
            }

            if (X >= w || Y >= h)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Computes the location's position minus this coord's world position on the X and Z axes.
        /// Each is divided by the hex inner radius and clamped to the range -1 to 1. For example,
        /// with a radius of 2, an X offset of 3 gives 1.5, which is clamped to 1.
        /// </summary>
        public void UnpackRelativeTo(ALocation useLoc, out float relX, out float relY)
        {
            Vector3 worldPos = ConvertToWorldPosition();
            Vector3 offset = useLoc.gameObject.transform.position - worldPos;
            Vector3 scaleDiv = new Vector3(1.0f, 1.0f);
            scaleDiv *= AMapController.Instance.GetHexInnerRadius();
            relX = offset.x / scaleDiv.x;
            if (relX > 1)
            {
                relX = 1;
            }

            if (relX < -1)
            {
                relX = -1;
            }

            relY = offset.z / scaleDiv.y;
            if (relY > 1)
            {
                relY = 1;
            }

            if (relY < -1)
            {
                relY = -1;
            }
        }

        public Vector3 ConvertToWorldPosition()
        {
            return AMeshTerrain.Instance.GetWorldPosFromTerrainCoord(this, false);
        }
    }

    [Serializable]
    public class ADecorPrefabEntry
    {
        public string ID;
        public string Prefab;
        public float Weight = 1;
        public float Scale = 1;
        public float ScaleVariation = 0;
        public bool RandomRotation = false;
    }
}
