// Stand-in for UnityEngine.UI's RawImage (headless; nothing is drawn).
namespace UnityEngine.UI
{
    public class RawImage : MaskableGraphic
    {
    }
}
