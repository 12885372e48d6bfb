// Stand-in for UnityEngine's TextAsset (headless): text and bytes of a data file.
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        /// <summary>
        /// Unity's TextAsset also has a bytes property, but this stub reads these bytes only
        /// through text.
        /// </summary>
        private readonly byte[] m_Bytes;
        private string m_Text;

        public TextAsset()
            : this("")
        {
        }

        public TextAsset(string text)
        {
            m_Text = text ?? "";
            m_Bytes = Encoding.UTF8.GetBytes(m_Text);
        }

        internal TextAsset(byte[] bytes)
        {
            m_Bytes = bytes;
        }

        public string text
        {
            get
            {
                if (m_Text == null)
                {
                    m_Text = new UTF8Encoding(false).GetString(m_Bytes);
                    if (m_Text.Length > 0 && m_Text[0] == '\uFEFF')
                    {
                        m_Text = m_Text.Substring(1);
                    }
                }
                return m_Text;
            }
        }

        public override string ToString()
        {
            return text;
        }
    }
}
