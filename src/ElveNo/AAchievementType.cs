namespace ElveNo
{
    /// <summary>
    /// What an achievement is awarded for.
    /// </summary>
    public enum AAchievementType
    {
        AT_Age,
        AT_AgeList,
        AT_VictoryKey,
        AT_VictoryDifficulty,
        AT_VictorySpeed,
        AT_Lose,
        AT_Glitch,
        AT_CreateReligion,
        AT_CreateFaction,
        AT_Expedition,
        AT_CustomNation,
    }
}
