/*
 * Lazily gathers the ASocketMesh components under this object, plus a list of managed sockets set
 * elsewhere.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    public class ASocketMeshContainer : MonoBehaviour
    {
        protected List<ASocketMesh> SocketMeshes;

        public List<ASocketMeshManaged> IndexedManagedSockets;

        public List<ASocketMesh> GetSocketMeshes()
        {
            // Filled on the first call only, so sockets added later are not picked up.
            if (SocketMeshes == null)
            {
                SocketMeshes = new List<ASocketMesh>();
                GetComponentsInChildren<ASocketMesh>(SocketMeshes);
            }

            return SocketMeshes;
        }
    }

}
