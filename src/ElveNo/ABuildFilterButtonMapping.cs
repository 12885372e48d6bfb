/*
 * Serializable record pairing a production filter value with the on and off button objects that
 * show that filter.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ElveNo
{
    [System.Serializable]
    public class ABuildFilterButtonMapping
    {
        public ProductionFilter ProdFilterType;
        public GameObject FilterButtonOn;
        public GameObject FilterButtonOff;
    }
} // namespace ElveNo
