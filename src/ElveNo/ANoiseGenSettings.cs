/*
 * Serializable noise-generation settings whose copy constructor duplicates every field, so a copy
 * can be changed without touching the source; new instances start with Simplex noise and zeroed
 * numeric fields.
 */
using System;

namespace ElveNo {
    [Serializable]
    public class ANoiseGenSettings {
        public bool OverrideNoiseType;
        public FastNoise.NoiseType NoiseType = FastNoise.NoiseType.Simplex;

        public float Frequency;
        public int Octaves;
        public int Seed;
        public bool ApplySmoothStep;
        public bool ApplySmootherStep;
        public float EdgeBias;
        public float CenterBias;
        public float AdditiveClampHigh;
        public float AdditiveClampLow;

        /// <summary>
        /// The parameterless constructor must be written out, because declaring the copy
        /// constructor removes the implicit default one.
        /// </summary>
        public ANoiseGenSettings() {}
        public ANoiseGenSettings(ANoiseGenSettings clone) {
            // A null source is accepted and gives the same state as the parameterless constructor.
            if ( clone != null ) {
                OverrideNoiseType = clone.OverrideNoiseType;
                NoiseType = clone.NoiseType;
                Frequency = clone.Frequency;
                Octaves = clone.Octaves;
                Seed = clone.Seed;
                ApplySmoothStep = clone.ApplySmoothStep;
                ApplySmootherStep = clone.ApplySmootherStep;
                EdgeBias = clone.EdgeBias;
                CenterBias = clone.CenterBias;
                AdditiveClampHigh = clone.AdditiveClampHigh;
                AdditiveClampLow = clone.AdditiveClampLow;
            }
        }
    }
}
