/*
 * Serializable settings for one map type; Clone overwrites this instance's four fields with those
 * of another.
 */
using System;

namespace ElveNo {
    [Serializable]
    public class AMapTypeSettings {
        public string Name = "";
        public bool Omit;
        public float ScaleCountMultiplier = 1.0f;
        public bool Report;

        /// <summary>
        /// The argument is the source of the values, and a null argument throws.
        /// </summary>
        public void Clone(AMapTypeSettings clone) {
            Name = clone.Name;
            Omit = clone.Omit;
            Report = clone.Report;
            ScaleCountMultiplier = clone.ScaleCountMultiplier;
        }
    }
}
