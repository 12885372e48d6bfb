/*
 * At Start, swaps the terrain-blend materials on this object's MeshRenderer for shared blended
 * copies; UpdateMeshMaterial repeats that setup only while it has not yet succeeded.
 */
using UnityEngine;

namespace ElveNo
{
	public class ATerrainBlend : MonoBehaviour
	{
		private bool isSetup = false;

		private void Start()
		{
			Init();
		}

		private void Init() 
		{
			MeshRenderer mesh = GetComponent<MeshRenderer>();

			if (mesh == null)
			{
				ALogger.LogWarning("ATerrainBlend could not find mesh to blend on " + this.name);
				return;
			}
			isSetup = AMeshTerrain.Instance.TerrainBlendManager.ApplyTerrainBlendMaterialInstances(mesh);
		}

		public void UpdateMeshMaterial()
		{
			if (isSetup == false) Init();
		}
	}
}
