/*
 * Places decoration meshes around a map location by scoring points on a grid and picking prefabs
 * at random. SpawnDecor(ALocation) picks a score function from DecorType and runs
 * SpawnThresholdDecor. That method reseeds SysRand from the tile coordinate, walks a square grid
 * clipped to a circle, scores each terrain-height point and spawns where the threshold and
 * placement chance pass. SpawnDecorItem returns a weighted prefab pick as instanced meshes with a
 * baked transform, while CreateDecorObject instantiates a GameObject instead. Returned lists are
 * reused fields, and the single-point spawns need InitializeForLocation first.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Maps a terrain point to a score, which is tested against Threshold or ThresholdRange.
	/// </summary>
	public delegate float DecorLayerScoreFunction(Vector3 checkPos);

	public class ATerrainDecorLayer
	{
		public ADecorType DecorType;
		[XmlArrayItem(ElementName = "PrefabEntry")]
		public List<ADecorPrefabEntry> PrefabEntries = null;

		public string Generator;
		public float Threshold;
		public Vector2 ThresholdRange;
		public bool UseThresholdRange = false;

		/// <summary>
		/// Grid cells per side at full quality; GridQualityPercents scales it down.
		/// </summary>
		public int PlacementGrid = 10;
		public float RadiusFactor = 1.0f;
		public float PlacementRandomization = 0f;
		public float PlacementChance = 1f;
		/// <summary>
		/// DistanceDropoff, in units of the inner hex radius, sets where the score falloff begins;
		/// DistanceScoreDropoff is the score lost per world unit past that point.
		/// </summary>
		public float DistanceDropoff = 0f;
		public float DistanceScoreDropoff = 0f;

		/// <summary>
		/// Reused result buffers: TempSpawnedDecor holds a whole location's spawns and
		/// TempInstanceObjects holds one item's meshes, so each call overwrites the previous
		/// result.
		/// </summary>
		private List<AInstancedMesh> TempSpawnedDecor = new List<AInstancedMesh>();
		private List<AInstancedMesh> TempInstanceObjects = new List<AInstancedMesh>();


		/// <summary>
		/// Indexed by Unity quality level; levels past the last entry are clamped to it.
		/// </summary>
		private float[] GridQualityPercents = new float[] { 0.55f, 0.8f, 1f, 1f };

		// lazy init of dictionary
		private Dictionary<string, ADecorPrefabEntry> PrefabEntriesByID = null;
		private AWeightedValueTable<string> PrefabEntriesWVT = null;

		System.Random SysRand = null;
		FastNoiseUnity GeneratorNoise = null;
		FastNoiseUnity CurrentNoise = null;

		/// <summary>
		/// The seed depends only on the tile, so a location gets the same decor each time; e.g.
		/// tile (3, 7) gives 3 + 700 = 703.
		/// </summary>
		int GetRandomSeed(ALocation forLoc)
		{
			return forLoc.TileCoord.X + 100 * forLoc.TileCoord.Y;
		}

		/// <summary>
		/// Built once from PrefabEntries on first use; for a repeated ID the first entry is kept
		/// and later ones are warned about and skipped.
		/// </summary>
		Dictionary<string, ADecorPrefabEntry> GetOrCreatePrefabEntryDictionary()
		{
			if (PrefabEntriesByID != null)
			{
				return PrefabEntriesByID;
			}

			if (PrefabEntries == null || PrefabEntries.Count == 0)
			{
				return null;
			}

			PrefabEntriesByID = new Dictionary<string, ADecorPrefabEntry>();

			foreach(ADecorPrefabEntry curEntry in PrefabEntries)
			{
				string key = curEntry.ID;
				if (PrefabEntriesByID.ContainsKey(key))
				{
					ALogger.LogWarning("Prefab ID \"" + key + "\" is a duplicate");
					continue;
				}
				PrefabEntriesByID.Add(key, curEntry);
			}

			return PrefabEntriesByID;
		}

		AWeightedValueTable<string> GetOrCreatePrefabEntriesWeightedValueTable()
		{
			if (PrefabEntriesWVT != null)
			{
				return PrefabEntriesWVT;
			}

			if (PrefabEntries == null || PrefabEntries.Count == 0)
			{
				return null;
			}

			PrefabEntriesWVT = new AWeightedValueTable<string>();
			foreach (ADecorPrefabEntry curEntry in PrefabEntries)
			{
				PrefabEntriesWVT.AddOrUpdate(curEntry.ID, curEntry.Weight);
			}

			return PrefabEntriesWVT;
		}

		/// <summary>
		/// Only InitializeForLocation sets SysRand, so this reports whether that call has happened.
		/// </summary>
		public bool IsInitialized()
		{
			return SysRand != null;
		}

		public void InitializeForLocation(ALocation forLoc)
		{
			int seed = GetRandomSeed(forLoc);
			SysRand = new System.Random(seed);
		}

		public GameObject SpawnDecorObject(Vector3 worldPos, GameObject parentObj, bool setTransform = true)
		{
			if (SysRand == null)
			{
				ALogger.LogWarning("SpawnDecor not initialized--call InitializeForLocation first");
				return null;
			}

			return this.CreateDecorObject(worldPos, parentObj, setTransform);
		}

		// NOTE: this function reuses property lists during its iteration, so please don't save references to these
		public bool SpawnDecor(Vector3 worldPos, GameObject parentObj, out List<AInstancedMesh> instancedObj)
		{
			if (SysRand == null)
			{
				ALogger.LogWarning("SpawnDecor not initialized--call InitializeForLocation first");
				instancedObj = null;
				return false;
			}

			// instancedObj refers to the reused TempInstanceObjects field, so its contents change
			// on the next spawn.
			TempInstanceObjects.Clear();
			instancedObj = TempInstanceObjects;
			return SpawnDecorItem(worldPos, parentObj, ref instancedObj);
		}

		// NOTE: this function reuses property lists during its iteration, so please don't save references to these
		public List<AInstancedMesh> SpawnDecor(ALocation atLoc)
		{
			// DT_NONE and any type other than noise or waterline return null, not an empty list.
			if (DecorType == ADecorType.DT_NONE)
			{
				return null;
			}
			
			if (DecorType == ADecorType.DT_NOISE)
			{

				DecorLayerScoreFunction scoreFunc = new DecorLayerScoreFunction(NoiseScoreFunction);

				return SpawnThresholdDecor(atLoc, DecorType, scoreFunc);
			}
			else if (DecorType == ADecorType.DT_WATERLINE)
			{
				DecorLayerScoreFunction scoreFunc = new DecorLayerScoreFunction(WaterlineScoreFunction);

				return SpawnThresholdDecor(atLoc, DecorType, scoreFunc);
			}

			return null;
		}

		/// <summary>
		/// Example: quality level 0 with 10 steps gives (int)(10 * 0.55) = 5, and levels 2 and up
		/// keep 10. Truncation can reach 0, which leaves the grid loop empty.
		/// </summary>
		int GetQualityLevelGridSteps(int defaultGridSteps)
		{
			int qualityLevel = QualitySettings.GetQualityLevel();
			
			if (qualityLevel >= GridQualityPercents.Length)
			{
				qualityLevel = GridQualityPercents.Length - 1;
			}
			else if (qualityLevel < 0)
			{
				qualityLevel = 0;
			}

			float qualityPercent = GridQualityPercents[qualityLevel];

			int retVal = (int)(defaultGridSteps * qualityPercent);
			return retVal;
		}

		// NOTE: this function reuses property lists during its iteration, so please don't save references to these
		private List<AInstancedMesh> SpawnThresholdDecor(ALocation atLoc, ADecorType dt, DecorLayerScoreFunction scoreFunc)
		{
			TempSpawnedDecor.Clear();

			if (dt == ADecorType.DT_NOISE)
			{
				// Noise is resolved before scoring and stored in CurrentNoise, because
				// NoiseScoreFunction reads that field rather than taking it as an argument.
				FastNoiseUnity noise = GetNoise();
				this.CurrentNoise = noise;
				if (noise == null)
				{
					ALogger.LogWarningFormat("Terrain decor of type {0} called with invalid noise {1}", DecorType.ToString(), Generator);
					return null;
				}
			}

			// Reseeding here repeats each location's layout exactly, because every random draw
			// below comes from SysRand in grid order.
			InitializeForLocation(atLoc);

			int placementGrid = this.GetQualityLevelGridSteps(PlacementGrid);
			float innerRadius = AMapController.Instance.GetHexInnerRadius();
			float gridRadius = innerRadius * RadiusFactor;
			// Example: inner radius 10, RadiusFactor 1 and 10 steps give a spacing of 2. Offsets
			// then run from -10 to 8 on each axis, starting at one edge and stopping one step
			// short of the other.
			float gridSpacing = (gridRadius * 2f) / placementGrid;
			float gridMagSq = gridRadius * gridRadius;
			float distDropoff = innerRadius * DistanceDropoff;

			Vector3 worldPos = atLoc.transform.position;

			for(int x = 0; x < placementGrid; x++)
			{
				for(int z = 0; z < placementGrid; z++)
				{
					Vector3 gridOffset = Vector3.zero;
					gridOffset.x = -(gridSpacing * placementGrid / 2f) + (x * gridSpacing);
					gridOffset.z = -(gridSpacing * placementGrid / 2f) + (z * gridSpacing);
					float dist2D = gridOffset.sqrMagnitude;

					// Squared lengths are compared to avoid a square root; corners of the square
					// grid outside the circle are dropped.
					if (dist2D > gridMagSq)
					{
						// position is outside of circlar grid radius
						continue;
					}

					Vector3 checkPos = worldPos + gridOffset;
					// Height is sampled before scoring so the waterline score uses the real ground
					// height.
					checkPos.y = AMeshTerrain.Instance.GetHeightAt(checkPos);

					// check layer threshold
					float testValue = scoreFunc(checkPos);

					bool passedCheck = CheckSpawnThreshold(testValue, dist2D, distDropoff);

					// The roll is drawn only for points that already passed, so which points pass
					// changes the later random sequence.
					if (passedCheck && PlacementChance < 1f)
					{
						float roll = (float)SysRand.NextDouble();
						if (roll > PlacementChance)
						{
							passedCheck = false;
						}
					}

					if (passedCheck)
					{
						// spawn
						this.TempInstanceObjects.Clear();
						// The per-item buffer is cleared for each point, and its meshes are copied
						// into TempSpawnedDecor before the next point reuses it.
						if (this.SpawnDecorItem(checkPos, atLoc.gameObject, ref TempInstanceObjects))
						{
							TempSpawnedDecor.AddRange(TempInstanceObjects);
						}
					}
				}
			}

			return TempSpawnedDecor;
		}

		private float NoiseScoreFunction(Vector3 checkPos)
		{
			Vector2 noiseFraction = AMeshTerrain.Instance.GetNoiseFractionFromWorldPos(checkPos);
			float nodeNoiseValue = this.CurrentNoise.fastNoise.GetNoise(noiseFraction.x, noiseFraction.y);

			// convert range
			nodeNoiseValue = ABiomeLayer.ConvertNoiseRange(nodeNoiseValue);

			return nodeNoiseValue;
		}

		private float WaterlineScoreFunction(Vector3 checkPos)
		{
			// water over land
			float waterLevel = AMapController.Instance.GetWaterLevel();
			// Positive above water and negative below; e.g. ground at 3 with water at 1 scores 2.
			float waterFactor = (checkPos.y - waterLevel);
			return waterFactor;
		}

		private bool CheckSpawnThreshold(float v, float d2, float farDist)
		{
			// Example: farDist 5, distance 8 and DistanceScoreDropoff 0.1 lower the score by 0.3.
			// Points within farDist keep their full score.
			if (DistanceScoreDropoff > 0)
			{
				float dist = Mathf.Sqrt(d2);
				if (dist > farDist)
				{
					v -= (dist - farDist) * DistanceScoreDropoff;
				}
			}

			// Both ends of the range are inclusive.
			if (UseThresholdRange == true)
			{
				// use threshold range
				if (v >= ThresholdRange.x && v <= ThresholdRange.y)
				{
					return true;
				}
			}
			else
			{
				if (v>= Threshold)
				{
					return true;
				}
			}

			return false;
		}

		ADecorPrefabEntry GetPrefabEntry(string entryID)
		{
			Dictionary<string, ADecorPrefabEntry> entryDic = GetOrCreatePrefabEntryDictionary();
			if (entryDic.TryGetValue(entryID, out ADecorPrefabEntry entry))
			{
				return entry;
			}

			return null;
		}

		/// <summary>
		/// Shared by both spawn paths: checks the parent, picks an ID from the weighted table with
		/// SysRand, looks up its entry and loads the prefab from Resources. If only the prefab load
		/// fails, prefabEntry is still set.
		/// </summary>
		private bool LoadDecorObject(GameObject parentObj, out ADecorPrefabEntry prefabEntry, out GameObject resObj)
		{
			prefabEntry = null;
			resObj = null;

			if (parentObj == null)
			{
				ALogger.LogWarning("SpawnDecorItem has a null parentObj!");
				return false;
			}

			AWeightedValueTable<string> wvt = GetOrCreatePrefabEntriesWeightedValueTable();

			if (wvt == null)
			{
				ALogger.LogWarning(string.Format("invalid weight table for decor from parent {0}", parentObj));
				return false;
			}

			float totalW = wvt.GetTotalWeight();

			if (totalW <= 0f)
			{
				ALogger.LogWarning(string.Format("invalid weight table for decor from parent {0}", parentObj));
				return false;
			}

			// Each pick advances SysRand, so the order of calls decides the positions, scales and
			// rotations drawn later.
			string resultID = wvt.Pick(SysRand, null);
			
			prefabEntry = GetPrefabEntry(resultID);

			if (prefabEntry == null)
			{
				return false;
			}

			resObj = Resources.Load(prefabEntry.Prefab) as GameObject;

			if (resObj == null)
			{
				ALogger.LogWarning("SpawnDecorItem " + prefabEntry.Prefab + " could not be found!");
				return false;
			}

			return true;
		}

		private bool SpawnDecorItem(Vector3 worldPos, GameObject parentObj, ref List<AInstancedMesh> meshInstances)
		{
			if (meshInstances == null)
			{
				meshInstances = new List<AInstancedMesh>();
			}

			ADecorPrefabEntry prefabEntry;
			GameObject resObj;

			if (!LoadDecorObject(parentObj, out prefabEntry, out resObj))
			{
				return false;
			}

			AInstancedDecorObject decorObj = resObj.GetComponent<AInstancedDecorObject>();
			
			if (decorObj == null)
			{
				ALogger.LogWarningFormat("Could not find AInstancedDecorObject at decor object path {0}", prefabEntry.Prefab);
				return false;
			}

			if (decorObj.MeshesToInstance.Count == 0)
			{
				ALogger.LogWarningFormat("Decor Object does not have an meshes to instantiate {0}", prefabEntry.Prefab);
				return false;
			}

			// create transform matrix
			Vector3 scale = this.GetRandomLocalUniformScale(prefabEntry.Scale, prefabEntry.ScaleVariation);
			Quaternion rot = this.GetRandomLocalRotation(prefabEntry.RandomRotation);

			Matrix4x4 transMat = Matrix4x4.TRS(Vector3.zero, rot, scale);
			Vector3 randWorldPos = GetRandomWorldPosition(worldPos);
			Matrix4x4 local2World = parentObj.transform.localToWorldMatrix;

			//NOTE: Intentionally setting rotation of base node to identity and passing rotation through trs matrix
			//		This is due to the structure of nested instanced objects as we don't want any of the
			//		parents rotations to add in to the decor object.  We just want them to snap to terrain
			Matrix4x4 baseNodeMat = Matrix4x4.TRS(randWorldPos, Quaternion.identity, local2World.lossyScale);
			// Multiplying on the right applies the random rotation and scale in the decor's own
			// space, inside the base translation and parent scale.
			baseNodeMat *= transMat;

			// Capacity is set to the mesh count; both callers pass an empty list, and Add
			// grows it as needed.
			meshInstances.Capacity = decorObj.MeshesToInstance.Count;

			// instantiate new game object
			foreach(AInstancedMesh curInstance in decorObj.MeshesToInstance)
			{
				// Every mesh of one item shares baseNodeMat, so they keep their relative layout
				// from the template.
				AInstancedMesh newMesh = new AInstancedMesh(curInstance, baseNodeMat);
				meshInstances.Add(newMesh);
			}

			return true;
		}

		private GameObject CreateDecorObject(Vector3 worldPos, GameObject parentObj, bool setObjectTransform)
		{

			ADecorPrefabEntry prefabEntry;
			GameObject resObj;

			if (!LoadDecorObject(parentObj, out prefabEntry, out resObj))
			{
				return null;
			}

			// instantiate new game object
			GameObject newInstance = GameObject.Instantiate(resObj, parentObj.transform);

			if (setObjectTransform == true)
			{
				newInstance.transform.position = this.GetRandomWorldPosition(worldPos);
				newInstance.transform.localScale = this.GetRandomLocalUniformScale(prefabEntry.Scale, prefabEntry.ScaleVariation);
				newInstance.transform.rotation = this.GetRandomLocalRotation(prefabEntry.RandomRotation);
			}
			return newInstance;
		}

		public Vector3 GetRandomWorldPosition(Vector3 iterPos)
		{
			Vector3 newPos = iterPos;

			// With PlacementRandomization at zero the point stays on the grid and no random
			// numbers are used.
			float randX = 0f;
			float randZ = 0f;
			
			// random placement (otherwise grid aligned)
			if (PlacementRandomization != 0)
			{
				randX = AMath.GetRandomRange(SysRand, -PlacementRandomization, PlacementRandomization);
				randZ = AMath.GetRandomRange(SysRand, -PlacementRandomization, PlacementRandomization);
			}

			newPos.x += randX;
			newPos.z += randZ;

			// Height is sampled again after the offset so the object sits on the terrain at its
			// shifted spot.
			newPos.y = AMeshTerrain.Instance.GetHeightAt(newPos);

			return newPos;
		}

		public Quaternion GetRandomLocalRotation(bool shouldRotate)
		{
			Quaternion rot = Quaternion.identity;

			// randomize rotation
			if (shouldRotate == true)
			{
				float rotY = AMath.GetRandomRange(SysRand, 0f, 360f);
				rot = Quaternion.Euler(0f, rotY, 0f);
			}

			return rot;
		}

		public Vector3 GetRandomLocalUniformScale(float baseScale, float scaleVariation)
		{
			// random scale
			float scaleVal = baseScale;
			// Example: base 1 and variation 0.2 give a uniform scale in [0.8, 1.2).
			if (scaleVariation != 0)
			{
				float scaleRand = (float)SysRand.NextDouble();
				float scalesRand = (-1f * scaleVariation) + (scaleRand * scaleVariation * 2f);
				scaleVal += scalesRand;
			}

			Vector3 randomScale = new Vector3(scaleVal, scaleVal, scaleVal);

			return randomScale;
		}

		/// <summary>
		/// Caches the FastNoiseUnity on the child of the map controller named by Generator; a
		/// failed lookup is not cached, so it is tried again next time.
		/// </summary>
		private FastNoiseUnity GetNoise()
		{
			if (GeneratorNoise != null)
			{
				return GeneratorNoise;
			}

			if (string.IsNullOrEmpty(Generator))
			{
				return null;
			}

			Transform noiseObj = AMapController.Instance.transform.Find(Generator);
			if (noiseObj == null)
			{
				ALogger.LogWarningFormat("Noise {0} for terrain decor layer could not be found", Generator);
				return null;
			}

			GeneratorNoise = noiseObj.GetComponent<FastNoiseUnity>();

			return GeneratorNoise;
		}
	}
}
