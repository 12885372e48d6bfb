/*
 * Enumerates when the combat viewer is shown, with explicit values 0 to 2.
 */
namespace ElveNo
{
    public enum AOptionCombatViewerShow 
    {
        OptionAlways = 0,
        OptionAsAlert = 1,
        OptionNever = 2
    }
}
