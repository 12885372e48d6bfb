using System.Collections.Generic;
using UnityEngine;

namespace ElveNo {
    /// <summary>
    /// Designer settings for how one member looks, plus runtime state kept alongside them.
    /// </summary>
    [System.Serializable]
    public class AMemberRepresentation {
        // Instantiatable GameObject model for this member representation.
        public GameObject Model;
        // Override animation component, null will use whatever is on the Model.
        public Animation Animation;
        // Type of representation (e.g. Normal or Kamikaze)
        public AMemberRepresentationType RepType;
        // Used to remap model rows to letters (e.g. front, middle, back => a, b, c). Lowercase.
        public string Positions;
        // If non-null, this will give an alternate root for projectile firing.
        // It must be a child of the main representation Model.
        // If null, the transform on the prefab itself will be used.
        public GameObject ProjectileRoot;
        /// <summary>
        /// Entries here replace the action data of the same action for this representation.
        /// </summary>
        [Header("Override Actions")]
        // Optional - allows one member representation to override/completely redefine an action.
        public AMemberActionData[] Actions;
        
        [Header("Health Stages")]
        [Tooltip("Only necessary if the Model has different visual states for health (healthy, damaged, destroyed)")]
        public List<AMemberStageData> Stages = new List<AMemberStageData>();
        // These are hidden because it's not a good idea to change these from inspector. They're dynamic.
        [HideInInspector] public AMemberStageData CurrentStage;
        /// <summary>
        /// Filled at runtime rather than serialized; maps each action to the animations that may
        /// play for it.
        /// </summary>
        [HideInInspector] public Dictionary<AUnitMemberActionType, List<AUnitAnimPlaybackData>> ActionToAnimDict;
        
        /// <summary>
        /// Both start as the formation's ignored-event marker until a damage or destroy event is
        /// assigned.
        /// </summary>
        [HideInInspector] public int DamagedEventID = AUnitFormation.cIgnoredEventID;
        [HideInInspector] public int DestroyedEventID = AUnitFormation.cIgnoredEventID;

        // Last Anim to not stretch repeatedly.
        [HideInInspector] public string LastAnimName = null;
    }
}
