using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Holds the colors for a given HTML-blurb XML tag region that can be used to change the Character AND Background
    /// color of a tag. The string is the HTML color code.
    /// </summary>
    public class AHTMLColorProfile
    {
        /// <summary>
        /// Parsed by ColorUtility.TryParseHtmlString, which accepts forms such as "#RRGGBB" and
        /// named colors.
        /// </summary>
        public string PrimaryColor = "#000000";

        public string SecondaryColor = "#000000";

        /// <summary>
        /// Converts this HTML-string based color profile into a actual color profile. If there was an error while 
        /// generating this, reports the error in the log.
        /// </summary>
        /// <returns>If this parses correctly, returns the colors parsed from strings. Otherwise, returns black for both.</returns>
        public AColorProfile ToColorProfile()
        {
            AColorProfile retVal = new AColorProfile();

            Color primaryParsedColor, secondaryParsedColor;

            if (ColorUtility.TryParseHtmlString(PrimaryColor, out primaryParsedColor) == false)
            {
                ALogger.LogWarningFormat("Could not parse primary color {0}", PrimaryColor);
                // If either color fails, both stay black. The secondary color is not parsed when
                // the primary fails.
                return retVal;
            }

            if (ColorUtility.TryParseHtmlString(SecondaryColor, out secondaryParsedColor) == false)
            {
                ALogger.LogWarningFormat("Could not parse secondary color {0}", SecondaryColor);
                return retVal;
            }

            retVal.PrimaryColor = primaryParsedColor;
            retVal.SecondaryColor = secondaryParsedColor;

            return retVal;
        }
    }
}
