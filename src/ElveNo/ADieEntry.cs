/*
 * Plain data holder for one die: its value, type, effects, display object and ID.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    public class ADieEntry
    {
        public int DieVal;
        public GameDieType DieType;
        /// <summary>
        /// Starts as an empty list, never null.
        /// </summary>
        public List<DieEffectType> DieEffects = new List<DieEffectType>();
        public GameObject DieDisplay;
        public int DieID;

        public ADieEntry()
        {

        }
    }
}
