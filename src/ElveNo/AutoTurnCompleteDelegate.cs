/*
 * Callback signature that takes the APlayer whose automatic turn has completed.
 */
namespace ElveNo
{
    public delegate void AutoTurnCompleteDelegate(APlayer plr);
}
