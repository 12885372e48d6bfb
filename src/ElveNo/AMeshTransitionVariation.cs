/*
 * Holds the resource paths and offsets for one set of terrain transition meshes and turns a
 * MeshTransitionType into a spawned GameObject. InstantiateTransitionMesh picks one of four
 * getters by type. Each getter returns its cached template or loads it through LoadTransitionMesh,
 * which adds the path prefix and loads from Resources. The caller gets false and a null object
 * when no template can be had.
 */
using UnityEngine;

namespace ElveNo
{
	public enum MeshTransitionType
	{
		LEFT_STRAIGHT,
		RIGHT_STRAIGHT,
		CONCAVE_CORNER,
		CONVEX_CORNER,
		MAX
	}

	public class AMeshTransitionVariation
	{
		/// <summary>
		/// Put before each partial path to form a Resources path, e.g. "Rocks/Left" loads
		/// "Entities/Environment/Rocks/Left".
		/// </summary>
		private static string cMeshTransitionPathPrefix = "Entities/Environment/"; 

		public string MeshTransitionID;
		public float PlacementHeight = 0f;
		public float CoastalOffset = 0f;
		public float RadiusOffset = 0f;
		public string StraightLeftMeshPath;
		public string StraightRightMeshPath;
		public string CornerConvexMeshPath;
		public string CornerConcaveMeshPath;

		/// <summary>
		/// Template caches, filled by the matching getter on its first successful load and reused
		/// after that; nothing here clears them.
		/// </summary>
		private UnityEngine.Object StraightLeftObject = null;
		private UnityEngine.Object StraightRightObject = null;
		private UnityEngine.Object CornerConvexObject = null;
		private UnityEngine.Object CornerConcaveObject = null;

		/// <summary>
		/// Writes the load result straight into the caller's cache field through ref, so a failed
		/// load leaves that field null.
		/// </summary>
		private bool LoadTransitionMesh(string partialPath, ref UnityEngine.Object loadedObject)
		{
			string fullPath = AMeshTransitionVariation.cMeshTransitionPathPrefix + partialPath;
			loadedObject = Resources.Load(fullPath);
			if (loadedObject == null)
			{
				ALogger.LogWarningFormat("Unable to load transition mesh at {0}", fullPath);
				return false;
			}

			return true;
		}

		public bool InstantiateTransitionMesh(MeshTransitionType meshTransitionType, out GameObject transitionGO)
		{
			transitionGO = null;

			UnityEngine.Object templateObj = null;
			switch(meshTransitionType)
			{
				case MeshTransitionType.LEFT_STRAIGHT:

					templateObj = GetStraightLeftObject();
					break;

				case MeshTransitionType.RIGHT_STRAIGHT:

					templateObj = GetStraightRightObject();
					break;

				case MeshTransitionType.CONCAVE_CORNER:

					templateObj = GetConcaveCornerObject();
					break;

				case MeshTransitionType.CONVEX_CORNER:

					templateObj = GetConvexCornerObject();
					break;

				default:
					ALogger.LogWarning("Invalid MeshTransitionType");
					break;
			}

			if (templateObj == null)
			{
				return false;
			}

			transitionGO = Object.Instantiate(templateObj) as GameObject;
			return true;
		}

		/// <summary>
		/// A null cache covers both "never loaded" and "failed earlier", so a missing asset is
		/// loaded again, and warned about again, on every call.
		/// </summary>
		public UnityEngine.Object GetStraightLeftObject()
		{
			if (StraightLeftObject != null)
			{
				return StraightLeftObject;
			}

			if (!LoadTransitionMesh(this.StraightLeftMeshPath, ref StraightLeftObject))
			{
				return null;
			}

			return StraightLeftObject;
		}

		public UnityEngine.Object GetStraightRightObject()
		{
			if (StraightRightObject != null)
			{
				return StraightRightObject;
			}

			if (!LoadTransitionMesh(this.StraightRightMeshPath, ref StraightRightObject))
			{
				return null;
			}

			return StraightRightObject;
		}

		public UnityEngine.Object GetConcaveCornerObject()
		{
			if (CornerConcaveObject != null)
			{
				return CornerConcaveObject;
			}

			if (!LoadTransitionMesh(this.CornerConcaveMeshPath, ref CornerConcaveObject))
			{
				return null;
			}

			return CornerConcaveObject;
		}

		public UnityEngine.Object GetConvexCornerObject()
		{
			if (CornerConvexObject != null)
			{
				return CornerConvexObject;
			}

			if (!LoadTransitionMesh(this.CornerConvexMeshPath, ref CornerConvexObject))
			{
				return null;
			}

			return CornerConvexObject;
		}

	}
}
