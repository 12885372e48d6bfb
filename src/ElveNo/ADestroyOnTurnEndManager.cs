/*
 * Keeps a list of objects to destroy when the current player changes. Awake makes the last
 * awakened instance the shared one. RegisterObject adds each non-null object once, and
 * OnCurrentPlayerChanged destroys the objects still alive and empties the list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Destroys the registered objects (see ADestroyOnTurnEnd) when the current player changes.
    /// </summary>
    public class ADestroyOnTurnEndManager : MonoBehaviour
    {
        public static ADestroyOnTurnEndManager Instance;

        protected List<GameObject> RegisteredObjects = new List<GameObject>();

        void Awake()
        {
            Instance = this;
        }

        public void RegisterObject(GameObject obj)
        {
            if (obj != null && !RegisteredObjects.Contains(obj))
            {
                RegisteredObjects.Add(obj);
            }
        }

        public void OnCurrentPlayerChanged()
        {
            foreach (GameObject obj in RegisteredObjects)
            {
                if (obj != null)
                {
                    Destroy(obj);
                }
            }
            RegisteredObjects.Clear();
        }
    }
}
