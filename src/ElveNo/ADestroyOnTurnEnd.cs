/*
 * Hands its game object to the turn-end destroy manager on Start.
 */
using UnityEngine;

namespace ElveNo
{
    public class ADestroyOnTurnEnd : MonoBehaviour
    {
        void Start()
        {
            ADestroyOnTurnEndManager.Instance.RegisterObject(gameObject);
        }
    }

}
