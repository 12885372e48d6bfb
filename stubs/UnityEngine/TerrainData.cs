// Stand-in for UnityEngine's TerrainData (headless): height and alpha maps as plain arrays (flat and empty until set).
namespace UnityEngine
{
    public sealed class TerrainData : Object
    {
        private int m_HeightmapResolution = 33;
        private float[,] m_Heights = new float[33, 33];
        private int m_AlphamapResolution = 16;
        private int m_AlphamapLayers = 1;
        private float[,,] m_Alphamaps = new float[16, 16, 1];

        public int heightmapResolution
        {
            get { return m_HeightmapResolution; }
            set
            {
                // Unity limits heightmapResolution to a power of two plus one between 33 and 4097,
                // but this stub takes any value as it is and replaces the grid with a blank
                // value-by-value array.
                m_HeightmapResolution = value;
                m_Heights = new float[value, value];
            }
        }

        public int alphamapResolution
        {
            get { return m_AlphamapResolution; }
            set
            {
                m_AlphamapResolution = value;
                m_Alphamaps = new float[value, value, m_AlphamapLayers];
            }
        }

        public int alphamapWidth
        {
            get { return m_AlphamapResolution; }
        }

        public int alphamapHeight
        {
            get { return m_AlphamapResolution; }
        }

        public Vector3 size { get; set; } = new Vector3(1000f, 600f, 1000f);

        public Bounds bounds
        {
            get { return new Bounds(new Vector3(size.x * 0.5f, size.y * 0.5f, size.z * 0.5f), size); }
        }

        /// <summary>Heights indexed [y, x], values 0..1.</summary>
        public float[,] GetHeights(int xBase, int yBase, int width, int height)
        {
            float[,] result = new float[height, width];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    result[y, x] = m_Heights[yBase + y, xBase + x];
                }
            }
            return result;
        }

        public void SetHeights(int xBase, int yBase, float[,] heights)
        {
            for (int y = 0; y < heights.GetLength(0); y++)
            {
                for (int x = 0; x < heights.GetLength(1); x++)
                {
                    m_Heights[yBase + y, xBase + x] = heights[y, x];
                }
            }
        }

        /// <summary>Alphas indexed [y, x, layer].</summary>
        public float[,,] GetAlphamaps(int x, int y, int width, int height)
        {
            float[,,] result = new float[height, width, m_AlphamapLayers];
            for (int j = 0; j < height; j++)
            {
                for (int i = 0; i < width; i++)
                {
                    for (int l = 0; l < m_AlphamapLayers; l++)
                    {
                        result[j, i, l] = m_Alphamaps[y + j, x + i, l];
                    }
                }
            }
            return result;
        }

        public void SetAlphamaps(int x, int y, float[,,] map)
        {
            // In Unity, alphamapLayers is read-only and follows the terrain's layers. Here a map
            // with a different layer count resets the whole stored alphamap to zeros at that count
            // before copying, so values outside the written region are lost.
            if (map.GetLength(2) != m_AlphamapLayers)
            {
                float[,,] resized = new float[m_AlphamapResolution, m_AlphamapResolution, map.GetLength(2)];
                m_AlphamapLayers = map.GetLength(2);
                m_Alphamaps = resized;
            }
            for (int j = 0; j < map.GetLength(0); j++)
            {
                for (int i = 0; i < map.GetLength(1); i++)
                {
                    for (int l = 0; l < m_AlphamapLayers; l++)
                    {
                        m_Alphamaps[y + j, x + i, l] = map[j, i, l];
                    }
                }
            }
        }
    }
}
