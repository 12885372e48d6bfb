/*
 * An ASocketMesh whose SocketID can be replaced by priority.
 */
using UnityEngine;

namespace ElveNo
{
    public class ASocketMeshManaged : ASocketMesh
    {
        public string PrioritizedListID = "";
        [HideInInspector] public int Priority = -1;

        [HideInInspector] public bool HasPrioritizedMesh = false;

        public void SetPrioritySocket(string socketID, int priority)
        {
            SocketID = socketID;
            Priority = priority;
            HasPrioritizedMesh = true;
        }

        /// <summary>
        /// Lower numbers win: if the current priority is 2, a new priority of 1 replaces it and 3
        /// does not.
        /// </summary>
        public bool ShouldReplaceSocket(int newPriority)
        {
            return HasPrioritizedMesh == false || Priority > newPriority; 
        }
    }
}
