using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// The group of member models that shows one unit on the map or in the combat viewer.
    /// </summary>
    public class AUnitFormation : MonoBehaviour
    {
        public static int cIgnoredEventID = -1;

        public AUnitMemberModel MemberModelData;
        public Vector3 Facing;

        public bool MembersNeedsUpdating()
        {
            throw new NotImplementedException("unwritten: AUnitFormation.MembersNeedsUpdating");
        }

        public void UpdateMembers()
        {
            throw new NotImplementedException("unwritten: AUnitFormation.UpdateMembers");
        }

        public void SpawnProjectile(AUnitMember member, GameObject toSpawn)
        {
            throw new NotImplementedException("unwritten: AUnitFormation.SpawnProjectile");
        }

        public void SetOutlineEnabled(bool isSelected)
        {
            throw new NotImplementedException("unwritten: AUnitFormation.SetOutlineEnabled");
        }

        public bool PerformOpen(int eventID, float startDelaySeconds, float p2, float p3, float p4)
        {
            throw new NotImplementedException("unwritten: AUnitFormation.PerformOpen");
        }

        public bool PerformClose(int eventID, float startDelaySeconds, float p2, float p3, float p4)
        {
            throw new NotImplementedException("unwritten: AUnitFormation.PerformClose");
        }

        public void ClearLocalOffset(bool clearLocalOffset)
        {
            throw new NotImplementedException("unwritten: AUnitFormation.ClearLocalOffset");
        }
    }
}
