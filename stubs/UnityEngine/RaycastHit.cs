// Stand-in for UnityEngine's RaycastHit (plain data; no physics runs headless).
using System;

namespace UnityEngine
{
    [Serializable]
    public struct RaycastHit
    {
        private Vector3 m_Point;

        public Vector3 point
        {
            get { return m_Point; }
            set { m_Point = value; }
        }
    }
}
