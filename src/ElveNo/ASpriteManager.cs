/*
 * Exposes scene-assigned slot sprites through a static Instance set in Awake, so callers must run
 * after Awake, and a later instance replaces an earlier one. It maps construction state and worker
 * type to sprites.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{

    public class ASpriteManager : MonoBehaviour
    {
        public static ASpriteManager Instance;

        public Sprite WorkerSlotEmptySprite;
        public Sprite WorkerSlotGenericSprite;

        public Sprite ConstructionSlotActiveSprite;

        public Sprite SlotModifierStarvingSprite;
        public Sprite SlotModifierFreezingSprite;
        public Sprite SlotModifierPoisonedSprite;
        public Sprite SlotModifierInjuredSprite;

        protected Dictionary<string, Sprite> SpecialistSlotSprites = new Dictionary<string, Sprite>();

        public void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Inactive construction slots reuse the empty worker slot sprite.
        /// </summary>
        public Sprite GetConstructionSprite(bool isActive)
        {
            if(isActive)
            {
                return ConstructionSlotActiveSprite;
            } else
            {
                return WorkerSlotEmptySprite;
            }
        }

        /// <summary>
        /// Only empty and generic workers get a sprite; any other type returns null, and wd is not
        /// read.
        /// </summary>
        public Sprite GetWorkerTypeSprite(WorkerType wt, string wd)
        {
            switch (wt)
            {
                case WorkerType.WT_Empty:
                    return WorkerSlotEmptySprite;
                case WorkerType.WT_Generic:
                    return WorkerSlotGenericSprite;
            }

            return null;
        }

        /// <summary>
        /// Returns null for every modifier value.
        /// </summary>
        public Sprite GetSlotModifierSprite(TileSlotModifier tsm)
        {
            switch (tsm)
            {
                case TileSlotModifier.TSM_Normal:
                    break;

            }

            return null;
        }

    }

}
