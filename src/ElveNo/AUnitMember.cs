/*
 * Per-member state for a unit: positions and offsets, orientation and scale, model and camp
 * objects, formation, camp roles, health and a list of queued actions. It has no behaviour of its
 * own. Scale-like values start at one and every other vector starts at zero.
 */
namespace ElveNo
{
    using System.Collections.Generic;
    using UnityEngine;

    public class AUnitMember
    {
        public int MemberIndex;
        public int LastActionID;
        public Vector3 Offset;
        public Vector3 PrevPosition = Vector3.zero;
        public Vector3 GoalPosition = Vector3.zero;
        public Vector3 RootLocalPosition;
        public Vector3 GoalOrientation = Vector3.zero;
        public Vector3 MemberScale = Vector3.one;
        public Vector3 RootPosition;
        public float MemberLagPercent;
        public AUnitMemberModel ModelData;
        public AUnitFormation Formation;
        /// <summary>
        /// Kept in list order. Each action carries its own start and end timing and its own
        /// completion flags.
        /// </summary>
        public List<AQueuedAction> QueuedActions = new List<AQueuedAction>();
        public GameObject Model;
        public GameObject CampModel;
        public bool GuardsCamp;
        public bool RestsInCamp;
        public bool HasPosUpdated;
        public float SizeScalar = 1.0f;
        public bool DelayShiftToGraveyard;

        public float Health;

        public float FixedTimeUntilQueuedAnimStart;
    }
}
