/*
 * A serializable holder for a list of user IDs, starting empty.
 */
using System;
using System.Collections.Generic;

namespace ElveNo
{
    [Serializable] public class ANetworkManagerState
    {
        public List<ulong> UserIDs = new List<ulong>();
    }
}
