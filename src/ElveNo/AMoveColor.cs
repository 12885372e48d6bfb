using System;
using UnityEngine;


namespace ElveNo {
    [Serializable]
    public class AMoveColor {
        /// <summary>
        /// Range is 0 to 1.
        /// </summary>
        public float MoveFrac; //0 to 1 percent threshhold for this color to trigger
        public Color MoveColor; //color to use when the move value reaches the MoveFrac threshold
    }


}
