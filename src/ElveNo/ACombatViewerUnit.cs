using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// A unit shown in the combat viewer: its formation, portrait and combat proxy.
    /// </summary>
    public class ACombatViewerUnit : MonoBehaviour
    {
        public static string cDefaultAttackBegunSoundName = "DefaultAttackBegunSoundName";
        public static string cDefaultAttackOverSoundName = "DefaultAttackOverSoundName";

        public AUnitFormation Formation;
        public int CopyIndex;
        public ACombatViewerSide ParentSide;
        public float DefAttackAnimSeconds;
        public GameObject TargetingPrefab;
        public GameObject DamageFlyoffPrefab;
        public Sprite DamageTakenSprite;
        public float SlotColOffset;
        public bool IsWall;
        public ABattlefieldPositioning Positioning;
        public ACombatProxy UnitProxy;

        public void PlaySoundEvent(string soundEventName, float startDelaySeconds, bool p2)
        {
            throw new NotImplementedException("unwritten: ACombatViewerUnit.PlaySoundEvent");
        }

        public void Cleanup()
        {
            throw new NotImplementedException("unwritten: ACombatViewerUnit.Cleanup");
        }

        public void UpdateProxy(ACombatProxy unitProxy, bool isFirstRound, int eventID)
        {
            throw new NotImplementedException("unwritten: ACombatViewerUnit.UpdateProxy");
        }

        public void SetProxy(ACombatProxy unitProxy, bool isAttacker, int debugLevel, ACombatProxyStaticData unitStaticData)
        {
            throw new NotImplementedException("unwritten: ACombatViewerUnit.SetProxy");
        }

        public void CreateFormationAndPortrait(GameObject portraitsAnchor)
        {
            throw new NotImplementedException("unwritten: ACombatViewerUnit.CreateFormationAndPortrait");
        }

        public void CombatComplete()
        {
            throw new NotImplementedException("unwritten: ACombatViewerUnit.CombatComplete");
        }

        public void ResetBattlefield(ACombatCaptureRound round)
        {
            throw new NotImplementedException("unwritten: ACombatViewerUnit.ResetBattlefield");
        }
    }
}
