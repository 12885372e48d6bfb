/*
 * Holds one terrain variation's texture layers and maps them to the biome's texture indices.
 * SetupLayers must run before GetTerrainTextureLayer. It sizes IndexedLayers to the biome's layer
 * count, stores each layer at its real index, and removes layers with a repeated index.
 * NormalizeLayerWeights scales BlendWeight so the weights sum to 1, and the lookup methods search
 * Layers by InternalIndex.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;
using ElveNo;
using System;

namespace ElveNo
{
	public class ATerrainVariation
	{
		[XmlArrayItem(ElementName = "Layer")]
		public List<ATerrainTextureLayer> Layers = new List<ATerrainTextureLayer>();

		private ATerrainTextureLayer[] IndexedLayers = null;

		public bool UsesLayer(int terrainLayerIndex)
		{
			foreach(ATerrainTextureLayer curLayer in Layers)
			{
				if (curLayer.InternalIndex == terrainLayerIndex)
				{
					return true;
				}
			}
			return false;
		}

		public ATerrainTextureLayer GetTerrainTextureLayer(int layerIndex)
		{
			return IndexedLayers[layerIndex];
		}

		public void SetupLayers(ABiomeData forBiome, string terrainTypeID)
		{
			IndexedLayers = new ATerrainTextureLayer[forBiome.TextureLayerMap.Count];

			List<int> knownIndices = new List<int>();

			for (int i = 0; i < Layers.Count; i++)
			{
				ATerrainTextureLayer texturelayer = this.Layers[i];
				int internalIndex = forBiome.GetRealTextureIndex(texturelayer.LayerID);

				// The first layer for an index is kept. A later duplicate is removed from Layers,
				// and i steps back so the element that moved into slot i is not skipped.
				if (knownIndices.Contains(internalIndex) == false)
				{
					knownIndices.Add(internalIndex);
					texturelayer.InternalIndex = internalIndex;
					IndexedLayers[internalIndex] = texturelayer;
				}
				else
				{
					Debug.LogWarning(string.Format("Duplicate terrain texture layer in variation {0} for {1}, terrain type {2}", 
						texturelayer.Variation, texturelayer.LayerID, terrainTypeID));
					// remove
					Layers.RemoveAt(i);
					i--;
				}
			}
		}

		public void NormalizeLayerWeights()
		{
			// normalize 
			float wTotal = 0f;
			foreach (ATerrainTextureLayer texLayer in this.Layers)
			{
				wTotal += texLayer.BlendWeight;
			}

			foreach (ATerrainTextureLayer texLayer in this.Layers)
			{
				// Example: weights 2 and 6 become 0.25 and 0.75.
				texLayer.BlendWeight /= wTotal;
			}
		}

		public float GetStrengthByTextureLayer(int terrainLayer)
		{
			foreach (ATerrainTextureLayer texLayer in this.Layers)
			{
				if (texLayer.InternalIndex == terrainLayer)
				{
					return texLayer.BlendWeight;
				}
			}
			// Layers missing from this variation have a strength of zero.
			return 0f;
		}
	}
}
