// Stand-in for UnityEngine.Rendering's CommandBuffer and enums (ShadowCastingMode, LightProbeUsage, LightEvent): nothing is drawn.
namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off = 0,
        On = 1,
        TwoSided = 2,
        ShadowsOnly = 3,
    }

    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        UseProxyVolume = 2,
        CustomProvided = 4,
    }

    public enum LightEvent
    {
        BeforeShadowMap = 0,
        AfterShadowMap = 1,
        BeforeScreenspaceMask = 2,
        AfterScreenspaceMask = 3,
    }

    public class CommandBuffer
    {
        public string name { get; set; }

        /// <summary>
        /// The body is empty in this stub; Unity records a command that allocates a temporary
        /// render texture.
        /// </summary>
        public void GetTemporaryRT(int nameID, int width, int height)
        {
        }
    }
}
