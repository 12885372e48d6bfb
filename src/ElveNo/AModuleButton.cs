using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A button for one buildable module or improvement: name, icon, cost, progress and the rush
	/// button.
	/// </summary>
	public class AModuleButton : MonoBehaviour
	{
		public GameObject NameText;
		public GameObject Icon;

		[HideInInspector] public string ModuleID;
		[HideInInspector] public string InfopediaContentCode;
		[HideInInspector] public string SourceImageName;
		[HideInInspector] public string SourceTooltipText;

		[HideInInspector] public bool ShowCost;
		[HideInInspector] public bool ShowProgress;
		[HideInInspector] public float Progress;
		[HideInInspector] public int TurnsRemaining;

		[HideInInspector] public bool ShowRushButton;
		[HideInInspector] public string RushCostResource;
		[HideInInspector] public float RushCost;
		[HideInInspector] public Color RushTextColor = Color.white;
		[HideInInspector] public RushButtonPressedDelegate OnRushButtonDelegate;

		public void Refresh()
		{
			throw new NotImplementedException("unwritten: AModuleButton.Refresh");
		}

		public void SetLocked(bool locked)
		{
			throw new NotImplementedException("unwritten: AModuleButton.SetLocked");
		}

		public void ShowCompleted()
		{
			throw new NotImplementedException("unwritten: AModuleButton.ShowCompleted");
		}
	}
}
