using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// One domain's entry in the command column's domains module.
	/// </summary>
	public class ACommandColumnDomainEntry : MonoBehaviour
	{
		// The domain's resource key, its label and its power picker flyout (scene settings)
		public string DomainKey;
		public TMPro.TextMeshProUGUI Label;
		public GameObject PowerPicker;

		// The domains of the player on screen
		public ADomainManager GetDomainManager()
		{
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			return (plr != null) ? plr.GetComponent<ADomainManager>() : null;
		}

		public void ShowPowerPicker(bool show)
		{
			if (PowerPicker != null)
			{
				PowerPicker.SetActive(show);
			}
		}

		// The domain's name and the player's experience in it
		public void Refresh()
		{
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			if (Label == null || plr == null || string.IsNullOrEmpty(DomainKey))
			{
				return;
			}
			float xp = plr.GetComponent<AGameData>().GetFloatValue(DomainKey);
			Label.text = string.Format("{0} {1:0}", AGame.Instance.GetGameDataDisplayName(DomainKey), xp);
		}
	}
}
