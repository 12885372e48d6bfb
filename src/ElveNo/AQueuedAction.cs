/*
 * Data record for one queued action of a unit member: its action type, the timing events that
 * start and end it, movement and orientation targets, animation settings, and progress flags. It
 * has no behaviour of its own.
 */
namespace ElveNo
{
    using UnityEngine;

    public class AQueuedAction
    {
        public AUnitMemberActionType ActionType;
        public AUnitActionTiming StartOn;
        public AUnitActionTiming EndOn;

        public Vector3 StartingPosition = Vector3.zero;
        public Vector3 GoalPosition = Vector3.zero;
        public Vector3 GoalOrientation = Vector3.zero;
        public Vector3 MoveDeltaPerSecond = Vector3.zero;
        public float TimeToExecute;
        public float DurationSeconds;
        public float AnimationTimeScale;
        public float UnitsMovedPerSecond;
        public float AnimStartOffset;
        /// <summary>
        /// Starts at 0.3 seconds; every other numeric field starts at zero unless the creator sets
        /// it.
        /// </summary>
        public float CrossfadeSeconds = 0.3f;
        public bool LoopAnim;
        public bool HasStarted;
        public bool IsInCombatViewer;
        public bool IsComplete;
        public bool ShowDebug;
        public int ActionID;
    }
}
