/*
 * Enumerates rules for adding map generation sprites. MGST_DoNotAddSprite is the default.
 */
namespace ElveNo
{
    public enum AMapGenSpriteType
    {
        MGST_DoNotAddSprite,
        MGST_LocMarked,
        MGST_IsPlayerCity,
        MGST_HasTile,
        MGST_ByName,
    }
}
