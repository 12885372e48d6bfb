// Stand-in for UnityEngine's texture types (Texture, Texture2D, Texture2DArray, RenderTexture): sizes and pixels as plain data.
namespace UnityEngine
{
    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }
    }

    public class Texture2D : Texture
    {
        internal Texture2D()
        {
        }

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>Pixel (x, y) of a blank image: transparent black.</summary>
        public Color GetPixel(int x, int y)
        {
            // This is always transparent black, whatever the coordinates, unlike Unity's GetPixel,
            // which reads the texture's stored pixel.
            return new Color(0f, 0f, 0f, 0f);
        }
    }

    public class Texture2DArray : Texture
    {
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }

        public int height { get; set; }

        public RenderTextureDescriptor(int width, int height)
            : this()
        {
            this.width = width;
            this.height = height;
        }
    }

    public class RenderTexture : Texture
    {
        internal RenderTexture()
        {
        }

        /// <summary>
        /// This stub ignores depth, which Unity keeps as the depth buffer size.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTexture(RenderTextureDescriptor desc)
        {
            width = desc.width;
            height = desc.height;
        }

        public RenderTextureDescriptor descriptor
        {
            get { return new RenderTextureDescriptor(width, height); }
        }

        public void Release()
        {
        }
    }
}
