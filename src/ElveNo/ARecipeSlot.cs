/*
 * Clickable world slot that finds its tile on its parent transform and treats every click as
 * handled.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ElveNo
{
    public class ARecipeSlot : MonoBehaviour, IWorldUsable
	{
        public AEntityTile GetTile()
		{
            return transform.parent.GetComponent<AEntityTile>();
		}
        public bool OnWorldClick(GameObject usedBy, int buttonNum)
        {
            return true;
        }
    }
}
