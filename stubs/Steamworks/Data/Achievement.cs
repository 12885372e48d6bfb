// Stand-in for the Steam wrapper library's Achievement (state read from and written to the local session).
namespace Steamworks.Data
{
    public struct Achievement
    {
        private readonly string identifier;

        internal Achievement(string identifier)
        {
            this.identifier = identifier;
        }

        public string Identifier => identifier;

        public bool State
        {
            get
            {
                SteamLocalSession session = SteamClient.Session;
                return session != null && session.GetAchievement(identifier);
            }
        }

        // apply = true stores the change at once; otherwise it waits for SteamUserStats.StoreStats.
        public bool Trigger(bool apply = true)
        {
            SteamLocalSession session = SteamClient.Session;
            if (session == null || !session.SetAchievement(identifier, true))
            {
                return false;
            }

            return !apply || session.SaveAchievements();
        }

        public override string ToString()
        {
            return identifier;
        }
    }
}
