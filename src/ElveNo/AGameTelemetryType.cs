/*
 * Enumerates telemetry record kinds: session, player, region, combat, diplomacy and others.
 * GTT_NONE is zero and therefore the default value.
 */
namespace ElveNo
{
    public enum AGameTelemetryType
    {
        GTT_NONE,
        GTT_SESSIONSTART,
        GTT_SESSIONEND,
        GTT_PLAYERCREATE,
        GTT_GAMEOVER,
        GTT_PLAYERSNAPSHOT,
        GTT_REGIONSNAPSHOT,
        GTT_SPECSELECT,
        GTT_TECH,
        GTT_COMBAT,
        GTT_REGIONCHANGE,
        GTT_REGIONCREATE,
        GTT_EVENTCARD,
        GTT_POWER,
        GTT_TILEIMPROVEMENT,
        GTT_PRODCOMPLETE,
        GTT_DIPLOMACY,
        GTT_SOCIALFABRIC,
    }
}
