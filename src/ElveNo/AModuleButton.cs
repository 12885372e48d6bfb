using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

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

		// The cost/progress line, the rush button (with its cost text) and the locked and
		// completed marks (scene settings; each may be missing)
		public GameObject ProgressText;
		public GameObject RushButton;
		public GameObject RushCostText;
		public GameObject LockedMark;
		public GameObject CompletedMark;

		/// <summary>
		/// Shows what was set: the icon, the progress and turns left, the rush button with its
		/// cost, the tooltip.
		/// </summary>
		public void Refresh()
		{
			if (Icon != null && !string.IsNullOrEmpty(SourceImageName))
			{
				Image image = Icon.GetComponent<Image>();
				if (image != null)
				{
					image.sprite = Resources.Load<Sprite>(SourceImageName);
				}
			}
			if (ProgressText != null)
			{
				ProgressText.SetActive(ShowCost || ShowProgress);
				TextMeshProUGUI text = ProgressText.GetComponent<TextMeshProUGUI>();
				if (text != null)
				{
					text.text = ShowProgress ? string.Format("{0:0}% ({1})", Progress * 100f, TurnsRemaining) : "";
				}
			}
			if (RushButton != null)
			{
				RushButton.SetActive(ShowRushButton);
				Button button = RushButton.GetComponent<Button>();
				if (button != null)
				{
					button.onClick.RemoveAllListeners();
					if (OnRushButtonDelegate != null)
					{
						string moduleID = ModuleID;
						RushButtonPressedDelegate del = OnRushButtonDelegate;
						button.onClick.AddListener(() => del(moduleID));
					}
				}
			}
			if (RushCostText != null)
			{
				TextMeshProUGUI text = RushCostText.GetComponent<TextMeshProUGUI>();
				if (text != null)
				{
					text.text = string.Format("{0:0} {1}", RushCost, AGame.Instance.GetGameDataDisplayName(RushCostResource ?? ""));
					text.color = RushTextColor;
				}
			}
			ATooltip tooltip = GetComponent<ATooltip>();
			if (tooltip != null && !string.IsNullOrEmpty(SourceTooltipText))
			{
				tooltip.RawText = SourceTooltipText;
			}
		}

		public void SetLocked(bool locked)
		{
			if (LockedMark != null)
			{
				LockedMark.SetActive(locked);
			}
			Button button = GetComponent<Button>();
			if (button != null)
			{
				button.interactable = !locked;
			}
		}

		public void ShowCompleted()
		{
			if (CompletedMark != null)
			{
				CompletedMark.SetActive(true);
			}
			ShowProgress = false;
			ShowRushButton = false;
		}
	}
}
