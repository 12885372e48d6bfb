using UnityEngine;

namespace ElveNo
{
    /// <summary>
    /// Handles playing a visual effect game action.
    /// </summary>
    public class AFXManager : MonoBehaviour
    {
        public static AFXManager Instance;

        /// <summary>
        /// Registers this manager as the singleton instance.
        /// </summary>
        public void Awake ()
        {
            Instance = this;
        }

        /// <summary>
        /// Plays a visual effect starting at the position of the from object, if its location is onscreen and visible
        /// (or revealed, if the effect asks for that). If a to object is specified, it interpolates from the start
        /// position to the end position.
        /// </summary>
        /// <param name="fromObj">The position particles should start at.</param>
        /// <param name="toObj">The optional position that the particles should end at.</param>
        /// <param name="fxType">The visual effect to show.</param>
        public void PlayFX (GameObject fromObj, GameObject toObj, string fxType)
        {
            // A negative value means no player is being visualized.
            int playerNum = AGame.Instance.GetVisualizedPlayerNum();

            // Return if the player being animated is not the currently visualized player
            if (playerNum < 0 || playerNum != AGame.Instance.GetCurrentPlayerNum())
            {
                return;
            }
            Vector3 fromVec = Vector3.zero;

            // fromObj is dereferenced without a null check.
            ALocation fromLoc = fromObj.GetComponent<ALocation>();

            if (fromLoc != null)
            {
                fromVec = fromLoc.transform.position;
            }
            else
            {
                // Check to see if it's an entity, and if so, record the position.
                AEntity fromEntity = fromObj.GetComponent<AEntity>();

                if (fromEntity != null)
                {
                    fromVec = fromEntity.transform.position;
                    // For an entity, visibility is judged from the location it stands on.
                    fromLoc = fromEntity.CurrentLoc;
                }
            }

            // Don't bother with anything not visible to the main camera for the current perspective (union mode or main player)
            if (fromLoc == null)
            {
                // Objects that are neither a location nor an entity with a location produce no
                // effect.
                return;
            }

            if (fromLoc.IsOnscreen == false)
            {
                return;
            }

            // The prefab is only loaded and instantiated after the on-screen check passes.
            GameObject theNewEnv = Instantiate(Resources.Load(fxType) as GameObject) as GameObject;

            if (theNewEnv != null)
            {
                bool showFlair = fromLoc.GetIsVisible(playerNum);

                // Check to see if we should only show the flair if it's revealed
                AFXData theFXData = theNewEnv.GetComponent<AFXData>();

                if (theFXData != null)
                {
                    if (theFXData.ShowIfRevealed == true)
                    {
                        // This replaces the visibility test rather than adding to it.
                        showFlair = fromLoc.GetIsRevealed(playerNum);
                    }
                }

                // Only show if it's visible or the option deems we should only show it if it's revealled.
                if (showFlair)
                {
                    theNewEnv.transform.position = fromVec;

                    if (toObj != null)
                    {
                        // When toObj is given, the prefab is expected to carry AInterpolateTo.
                        AInterpolateTo theInterp = theNewEnv.GetComponent<AInterpolateTo>();
                        theInterp.TargetObj = toObj;
                        theInterp.StartInterpolation();
                    }
                }
                else
                {
                    // A hidden effect is destroyed straight away instead of being left inactive.
                    Destroy(theNewEnv);
                }
            }
        }
    }
}
