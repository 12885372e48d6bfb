// Stand-in for TextMesh Pro's TextMeshProUGUI (headless UI text; see TMP_Text).
namespace TMPro
{
    public class TextMeshProUGUI : TMP_Text
    {
    }
}
