using System;
using System.Collections.Generic;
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
		// The template of a chosen specialization's entry (ACommandColumnSpecializationEntry), and where they go
		public GameObject SpecEntryPrefab;
		public GameObject SpecContainer;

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

		// The domain's name and the player's experience in it, and an entry for each specialization
		// chosen in it (its rewards to buy counted on it)
		public void Refresh()
		{
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			if (Label == null || plr == null || string.IsNullOrEmpty(DomainKey))
			{
				return;
			}
			float xp = plr.GetComponent<AGameData>().GetFloatValue(DomainKey);
			Label.text = string.Format("{0} {1:0}", AGame.Instance.GetGameDataDisplayName(DomainKey), xp);
			List<string> specs = GetDomainManager().GetChosenDomainsByResource(DomainKey) ?? new List<string>();
			if (SpecEntryPrefab == null || SpecContainer == null)
			{
				return;
			}
			// An entry whose specialization is no longer chosen (an undone pick) goes
			foreach (Transform child in SpecContainer.transform)
			{
				child.gameObject.SetActive(specs.Contains(child.name));
			}
			foreach (string spec in specs)
			{
				Transform existing = SpecContainer.transform.Find(spec);
				GameObject obj = (existing != null) ? existing.gameObject : Instantiate(SpecEntryPrefab, SpecContainer.transform);
				obj.name = spec;
				obj.SetActive(true);
				obj.GetComponent<ACommandColumnSpecializationEntry>().SetSpecialization(spec, this);
			}
		}
	}
}
