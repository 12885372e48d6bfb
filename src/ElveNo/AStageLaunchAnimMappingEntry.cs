/*
 * Pairs a stage ID with its launch animation object and its unlocked and locked icons.
 */
using UnityEngine;

namespace ElveNo
{
    [System.Serializable]
    public class AStageLaunchAnimMappingEntry
    {
        public string StageID;
        public GameObject AnimObj;
        public Sprite StageIcon;
        public Sprite StageIconLocked;
    }
}
