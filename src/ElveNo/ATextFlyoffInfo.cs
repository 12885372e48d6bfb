using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Contains information on a given text flyoff. 
    /// </summary>
    public class ATextFlyoffInfo
    {
        /// <summary>
        /// The text we're going to display.
        /// </summary>
        public string Text;

        /// <summary>
        /// The gameobject we're going to spawn the text over.
        /// </summary>
        public GameObject FromObj;

        /// <summary>
        /// After this time, activate the flyoff text.
        /// </summary>
        public float ActivateTime;
    }
}
