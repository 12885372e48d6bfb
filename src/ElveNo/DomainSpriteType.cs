/*
 * Enumerates domain sprite kinds: none, portrait, icon or small icon.
 */
namespace ElveNo
{
    public enum DomainSpriteType
    {
        DST_None,
        DST_Portrait,
        DST_Icon,
        DST_IconSmall
    }
}
