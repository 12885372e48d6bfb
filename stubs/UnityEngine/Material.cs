// Stand-in for UnityEngine's Material, MaterialPropertyBlock and Shader (headless): property values stored by name.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Shader : Object
    {
        private static readonly Dictionary<string, int> s_PropertyIds = new Dictionary<string, int>();

        public static int PropertyToID(string name)
        {
            int id;
            if (!s_PropertyIds.TryGetValue(name, out id))
            {
                id = s_PropertyIds.Count + 1;
                s_PropertyIds[name] = id;
            }
            return id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        internal Material()
        {
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            enableInstancing = source.enableInstancing;
            foreach (KeyValuePair<string, object> pair in source.m_Values)
            {
                m_Values[pair.Key] = pair.Value;
            }
        }

        public Shader shader { get; set; }

        public bool enableInstancing { get; set; }

        /// <summary>A property exists once a value has been set for it (there is no shader source to ask).</summary>
        public bool HasProperty(string name)
        {
            return m_Values.ContainsKey(name);
        }

        public void SetColor(string name, Color value)
        {
            m_Values[name] = value;
        }

        public void SetColorArray(string name, List<Color> values)
        {
            m_Values[name] = values.ToArray();
        }

        public void SetVector(string name, Vector4 value)
        {
            m_Values[name] = value;
        }

        public Vector4 GetVector(string name)
        {
            object v;
            // A value stored by SetColor is not a Vector4, so asking for it here gives the zero
            // vector. In Unity, colors and four-component vectors share one storage, so GetVector
            // returns the color's components.
            return m_Values.TryGetValue(name, out v) && v is Vector4 vec ? vec : new Vector4(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value)
        {
            m_Values[name] = value;
        }

        public float GetFloat(string name)
        {
            object v;
            return m_Values.TryGetValue(name, out v) && v is float f ? f : 0f;
        }

        public void SetTexture(string name, Texture value)
        {
            m_Values[name] = value;
        }

        public Texture GetTexture(string name)
        {
            object v;
            return m_Values.TryGetValue(name, out v) ? v as Texture : null;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            m_Values[name + "_ST_Offset"] = value;
        }

        public void SetBuffer(string name, ComputeBuffer value)
        {
            m_Values[name] = value;
        }
    }

    public sealed class MaterialPropertyBlock
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        public bool isEmpty
        {
            get { return m_Values.Count == 0; }
        }

        public void Clear()
        {
            m_Values.Clear();
        }

        public void SetFloat(string name, float value)
        {
            m_Values[name] = value;
        }

        public void SetVector(string name, Vector4 value)
        {
            m_Values[name] = value;
        }

        public void SetVectorArray(string name, Vector4[] values)
        {
            // The caller's array itself is kept, so writing to that array later changes what the
            // block holds. Unity copies the values at the time of the call.
            m_Values[name] = values;
        }

        public void SetVectorArray(string name, List<Vector4> values)
        {
            m_Values[name] = values.ToArray();
        }

        public void SetColor(string name, Color value)
        {
            m_Values[name] = value;
        }

        public void SetTexture(string name, Texture value)
        {
            m_Values[name] = value;
        }

        internal void CopyFrom(MaterialPropertyBlock other)
        {
            m_Values.Clear();
            foreach (KeyValuePair<string, object> pair in other.m_Values)
            {
                m_Values[pair.Key] = pair.Value;
            }
        }
    }
}
