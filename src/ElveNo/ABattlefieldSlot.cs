using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    public class ABattlefieldSlot : MonoBehaviour
    {
        /// <summary>
        /// Primary slot priority when filling armies.
        /// </summary>
        public int LineSlotPriority;

        /// <summary>
        /// Primary slot priority when filling armies for ranged units.
        /// </summary>
        public int RangedSlotPriority;


        /// <summary>
        /// Wall and tower slots are opt-in, unlike the line, mobile and ranged flags, which default
        /// to true.
        /// </summary>
        public bool Wall;

        public  bool Tower;
        [Header("Valid Unit Types")]
        public bool Line  = true;
        /// <summary>
        /// Mobile is not read by IsValidForBattlefieldPositioning, so it has no effect on placement
        /// checks there.
        /// </summary>
        public bool Mobile = true;
        public bool Ranged = true;
        public bool AirBombing;
        public bool AirDefense;
        public bool AirCombat;


        [Header("Position Preferences")]
        public bool VeryFront = true;
        public bool Forward   = true;
        public bool Middle    = true;
        public bool Rearward  = true;
        public bool VeryBack  = true;

        /// <summary>
        /// Physical gameobject under this slot to represent that Small units will be anchored to that point.
        /// </summary>
        [Header("Anchors")]
        public GameObject Small;

        /// <summary>
        /// Physical gameobject under this slot to represent that Medium units will be anchored to that point.
        /// </summary>
        public GameObject Medium;

        /// <summary>
        /// Physical gameobject under this slot to represent that Large units will be anchored to that point.
        /// </summary>
        public GameObject Large;

        public int           Column;
        [HideInInspector] public Transform RootTransform;
        [HideInInspector] public ACombatViewerUnit Unit;

        /// <summary>
        /// Slots accept units by positioning flag; naval bombers and BP_None fit any slot, and any
        /// other value is rejected.
        /// </summary>
        public bool IsValidForBattlefieldPositioning(ABattlefieldPositioning positioning)
        {
            switch (positioning)
            {
                case ABattlefieldPositioning.BP_LineSlot:     return Line;
                case ABattlefieldPositioning.BP_RangedSlot:   return Ranged;
                case ABattlefieldPositioning.BP_WallSlot:     return Wall;
                case ABattlefieldPositioning.BP_TowerSlot:    return Tower;
                case ABattlefieldPositioning.BP_AirBomberSlot:return AirBombing;
                case ABattlefieldPositioning.BP_AirCombatSlot:return AirCombat;
                case ABattlefieldPositioning.BP_AirDefenseSlot:return AirDefense;
                // Not governed by any flag here, so every slot accepts it.
                case ABattlefieldPositioning.BP_NavalBomberSlot:return true;
                case ABattlefieldPositioning.BP_None: return true;
                // Positionings not listed are never accepted, so a new enum value needs its own
                // case here.
                default: return false;
            }
        }

        /// <summary>
        /// Checks the front-to-back preference flags; every position is allowed by default, and an
        /// unknown hint is always rejected.
        /// </summary>
        public bool IsValidForSlotHint(ASlotHint slotHint)
        {
            switch (slotHint)
            {
                case ASlotHint.ASH_VeryFront: return VeryFront;
                case ASlotHint.ASH_Forward: return Forward;
                case ASlotHint.ASH_Middle: return Middle;
                case ASlotHint.ASH_Rearward: return Rearward;
                case ASlotHint.ASH_VeryBack: return VeryBack;
                default: return false;
            }
        }
    }
}
