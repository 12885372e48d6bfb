using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    /// <summary>
    /// The battlefield scene of the combat viewer: unit slots, air nodes and timeline callbacks.
    /// </summary>
    public class ABattlefieldManager : MonoBehaviour
    {
        public void TimelinePlayAudio(string soundName, bool p1)
        {
            throw new NotImplementedException("unwritten: ABattlefieldManager.TimelinePlayAudio");
        }

        public void TimelineSpawnFX(string fxName, bool p1)
        {
            throw new NotImplementedException("unwritten: ABattlefieldManager.TimelineSpawnFX");
        }

        public void TimelineSpawnProjectile()
        {
            throw new NotImplementedException("unwritten: ABattlefieldManager.TimelineSpawnProjectile");
        }

        public RawImage GetBattleOutputImage()
        {
            throw new NotImplementedException("unwritten: ABattlefieldManager.GetBattleOutputImage");
        }

        public int AddUnitToBattlefield(ACombatViewerUnit unit, int numUnits, bool areThereWalls)
        {
            throw new NotImplementedException("unwritten: ABattlefieldManager.AddUnitToBattlefield");
        }

        public GameObject GetAirAnimationNode(bool isAttacker)
        {
            throw new NotImplementedException("unwritten: ABattlefieldManager.GetAirAnimationNode");
        }

        public Animator GetAirAnimator(bool isAttacker)
        {
            throw new NotImplementedException("unwritten: ABattlefieldManager.GetAirAnimator");
        }
    }
}
