/// <summary>
/// Lets you give gameobjects behaviors and have the default UI hook them into any object for textual display, mouseover events, etc.
/// </summary>

using ElveNo;
using UnityEngine;

namespace ElveNo
{
    public class ABase : MonoBehaviour
    {
        public string DisplayName;
        public string MouseoverText;

        // The ABase object is always going to be exactly at the center of the tile
        public Rect Rectangle
        {
            get
            {
                float halfSize = 0.5f;
                // Unity's overloaded equality reports a destroyed component as null, so this
                // catches access after Destroy and returns an empty Rect.
                if (this == null)
                {
                    ALogger.LogWarningFormat("self null, can this happen?");
                    return new Rect();
                }
                if (gameObject == null)
                {
                    ALogger.LogWarningFormat("ArcanaBase has a null gameObject?");
                    return new Rect();
                }

                // The map plane is X/Z, so world z becomes the rect's y; a unit square centred on
                // the object, e.g. position (4, 0, 7) gives a rect from (3.5, 6.5), size 1x1.
                return new Rect(new Vector2(transform.position.x - halfSize, transform.position.z - halfSize),
                    new Vector2(halfSize * 2.0f, halfSize * 2.0f));
            }
        }

        public Vector2 GetPosition()
        {
            // This only logs; the gameObject access below still runs and will fail on a destroyed
            // object.
            if (this == null)
            {
                ALogger.LogWarningFormat("** HEY THIS IS BAD, {0}", GetInstanceID());
            }
            // Returns the world X/Z position as a 2D map position, dropping height.
            return new Vector2(gameObject.transform.position.x, gameObject.transform.position.z);
        }
    }
}
