// Stand-in for UnityEngine.UI's legacy Text (headless): the text is stored.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }
    }
}
