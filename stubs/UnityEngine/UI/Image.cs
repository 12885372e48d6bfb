// Stand-in for UnityEngine.UI's Image (headless): sprite and fill amount are stored.
namespace UnityEngine.UI
{
    public class Image : MaskableGraphic
    {
        private float m_FillAmount = 1f;

        public Sprite sprite { get; set; }

        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }
    }
}
