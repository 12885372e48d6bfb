/*
 * Links a clickable world object to an AGameAlert. Any click except button 1 runs the alert's
 * action, and the tooltip replaces the display name with the alert's text.
 */
using UnityEngine;

namespace ElveNo
{
    public class AWorldAlert : MonoBehaviour, IToolTipText, IWorldUsable
    {
        // hookup
        public AGameAlert LinkedAlert;

        public void OnClicked()
        {
            LinkedAlert.DoTheThing();
        }

        public bool GetToolTipText(out string addText, out bool replaceDisplayName, out Vector2 offset, ToolTipFormat format = ToolTipFormat.TTF_Normal)
        {
            offset = Vector2.zero;
            replaceDisplayName = true;

            addText = LinkedAlert.GetTooltipText();
            return true;
        }

        public bool OnWorldClick(GameObject usedBy, int buttonNum)
        {
            // Button 1 is consumed and returns true without running the alert.
            if (buttonNum == 1)
            {
                return true;
            }

            OnClicked();
            return true;
        }
    }
}
