/*
 * Exposes a name to use in events, and the GameObject behind the target.
 */
namespace ElveNo
{
    public interface IGameEventTargetable
    {
        string GetNameInEvent();
        UnityEngine.GameObject GetGameObject();
    }
}
