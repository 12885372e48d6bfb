using UnityEngine;
using UnityEngine.EventSystems;

namespace ElveNo
{
    /// <summary>
    /// Marks an object that can be selected on the map, and whether it is selected; a click on it
    /// selects it (or, while a culture power is aimed, uses the power on it), a right click orders
    /// the selected army there.
    /// </summary>
    public class ASelectable : MonoBehaviour, IPointerClickHandler
    {
        public bool IsSelected;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (AInputHandler.Instance == null || AInputHandler.Instance.IsInputLocked())
            {
                return;
            }
            if (eventData.button == PointerEventData.InputButton.Right)
            {
                // A right click orders the selected army to this location (or the one this stands on)
                AEntity ent = GetComponent<AEntity>();
                AInputHandler.Instance.OrderSelectedArmyTo(ent != null ? ent.CurrentLoc : GetComponent<ALocation>());
                return;
            }
            if (AInputHandler.Instance.CursorMode == CursorMode.CM_AbilityTarget)
            {
                AInputHandler.Instance.UseCityAttack(GetComponent<AEntity>());
                return;
            }
            if (AInputHandler.Instance.CursorMode == CursorMode.CM_CultureTarget)
            {
                AInputHandler.Instance.SetCursorMode(CursorMode.CM_Normal);
                ACommandManager.Instance.CommandUseCulture(gameObject, AGame.Instance.GetVisualizedPlayer().GetSelectedCulturePower());
                return;
            }
            AInputHandler.Instance.SetSelection(this);
        }
    }
}
