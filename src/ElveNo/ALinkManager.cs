using System;
using System.Text.RegularExpressions;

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
            // Each "<link=type|id>text</link>" keeps its link; an empty text gets the linked
            // object's name, and the text takes the link colour of the background it is drawn on
            return Regex.Replace(text, "<link=([^>|]*)\\|([^>]*)>(.*?)</link>", match =>
            {
                string typeName = match.Groups[1].Value;
                string id = match.Groups[2].Value;
                string inner = match.Groups[3].Value;
                if (string.IsNullOrEmpty(inner))
                {
                    inner = GetLinkDisplayName(typeName, id);
                }
                string color = GetLinkColor(context);
                if (!string.IsNullOrEmpty(color))
                {
                    inner = "<color=" + color + ">" + inner + "</color>";
                }
                return "<link=" + typeName + "|" + id + ">" + inner + cLinkStop;
            }, RegexOptions.Singleline);
        }

        // The link text colour on each background; none in world tooltips and elsewhere
        private static string GetLinkColor(ALinkContext context)
        {
            switch (context)
            {
                case ALinkContext.ALC_UIDarkBG:
                    return "#8CC8FF";
                case ALinkContext.ALC_UILightBG:
                    return "#1A4C8C";
                default:
                    return null;
            }
        }

        // The name of a linked object: entity types and resources by their display names
        private static string GetLinkDisplayName(string typeName, string id)
        {
            ALinkType linkType;
            if (!Enum.TryParse(typeName, out linkType) || AGame.Instance == null)
            {
                return id;
            }
            switch (linkType)
            {
                case ALinkType.ALT_Unit:
                case ALinkType.ALT_Building:
                    return AGame.Instance.GetEntityTypeDisplayName(id);
                case ALinkType.ALT_GeneratedResource:
                    return AGame.Instance.GetGameDataDisplayName(id);
                default:
                    return id;
            }
        }
    }
}
