/*
 * Pairs a TextAsset with an ID and a UI-hide flag.
 */
using UnityEngine;

namespace ElveNo
{
    [System.Serializable]
    public class ATextAssetWrapper
    {
        public TextAsset Asset;
        public string ID;
        public bool HideFromUI;
    }
}
