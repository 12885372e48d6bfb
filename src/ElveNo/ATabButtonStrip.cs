/*
 * Builds a row of tab buttons for options panels and keeps one tab picked. AddTab creates a button
 * per panel, finds its optional On and Off children, and routes clicks from the root, On and Off
 * buttons to PickTab with that tab's index. PickTab only records the requested index and opens a
 * hotkey reload prompt. The switch itself happens in ReloadAndPickTab, which reloads hotkey
 * mappings, unpicks the current tab and picks the new one through SetTabState.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	public class ATabButtonStrip : MonoBehaviour
	{
		public GameObject TabButtonPrefab;
		public Sprite TabIconPicked;
		public Sprite TabIconDefault;
		public List<TabPair> TabCollection = new List<TabPair>();

		public string ButtonOnRootName = "On";
		public string ButtonOffRootName = "Off";
		public string ButtonLabelName = "Label";
		/// <summary>
		/// Index requested by the latest PickTab, held until ReloadAndPickTab applies it.
		/// </summary>
		protected int NewTabIndex;

		protected int CurrentTabIndex { get; set; }
		protected bool HasBeenSetup;

		/// <summary>
		/// One tab's button objects and content panel. The root, On and Off buttons are each
		/// optional, and TabIndex is the tab's position in TabCollection.
		/// </summary>
		public class TabPair
		{
			public GameObject TabRoot;
			public Button RootButton;

			public GameObject OnRoot;
			public Button OnButton;
			public GameObject OffRoot;
			public Button OffButton;

			public GameObject TabContent;
			public int TabIndex;
			public string TabName;
			public bool EnableHotkeyButtons;
		}

		public void AddTab(GameObject tabPanel, AOptionTab optionTab)
		{
			ATabButtonStrip.TabPair thisTabPair = new ATabButtonStrip.TabPair();

			thisTabPair.TabContent = tabPanel;
			thisTabPair.TabName = optionTab.name;
			thisTabPair.EnableHotkeyButtons = optionTab.EnableHotkeyButtons;

			// Instantiate and parent button
			GameObject newButton = Instantiate(TabButtonPrefab, transform);
			if (newButton == null)
			{
				ALogger.LogWarning(string.Format("Unable to create new Tab Button for {0}", tabPanel));
				return;
			}

			// The index is the list position the pair is about to take; for example, the third tab
			// added gets 2. The click lambdas read it when they fire.
			thisTabPair.TabIndex = TabCollection.Count;

			thisTabPair.TabRoot = newButton;
			thisTabPair.RootButton = thisTabPair.TabRoot.GetComponent<Button>();
			if (thisTabPair.RootButton != null)
			{
				thisTabPair.RootButton.onClick.AddListener(delegate {
					PickTab(thisTabPair.TabIndex);
				});
			}

			Transform onRootTransform = thisTabPair.TabRoot.transform.Find(ButtonOnRootName);
			if (onRootTransform != null)
			{
				thisTabPair.OnRoot = onRootTransform.gameObject;
				thisTabPair.OnButton = thisTabPair.OnRoot.GetComponent<Button>();
				if (thisTabPair.OnButton != null)
				{
					thisTabPair.OnButton.onClick.AddListener(delegate {
						PickTab(thisTabPair.TabIndex);
					});
				}
			}

			Transform offRootTransform = thisTabPair.TabRoot.transform.Find(ButtonOffRootName);
			if (offRootTransform != null)
			{
				thisTabPair.OffRoot = offRootTransform.gameObject;
				thisTabPair.OffButton = thisTabPair.OffRoot.GetComponent<Button>();
				if (thisTabPair.OffButton != null)
				{
					thisTabPair.OffButton.onClick.AddListener(delegate {
						PickTab(thisTabPair.TabIndex);
					});
				}
			}


			// Set name / localize
			LocalizeTabName(thisTabPair);

			// Add to list
			TabCollection.Add(thisTabPair);

			// CurrentTabIndex starts at 0, so the first tab added shows as picked and the later
			// ones start hidden.
			if (CurrentTabIndex == thisTabPair.TabIndex)
			{
				SetTabState(thisTabPair.TabIndex, true);
			}
			else
			{
				SetTabState(thisTabPair.TabIndex, false);
			}
		}

		public void LocalizedTabNames()
		{
			foreach (ATabButtonStrip.TabPair tabPair in TabCollection)
			{
				LocalizeTabName(tabPair);
			}
		}

		protected void LocalizeTabName(ATabButtonStrip.TabPair tabPair)
		{
			// The key is "UI-Options-" plus the option tab's object name. The text goes to the
			// child named ButtonLabelName under each button that is present.
			string locName = "UI-Options-" + tabPair.TabName;
			string labelText = AStringTable.Instance.GetString(locName);

			if (tabPair.RootButton != null)
			{
				AUIHelpers.SetChildText(tabPair.RootButton.transform, ButtonLabelName, labelText);
			}

			if (tabPair.OnButton != null)
			{
				AUIHelpers.SetChildText(tabPair.OnButton.transform, ButtonLabelName, labelText);
			}

			if (tabPair.OffButton != null)
			{
				AUIHelpers.SetChildText(tabPair.OffButton.transform, ButtonLabelName, labelText);
			}
		}

		protected Button FetchActiveButton(ATabButtonStrip.TabPair tabPair)
		{
			// Prefers the root button, then the On button if it is active, and otherwise returns
			// the Off button, which may be null.
			if (tabPair.RootButton != null)
			{
				return tabPair.RootButton;
			}

			if (tabPair.OnButton != null && tabPair.OnButton.gameObject.activeSelf)
			{
				return tabPair.OnButton;
			}

			return tabPair.OffButton;
		}

		private void SafeStart()
		{
			HasBeenSetup = true;
		}

		protected void SetTabState(int index, bool picked)
		{
			TabPair tabPair = TabCollection[index];

			// Set Content Active
			tabPair.TabContent.SetActive(picked);

			// Set Icon
			Button activeButton = FetchActiveButton(tabPair);
			// Icons are swapped only when both sprites are assigned.
			if (activeButton != null && TabIconPicked != null && TabIconDefault != null)
			{
				activeButton.image.sprite = picked ? TabIconPicked : TabIconDefault;
			}

			// When both roots exist, the On and Off roots take opposite states, so only one of
			// them shows at a time.
			if (tabPair.OnRoot != null)
			{
				tabPair.OnRoot.SetActive(picked);
			}

			if (tabPair.OffRoot != null)
			{
				tabPair.OffRoot.SetActive(!picked);
			}

			bool showHotkeyButtons = picked && tabPair.EnableHotkeyButtons;
			// Only the picked tab decides whether hotkey buttons show.
			if (picked)
			{
				AOptionsDialog.Instance.SetHotkeyButtonsActive(showHotkeyButtons);
			}
		}

		public void PickTab(int index)
		{
			NewTabIndex = index;
			AOptionsManager.OpenYorNReloadHotkeyDialog(ReloadAndPickTab);
		}

		/// <summary>
		/// Destroys each tab's button objects and empties the list; the content panels passed to
		/// AddTab are not destroyed.
		/// </summary>
		public void DeleteAllButtons()
		{
			foreach (ATabButtonStrip.TabPair tabPair in TabCollection)
			{
				if (tabPair.OnRoot != null)
				{
					Destroy(tabPair.OnRoot.gameObject);
				}

				if (tabPair.OffRoot != null)
				{
					Destroy(tabPair.OffRoot.gameObject);
				}

				if (tabPair.TabRoot != null)
				{
					Destroy(tabPair.TabRoot.gameObject);
				}
			}

			TabCollection.Clear();
		}

		protected void ReloadAndPickTab()
		{
			AOptionsManager.ReloadHotkeyMappings();

			// The old tab is unpicked before the new one is picked. So if both are the same tab,
			// it ends up picked and sets the hotkey buttons' state.
			SetTabState(CurrentTabIndex, false);
			CurrentTabIndex = NewTabIndex;
			SetTabState(CurrentTabIndex, true);
		}
	}
}
