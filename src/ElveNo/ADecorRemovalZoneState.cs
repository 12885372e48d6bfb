using System;

namespace ElveNo
{
    /// <summary>
    /// Save state of a decor removal zone: local position and radius.
    /// </summary>
    [Serializable]
    public class ADecorRemovalZoneState
    {
        public float PosX;
        public float PosY;
        public float PosZ;
        public float Radius;
    }
}
