using System.Collections.Concurrent;
using System.Collections.Generic;
 
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    /// <summary>
    /// Renders the cloud density mask through a replacement shader. On a resolution change it
    /// rebuilds the target texture and rebinds it to the listed materials.
    /// </summary>
    public class AOverlayCamera : MonoBehaviour
    {
        // The shader to use as the density mask
        public Shader MaskReplacementShader;

        // The tag to use for the replacement shader
        public string ReplacementTag = "CloudMask";

        // Option to render the mask texture at fullscreen
        public bool IsFullscreenMaskTexture = true;

        // Scale to multiply the mask texture width/height by
        private float Scale = 0.5f;

        // List of materials that use cloud mask texture
        public List<Material> MaterialsToUpdate = new List<Material>();

        // The mask camera
        private Camera MaskCamera;

        // The render texture for the mask camera to render to
        private RenderTexture MaskRenderTexture;


        // Start is called before the first frame update
        void Start()
        {
            // Get camera and render texture to save on lookups in application
            GetCameraAndRenderTexture();

            // Passes the field values as arguments, but the null check inside tests the field
            // rather than the argument.
            SetReplacementShader(MaskReplacementShader, ReplacementTag);
            
            // Add listener to resolution changing
            AOptionsManager.AddOptionChangedListener(AOptionsManager.cOptionVideo_WindowRes, OnResolutionChanged, true);
        }

        bool SetReplacementShader(Shader replacementShader, string replacementTag)
        {
            // Check to see if camera or replacement shader exist
            // Return false if null
            if (MaskCamera == null || MaskReplacementShader == null)
            {
                return false;
            }

            // Set the replacement shader
            MaskCamera.SetReplacementShader(replacementShader, replacementTag);

            return true;
        }

        bool GetCameraAndRenderTexture()
        {
            // Get camera component
            MaskCamera = GetComponent<Camera>();

            // Return the value of setting the render texture
            return SetRenderTexture(MaskCamera);
        }

        bool SetRenderTexture(Camera camera) {

            // Return false if camera is null
            if (camera == null)
            {
                return false;
            }

            // Set render texture
            MaskRenderTexture = camera.targetTexture;

            return true;
        }

        void OnResolutionChanged() {
            
            // Skip if not using full screen mask texture
            if (!IsFullscreenMaskTexture)
            {
                return;
            }

            // Create new texture if camera and render texture are valid
            if (MaskRenderTexture != null)
            {
                // The texture is only rebuilt when the camera started with a target texture.
                // Otherwise a resolution change does nothing.
                CreateNewRenderTexture();

                // Update materials to use new render texture
                UpdateMaterials();
            }
        }

        void CreateNewRenderTexture()
        {
            // The descriptor is copied before Release so the new texture keeps the old format and
            // depth, and only the size changes.
            RenderTextureDescriptor desc = MaskRenderTexture.descriptor;
            
            // Release old texture
            MaskRenderTexture.Release();

            // Create new texture with updated height and width
            desc.width  = (int)(Screen.width * Scale);
            desc.height = (int)(Screen.height * Scale);

            MaskRenderTexture = new RenderTexture(desc);

            // Set new texture as camera target texture
            MaskCamera.targetTexture = MaskRenderTexture;
        }

        public void UpdateMaterials()
        {
            // Update all material textures
            foreach (Material material in MaterialsToUpdate)
            {
                // Materials added to the list after a resize only receive the texture on the next
                // call.
                material.SetTexture("_DensityMask", MaskRenderTexture);
            }
        }
    }
}
