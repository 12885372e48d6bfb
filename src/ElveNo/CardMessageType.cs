/*
 * Enumerates card messages: none, next activity or corruption flip.
 */
namespace ElveNo
{
    public enum CardMessageType
    {
        MSG_None,
        MSG_NextActivity,
        MSG_CorruptionFlip
    }
}
