/*
 * Instantiates a renderer prefab and drives its material through a MaterialPropertyBlock with a
 * spline's control points, tangents, colors and textures. The constructor creates the object,
 * takes its MeshRenderer and sizes the shader arrays to 1000 entries. SetSplinePoints fills those
 * arrays from the spline, and each setter pushes the whole block to the renderer. Pushing is
 * skipped once the renderer is gone, which RemoveSplineFromBorder causes by destroying the render
 * object.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;

namespace ElveNo { 
	public class ASplineRenderer
	{
        private ASpline Spline;

        //map transit
		private static string cPrimaryColor = "_PrimaryTint";
		private static string cSecondaryColor = "_SecondaryTint";

		private static string cPrimaryTexture = "_PrimaryTexture";
		private static string cSecondaryTexture = "_SecondaryTexture";

		private GameObject SplineRenderObject;
		private MeshRenderer Renderer;

		private MaterialPropertyBlock MaterialProperties;

		/// <summary>
		/// The chained constructor runs first, so the prefab is instantiated before Spline is
		/// assigned.
		/// </summary>
		public ASplineRenderer(ASpline spline, GameObject rendererPrefab, Transform parentTransform) : this(rendererPrefab, parentTransform)
		{
			Spline = spline;
		}

		public ASplineRenderer(GameObject rendererPrefab, Transform parentTransform)
		{
            SplineRenderObject = GameObject.Instantiate(rendererPrefab, parentTransform);
			Renderer = SplineRenderObject.GetComponent<MeshRenderer>();
			MaterialProperties = new MaterialPropertyBlock();
			InitializeSplinePointArrays();
		}

		public ASpline GetSpline()
		{
			return Spline;
		}

		public void SetSpline(ASpline spline)
		{
			Spline = spline;
		}

		public GameObject GetSplineObject()
		{
			return SplineRenderObject;
		}

		/// <summary>
		/// Only the world-space x range of the renderer bounds is tested, and a missing renderer
		/// counts as contained. Bounds with center.x 5 and extents.x 2 span 3 to 7, which passes
		/// for extents 0 to 10 and fails for 4 to 10.
		/// </summary>
		public bool IsSplineContainedInExtents(float leftExtent, float rightExtent)
		{
			if (Renderer == null)
			{
				return true;
			}

			Vector3 center = Renderer.bounds.center;
			Vector3 extents = Renderer.bounds.extents;

			float left = center.x - extents.x;
			float right = center.x + extents.x;

			//if left side of spline exists beyond left extent
			if (left < leftExtent)
			{
				return false;
			}
			//if right side of spline exists beyond right extent
			if (right > rightExtent)
			{
				return false;
			}
			return true;
		}

		private void InitializeSplinePointArrays()
		{
			// Unity fixes a property block array's length the first time it is set, so 1000 zeroed
			// entries here set the largest point count later calls can fill.
			Vector4[] Points = new Vector4[1000];
			MaterialProperties.SetFloat("_SplineSize", 0);
			MaterialProperties.SetVectorArray("_ControlPointsPos", Points);
			MaterialProperties.SetVectorArray("_ControlPointsIn", Points);
			MaterialProperties.SetVectorArray("_ControlPointsOut", Points);
		}

		public void SetPrimaryBorderColor(Color primaryColor)
		{
			// If the block is null the color is skipped, but the renderer is still updated.
			MaterialProperties?.SetColor(cPrimaryColor, primaryColor);
			SetPropertiesBlock();
		}

		public void SetSecondaryBorderColor(Color secondaryColor)
		{
			MaterialProperties?.SetColor(cSecondaryColor, secondaryColor);
			SetPropertiesBlock();
		}

		public void SetTexturesForSpline(Texture2D primaryTexture, Texture2D secondaryTexture)
		{
			if (MaterialProperties == null)
			{
				return;
			}

			// The primary texture is required. A null secondary texture leaves any earlier
			// secondary texture in place.
			if(primaryTexture == null)
			{
				ALogger.LogWarning("Primary Texture for ABorderLine cannot be null");
				return;
			}

			MaterialProperties.SetTexture(cPrimaryTexture, primaryTexture);
			if (secondaryTexture != null)
			{
				MaterialProperties.SetTexture(cSecondaryTexture, secondaryTexture);
			}
			SetPropertiesBlock();
		}

		private void SetPropertiesBlock()
		{
            if (Renderer == null)
            {
				//no renderer? means we were already removed form the scene and cleaned up, and so this is a null op 
				return;
            }
			Renderer.SetPropertyBlock(MaterialProperties);
		}

		/// <summary>
		/// The ref lists are filled by the spline and then copied into the block, so callers can
		/// reuse the same lists between calls.
		/// </summary>
		public void SetSplinePoints(ref List<Vector4> controlPoints, ref List<Vector4> controlInTangents, ref List<Vector4> controlOutTangents)
		{
			Spline.UpdateDistances();
			Spline.GetControlPoints(ref controlPoints, ref controlInTangents, ref controlOutTangents);
			// More than 1000 points would not fit the arrays sized at construction, so the block
			// is left unchanged.
			if(controlPoints.Count > 1000)
			{
				ALogger.LogWarningFormat("Spline has to many points to render");
				return;
			}

			MaterialProperties.SetFloat("_SplineSize", controlPoints.Count);
			MaterialProperties.SetVectorArray("_ControlPointsPos", controlPoints);
			MaterialProperties.SetVectorArray("_ControlPointsIn", controlInTangents);
			MaterialProperties.SetVectorArray("_ControlPointsOut", controlOutTangents);
			SetPropertiesBlock();
		}

		/// <summary>
		/// After destruction completes, Unity's null check on Renderer succeeds, so later setters
		/// stop pushing properties.
		/// </summary>
		public void RemoveSplineFromBorder()
		{
			//destroy the spline
			GameObject.Destroy(Spline);
			//destroy the object that renders it
			GameObject.Destroy(SplineRenderObject);
		}
	}

}
