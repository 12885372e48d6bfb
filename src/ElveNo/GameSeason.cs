namespace ElveNo
{
    /// <summary>
    /// Available seasons for tile and map improvements. Also used to determine a client's current season for display.
    /// </summary>
    public enum GameSeason
    {
        /// <summary>
        /// Listed in calendar order from spring, so moving to the next season means stepping to the
        /// next value.
        /// </summary>
        cSeasonSpring, 
        cSeasonSummer, 
        cSeasonFall, 
        cSeasonWinter
    }
}
