// Stand-in for UnityEngine's Collider and BoxCollider (headless): an axis-aligned box around the transform, no physics.
namespace UnityEngine
{
    public class Collider : Component
    {
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, new Vector3(0f, 0f, 0f)); }
        }

        public Vector3 ClosestPoint(Vector3 position)
        {
            Bounds b = bounds;
            Vector3 min = b.min;
            Vector3 max = b.max;
            return new Vector3(Clamp(position.x, min.x, max.x), Clamp(position.y, min.y, max.y), Clamp(position.z, min.z, max.z));
        }

        private static float Clamp(float v, float lo, float hi)
        {
            return v < lo ? lo : (v > hi ? hi : v);
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }

        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);

        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                // Rotation is ignored: the box stays axis-aligned with sides of size times
                // lossyScale, whereas Unity returns the world box that encloses the rotated
                // collider.
                return new Bounds(transform.TransformPoint(center), new Vector3(size.x * s.x, size.y * s.y, size.z * s.z));
            }
        }
    }
}
