/*
 * Enumerates player kinds (human, AI or neutral), with PT_Human as the default.
 */
namespace ElveNo
{
    public enum APlayerType
    {
        PT_Human,
        PT_AI,
        PT_Neutral
    }
}
