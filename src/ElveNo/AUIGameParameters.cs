using System.Collections.Generic;

namespace ElveNo
{
    /// <summary>
    /// Game parameters passed between the new-game settings panel and a lobby. Empty strings, -1
    /// and null mean "not given".
    /// </summary>
    public class AUIGameParameters
    {
        public string MapType;
        public string MapSize;
        public int NumHumans;
        public int NumAIs;
        public List<AGameSetting> GameSettings;

        public AUIGameParameters(string mapType, string mapSize, int numHumans, int numAIs, List<AGameSetting> gameSettings)
        {
            MapType = mapType;
            MapSize = mapSize;
            NumHumans = numHumans;
            NumAIs = numAIs;
            GameSettings = gameSettings;
        }
    }
}
