/*
 * Describes one religion arrow: religion id, colour, strength, origin tile and its Vectrosity
 * VectorLine.
 */
using UnityEngine;
using Vectrosity;

namespace ElveNo
{
    public struct AReligionArrow
    {
        public string ReligionID;
        public Color BaseColor;
        public float Strength;
        public ATileCoord FromCoord;
        public VectorLine Arrow;
    }
}
