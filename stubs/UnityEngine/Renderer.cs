// Stand-in for UnityEngine's renderers (Renderer, MeshRenderer, SpriteRenderer) and Mesh/MeshFilter: plain data, nothing drawn.
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        private MaterialPropertyBlock m_PropertyBlock;
        private Material[] m_SharedMaterials = new Material[0];

        public bool enabled { get; set; } = true;

        /// <summary>
        /// Always false in this stub, unlike Unity, which reports true while any camera renders the
        /// renderer.
        /// </summary>
        public bool isVisible
        {
            get { return false; }
        }

        public Material sharedMaterial
        {
            get { return m_SharedMaterials.Length > 0 ? m_SharedMaterials[0] : null; }
            set { m_SharedMaterials = value == null ? new Material[0] : new Material[] { value }; }
        }

        public Material[] sharedMaterials
        {
            get { return (Material[])m_SharedMaterials.Clone(); }
            set { m_SharedMaterials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        /// <summary>Like Unity: the first time it is read, the shared material is replaced by a copy owned by this renderer.</summary>
        public Material material
        {
            get
            {
                Material shared = sharedMaterial;
                if (shared != null && !shared.name.EndsWith(" (Instance)"))
                {
                    Material copy = new Material(shared);
                    copy.name = shared.name + " (Instance)";
                    m_SharedMaterials[0] = copy;
                }
                return sharedMaterial;
            }
            set { sharedMaterial = value; }
        }

        public int sortingLayerID { get; set; }

        public bool receiveShadows { get; set; } = true;

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        public GameObject lightProbeProxyVolumeOverride { get; set; }

        /// <summary>
        /// A zero-size box at the transform's position in this stub, unlike Unity, which gives the
        /// world-space box around the rendered mesh or sprite.
        /// </summary>
        public Bounds bounds
        {
            get { return new Bounds(transform.position, new Vector3(0f, 0f, 0f)); }
        }

        public bool HasPropertyBlock()
        {
            return m_PropertyBlock != null && !m_PropertyBlock.isEmpty;
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null)
            {
                m_PropertyBlock = null;
                return;
            }
            m_PropertyBlock = new MaterialPropertyBlock();
            m_PropertyBlock.CopyFrom(properties);
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.Clear();
            if (m_PropertyBlock != null)
            {
                dest.CopyFrom(m_PropertyBlock);
            }
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }

        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
    }

    public sealed class Mesh : Object
    {
        public Vector2[] uv2 { get; set; } = new Vector2[0];

        public Vector2[] uv3 { get; set; } = new Vector2[0];

        public Vector2[] uv4 { get; set; } = new Vector2[0];

        public Color[] colors { get; set; } = new Color[0];
    }

    public sealed class MeshFilter : Component
    {
        /// <summary>
        /// A plain property here; Unity's getter copies the shared mesh for this filter on first
        /// read.
        /// </summary>
        public Mesh mesh { get; set; }
    }
}
