using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// A pop-up list menu of entries; reports the chosen entry's payload through a delegate.
	/// </summary>
	public class AMenu : MonoBehaviour
	{
		// The entry template (a button with a text) and where the entries go
		public GameObject EntryPrefab;
		public GameObject EntryContainer;

		protected MenuSelectionDelegate SelectionDelegate;
		protected GameObject TargetObj;

		/// <summary>
		/// One button per entry at the position (a width below zero keeps the prefab's width); a
		/// click hands the entry's payload and the target to the delegate.
		/// </summary>
		public void Open(List<AMenuSelectEntry> entries, GameObject targetObj, float xPos, float yPos, float menuWidth, MenuSelectionDelegate selectionDelegate)
		{
			SelectionDelegate = selectionDelegate;
			TargetObj = targetObj;
			transform.localPosition = new Vector3(xPos, yPos, 0f);
			RectTransform rect = GetComponent<RectTransform>();
			if (menuWidth >= 0f && rect != null)
			{
				rect.sizeDelta = new Vector2(menuWidth, rect.sizeDelta.y);
			}
			GameObject container = (EntryContainer != null) ? EntryContainer : gameObject;
			for (int i = 0; i < entries.Count; i++)
			{
				AMenuSelectEntry entry = entries[i];
				GameObject entryObj = AUIHelpers.CreateUIPrefabFromObj(EntryPrefab, container, i, null, entry.DisplayText);
				entryObj.name = "Entry" + i;
				Button button = entryObj.GetComponent<Button>();
				if (button != null)
				{
					button.onClick.AddListener(() => OnEntrySelected(entry));
				}
			}
			gameObject.SetActive(true);
		}

		public void OnEntrySelected(AMenuSelectEntry entry)
		{
			if (SelectionDelegate != null)
			{
				SelectionDelegate(entry.Payload, TargetObj);
			}
		}

		public void Close()
		{
			SelectionDelegate = null;
			gameObject.SetActive(false);
			Destroy(gameObject);
		}
	}
}
