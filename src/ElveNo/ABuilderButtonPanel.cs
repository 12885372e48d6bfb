using System;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// The builder button and its build-improvement picker panel.
	/// </summary>
	public class ABuilderButtonPanel : MonoBehaviour
	{
		// The builder button and the mark that tells an improvement can be built
		public Button BuilderButton;
		public GameObject AlertIndicator;

		/// <summary>
		/// The builder button opens and closes the improvement picker; the picker starts closed.
		/// </summary>
		public void Setup()
		{
			if (BuilderButton != null)
			{
				BuilderButton.onClick.RemoveAllListeners();
				BuilderButton.onClick.AddListener(() => ShowBuildImprovementPickerPanel(!GetIsOpened(), false));
			}
			ShowBuildImprovementPickerPanel(false, false);
			SetAlertStatus(false);
		}

		// Shows or hides the builder button (with the main UI)
		public void SetVisibility(bool visible)
		{
			gameObject.SetActive(visible);
		}

		// The build-improvement picker (a scene setting)
		public GameObject BuildImprovementPickerPanel;

		public bool GetIsOpened()
		{
			return BuildImprovementPickerPanel != null && BuildImprovementPickerPanel.activeSelf;
		}

		public void ShowBuildImprovementPickerPanel(bool showPanel, bool secondaryPanelControl)
		{
			if (BuildImprovementPickerPanel != null)
			{
				BuildImprovementPickerPanel.SetActive(showPanel);
			}
		}

		public void SetAlertStatus(bool showAlert)
		{
			if (AlertIndicator != null)
			{
				AlertIndicator.SetActive(showAlert);
			}
		}
	}
}
