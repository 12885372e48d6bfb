using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// XML list of the startup bonuses a player can pick
    /// (&lt;AStartupBonusWrapper&gt;&lt;StartupBonusNames&gt;&lt;string&gt;...).
    /// </summary>
    public class AStartupBonusWrapper
    {
        public List<string> StartupBonusNames = new List<string>();
    }
}
