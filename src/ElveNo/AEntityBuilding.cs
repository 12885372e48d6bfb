using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// A building entity (city buildings, town specialisations, tile improvements).
    /// </summary>
    public class AEntityBuilding : AEntity
    {
        // Game data: set while the building stands razed (no output until rebuilt)
        public static string cIsRazed = "IsRazed";

        // Whether the building's model and name frame are shown
        public bool IsRevealed = true;
        // The name shown on the frame over the building
        public string NameFrameText = "";
        // The name frame object, when the prefab has one (shown while revealed and named)
        public GameObject NameFrame;

        public bool IsRazed()
        {
            AGameData gd = GetComponent<AGameData>();
            return gd != null && gd.GetFloatValueAsBool(cIsRazed);
        }

        public void SetRevealed(bool isRevealed)
        {
            IsRevealed = isRevealed;
        }

        public void UpdateNameFrame(bool isRevealed, string myName)
        {
            // Until revealed the frame shows no name
            NameFrameText = isRevealed ? (myName ?? "") : "";
        }

        public void UpdateNameFrameState()
        {
            if (NameFrame != null)
            {
                NameFrame.SetActive(IsRevealed && !string.IsNullOrEmpty(NameFrameText));
            }
        }
    }
}
