/*
 * Freezes the view by rendering this object's camera and any listed extra cameras once into a
 * screen-sized render texture, then disabling them and handing that texture to an image effect
 * that copies it to the screen. Pause assigns the camera and texture that SetCamerasEnabled and
 * Resume rely on, so Pause must run before either.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    public class ACameraPauseRendering : MonoBehaviour
    {
        public AImageEffect PauseCamera;
        public List<Camera> OtherCameras;

        bool IsPaused = false;

        Camera CurrentCamera;
        RenderTexture NewRenderTexture;

        public RenderTexture Pause()
        {
            // A second Pause while already paused returns null and keeps the first capture.
            if (IsPaused)
            {
                return null;
            }

            IsPaused = true;

            CurrentCamera = gameObject.GetComponent<Camera>();
            NewRenderTexture = new RenderTexture(Screen.width, Screen.height, 24);
            CurrentCamera.targetTexture = NewRenderTexture;

            // The cameras are disabled so they stop rendering on their own; the explicit Render
            // calls below draw the single frozen frame.
            SetCamerasEnabled(false);
            RenderCameras();

            if (PauseCamera != null)
            {
                PauseCamera.RenderTextureToBlit = NewRenderTexture;
                PauseCamera.ImageEffectType = AImageEffectType.IET_RenderTextureBlit;
                PauseCamera.gameObject.SetActive(true);
            }

            return NewRenderTexture;
        }

        void RenderCameras()
        {
            if (OtherCameras != null)
            {
                foreach (Camera camera in OtherCameras)
                {
                    // Each extra camera renders into the shared texture and then gets its own
                    // target back, so it renders as before once re-enabled.
                    RenderTexture previousTarget = camera.targetTexture;
                    camera.targetTexture = NewRenderTexture;
                    camera.Render();
                    camera.targetTexture = previousTarget;
                }
            }

            // The current camera renders last, so its output lands on top of the extra cameras'
            // output in the texture.
            CurrentCamera.Render();
        }

        public void SetCamerasEnabled(bool enabled)
        {
            CurrentCamera.enabled = enabled;

            if (OtherCameras == null)
            {
                return;
            }

            foreach (Camera camera in OtherCameras)
            {
                camera.enabled = enabled;
            }
        }

        public void Resume()
        {
            // Before any Pause, CurrentCamera is unassigned and Resume does nothing.
            if (CurrentCamera == null)
            {
                return;
            }

            IsPaused = false;

            if (PauseCamera != null)
            {
                PauseCamera.gameObject.SetActive(false);
            }

            SetCamerasEnabled(true);
            CurrentCamera.targetTexture = null;

            // The next Pause allocates a fresh texture in place of this one.
            NewRenderTexture.Release();
        }
    }
}
