/*
 * A list row for one custom nation setup. Initialize stores the setup, wires the select callback
 * and shows the nation name. It wires the delete button when a delete callback is given and hides
 * the button when it is null.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace ElveNo 
{
	public class ACustomNationListEntry : MonoBehaviour 
	{
		public Button DeleteButton = null, SelectionButton = null;
		public TMP_Text NationName = null;
		public GameObject SelectionArrow = null;

		public APlayerSetupState NationConfig = null;

		public void Initialize(APlayerSetupState nationConfig,
							   UnityAction onSelectClicked, UnityAction onDeleteClicked) 
		{
			NationConfig = nationConfig;

			SelectionButton.onClick.AddListener(onSelectClicked);
			if (onDeleteClicked != null)
			{
				DeleteButton.onClick.AddListener(onDeleteClicked);
			}
			else
			{
				DeleteButton.gameObject.SetActive(false);
			}
			
			NationName.text = nationConfig.NationName;
		}

		public void SetSelected(bool isSelected)
		{
			SelectionArrow.SetActive(isSelected);
		}
	}
}
