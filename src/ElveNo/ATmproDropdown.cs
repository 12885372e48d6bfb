/*
 * A TMP dropdown that records each item GameObject as it is created. After opening on click or
 * submit, it passes that list and ContextID to DropdownCreatedCallback. The list is cleared when
 * the dropdown list is destroyed.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace ElveNo
{
	/** @ingroup UIMisc */
	public class ATmproDropdown : TMP_Dropdown
	{
		//custom properties

		public OnDropdownCreated DropdownCreatedCallback;
		public string ContextID;
		protected List<GameObject> ItemList = new List<GameObject>();


		public override void OnPointerClick(PointerEventData eventData)
		{
			// Show runs first so CreateItem has filled ItemList before the callback receives it.
			Show();
			if (DropdownCreatedCallback != null)
			{
				DropdownCreatedCallback(ItemList, ContextID);
			}
		}

		public override void OnSubmit(BaseEventData eventData)
		{
			Show();
			if (DropdownCreatedCallback != null)
			{
				DropdownCreatedCallback(ItemList, ContextID);
			}
		}

		protected override DropdownItem CreateItem(DropdownItem itemTemplate)
		{
			DropdownItem newItem = base.CreateItem(itemTemplate);
			ItemList.Add(newItem.gameObject);
			return newItem;
		}

		protected override void DestroyDropdownList(GameObject dropdownList)
		{
			// Cleared before the base destroys the items, so the list never holds destroyed
			// objects between openings.
			ItemList.Clear();
			base.DestroyDropdownList(dropdownList);
		}
	}

}
