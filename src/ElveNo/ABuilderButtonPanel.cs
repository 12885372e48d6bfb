using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The builder button and its build-improvement picker panel.
	/// </summary>
	public class ABuilderButtonPanel : MonoBehaviour
	{
		public void Setup()
		{
			throw new NotImplementedException("unwritten: ABuilderButtonPanel.Setup");
		}

		public void SetVisibility(bool visible)
		{
			throw new NotImplementedException("unwritten: ABuilderButtonPanel.SetVisibility");
		}

		public bool GetIsOpened()
		{
			throw new NotImplementedException("unwritten: ABuilderButtonPanel.GetIsOpened");
		}

		public void ShowBuildImprovementPickerPanel(bool showPanel, bool secondaryPanelControl)
		{
			throw new NotImplementedException("unwritten: ABuilderButtonPanel.ShowBuildImprovementPickerPanel");
		}

		public void SetAlertStatus(bool showAlert)
		{
			throw new NotImplementedException("unwritten: ABuilderButtonPanel.SetAlertStatus");
		}
	}
}
