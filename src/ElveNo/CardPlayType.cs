/*
 * Enumerates card play kinds: none, default, item or event.
 */
namespace ElveNo
{
    public enum CardPlayType
    {
        CPT_None,
        CPT_Default,
        CPT_Item,
        CPT_Event
    }
}
