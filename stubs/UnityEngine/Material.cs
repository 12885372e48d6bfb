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

        internal static string NameOf(int id)
        {
            foreach (KeyValuePair<string, int> pair in s_PropertyIds)
            {
                if (pair.Value == id)
                {
                    return pair.Key;
                }
            }
            return "#" + id;
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();

        internal Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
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

        public bool HasProperty(int nameID)
        {
            return HasProperty(Shader.NameOf(nameID));
        }

        public void SetColor(string name, Color value)
        {
            m_Values[name] = value;
        }

        public void SetColor(int nameID, Color value)
        {
            SetColor(Shader.NameOf(nameID), value);
        }

        public void SetColorArray(string name, Color[] values)
        {
            m_Values[name] = values;
        }

        public void SetColorArray(string name, List<Color> values)
        {
            m_Values[name] = values.ToArray();
        }

        public void SetVector(string name, Vector4 value)
        {
            m_Values[name] = value;
        }

        public void SetVector(int nameID, Vector4 value)
        {
            SetVector(Shader.NameOf(nameID), value);
        }

        public Vector4 GetVector(string name)
        {
            object v;
            return m_Values.TryGetValue(name, out v) && v is Vector4 vec ? vec : new Vector4(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value)
        {
            m_Values[name] = value;
        }

        public void SetFloat(int nameID, float value)
        {
            SetFloat(Shader.NameOf(nameID), value);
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

        public void SetTexture(int nameID, Texture value)
        {
            SetTexture(Shader.NameOf(nameID), value);
        }

        public Texture GetTexture(string name)
        {
            object v;
            return m_Values.TryGetValue(name, out v) ? v as Texture : null;
        }

        public Texture GetTexture(int nameID)
        {
            return GetTexture(Shader.NameOf(nameID));
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            m_Values[name + "_ST_Offset"] = value;
        }

        public void SetBuffer(string name, ComputeBuffer value)
        {
            m_Values[name] = value;
        }

        public void SetBuffer(int nameID, ComputeBuffer value)
        {
            SetBuffer(Shader.NameOf(nameID), value);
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

        public void SetFloat(int nameID, float value)
        {
            SetFloat(Shader.NameOf(nameID), value);
        }

        public void SetVector(string name, Vector4 value)
        {
            m_Values[name] = value;
        }

        public void SetVector(int nameID, Vector4 value)
        {
            SetVector(Shader.NameOf(nameID), value);
        }

        public void SetVectorArray(string name, Vector4[] values)
        {
            m_Values[name] = values;
        }

        public void SetVectorArray(string name, List<Vector4> values)
        {
            m_Values[name] = values.ToArray();
        }

        public void SetVectorArray(int nameID, Vector4[] values)
        {
            SetVectorArray(Shader.NameOf(nameID), values);
        }

        public void SetColor(string name, Color value)
        {
            m_Values[name] = value;
        }

        public void SetColor(int nameID, Color value)
        {
            SetColor(Shader.NameOf(nameID), value);
        }

        public void SetTexture(string name, Texture value)
        {
            m_Values[name] = value;
        }

        public void SetTexture(int nameID, Texture value)
        {
            SetTexture(Shader.NameOf(nameID), value);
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
