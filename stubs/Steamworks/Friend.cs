// Stand-in for the Steam wrapper library's Friend (a Steam user seen from the local client).
namespace Steamworks
{
    public struct Friend
    {
        public SteamId Id;

        // Only the local user's name is known offline; any other user has no name.
        public string Name
        {
            get
            {
                if (SteamClient.IsValid && Id == SteamClient.SteamId)
                {
                    return SteamClient.Name;
                }

                return string.Empty;
            }
        }

        public override string ToString()
        {
            return Name + " (" + Id + ")";
        }
    }
}
