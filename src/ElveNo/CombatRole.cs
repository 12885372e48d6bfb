/*
 * Enumerates combat role filters. CR_Any is zero and therefore the default.
 */
namespace ElveNo
{
    public enum CombatRole
    {
        CR_Any,
        CR_Attacker,//explicitly attacker
        CR_Defender
    }
}
