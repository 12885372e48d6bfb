// Stand-in for TextMesh Pro's TMP_Text (headless): text, colour and font size are stored; layout queries return plain estimates.
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        private string m_Text = "";

        public virtual string text
        {
            get { return m_Text; }
            set { m_Text = value ?? ""; }
        }

        public float fontSize { get; set; } = 36f;

        public void SetText(string sourceText, bool syncTextInputBox = true)
        {
            text = sourceText;
        }

        public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
        }

        // An estimate without a font: half the font size per visible character, 1.2 font sizes per line.
        public Vector2 GetPreferredValues()
        {
            string[] lines = StripTags(m_Text).Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                if (line.Length > longest)
                {
                    longest = line.Length;
                }
            }
            return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize * 1.2f);
        }

        // The same estimate with the lines wrapped at the given width.
        public Vector2 GetPreferredValues(float width, float height)
        {
            Vector2 size = GetPreferredValues();
            int lineCount = 0;
            foreach (string line in StripTags(m_Text).Split('\n'))
            {
                lineCount += System.Math.Max(1, (int)System.Math.Ceiling(line.Length * fontSize * 0.5f / width));
            }
            return new Vector2(System.Math.Min(size.x, width), lineCount * fontSize * 1.2f);
        }

        private static string StripTags(string s)
        {
            StringBuilder sb = new StringBuilder(s.Length);
            bool inTag = false;
            foreach (char c in s)
            {
                if (c == '<')
                {
                    inTag = true;
                }
                else if (c == '>' && inTag)
                {
                    inTag = false;
                }
                else if (!inTag)
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
