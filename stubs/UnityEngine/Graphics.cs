// Stand-in for UnityEngine's rendering statics (Graphics, RenderSettings, QualitySettings, DynamicGI): headless no-ops and plain settings.
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// Blit and DrawMeshInstanced do nothing here, unlike Unity, which renders into the target or
    /// draws the instances.
    /// </summary>
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat)
        {
        }

        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices, int count,
            MaterialPropertyBlock properties, ShadowCastingMode castShadows, bool receiveShadows, int layer, Camera camera,
            LightProbeUsage lightProbeUsage, LightProbeProxyVolume lightProbeProxyVolume)
        {
        }
    }

    public static class RenderSettings
    {
        public static float ambientIntensity { get; set; } = 1f;

        public static Material skybox { get; set; }

        public static Color ambientSkyColor { get; set; }
    }

    public static class QualitySettings
    {
        /// <summary>
        /// This always gives 0 here, unlike Unity, which returns the index of the current quality
        /// level.
        /// </summary>
        public static int GetQualityLevel()
        {
            return 0;
        }
    }

    public static class DynamicGI
    {
        public static void UpdateEnvironment()
        {
        }
    }
}
