// Stand-in for TextMesh Pro's TextMeshPro (headless world-space text; see TMP_Text).
namespace TMPro
{
    public class TextMeshPro : TMP_Text
    {
    }
}
