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
        public bool IsRazed()
        {
            throw new NotImplementedException("unwritten: AEntityBuilding.IsRazed");
        }

        public void SetRevealed(bool isRevealed)
        {
            throw new NotImplementedException("unwritten: AEntityBuilding.SetRevealed");
        }

        public void UpdateNameFrame(bool isRevealed, string myName)
        {
            throw new NotImplementedException("unwritten: AEntityBuilding.UpdateNameFrame");
        }

        public void UpdateNameFrameState()
        {
            throw new NotImplementedException("unwritten: AEntityBuilding.UpdateNameFrameState");
        }
    }
}
