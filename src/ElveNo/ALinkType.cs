/*
 * Enumerates kinds of link target, such as units, buildings, cities, tiles and terrain.
 * ALT_Embedded is zero and therefore the default.
 */
namespace ElveNo
{
    public enum ALinkType
    {
        ALT_Embedded,
        ALT_GeneratedResource,
        ALT_GameConcept,
        ALT_GeneratedGood,
        ALT_Unit,
        ALT_CombatModifier,
        ALT_Building,
        ALT_City,
        ALT_Tile,
        ALT_Terrain,
        ALT_SocialFabricPoint,
        ALT_GoodsInfo,
        ALT_CulturePower,
    }
}
