/*
 * Enumerates five AI difficulty levels, ADL_VeryEasy through ADL_VeryHard, valued 0 to 4.
 */
namespace ElveNo
{
    public enum AIDifficultyLevel
    {
        ADL_VeryEasy,
        ADL_Easy,
        ADL_Standard,
        ADL_Hard,
        ADL_VeryHard
    }
}
