using System;
using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// The managed sockets of one prioritised list, split into empty and filled ones.
    /// </summary>
    public class AManagedSocketMeshes
    {
        public List<ASocketMeshManaged> EmptySockets = new List<ASocketMeshManaged>();
        public List<ASocketMeshManaged> FilledSockets = new List<ASocketMeshManaged>();

        public void AddEmptyManagedSocket(ASocketMeshManaged socket)
        {
            FilledSockets.Remove(socket);
            if (!EmptySockets.Contains(socket))
            {
                EmptySockets.Add(socket);
            }
        }

        public void FillManagedSocket(ASocketMeshManaged socket)
        {
            EmptySockets.Remove(socket);
            if (!FilledSockets.Contains(socket))
            {
                FilledSockets.Add(socket);
            }
        }

        /// <summary>
        /// A random empty socket, or null when none is empty.
        /// </summary>
        public ASocketMeshManaged GetRandomEmptyManagedSocket(Random rand)
        {
            if (EmptySockets.Count == 0)
            {
                return null;
            }
            return EmptySockets[rand.Next(EmptySockets.Count)];
        }

        /// <summary>
        /// A random one among the filled sockets of lowest priority (the highest Priority number),
        /// or null when none is filled.
        /// </summary>
        public ASocketMeshManaged GetRandomLowestPriorityManagedSocket(Random rand)
        {
            List<ASocketMeshManaged> lowest = new List<ASocketMeshManaged>();
            int lowestPriority = int.MinValue;
            foreach (ASocketMeshManaged socket in FilledSockets)
            {
                if (socket.Priority > lowestPriority)
                {
                    lowestPriority = socket.Priority;
                    lowest.Clear();
                }
                if (socket.Priority == lowestPriority)
                {
                    lowest.Add(socket);
                }
            }
            if (lowest.Count == 0)
            {
                return null;
            }
            return lowest[rand.Next(lowest.Count)];
        }
    }
}
