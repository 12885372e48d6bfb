using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// A circle (in the location's local space) in which no decor is placed.
    /// </summary>
    public class ADecorRemovalZone
    {
        public Vector3 LocalPosition;
        public float Radius;

        public ADecorRemovalZoneState Capture()
        {
            return new ADecorRemovalZoneState { PosX = LocalPosition.x, PosY = LocalPosition.y, PosZ = LocalPosition.z, Radius = Radius };
        }

        public static ADecorRemovalZone FromState(ADecorRemovalZoneState state)
        {
            return new ADecorRemovalZone { LocalPosition = new Vector3(state.PosX, state.PosY, state.PosZ), Radius = state.Radius };
        }
    }
}
