/*
 * Keeps a list of listeners for each event type and notifies them when SendEvent runs. A listener
 * can register for several types and is removed from all of them at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace ElveNo
{
    public class AEventBroadcaster : MonoBehaviour
    {
        protected Dictionary<AEventType, List<IGameEventListener>> EventListeners = new Dictionary<AEventType, List<IGameEventListener>>();


        public void AddEventListener(AEventType t, IGameEventListener listen)
        {
            // Add new entry if not already there
            if (!EventListeners.ContainsKey(t))
            {
                EventListeners.Add(t, new List<IGameEventListener>());
            }

            // There is no duplicate check, so a listener added twice is notified twice for each
            // event and needs two removals.
            EventListeners[t].Add(listen);
        }

        public void RemoveEventListener(IGameEventListener listen)
        {
            foreach(var el in EventListeners.Values)
            {
                if(el.Contains(listen))
                {
                    el.Remove(listen);
                }
            }
        }

        public void RemoveEventListenersSafe(GameObject listenObj)
        {
            // Removes every IGameEventListener component on the object from every event type.
            var eList = listenObj.GetComponents<IGameEventListener>();

            foreach(var e in eList)
            {
                RemoveEventListener(e);
            }
        }

        public void SendEvent(AEventType t, GameObject eventTarget)
        {
            if (!EventListeners.ContainsKey(t))
            {
                // no one is listening for that type of event
                return;
            }

            foreach (var L in EventListeners[t])
            {
                // Listeners are notified in the order they were added, and null entries are
                // skipped.
                if (L != null)
                {
                    // Notify each listener
                    L.Notify(t, eventTarget);
                }
            }

        }
    }
}
