/*
 * Receives game event notifications as an event type and a target GameObject.
 */
using UnityEngine;

namespace ElveNo
{
    public interface IGameEventListener
    {
        void Notify(AEventType evtType, GameObject eventTarget);
    }
}
