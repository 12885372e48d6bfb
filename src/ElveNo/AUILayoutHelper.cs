/*
 * Holds the spacing, offset and grid-width settings for a grid of buttons and gives the height
 * taken up by rows.
 */
using System;
using UnityEngine;

namespace ElveNo
{
    [System.Serializable]
    public class AUILayoutHelper
    {
        public bool Horizontal = true;
        public float SpacingX;
        public float SpacingY;
        public float OffsetX;
        public float OffsetY;
        public int GridWidth;

        public float TransitoryOffsetX;
        public float TransitoryOffsetY;

        public static AUILayoutHelper GetDefault()
        {
            AUILayoutHelper result = new AUILayoutHelper()
            {
                OffsetX = 20f,
                OffsetY = -5f,
                SpacingX = 100f,
                SpacingY = -96f,
                GridWidth = 5
            };
            return result;
        }

        /// <summary>
        /// Horizontal counts full rows before the index: index 7 with GridWidth 5 gives 1, and 1
        /// times -96 gives 96. In that mode GridWidth must not be zero. Abs keeps the height
        /// positive when SpacingY is negative.
        /// </summary>
        public float GetTotalHeight(int buttonIndex)
        {
            int gridMultiplier = 0;
            if (Horizontal==false)
            {
                gridMultiplier = GridWidth;
            }
            else
            {
                gridMultiplier = buttonIndex / GridWidth;
            }

            return Mathf.Abs(SpacingY*gridMultiplier);
        }
    }
}
