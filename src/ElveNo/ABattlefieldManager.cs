using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    /// <summary>
    /// The battlefield scene of the combat viewer: unit slots, air nodes and timeline callbacks.
    /// Each side fills columns of RowsPerColumn slots outward from the gap between the armies;
    /// walls take the column at the gap and push the other units one column back.
    /// </summary>
    public class ABattlefieldManager : MonoBehaviour
    {
        public RawImage BattleOutputImage;
        public GameObject AttackerAirNode;
        public GameObject DefenderAirNode;
        public Animator AttackerAirAnimator;
        public Animator DefenderAirAnimator;
        public GameObject ProjectilePrefab;
        public int RowsPerColumn = 4;
        public float ColumnSpacing = 60f;
        public float RowSpacing = 40f;

        private Dictionary<bool, int> PlacedUnits = new Dictionary<bool, int>();
        private Dictionary<bool, int> PlacedWalls = new Dictionary<bool, int>();

        // Empties the slots for a new battle
        public void ResetSlots()
        {
            PlacedUnits.Clear();
            PlacedWalls.Clear();
        }

        public void TimelinePlayAudio(string soundName, bool p1)
        {
            if (ASoundManager.Instance != null && !string.IsNullOrEmpty(soundName))
            {
                ASoundManager.Instance.PlaySoundForEvent(soundName);
            }
        }

        /// <summary>
        /// Spawns the effect prefab named fxName (a Resources path) at the attacker's or the
        /// defender's air node.
        /// </summary>
        public void TimelineSpawnFX(string fxName, bool isAttacker)
        {
            GameObject prefab = string.IsNullOrEmpty(fxName) ? null : Resources.Load(fxName, typeof(GameObject)) as GameObject;
            GameObject node = GetAirAnimationNode(isAttacker);
            if (prefab != null && node != null)
            {
                Instantiate(prefab, node.transform);
            }
        }

        public void TimelineSpawnProjectile()
        {
            GameObject node = GetAirAnimationNode(true);
            if (ProjectilePrefab != null && node != null)
            {
                Instantiate(ProjectilePrefab, node.transform);
            }
        }

        public RawImage GetBattleOutputImage()
        {
            if (BattleOutputImage == null)
            {
                GameObject output = new GameObject("BattleOutputImage");
                output.transform.SetParent(transform);
                BattleOutputImage = output.AddComponent<RawImage>();
            }
            return BattleOutputImage;
        }

        /// <summary>
        /// Places the unit in the next free slot of its side and returns the slot's column,
        /// counted from the gap between the armies.
        /// </summary>
        public int AddUnitToBattlefield(ACombatViewerUnit unit, int numUnits, bool areThereWalls)
        {
            bool isAttacker = unit.IsAttacker;
            int col;
            int row;
            if (unit.IsWall)
            {
                PlacedWalls.TryGetValue(isAttacker, out int walls);
                PlacedWalls[isAttacker] = walls + 1;
                col = 0;
                row = walls;
            }
            else
            {
                PlacedUnits.TryGetValue(isAttacker, out int placed);
                PlacedUnits[isAttacker] = placed + 1;
                int rows = Mathf.Max(1, Mathf.Min(RowsPerColumn, numUnits));
                col = placed / rows + (areThereWalls ? 1 : 0);
                row = placed % rows;
            }
            float side = isAttacker ? -1f : 1f;
            unit.transform.localPosition = new Vector3(side * (col + 1 + unit.SlotColOffset) * ColumnSpacing, -row * RowSpacing, 0f);
            unit.SlotColumn = col;
            unit.SlotRow = row;
            return col;
        }

        public GameObject GetAirAnimationNode(bool isAttacker)
        {
            return isAttacker ? AttackerAirNode : DefenderAirNode;
        }

        public Animator GetAirAnimator(bool isAttacker)
        {
            return isAttacker ? AttackerAirAnimator : DefenderAirAnimator;
        }
    }
}
