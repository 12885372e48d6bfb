/*
 * Keeps a formation's member list in step with its health. Callers set HealthFrac, check
 * MembersNeedsUpdating, then call UpdateMembers, which trims or grows the list at the end. Members
 * sit on a grid of four per row, MemberSpacing apart and shifted by LocalOffset, and their models
 * are parented under this object. The formation also holds an open or closed state for models that
 * can open, an outline flag, and the projectiles it spawned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// The group of member models that shows one unit on the map or in the combat viewer. The
    /// members follow the unit's health (one member per share of MemberModelData.MemberCount);
    /// models are only created where the model data has a representation.
    /// </summary>
    public class AUnitFormation : MonoBehaviour
    {
        /// <summary>
        /// Held in LastOpenCloseEventID until an open or close succeeds.
        /// </summary>
        public static int cIgnoredEventID = -1;

        public AUnitMemberModel MemberModelData;
        public Vector3 Facing;
        public Vector3 LocalOffset = Vector3.zero;
        public float HealthFrac = 1f;
        public float MemberSpacing = 1f;
        public bool IsOutlined;
        public bool IsOpen;
        public int LastOpenCloseEventID = cIgnoredEventID;
        public List<AUnitMember> Members = new List<AUnitMember>();
        public List<GameObject> Projectiles = new List<GameObject>();

        public int GetDesiredMemberCount()
        {
            if (MemberModelData == null)
            {
                // Without model data the desired count is 0, so UpdateMembers only removes members
                // and never reads MemberModelData.
                return 0;
            }
            return MemberModelData.GetMemberCountForHealth(HealthFrac);
        }

        public bool MembersNeedsUpdating()
        {
            return Members.Count != GetDesiredMemberCount();
        }

        /// <summary>
        /// Adds or removes members (last first) until the count matches the unit's health.
        /// </summary>
        public void UpdateMembers()
        {
            int desired = GetDesiredMemberCount();
            // Removing from the end keeps each remaining member's MemberIndex equal to its
            // position, which the grid offsets rely on.
            while (Members.Count > desired)
            {
                AUnitMember doomed = Members[Members.Count - 1];
                Members.RemoveAt(Members.Count - 1);
                if (doomed.Model != null)
                {
                    Destroy(doomed.Model);
                }
            }
            while (Members.Count < desired)
            {
                AUnitMember member = new AUnitMember();
                member.MemberIndex = Members.Count;
                member.ModelData = MemberModelData;
                member.Formation = this;
                member.Health = 1f;
                // The column is index mod 4 and the row is index div 4, so index 6 with spacing
                // 1.5 lands at x 3, z 1.5.
                member.Offset = new Vector3((member.MemberIndex % 4) * MemberSpacing, 0f, (member.MemberIndex / 4) * MemberSpacing);
                member.RootLocalPosition = LocalOffset + member.Offset;
                member.GoalPosition = member.RootLocalPosition;
                if (MemberModelData.Representations.Count > 0 && MemberModelData.Representations[0].Model != null)
                {
                    // Only the first representation's model is used. It is parented here and
                    // placed at the member's root position.
                    member.Model = Instantiate(MemberModelData.Representations[0].Model, transform);
                    member.Model.transform.localPosition = member.RootLocalPosition;
                }
                Members.Add(member);
            }
        }

        public void SpawnProjectile(AUnitMember member, GameObject toSpawn)
        {
            if (toSpawn == null)
            {
                return;
            }
            GameObject projectile = Instantiate(toSpawn, transform);
            if (member != null)
            {
                // Without a member, the projectile keeps the local position Instantiate gave it
                // under this transform.
                projectile.transform.localPosition = member.RootLocalPosition;
            }
            Projectiles.Add(projectile);
        }

        public void SetOutlineEnabled(bool isSelected)
        {
            IsOutlined = isSelected;
        }

        /// <summary>
        /// Opens a gate formation; false when the model cannot open or is already open.
        /// </summary>
        public bool PerformOpen(int eventID, float startDelaySeconds, float p2, float p3, float p4)
        {
            // The event ID is recorded only when the state actually changes.
            if (MemberModelData == null || !MemberModelData.CanOpen || IsOpen)
            {
                return false;
            }
            IsOpen = true;
            LastOpenCloseEventID = eventID;
            return true;
        }

        public bool PerformClose(int eventID, float startDelaySeconds, float p2, float p3, float p4)
        {
            if (MemberModelData == null || !MemberModelData.CanOpen || !IsOpen)
            {
                return false;
            }
            IsOpen = false;
            LastOpenCloseEventID = eventID;
            return true;
        }

        /// <summary>
        /// With false, this only reapplies the current LocalOffset. Either way only
        /// RootLocalPosition is rewritten, not GoalPosition or model positions.
        /// </summary>
        public void ClearLocalOffset(bool clearLocalOffset)
        {
            if (clearLocalOffset)
            {
                LocalOffset = Vector3.zero;
            }
            foreach (AUnitMember member in Members)
            {
                member.RootLocalPosition = LocalOffset + member.Offset;
            }
        }
    }
}
