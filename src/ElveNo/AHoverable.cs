/*
 * Forwards pointer enter and exit on this UI object to one stored delegate as true and false.
 * SetHoverStateDelegate replaces any existing delegate and logs a warning when one was already
 * set.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace ElveNo
{
    public class AHoverable : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        protected HoverStateDelegate HoverDel;

        public void SetHoverStateDelegate(HoverStateDelegate hsd)
        {
            if (HoverDel != null)
            {
                ALogger.LogWarningFormat("SetHoverStateDelegate called on {0} but already had a delegate!", gameObject);
            }
            
            HoverDel = hsd;
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            HoverDel?.Invoke(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            HoverDel?.Invoke(false);
        }
    }
}
