/*
 * Attaches a command buffer to the Light on this object at the point after its screen-space shadow
 * mask is built, and removes it when the object is destroyed. The buffer is made only when a
 * cookie material is set, and it allocates a temporary render texture whose ID comes from
 * CommandName.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace ElveNo
{
    public class ALightCookie : MonoBehaviour
    {
        public Material CookieMaterial;
        public string CommandName = "Light Cookie";

        private Light DirectionalLight;
        private CommandBuffer CookieCommandBuffer;

        void Awake()
        {
            DirectionalLight = GetComponent<Light>();
            // Without a Light nothing is attached, so OnDestroy has nothing to remove.
            if (DirectionalLight == null)
            {
                ALogger.LogWarningFormat("ALightCookie could not find light on {0}", gameObject.name);
                return;
            }

            CreateAndAddLightCommandBuffer(LightEvent.AfterScreenspaceMask);
        }

        void OnDestroy()
        {
            if (DirectionalLight == null || CookieCommandBuffer == null)
            {
                return;
            }

            DirectionalLight.RemoveCommandBuffer(LightEvent.AfterScreenspaceMask, CookieCommandBuffer);
        }

        void CreateAndAddLightCommandBuffer(LightEvent lightEvent)
        {
            if (DirectionalLight == null)
            {
                return;
            }

            if (CreateCommandBuffer(out CookieCommandBuffer))
            {
                AddCommandBufferToLightEvent(lightEvent, CookieCommandBuffer);
            }
        }

        void AddCommandBufferToLightEvent(LightEvent lightEvent, CommandBuffer commandBuffer)
        {
            if (DirectionalLight == null)
            {
                return;
            }

            DirectionalLight.AddCommandBuffer(lightEvent, commandBuffer);
        }

        bool CreateCommandBuffer(out CommandBuffer commandBuffer)
        {
            commandBuffer = null;
            // Without a material no buffer is made, and false keeps anything from being added to
            // the light.
            if (CookieMaterial == null)
            {
                return false;
            }

            commandBuffer = new CommandBuffer();
            commandBuffer.name = CommandName;
            int renderTexID = Shader.PropertyToID(CommandName);
            // Width and height of -1 size the temporary texture to the camera's pixel size.
            commandBuffer.GetTemporaryRT(renderTexID, -1, -1);

            return true;
        }
    }
}
