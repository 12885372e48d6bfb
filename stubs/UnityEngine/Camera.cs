// Stand-in for UnityEngine's Camera (headless): settings kept as data, nothing rendered.
namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }

        public RenderTexture activeTexture
        {
            get { return targetTexture; }
        }

        public DepthTextureMode depthTextureMode { get; set; }

        public void Render()
        {
        }

        public void SetReplacementShader(Shader shader, string replacementTag)
        {
        }

        /// <summary>Viewport point of a world point: with no projection headless, x and y map the world x/z plane
        /// onto the screen size around the camera and z is the distance along the view.</summary>
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 local = transform.InverseTransformPoint(position);
            return new Vector3(0.5f + local.x / Screen.width, 0.5f + local.y / Screen.height, local.z);
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            return new Vector3(position.x * Screen.width, position.y * Screen.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }
    }

    [System.Flags]
    public enum DepthTextureMode
    {
        None = 0,
        Depth = 1,
        DepthNormals = 2,
        MotionVectors = 4,
    }
}
