/*
 * Enumerates glitch display states: GS_None, then hidden, visible and completed.
 */
namespace ElveNo
{
    public enum GlitchState
    {
        GS_None, 
        GS_Hidden,//inactive
        GS_Visible,
        GS_Completed
    }
}
