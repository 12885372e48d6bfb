/*
 * Outlines unit formations on the map while the pointer is over this UI element, and removes the
 * outlines when the pointer leaves. Callers first give it formations through one of the setters:
 * from a single unit, a single formation, a list of units or a ready-made formation list. The
 * pointer handlers then pass the hover state to every non-null formation held.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace ElveNo
{
    public class AUnitHighlight : APointerOver {
        /// <summary>
        /// Null until a setter runs, and SetHighlight does nothing while it is null.
        /// </summary>
        private List<AUnitFormation> UnitFormations;

        public void SetUnitFormation(AEntityCharacter unit) {
            if(unit == null) {
                return;
            }
            SetUnitFormation(unit.UnitFormation);
        }
        /// <summary>
        /// Replaces any earlier contents, so afterwards the list holds exactly this one entry,
        /// which may be null.
        /// </summary>
        public void SetUnitFormation(AUnitFormation unitFormation) {
            if(UnitFormations == null) {
                UnitFormations = new List<AUnitFormation>();
            }
            else {
                UnitFormations.Clear();
            }
            UnitFormations.Add(unitFormation);
        }

        /// <summary>
        /// Reuses the existing list rather than allocating a new one. Units that are null or have
        /// no formation are skipped.
        /// </summary>
        public void SetUnitFormations(List<AEntityCharacter> army) {
            if(UnitFormations == null) {
                UnitFormations = new List<AUnitFormation>();
            }
            else {
                UnitFormations.Clear();
            }
            for(int i = 0; i < army.Count; i++) {
                AEntityCharacter unit = army[i];
                if(unit != null && unit.UnitFormation != null) {
                    UnitFormations.Add(unit.UnitFormation);
                }
            }
        }

        /// <summary>
        /// Stores the caller's list reference rather than a copy, so later Clear and Add calls from
        /// the other setters act on that same list.
        /// </summary>
        public void SetUnitFormations(List<AUnitFormation> unitFormations) {
            UnitFormations = unitFormations;
        }

        public void SetHighlight(bool isSelected) {
            if(UnitFormations == null) {
                return;
            }
             for(int i = 0; i < UnitFormations.Count; i++) {
                AUnitFormation unit = UnitFormations[i];
                if(unit != null) {
                    unit.SetOutlineEnabled(isSelected);
                }
             }
        }

        public override void OnPointerEnter(PointerEventData eventData) {
            SetHighlight(true);
        }

        public override void OnPointerExit(PointerEventData eventData) {
            SetHighlight(false);
        }
    }
}
