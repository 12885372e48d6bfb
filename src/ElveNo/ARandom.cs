using System;
namespace ElveNo {
    /*
     * Seedable Random, include instance in AGame main and seed it for deterministic event results (animations deterministic could be PVP tricky though).
     */
    public class ARandom {

        private System.Random Generator;

        public ARandom(int seed) {
            Generator = new System.Random(seed);
        }

        public double GetNextDouble() {
            if (Generator == null) {
                ALogger.LogWarning("Random not initialized!");
                return 0;
            }
            return Generator.NextDouble();
        }

        /// <summary>
        /// Returns minVal when the range is empty or the generator is missing, so callers always
        /// get a value instead of an exception.
        /// </summary>
        public int Range(int minVal, int maxValExclusive) {
            if (Generator == null) {
                ALogger.LogWarning("Random not initialized!");
                return minVal;
            }
            if (minVal >= maxValExclusive) {
                ALogger.LogWarning(string.Format("ARandom.Range {0} - {1} invalid param", minVal, maxValExclusive));
                return minVal;
            }
            return Generator.Next(minVal, maxValExclusive);
        }

    }
}
