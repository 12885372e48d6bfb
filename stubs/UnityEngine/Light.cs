// Stand-in for UnityEngine's Light and LightProbeProxyVolume (headless): plain data, no lighting.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Light : Behaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);

        public float intensity { get; set; } = 1f;

        public void AddCommandBuffer(LightEvent evt, CommandBuffer buffer)
        {
        }

        public void RemoveCommandBuffer(LightEvent evt, CommandBuffer buffer)
        {
        }
    }

    public class LightProbeProxyVolume : Behaviour
    {
    }
}
