/*
 * Enumerates three image effect targets: render texture, camera, and render-texture blit.
 */
namespace ElveNo
{
    public enum AImageEffectType
    {
        IET_RenderTexture,
        IET_Camera,
        IET_RenderTextureBlit,
    }
}
