// Stand-in for Vectrosity's VectorLine (headless: keeps the line's points and settings; nothing is drawn).
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    [Serializable]
    public class VectorLine
    {
        private static readonly Dictionary<string, Texture2D[]> s_EndCaps = new Dictionary<string, Texture2D[]>();

        // Serialized like Vectrosity's own fields, so that an instantiated copy keeps them.
        [SerializeField]
        private string m_Name;
        [SerializeField]
        private List<Vector3> m_Points3;
        [SerializeField]
        private List<Vector2> m_Points2;
        [SerializeField]
        private List<Color32> m_SegmentColors = new List<Color32>();
        [SerializeField]
        private float m_Width;
        [SerializeField]
        private bool m_Active = true;
        [SerializeField]
        private int m_Layer;
        [SerializeField]
        private int m_DrawEnd;
        [SerializeField]
        private LineType m_LineType;
        [SerializeField]
        private Joins m_Joins;

        [NonSerialized]
        private GameObject m_LineObject;

        public Color32 color = new Color32(255, 255, 255, 255);
        public Material material;
        public Texture texture;
        public Matrix4x4 matrix = Matrix4x4.identity;
        public string endCap = "";

        public VectorLine(string name, List<Vector3> points, float width, LineType lineType, Joins joins)
        {
            m_Name = name;
            m_Points3 = points ?? new List<Vector3>();
            m_Width = width;
            m_LineType = lineType;
            m_Joins = joins;
            m_DrawEnd = Math.Max(0, m_Points3.Count - 1);
        }

        // The line a VectorObject2D component starts with: 2-D and empty.
        internal VectorLine(string name)
        {
            m_Name = name;
            m_Points2 = new List<Vector2>();
            m_Width = 1f;
            m_LineType = LineType.Continuous;
            m_Joins = Joins.None;
        }

        internal LineType LineType
        {
            get { return m_LineType; }
        }

        public List<Vector2> points2
        {
            get { return m_Points2; }
            set
            {
                m_Points2 = value;
                m_Points3 = null;
                m_DrawEnd = value == null ? 0 : Math.Max(0, value.Count - 1);
            }
        }

        public bool active
        {
            get { return m_Active; }
            set
            {
                m_Active = value;
                if (m_LineObject != null)
                {
                    m_LineObject.SetActive(value);
                }
            }
        }

        public int layer
        {
            get { return m_Layer; }
            set
            {
                m_Layer = value;
                if (m_LineObject != null)
                {
                    m_LineObject.layer = value;
                }
            }
        }

        public int drawEnd
        {
            get { return m_DrawEnd; }
            set { m_DrawEnd = Math.Max(0, Math.Min(value, PointCount - 1)); }
        }

        /// <summary>The line's own object (created on first use), as Vectrosity's line object.</summary>
        public RectTransform rectTransform
        {
            get { return LineObject.GetComponent<RectTransform>(); }
        }

        private GameObject LineObject
        {
            get
            {
                if (m_LineObject == null)
                {
                    m_LineObject = new GameObject(m_Name, typeof(RectTransform));
                    m_LineObject.layer = m_Layer;
                    m_LineObject.SetActive(m_Active);
                }
                return m_LineObject;
            }
        }

        private int PointCount
        {
            get
            {
                if (m_Points3 != null)
                {
                    return m_Points3.Count;
                }
                return m_Points2 == null ? 0 : m_Points2.Count;
            }
        }

        private int SegmentCount
        {
            get
            {
                int points = PointCount;
                if (LineType == LineType.Continuous)
                {
                    return Math.Max(0, points - 1);
                }
                return points / 2;
            }
        }

        /// <summary>
        /// Draw has an empty body here, so no mesh is built and no line object is created.
        /// Vectrosity's Draw builds the line's mesh and shows it.
        /// </summary>
        public void Draw()
        {
        }

        // Drawing in 3-D gives the line object a mesh renderer, as Vectrosity does.
        public void Draw3D()
        {
            GameObject lineObject = LineObject;
            if (lineObject.GetComponent<MeshRenderer>() == null)
            {
                lineObject.AddComponent<MeshRenderer>();
            }
        }

        /// <summary>
        /// This calls Draw3D once. In Vectrosity, Draw3DAuto keeps redrawing the line in 3-D every
        /// frame until that is stopped.
        /// </summary>
        public void Draw3DAuto()
        {
            Draw3D();
        }

        public void SetColor(Color32 newColor)
        {
            color = newColor;
            m_SegmentColors.Clear();
            for (int i = 0; i < SegmentCount; i++)
            {
                m_SegmentColors.Add(newColor);
            }
        }

        /// <summary>One colour per segment; a list of another length is refused with a log line, as in Vectrosity.</summary>
        public void SetColors(List<Color32> lineColors)
        {
            if (lineColors == null)
            {
                Debug.LogError("VectorLine.SetColors: lineColors can't be null");
                return;
            }
            if (lineColors.Count != SegmentCount)
            {
                Debug.LogError("VectorLine.SetColors: Length of color list in \"" + m_Name + "\" must be same as segment count");
                return;
            }
            m_SegmentColors = new List<Color32>(lineColors);
        }

        /// <summary>
        /// This only stores the width, and nothing here reads it back. Vectrosity applies the width
        /// to the line's mesh when the line is next drawn.
        /// </summary>
        public void SetWidth(float width)
        {
            m_Width = width;
        }

        /// <summary>Fills the line's points with a Catmull-Rom spline through splinePoints, segments + 1 points.</summary>
        public void MakeSpline(Vector3[] splinePoints, int segments, bool loop)
        {
            if (splinePoints == null || splinePoints.Length < 2 || segments < 1)
            {
                Debug.LogError("VectorLine.MakeSpline needs at least 2 points and 1 segment");
                return;
            }
            int count = splinePoints.Length;
            int spans = loop ? count : count - 1;
            List<Vector3> result = new List<Vector3>(segments + 1);
            for (int i = 0; i <= segments; i++)
            {
                float f = (float)i / segments * spans;
                int span = Math.Min((int)f, spans - 1);
                float t = f - span;
                Vector3 p0 = SplinePoint(splinePoints, span - 1, loop);
                Vector3 p1 = SplinePoint(splinePoints, span, loop);
                Vector3 p2 = SplinePoint(splinePoints, span + 1, loop);
                Vector3 p3 = SplinePoint(splinePoints, span + 2, loop);
                float t2 = t * t;
                float t3 = t2 * t;
                result.Add(0.5f * ((2f * p1) + (-p0 + p2) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (-p0 + 3f * p1 - 3f * p2 + p3) * t3));
            }
            StorePoints(result);
        }

        private static Vector3 SplinePoint(Vector3[] points, int index, bool loop)
        {
            int count = points.Length;
            if (loop)
            {
                return points[((index % count) + count) % count];
            }
            return points[Math.Max(0, Math.Min(count - 1, index))];
        }

        /// <summary>Fills the line's points with a cubic Bezier curve from anchor1 to anchor2, segments + 1 points.</summary>
        public void MakeCurve(Vector3 anchor1, Vector3 control1, Vector3 anchor2, Vector3 control2, int segments)
        {
            if (segments < 1)
            {
                Debug.LogError("VectorLine.MakeCurve needs at least 1 segment");
                return;
            }
            List<Vector3> result = new List<Vector3>(segments + 1);
            for (int i = 0; i <= segments; i++)
            {
                float t = (float)i / segments;
                float u = 1f - t;
                result.Add(u * u * u * anchor1 + 3f * u * u * t * control1 + 3f * u * t * t * control2 + t * t * t * anchor2);
            }
            StorePoints(result);
        }

        // Writes into the line's own point list (2-D or 3-D), growing it when it is too short.
        private void StorePoints(List<Vector3> result)
        {
            if (m_Points3 != null)
            {
                for (int i = 0; i < result.Count; i++)
                {
                    if (i < m_Points3.Count)
                    {
                        m_Points3[i] = result[i];
                    }
                    else
                    {
                        m_Points3.Add(result[i]);
                    }
                }
            }
            else
            {
                if (m_Points2 == null)
                {
                    m_Points2 = new List<Vector2>();
                }
                for (int i = 0; i < result.Count; i++)
                {
                    if (i < m_Points2.Count)
                    {
                        m_Points2[i] = result[i];
                    }
                    else
                    {
                        m_Points2.Add(result[i]);
                    }
                }
            }
        }

        public static void Destroy(ref VectorLine line)
        {
            if (line != null && line.m_LineObject != null)
            {
                UnityEngine.Object.Destroy(line.m_LineObject);
                line.m_LineObject = null;
            }
            line = null;
        }

        /// <summary>
        /// capType is ignored, and the textures are only kept in a table by name. Vectrosity uses
        /// capType to choose which end or ends of a line get the cap, and builds the cap from the
        /// textures.
        /// </summary>
        public static void SetEndCap(string name, EndCap capType, params Texture2D[] textures)
        {
            if (string.IsNullOrEmpty(name))
            {
                return;
            }
            s_EndCaps[name] = textures;
        }

        public static void RemoveEndCap(string name)
        {
            if (name != null)
            {
                s_EndCaps.Remove(name);
            }
        }
    }
}
