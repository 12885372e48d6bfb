// Replacement for the FastNoise library: seeded 2-D value, Perlin, simplex, cellular, cubic and white noise, plain and fractal, in about [-1, 1].
using System;

public class FastNoise
{
    public enum NoiseType
    {
        Value,
        ValueFractal,
        Perlin,
        PerlinFractal,
        Simplex,
        SimplexFractal,
        Cellular,
        WhiteNoise,
        Cubic,
        CubicFractal
    }

    // Fractal sums: each octave doubles the frequency and halves the amplitude.
    private const float cLacunarity = 2f;
    /// <summary>
    /// Gain and lacunarity are fixed constants here, whereas FastNoise lets SetFractalGain and
    /// SetFractalLacunarity change them.
    /// </summary>
    private const float cGain = 0.5f;

    private const int cPrimeX = 501125321;
    private const int cPrimeY = 1136930381;

    // Unit gradients at multiples of 22.5 degrees.
    private static readonly float[] GradX = new float[16];
    private static readonly float[] GradY = new float[16];

    // Scales that bring each basic noise to about [-1, 1].
    private const float cPerlinScale = 1.4142135f;
    private const float cSimplexScale = 99.2f;
    private const float cCubicScale = 1f / 1.6f;

    private int seed;
    private float frequency = 0.01f;
    private NoiseType noiseType = NoiseType.Simplex;
    private int octaves = 3;
    private float fractalBounding;

    static FastNoise()
    {
        for (int i = 0; i < 16; i++)
        {
            double angle = i * Math.PI / 8.0;
            GradX[i] = (float)Math.Cos(angle);
            GradY[i] = (float)Math.Sin(angle);
        }
    }

    public FastNoise(int seed = 1337)
    {
        this.seed = seed;
        CalculateFractalBounding();
    }

    public void SetFrequency(float frequency)
    {
        this.frequency = frequency;
    }

    public void SetNoiseType(NoiseType noiseType)
    {
        this.noiseType = noiseType;
    }

    // At least one octave is always summed.
    public void SetFractalOctaves(int octaves)
    {
        // A count below one becomes one here; FastNoise stores the octave count as given.
        this.octaves = Math.Max(1, octaves);
        CalculateFractalBounding();
    }

    public float GetNoise(float x, float y)
    {
        x *= frequency;
        y *= frequency;

        switch (noiseType)
        {
            case NoiseType.Value:
                return SingleValue(seed, x, y);
            case NoiseType.ValueFractal:
                return Fractal(SingleValue, x, y);
            case NoiseType.Perlin:
                return SinglePerlin(seed, x, y);
            case NoiseType.PerlinFractal:
                return Fractal(SinglePerlin, x, y);
            case NoiseType.Simplex:
                return SingleSimplex(seed, x, y);
            case NoiseType.SimplexFractal:
                return Fractal(SingleSimplex, x, y);
            case NoiseType.Cellular:
                return SingleCellular(seed, x, y);
            case NoiseType.WhiteNoise:
                return SingleWhite(seed, x, y);
            case NoiseType.Cubic:
                return SingleCubic(seed, x, y);
            case NoiseType.CubicFractal:
                return Fractal(SingleCubic, x, y);
            default:
                return 0f;
        }
    }

    //
    // Fractal (fBm) sum, normalised by the sum of the amplitudes.
    //
    private void CalculateFractalBounding()
    {
        float amp = 1f;
        float total = 0f;
        for (int i = 0; i < octaves; i++)
        {
            total += amp;
            amp *= cGain;
        }

        fractalBounding = 1f / total;
    }

    private float Fractal(Func<int, float, float, float> single, float x, float y)
    {
        int octaveSeed = seed;
        float sum = 0f;
        float amp = 1f;
        for (int i = 0; i < octaves; i++)
        {
            sum += single(octaveSeed, x, y) * amp;
            octaveSeed++;
            x *= cLacunarity;
            y *= cLacunarity;
            amp *= cGain;
        }

        return sum * fractalBounding;
    }

    //
    // Hashing of lattice points.
    //
    private static uint Hash(int seed, int xPrimed, int yPrimed)
    {
        unchecked
        {
            // This lattice hash is its own, so for the same seed and point the numbers differ from
            // those of the FastNoise library.
            uint h = (uint)(seed ^ xPrimed ^ yPrimed);
            h ^= h >> 16;
            h *= 0x85EBCA6Bu;
            h ^= h >> 13;
            h *= 0xC2B2AE35u;
            h ^= h >> 16;
            return h;
        }
    }

    // A value in [-1, 1] for a lattice point.
    private static float LatticeValue(int seed, int xPrimed, int yPrimed)
    {
        return (Hash(seed, xPrimed, yPrimed) >> 8) * (2f / 16777215f) - 1f;
    }

    private static float GradientDot(int seed, int xPrimed, int yPrimed, float dx, float dy)
    {
        int index = (int)((Hash(seed, xPrimed, yPrimed) >> 24) & 15);
        return GradX[index] * dx + GradY[index] * dy;
    }

    private static int FastFloor(float f)
    {
        return f >= 0 ? (int)f : (int)f - 1;
    }

    private static float Lerp(float a, float b, float t)
    {
        return a + t * (b - a);
    }

    private static float InterpQuintic(float t)
    {
        return t * t * t * (t * (t * 6f - 15f) + 10f);
    }

    private static float CubicLerp(float a, float b, float c, float d, float t)
    {
        float p = (d - c) - (a - b);
        return t * t * t * p + t * t * ((a - b) - p) + t * (c - a) + b;
    }

    //
    // The basic noises.
    //
    private static float SingleValue(int seed, float x, float y)
    {
        int x0 = FastFloor(x);
        int y0 = FastFloor(y);
        float xs = InterpQuintic(x - x0);
        float ys = InterpQuintic(y - y0);

        unchecked
        {
            int px0 = x0 * cPrimeX;
            int py0 = y0 * cPrimeY;
            int px1 = px0 + cPrimeX;
            int py1 = py0 + cPrimeY;

            float bottom = Lerp(LatticeValue(seed, px0, py0), LatticeValue(seed, px1, py0), xs);
            float top = Lerp(LatticeValue(seed, px0, py1), LatticeValue(seed, px1, py1), xs);
            return Lerp(bottom, top, ys);
        }
    }

    private static float SinglePerlin(int seed, float x, float y)
    {
        int x0 = FastFloor(x);
        int y0 = FastFloor(y);
        float dx0 = x - x0;
        float dy0 = y - y0;
        float dx1 = dx0 - 1f;
        float dy1 = dy0 - 1f;
        float xs = InterpQuintic(dx0);
        float ys = InterpQuintic(dy0);

        unchecked
        {
            int px0 = x0 * cPrimeX;
            int py0 = y0 * cPrimeY;
            int px1 = px0 + cPrimeX;
            int py1 = py0 + cPrimeY;

            float bottom = Lerp(GradientDot(seed, px0, py0, dx0, dy0), GradientDot(seed, px1, py0, dx1, dy0), xs);
            float top = Lerp(GradientDot(seed, px0, py1, dx0, dy1), GradientDot(seed, px1, py1, dx1, dy1), xs);
            return Lerp(bottom, top, ys) * cPerlinScale;
        }
    }

    private static float SingleSimplex(int seed, float x, float y)
    {
        const float F2 = 0.36602540378f;  // (sqrt(3) - 1) / 2
        const float G2 = 0.2113248654f;   // (3 - sqrt(3)) / 6

        float s = (x + y) * F2;
        int i = FastFloor(x + s);
        int j = FastFloor(y + s);
        float t = (i + j) * G2;
        float x0 = x - (i - t);
        float y0 = y - (j - t);

        int i1 = x0 > y0 ? 1 : 0;
        int j1 = 1 - i1;

        float x1 = x0 - i1 + G2;
        float y1 = y0 - j1 + G2;
        float x2 = x0 - 1f + 2f * G2;
        float y2 = y0 - 1f + 2f * G2;

        unchecked
        {
            int pi = i * cPrimeX;
            int pj = j * cPrimeY;

            float n = Corner(seed, pi, pj, x0, y0)
                + Corner(seed, pi + i1 * cPrimeX, pj + j1 * cPrimeY, x1, y1)
                + Corner(seed, pi + cPrimeX, pj + cPrimeY, x2, y2);
            return n * cSimplexScale;
        }
    }

    private static float Corner(int seed, int xPrimed, int yPrimed, float dx, float dy)
    {
        float a = 0.5f - dx * dx - dy * dy;
        if (a <= 0f)
        {
            return 0f;
        }

        a *= a;
        return a * a * GradientDot(seed, xPrimed, yPrimed, dx, dy);
    }

    // Each cell holds one feature point; the value is the one of the cell whose point is nearest.
    private static float SingleCellular(int seed, float x, float y)
    {
        int xr = FastFloor(x + 0.5f);
        int yr = FastFloor(y + 0.5f);
        float nearest = float.MaxValue;
        float value = 0f;

        unchecked
        {
            for (int xi = xr - 1; xi <= xr + 1; xi++)
            {
                for (int yi = yr - 1; yi <= yr + 1; yi++)
                {
                    int px = xi * cPrimeX;
                    int py = yi * cPrimeY;
                    uint h = Hash(seed, px, py);
                    // The point lies within the cell's inner part, away from its edges.
                    float jitterX = ((h & 0xFFFF) * (1f / 65535f) - 0.5f) * 0.9f;
                    float jitterY = ((h >> 16) * (1f / 65535f) - 0.5f) * 0.9f;
                    float dx = xi + jitterX - x;
                    float dy = yi + jitterY - y;
                    float distance = dx * dx + dy * dy;
                    if (distance < nearest)
                    {
                        nearest = distance;
                        value = LatticeValue(seed + 1, px, py);
                    }
                }
            }
        }

        return value;
    }

    // Independent value for every distinct coordinate pair.
    private static float SingleWhite(int seed, float x, float y)
    {
        unchecked
        {
            int xi = BitConverter.SingleToInt32Bits(x);
            int yi = BitConverter.SingleToInt32Bits(y);
            return LatticeValue(seed, (xi ^ (xi >> 16)) * cPrimeX, (yi ^ (yi >> 16)) * cPrimeY);
        }
    }

    // Value noise smoothed over the 4x4 surrounding lattice points.
    private static float SingleCubic(int seed, float x, float y)
    {
        int x1 = FastFloor(x);
        int y1 = FastFloor(y);
        float xs = x - x1;
        float ys = y - y1;

        unchecked
        {
            int px0 = (x1 - 1) * cPrimeX;
            int px1 = px0 + cPrimeX;
            int px2 = px1 + cPrimeX;
            int px3 = px2 + cPrimeX;
            int py0 = (y1 - 1) * cPrimeY;
            int py1 = py0 + cPrimeY;
            int py2 = py1 + cPrimeY;
            int py3 = py2 + cPrimeY;

            float row0 = CubicRow(seed, px0, px1, px2, px3, py0, xs);
            float row1 = CubicRow(seed, px0, px1, px2, px3, py1, xs);
            float row2 = CubicRow(seed, px0, px1, px2, px3, py2, xs);
            float row3 = CubicRow(seed, px0, px1, px2, px3, py3, xs);
            return CubicLerp(row0, row1, row2, row3, ys) * cCubicScale;
        }
    }

    private static float CubicRow(int seed, int px0, int px1, int px2, int px3, int py, float t)
    {
        return CubicLerp(LatticeValue(seed, px0, py), LatticeValue(seed, px1, py), LatticeValue(seed, px2, py), LatticeValue(seed, px3, py), t);
    }
}
