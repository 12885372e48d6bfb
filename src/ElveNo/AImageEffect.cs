/*
 * A camera post-process that picks one of three modes each frame. It can run EffectMaterial over
 * the camera image, or run it with another camera's current target bound as a texture, or ignore
 * the camera image and copy a stored render texture to the output. ACameraPauseRendering uses the
 * third mode to show its frozen frame.
 */
using UnityEngine;

namespace ElveNo
{
    [ExecuteInEditMode]
    public class AImageEffect : MonoBehaviour
    {
        public Camera RenderTextureCamera;
        public RenderTexture RenderTextureToBlit;
        public Material EffectMaterial;
        public AImageEffectType ImageEffectType = AImageEffectType.IET_Camera;
        public string RenderTexturePropertyName = "_TextureToBlit";

        void Awake()
        {
            Camera thisCamera = GetComponent<Camera>();
            // OR-ing keeps any depth modes already requested and adds the depth texture for the
            // effect shader. A Camera must be on the same object.
            thisCamera.depthTextureMode = thisCamera.depthTextureMode | DepthTextureMode.Depth;
        }

        // Postprocess the image
        void OnRenderImage(RenderTexture source, RenderTexture destination)
        {
            // Only the blit mode works without a material; the other modes log a warning and skip
            // the effect.
            if (EffectMaterial == null && ImageEffectType != AImageEffectType.IET_RenderTextureBlit)
            {
                ALogger.LogWarning("Image Effect material is null");
                return;
            }

            switch (ImageEffectType)
            {
                case AImageEffectType.IET_Camera:
                    CameraImageEffect(source, destination);
                    break;
                case AImageEffectType.IET_RenderTexture:
                    RenderTextureImageEffect(source, destination);
                    break;
                case AImageEffectType.IET_RenderTextureBlit:
                    RenderTextureBlit(source, destination);
                    break;
                default:
                    // Unknown modes log and draw nothing.
                    ALogger.LogFormat("Unsupported Image Effect Type: {0}", ImageEffectType.ToString());
                    break;
            }           
        }

        void CameraImageEffect(RenderTexture source, RenderTexture destination)
        {
            if (EffectMaterial != null)
            {
                Graphics.Blit(source, destination, EffectMaterial);
            }
        }

        void RenderTextureImageEffect(RenderTexture source, RenderTexture destination)
        {
            if (RenderTextureCamera == null)
            {
                ALogger.Log("No Render Texture set for image effect");
                return;
            }

            // The texture is rebound only when the camera's active target has changed since the
            // last frame.
            if (EffectMaterial.GetTexture(RenderTexturePropertyName) != RenderTextureCamera.activeTexture)
            {
                EffectMaterial.SetTexture(RenderTexturePropertyName, RenderTextureCamera.activeTexture);
            }

            Graphics.Blit(source, destination, EffectMaterial);
        }

        void RenderTextureBlit(RenderTexture source, RenderTexture destination)
        {
            if (RenderTextureToBlit != null)
            {
                // The source image is ignored. When no texture is set, nothing is written to the
                // destination.
                Graphics.Blit(RenderTextureToBlit, destination);
            }
        }
    }
}
