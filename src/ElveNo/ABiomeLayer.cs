using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// One layer of a biome (read from XML): a map generator applied some number of times to place
    /// terrain or entities.
    /// </summary>
    [Serializable]
    public class ABiomeLayer
    {
        public string ID;
        public int LayerIndex;
        public string PlayerCountRange;
        public bool Report;
        public bool SpecialLayer;
        public List<string> Tags = new List<string>();

        /// <summary>
        /// Maps a noise value from [-1, 1] to [0, 1].
        /// </summary>
        public static float ConvertNoiseRange(float noiseValue)
        {
            return (noiseValue + 1f) * 0.5f;
        }

        public static bool PassesPlayerCountRange(string playerCountRange)
        {
            throw new NotImplementedException("unwritten: ABiomeLayer.PassesPlayerCountRange");
        }

        public bool Init(ABiomeData biome)
        {
            throw new NotImplementedException("unwritten: ABiomeLayer.Init");
        }

        /// <summary>
        /// Places this layer's instance; returns the number of tiles placed.
        /// </summary>
        public int Create(int instanceIndex, bool warnOnFailure, ref List<ATileCoord> placedTiles, int seedOffset)
        {
            throw new NotImplementedException("unwritten: ABiomeLayer.Create");
        }

        public AMapTypeSettings GetMapTypeSettings(string mapTypeID)
        {
            throw new NotImplementedException("unwritten: ABiomeLayer.GetMapTypeSettings");
        }

        public int GetRepeatCount(AMapTypeSettings settings, out int minCount)
        {
            throw new NotImplementedException("unwritten: ABiomeLayer.GetRepeatCount");
        }

        public void AddImportedLayer(ABiomeLayer importedLayer)
        {
            throw new NotImplementedException("unwritten: ABiomeLayer.AddImportedLayer");
        }
    }
}
