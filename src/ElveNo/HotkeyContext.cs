/*
 * Enumerates hotkey contexts: None, Interaction, Army, Tooltip and All.
 */
namespace ElveNo
{
    public enum HotkeyContext
    {
        None,
        Interaction,
        Army,
        Tooltip,
        All
    }
}
