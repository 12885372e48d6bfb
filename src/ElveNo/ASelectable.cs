using UnityEngine;
using UnityEngine.EventSystems;

namespace ElveNo
{
    /// <summary>
    /// Marks an object that can be selected on the map, and whether it is selected; a click on it
    /// selects it.
    /// </summary>
    public class ASelectable : MonoBehaviour, IPointerClickHandler
    {
        public bool IsSelected;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (AInputHandler.Instance != null && !AInputHandler.Instance.IsInputLocked())
            {
                AInputHandler.Instance.SetSelection(this);
            }
        }
    }
}
