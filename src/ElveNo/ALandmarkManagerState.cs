/*
 * Serializable save data holding placed landmarks and active expeditions as separate key and value
 * lists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    [System.Serializable]
    public class ALandmarkManagerState
    {
        public List<int> PlacedLandmarkKeys = new List<int>();
        public List<string> PlacedLandmarkValues = new List<string>();

        public List<string> ActiveExpeditionKeys = new List<string>();
        public List<string> ActiveExpeditionValues = new List<string>();
    }
}
