/*
 * Pairs a VectorLine end-cap name with an arrow color, and forces that color to full opacity.
 */
using UnityEngine;

namespace ElveNo
{
    public class AAirArrowParams
    {
        public string Name;
        public Color ArrowColor;

        public AAirArrowParams(string name, Color color)
        {
            Name = name;
            ArrowColor = color;
            ArrowColor.a = 1.0f;
        }
    }

}
