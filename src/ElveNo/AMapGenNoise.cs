using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// The noise the XML map generators sample: a FastNoise set up from ANoiseGenSettings (type,
    /// frequency, octaves, seed), its values shaped by the settings' biases, steps and clamps.
    /// </summary>
    public static class AMapGenNoise
    {
        /// <summary>
        /// The noise for one placement: the settings' seed plus the map's next noise seed and the
        /// layer's seed offset, so the same map seed gives the same noise.
        /// </summary>
        public static FastNoise CreateNoise(ANoiseGenSettings settings, ABiomeLayer layer)
        {
            int seed = settings.Seed + ABiomeManager.Instance.GetNextNoiseSeed() * 7919 + (layer != null ? layer.CurrentSeedOffset : 0);
            FastNoise noise = new FastNoise(seed);
            if (settings.OverrideNoiseType)
            {
                noise.SetNoiseType(settings.NoiseType);
            }
            if (settings.Frequency > 0f)
            {
                noise.SetFrequency(settings.Frequency);
            }
            if (settings.Octaves > 0)
            {
                noise.SetFractalOctaves(settings.Octaves);
            }
            return noise;
        }

        /// <summary>
        /// The shaped value (0-1) of a tile: the noise in [0, 1], lowered towards the map edges by
        /// EdgeBias and raised towards the centre by CenterBias, smoothed, then clamped.
        /// </summary>
        public static float Sample(FastNoise noise, ANoiseGenSettings settings, ATileCoord tc, int width, int height)
        {
            // Odd columns sit half a row up, as on the map.
            float value = ABiomeLayer.ConvertNoiseRange(noise.GetNoise(tc.X, tc.Y - 0.5f * (tc.X & 1)));

            // 0 on the edge of the map, 1 in its middle.
            float fx = width > 1 ? (float)tc.X / (width - 1) : 0.5f;
            float fy = height > 1 ? (float)tc.Y / (height - 1) : 0.5f;
            float centerness = Mathf.Clamp01(2f * Mathf.Min(Mathf.Min(fx, 1f - fx), Mathf.Min(fy, 1f - fy)));
            value -= settings.EdgeBias * (1f - centerness);
            value += settings.CenterBias * centerness;
            value = Mathf.Clamp01(value);

            if (settings.ApplySmootherStep)
            {
                value = value * value * value * (value * (value * 6f - 15f) + 10f);
            }
            else if (settings.ApplySmoothStep)
            {
                value = value * value * (3f - 2f * value);
            }

            if (settings.AdditiveClampHigh > settings.AdditiveClampLow)
            {
                value = Mathf.Clamp(value, settings.AdditiveClampLow, settings.AdditiveClampHigh);
            }
            return value;
        }

        /// <summary>
        /// True when the location's terrain has the tag (no tag: every location).
        /// </summary>
        public static bool HasTerrainTag(ALocation loc, string terrainTag)
        {
            if (string.IsNullOrEmpty(terrainTag))
            {
                return true;
            }
            ATerrainType tt = loc.GetTerrainType();
            return tt != null && tt.Tags.Contains(AGame.SanitizeTag(terrainTag));
        }

        /// <summary>
        /// The map's coord for an unwrapped one: X wraps round the world, rows outside the map give Invalid.
        /// </summary>
        public static ATileCoord WrapCoord(ATileCoord tc)
        {
            AMapController map = AMapController.Instance;
            if (tc.Y < 0 || tc.Y >= map.Height || map.Width <= 0)
            {
                return ATileCoord.MakeInvalid();
            }
            tc.X = (short)(((tc.X % map.Width) + map.Width) % map.Width);
            return tc;
        }
    }
}
