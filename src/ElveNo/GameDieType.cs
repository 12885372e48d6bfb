/*
 * Enumerates game die types; DT_Default is the only member.
 */
namespace ElveNo
{
    public enum GameDieType
    {
        DT_Default,
    }
}
