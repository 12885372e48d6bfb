/*
 * Trigger condition contract that reports validity and selects an IGameEventTargetable target.
 */
namespace ElveNo
{
    public interface IGameEventTriggerCondition
    {
        bool IsValid();
        IGameEventTargetable SelectTarget();
    }
}
