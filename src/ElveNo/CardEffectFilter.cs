/*
 * Enumerates card effect filters: none, worker or attachment.
 */
namespace ElveNo
{
    public enum CardEffectFilter
    {
        CEF_None,
        CEF_Worker,
        CEF_Attachment
    }
}
