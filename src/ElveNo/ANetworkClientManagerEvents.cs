/*
 * Declares UnityEvent types that carry the client table or a single ANetworkClientInfo, plus a
 * rejection event with three string arguments, for listeners to subscribe to.
 */
using System.Collections.Generic;
using UnityEngine.Events;

namespace ElveNo
{
  // UnityEvents for clients
  public class ClientsChangedEvent : UnityEvent<Dictionary<ulong, ANetworkClientInfo>> { }
  public class ClientDisconnectedEvent : UnityEvent<ANetworkClientInfo> { }
  public class ClientConnectedEvent : UnityEvent<ANetworkClientInfo> { }
  public class ClientUpdatedEvent : UnityEvent<ANetworkClientInfo> { }
  // UnityEvents with custom params
  public class ClientRejectedEvent : UnityEvent<string, string, string> { }
}
