/*
 * A UI entry for one domain specialization. SetSpecialization stores the specialization ID and its
 * owning domain entry, then calls Refresh. Refresh reads the small icon, purchasable reward count,
 * display name and tooltip through the domain manager that the domain entry returns, and rebinds
 * the button to toggle or switch the domain dialog for this specialization. Refresh can be called
 * again at any time and rebuilds everything from current data.
 */
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
    public class ACommandColumnSpecializationEntry : MonoBehaviour
    {
        //Assigned in Editor
        public GameObject SpecButton;
        public GameObject SpecIcon;
        public GameObject SpecNameLabel;
        public GameObject AlertIndicator;
        public GameObject AlertCountText;

        protected string SpecID;
        protected ACommandColumnDomainEntry DomainEntry;

        /// <summary>
        /// Must run before Refresh, because Refresh and GetTooltip dereference DomainEntry and use
        /// SpecID.
        /// </summary>
        public void SetSpecialization(string specName, ACommandColumnDomainEntry containingDomainEntry)
        {
            SpecID = specName;
            DomainEntry = containingDomainEntry;
            Refresh();
        }

        public void Refresh()
        {
            ADomainManager d = DomainEntry.GetDomainManager();

            Image img = SpecIcon.GetComponent<Image>();
            Sprite icon = d.LoadDomainSpecializationSprite(SpecID, DomainSpriteType.DST_IconSmall);
            img.sprite = icon;

            APlayer p = AGame.Instance.GetVisualizedPlayer();
            int pendingRewards = d.GetPurchasableRewardsCount(SpecID);
            // A count of zero hides the alert badge. Any other count shows the badge with the
            // number, so 3 shows "3".
            if (pendingRewards == 0)
                AlertIndicator.SetActive(false);
            else
            {
                AlertIndicator.SetActive(true);
                AlertCountText.gameObject.GetComponent<TextMeshProUGUI>().text = pendingRewards.ToString();
            }
            SpecNameLabel.GetComponent<TextMeshProUGUI>().text = AGame.Instance.GetDomainSpecializationDisplayName(SpecID);

            Button btn = SpecButton.GetComponent<Button>();
            // Clearing listeners first means repeated Refresh calls leave one click handler, not
            // one per refresh.
            btn.onClick.RemoveAllListeners();

            btn.onClick.AddListener(delegate ()
            {
                OnSpecializationButtonClicked();
            });

            ATooltip tt = SpecButton.GetComponent<ATooltip>();
            tt.RawText = GetTooltip(SpecID);
        }

        /// <summary>
        /// The tooltip is two lines: the specialization's display name, then the string-table entry
        /// keyed "Domain-{id}-Tooltip".
        /// </summary>
        protected string GetTooltip(string domainSpecialization)
        {
            ADomainManager d = DomainEntry.GetDomainManager();
            StringBuilder sb = new StringBuilder();
            string dt = d.GetDomainTypeForSpecialization(domainSpecialization);

            sb.AppendLine(AGame.Instance.GetDomainSpecializationDisplayName(domainSpecialization));
            sb.AppendLine(AStringTable.Instance.GetString(string.Format("Domain-{0}-Tooltip", domainSpecialization)));

            return sb.ToString();
        }

        public void OnSpecializationButtonClicked()
        {
            AUIManager.Instance.ToggleOrSwitchDomainDialog(SpecID);
        }
    }
}
