using System;

namespace ElveNo
{
    /// <summary>
    /// Builds the rich-text link markup (&lt;link=...&gt;...&lt;/link&gt;) that tooltips follow to
    /// the linked object.
    /// </summary>
    public static class ALinkManager
    {
        public const string cLinkStop = "</link>";

        /// <summary>
        /// Returns the opening tag of a link to the given object; linkStop gets the closing tag.
        /// The link ID is "&lt;link type&gt;|&lt;id&gt;".
        /// </summary>
        public static string GenerateLinkStart(ALinkType linkType, string id, out string linkStop, ALinkContext context)
        {
            linkStop = cLinkStop;
            return "<link=" + linkType.ToString() + "|" + id + ">";
        }

        /// <summary>
        /// Text without links comes back unchanged.
        /// </summary>
        public static string ReplaceEmbeddedLinks(string text, ALinkContext context)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf("<link", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return text;
            }
            throw new NotImplementedException("unwritten: ALinkManager.ReplaceEmbeddedLinks");
        }
    }
}
