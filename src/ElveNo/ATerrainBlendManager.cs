/*
 * Replaces terrain-blend materials on mesh renderers with copies that carry the terrain's texture
 * arrays and settings. ApplyTerrainBlendMaterialInstances scans a renderer's shared materials,
 * passes each blend-shader material to GetOrCreateTerrainBlendMaterial, and writes the changed
 * array back. Copies are cached by source material, so renderers that use one source share one
 * copy. SetTerrainBlendProperties fills each new copy from the MicroSplatTerrain on the first
 * terrain chunk.
 */
using System.Collections.Generic;
using JBooth.MicroSplat;
using UnityEngine;

namespace ElveNo
{
	public class ATerrainBlendManager
	{
		// Terrain Blending Shader Name
		public static string cBlendShaderName = "Terrain-Base_ATerrainObjectBlend";

		//NOTE: This is a hack to maintain backwards compatibility with the old Terrain Blend Shader until upgrading to MicroSplat Shader 4.0
		private static string[] cUnsupportedShaderNames = new string[] { "Custom/ATerrainBlendShader" };

		/// <summary>
		/// Maps a source material to its blend copy; the copies are also checked as values, so an
		/// already swapped renderer is not copied again.
		/// </summary>
		private Dictionary<Material, Material> TerrainBlendInstanceLookUp;

		public ATerrainBlendManager()
		{
			TerrainBlendInstanceLookUp = new Dictionary<Material, Material>();
		}

		public bool IsUnsupportedTerrainBlendShader(string shaderName)
		{
			foreach(string curCheck in cUnsupportedShaderNames)
			{
				if (shaderName == curCheck)
				{
					return true;
				}
			}
			return false;
		}

		public bool ApplyTerrainBlendMaterialInstances(MeshRenderer mesh)
		{

			int blendMatCount = 0;

			// Unity's sharedMaterials getter returns a new array, so changes to matArray apply
			// only when it is assigned back below.
			Material[] matArray = mesh.sharedMaterials;
			for (int i=0; i < matArray.Length; i++)
			{
				Material curMat = matArray[i];

				// Materials on an old blend shader still get a blend copy after the warning; any
				// other shader except cBlendShaderName is skipped.
				if (IsUnsupportedTerrainBlendShader(curMat.shader.name))
				{
					Debug.LogWarningFormat("{0} is no longer a supported Terrain Blend Shader on {0}", curMat.name, mesh.gameObject);
				}
				else if (curMat.shader.name != cBlendShaderName)
				{
					continue;
				}

				Material terrainBlendMat = GetOrCreateTerrainBlendMaterial(curMat);

				if (terrainBlendMat != null)
				{
					matArray[i] = terrainBlendMat;
					blendMatCount++;
				}
				else
				{
					// One failed copy abandons the whole renderer because the array is never
					// assigned back, and false leaves ATerrainBlend free to retry.
					return false;
				}
			}

			// True is returned even when nothing matched, so ATerrainBlend does not try this
			// renderer again.
			if (blendMatCount == 0)
			{
				Debug.LogWarningFormat("No terrain blend material was found on {0}", mesh.gameObject);
			}
			else
			{
				mesh.sharedMaterials = matArray;
			}
			return true;
		}

		public Material GetOrCreateTerrainBlendMaterial(Material mat)
		{
			if (TerrainBlendInstanceLookUp.ContainsKey(mat) == true)
			{
				return TerrainBlendInstanceLookUp[mat];
			}

			// weirdly, it might already have the instance?
			if (TerrainBlendInstanceLookUp.ContainsValue(mat) == true)
			{
				return mat;
			}

			Material terrainBlendMat = new Material(mat);
			terrainBlendMat.name = terrainBlendMat.name + " (Blend)";

			if (SetTerrainBlendProperties(terrainBlendMat) == false)
			{
				// The failed copy is not cached, so the next request for the same source builds a
				// new one.
				UnityEngine.Object.Destroy(terrainBlendMat);
				Debug.LogWarning("Failed to set terrain blend properties");
				return null;
			}

			TerrainBlendInstanceLookUp.Add(mat, terrainBlendMat);
			return terrainBlendMat;
		}

		private bool SetTerrainBlendProperties(Material mat)
		{
			MicroSplatTerrain templateTerrain = AMeshTerrain.Instance.TerrainChunks[0].TerrainObj.GetComponent<MicroSplatTerrain>();
			if (mat == null || templateTerrain.templateMaterial == null)
			{
				return false;
			}

			mat.SetFloat("_Contrast", templateTerrain.templateMaterial.GetFloat("_Contrast"));
			mat.SetVector("_UVScale", templateTerrain.templateMaterial.GetVector("_UVScale"));
			CopyMaterialTextureArray(templateTerrain.templateMaterial, mat, "_Diffuse");
			CopyMaterialTextureArray(templateTerrain.templateMaterial, mat, "_NormalSAO");
			// _Specular is optional on the template; the other arrays are copied without a check,
			// and CopyMaterialTextureArray only warns if a property is missing.
			if (templateTerrain.templateMaterial.HasProperty("_Specular") == true)
			{
				CopyMaterialTextureArray(templateTerrain.templateMaterial, mat, "_Specular");
			}
			if (templateTerrain.propData != null)
			{
				mat.SetTexture("_PerTexProps", templateTerrain.propData.GetTexture());
			}
			CopyMaterialTextureArray(templateTerrain.templateMaterial, mat, "_DecalAlbedo");
			CopyMaterialTextureArray(templateTerrain.templateMaterial, mat, "_DecalNormalSAO");
			CopyMaterialTextureArray(templateTerrain.templateMaterial, mat, "_DecalSplats");

			// The copy is rejected if adding the terrain maps fails, even when every step above
			// worked.
			return AMeshTerrain.Instance.AddTerrainMapsToMaterial(mat);
		}

		public bool CopyMaterialTexture(Material src, Material dst, string srcName, string dstName = "")
		{
			if (src == null || dst == null)
			{
				return false;
			}

			if (dstName == "")
			{
				dstName = srcName;
			}

			if (!src.HasProperty(srcName))
			{
				Debug.LogWarningFormat("{0} does not have the property {1}", src, srcName);
				return false;
			}

			if (!dst.HasProperty(dstName))
			{
				Debug.LogWarningFormat("{0} does not have the property {1}", dst, dstName);
				return false;
			}

			Texture2D splatMap = src.GetTexture(srcName) as Texture2D;
			dst.SetTexture(dstName, splatMap);
			return true;
		}

		/// <summary>
		/// An empty dstName reuses srcName. The texture is cast with as, so a texture of another
		/// type is set as null.
		/// </summary>
		public bool CopyMaterialTextureArray(Material src, Material dst, string srcName, string dstName = "")
		{
			if (src == null || dst == null)
			{
				return false;
			}

			if (dstName == "")
			{
				dstName = srcName;
			}

			if (!src.HasProperty(srcName))
			{
				Debug.LogWarningFormat("{0} does not have the property {1}", src, srcName);
				return false;
			}

			if (!dst.HasProperty(dstName))
			{
				Debug.LogWarningFormat("{0} does not have the property {1}", dst, dstName);
				return false;
			}

			Texture2DArray tArr = src.GetTexture(srcName) as Texture2DArray;
			dst.SetTexture(dstName, tArr);
			return true;
		}
	}
}
