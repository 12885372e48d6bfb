// Stand-in for UnityEngine's Physics (headless): there are no colliders in the physics world, so nothing is hit.
namespace UnityEngine
{
    public static class Physics
    {
        public static bool CheckSphere(Vector3 position, float radius)
        {
            return false;
        }
    }
}
