/*
 * Holds per-tile overlay data and a bitmask of air combat overlay layers; AirCombatOverlayMask
 * converts implicitly to and from int, so an int such as FriendlyLayer | EnemyLayer (3) can be
 * assigned directly and then read layer by layer.
 */
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    public struct AOverlayTileData
    {
        // VARIABLES
        public uint BorderEdges;
        public int OverlayType;

        // CONSTRUCTOR
        public AOverlayTileData(uint borderEdges, AirOverlayState overlayState)
        {
            BorderEdges = borderEdges;
            OverlayType = (int)overlayState;
        }
    }

    public class AirCombatOverlayMask
    {
        private int value = 0;
        public static int FriendlyLayer = 1 << 0;
        public static int EnemyLayer = 1 << 1;
        public static int RebaseArrows = 1 << 2;

        public static implicit operator int (AirCombatOverlayMask mask)
        {
            return mask.value;
        }

        public static implicit operator AirCombatOverlayMask(int intVal)
        {
            AirCombatOverlayMask mask = new AirCombatOverlayMask();
            mask.value = intVal;

            return mask;
        }

        /// <summary>
        /// For combined layers, every bit must be on: layer 3 against value 1 gives false, and
        /// layer 0 always gives true.
        /// </summary>
        public bool IsLayerOn(int layer)
        {
            if ((layer & value) == layer)
                return true;

            return false;
        }

        public void SetLayer(int layer, bool isLayerOn)
        {
            if (isLayerOn)
            {
                value |= layer;
            }
            else
            {
                // Clears only the given bits and leaves the other layers as they are.
                value &= ~layer;
            }
        }
    }


}
