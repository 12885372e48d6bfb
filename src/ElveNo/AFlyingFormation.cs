/*
 * Unity component that only holds data: two lists, two locations and two integers, with no methods
 * of its own.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    public class AFlyingFormation : MonoBehaviour
    {
        /// <summary>
        /// Both lists start empty rather than null, so entries can be added without creating the
        /// list first.
        /// </summary>
        public List<AEntityCharacter> AirUnitsToRestoreAtEnd = new List<AEntityCharacter>();
        public List<AUnitFormation> FakeAirUnitsToDestroyAtEnd = new List<AUnitFormation>();
        public ALocation FromLoc;
        public ALocation ToLoc;
        public int CombatCaptureID;
        public int VisPlayerNum;
    }
}
