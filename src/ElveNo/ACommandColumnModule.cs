using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// One module of the command column (tech, culture or domains).
	/// </summary>
	public class ACommandColumnModule : MonoBehaviour
	{
		// What the module is for, and its culture power picker flyout (scene settings)
		public CommandColumnModuleType ModuleType;
		public GameObject CulturePowerPicker;
		public TMPro.TextMeshProUGUI StatusText;

		public bool GetIsCulturePowerPickerOpen()
		{
			return CulturePowerPicker != null && CulturePowerPicker.activeSelf;
		}

		public void ShowCulturePowerPicker(bool show)
		{
			if (CulturePowerPicker != null)
			{
				CulturePowerPicker.SetActive(show);
				// Opened, it starts from the domain lenses
				ACulturePowerPicker picker = CulturePowerPicker.GetComponent<ACulturePowerPicker>();
				if (show && picker != null)
				{
					picker.Reset();
				}
			}
		}

		// The domain entry of that domain among this module's children; null when there is none
		public ACommandColumnDomainEntry GetDomainEntry(string domainKey)
		{
			foreach (ACommandColumnDomainEntry entry in GetComponentsInChildren<ACommandColumnDomainEntry>(true))
			{
				if (entry.DomainKey == domainKey)
				{
					return entry;
				}
			}
			return null;
		}

		/// <summary>
		/// The module's line: the stock of its resource (knowledge for tech, culture for culture);
		/// the domains module refreshes its entries.
		/// </summary>
		public void Refresh()
		{
			APlayer plr = (AGame.Instance != null) ? AGame.Instance.GetVisualizedPlayer() : null;
			if (plr == null)
			{
				return;
			}
			string resKey = null;
			if (ModuleType == CommandColumnModuleType.CCM_Tech)
			{
				resKey = APlayer.cResKnowledge;
			}
			else if (ModuleType == CommandColumnModuleType.CCM_Culture)
			{
				resKey = APlayer.cResCulture;
			}
			if (StatusText != null && resKey != null)
			{
				float current;
				float perTurn;
				plr.EstimateFutureResourceAmount(resKey, 1, out current, out perTurn);
				StatusText.text = string.Format("{0} {1:0} (+{2:0.#})", AGame.Instance.GetGameDataDisplayName(resKey), current, perTurn);
			}
			foreach (ACommandColumnDomainEntry entry in GetComponentsInChildren<ACommandColumnDomainEntry>(true))
			{
				entry.Refresh();
			}
		}
	}
}
