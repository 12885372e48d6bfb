using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Holds the actual Color values for a given color profile for making XML tags in the blurb denoted in color.
    /// </summary>
    public class AColorProfile
    {
        /// <summary>
        /// These black defaults are what ToColorProfile returns on a parse failure.
        /// </summary>
        public Color PrimaryColor = Color.black;
        public Color SecondaryColor = Color.black;
    }
}
