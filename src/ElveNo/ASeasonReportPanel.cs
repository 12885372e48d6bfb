/*
 * Dialog that, on opening, fills its ResultText child with the population manager's season results
 * and makes its AcceptButton close it.
 */
using UnityEngine;

namespace ElveNo
{
    public class ASeasonReportPanel : ADialogBase
    {

        public override bool OpenDialog(GameObject target, float visualDelay = 0.0f)
        {
            base.OpenDialog(target, visualDelay);

            GameObject resultTextGO = transform.Find("ResultText").gameObject;
            GameObject acceptGO = transform.Find("AcceptButton").gameObject;

            resultTextGO.GetComponent<TMPro.TextMeshProUGUI>().text = APopulationManager.Instance.GetSeasonResults();

            acceptGO.GetComponent<UnityEngine.UI.Button>().onClick.AddListener( delegate { CloseDialog(); } );

            // Returns true whatever the base dialog returned.
            return true;
        }

    }
}
