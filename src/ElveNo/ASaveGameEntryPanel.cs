using System;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// One save slot's entry in the save/load dialog.
	/// </summary>
	public class ASaveGameEntryPanel : MonoBehaviour
	{
		public Button SlotButton;
		public Button DeleteButton;
		public GameObject NameText;
		public GameObject TimestampText;
		public GameObject TurnText;

		public ASaveGameInfo SaveInfo;
		public int SlotIndex;

		/// <summary>
		/// Shows the save's summary; a click on the entry picks the slot and the delete button
		/// asks to delete it.
		/// </summary>
		public void Initialize(ASaveLoadDialogPanel parentPanel, ASaveGameInfo saveInfo, int slotIndex)
		{
			SaveInfo = saveInfo;
			SlotIndex = slotIndex;

			string name = saveInfo.GetFilename();
			if (saveInfo.RealPlayers != null && saveInfo.RealPlayers.Count > 0)
			{
				name = saveInfo.RealPlayers[0].PlayerName;
			}
			if (saveInfo.IsAutoSave)
			{
				name = AStringTable.Instance.GetString("UI-SaveLoad-AutoSave") + " " + name;
			}
			string turnText = string.Format(AStringTable.Instance.GetString("UI-SaveLoad-TurnFormat"), saveInfo.TurnCount);
			if (NameText != null)
			{
				AUIHelpers.SetUIText(NameText, name);
				AUIHelpers.SetUIText(TimestampText, saveInfo.Timestamp.ToString());
				AUIHelpers.SetUIText(TurnText, turnText);
			}
			else
			{
				// An entry with a single text shows the whole summary in it.
				AUIHelpers.SetFirstChildTMPTextOrTextRecursively(transform, string.Format("{0} - {1} - {2}", name, turnText, saveInfo.Timestamp));
			}

			// Without a slot button of its own, the entry's own button picks the slot.
			Button slotButton = (SlotButton != null) ? SlotButton : GetComponent<Button>();
			if (slotButton != null)
			{
				slotButton.onClick.RemoveAllListeners();
				slotButton.onClick.AddListener(() => { parentPanel.OnSlotClicked(slotIndex); });
			}
			if (DeleteButton != null)
			{
				DeleteButton.onClick.RemoveAllListeners();
				DeleteButton.onClick.AddListener(() => { parentPanel.OnDeleteClicked(slotIndex); });
			}
		}
	}
}
