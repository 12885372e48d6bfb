/*
 * Holds inspector references to the parts of one religion row, which
 * AReligionOverviewDialog.Refresh fills with name, icon, counts, birthplace, controller, flag and
 * tooltip.
 */
using UnityEngine;

namespace ElveNo
{
    public class AReligionOverviewEntry : MonoBehaviour
    {
        public GameObject ReligionNameText;
        public GameObject ReligionIcon;
        public GameObject FollowersText;
        public GameObject BirthplaceText;
        public GameObject ControllerText;
        public GameObject ControllerFlag;
        public GameObject TooltipPanel;
    }
}
