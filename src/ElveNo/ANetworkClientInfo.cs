/*
 * Holds one network client's identity and connection flags.
 */
namespace ElveNo
{
  public class ANetworkClientInfo
  {
    public ulong ID;
    public string DisplayName;
    public bool IsActivelyConnected;
    public bool IsHost;
    public string PrilalioID;
  };
}
