/*
 * Keeps one scene-wide registry of unit formations, split into world-map and combat-viewer lists,
 * and each frame updates the members of only those formations that report needing it. Formations
 * are registered and removed through the add and remove methods, which route by the same world-map
 * flag.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo {
    public class AUnitManager : MonoBehaviour {
        public static AUnitManager Instance;
        protected List<AUnitFormation> MapUnits = new List<AUnitFormation>();
        protected List<AUnitFormation> CombatViewerUnits = new List<AUnitFormation>();

        /// <summary>
        /// The first instance to wake becomes the shared instance; any later one destroys only this
        /// component, leaving its GameObject in place.
        /// </summary>
        private void Awake() {
            if (Instance != null) {
                Destroy(this);
                return;
            }
            Instance = this;
        }

        private void Update() {
            ALogger.LogSpamStatus("UPDATE BEGIN AUnitManager");
            int numMapUpdated = 0;
            // Map formations are checked before combat-viewer ones each frame.
            foreach (AUnitFormation unit in MapUnits) {
                if (unit.MembersNeedsUpdating()) {
                    numMapUpdated++;
                    unit.UpdateMembers();
                }
            }
            int numCVUpdated = 0;
            foreach (AUnitFormation unit in CombatViewerUnits) {
                if (unit.MembersNeedsUpdating()) {
                    numCVUpdated++;
                    unit.UpdateMembers();
                }
            }

            ALogger.LogSpamStatus($"UPDATE END AUnitManager Map {numMapUpdated}, CV {numCVUpdated}");
        }
        
        public void AddUnitFormation(AUnitFormation formation, bool isOnWorldMap) {
            if (isOnWorldMap) {
                MapUnits.Add(formation);
            }
            else {
                CombatViewerUnits.Add(formation);
            }
        }
        
        /// <summary>
        /// The flag must match the one used when adding, otherwise the formation stays registered
        /// in the other list.
        /// </summary>
        public void RemoveUnitFormation(AUnitFormation formation, bool isOnWorldMap) {
            if (isOnWorldMap) {
                MapUnits.Remove(formation);
            }
            else {
                CombatViewerUnits.Remove(formation);
            }
        }
    }
}
