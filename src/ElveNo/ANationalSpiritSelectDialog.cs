using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// Chooses a national spirit or a government.
	/// </summary>
	public class ANationalSpiritSelectDialog : ADialogBase
	{
		public TextMeshProUGUI TitleText;
		// One entry per choice (a copy of the template with a text), under the container
		public GameObject EntryPrefab;
		public GameObject EntryContainer;

		[HideInInspector] public bool IsGovernment;
		[HideInInspector] public int RequiredAge = -1;
		[HideInInspector] public int CurrentTier = -1;
		protected List<GameObject> Entries = new List<GameObject>();

		/// <summary>
		/// Lists the national spirits (or governments) of the age the player may choose now,
		/// by name; the title tells which of the two. An entry's click chooses it.
		/// </summary>
		public void ShowBrowser(bool isGovernment, int requiredAge, int currentTier)
		{
			IsGovernment = isGovernment;
			RequiredAge = requiredAge;
			CurrentTier = currentTier;
			foreach (GameObject entry in Entries)
			{
				Destroy(entry);
			}
			Entries.Clear();
			if (TitleText != null)
			{
				TitleText.text = AStringTable.Instance.GetString(isGovernment ? "UI-GovernmentSelect-Title" : "UI-NationalSpiritSelect-Title");
			}
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			ADomainManager domains = (plr != null) ? plr.GetComponent<ADomainManager>() : null;
			if (domains == null || EntryPrefab == null || EntryContainer == null)
			{
				return;
			}
			List<string> choices = domains.GetDomainSpecializations(DomainSelectState.DSS_Unlocked, isGovernment, requiredAge);
			for (int i = 0; i < choices.Count; i++)
			{
				GameObject entry = AUIHelpers.CreateUIPrefabFromObj(EntryPrefab, EntryContainer, i, null, AGame.Instance.GetDomainSpecializationDisplayName(choices[i]));
				entry.name = choices[i];
				string choice = choices[i];
				entry.GetComponent<Button>().onClick.AddListener(() => SelectChoice(choice));
				Entries.Add(entry);
			}
		}

		/// <summary>
		/// Chooses the spirit (or government): a spirit no player has chosen before gives its
		/// first-pick bonus; the choice is counted for the game, and the dialog closes.
		/// </summary>
		public void SelectChoice(string domainSpec)
		{
			ACommandManager.Instance.CommandSelectDomainSpecialization(domainSpec);
			AGame.Instance.ExecuteCommands();
			CloseDialog();
		}
	}
}
