/*
 * Shows and toggles a reminder identified by ReminderType and RemID. RefreshUI shows the panel
 * with one of two icons according to the player's status for that reminder. A left click while the
 * SetReminder hotkey is held toggles the visualized player's status, calls OnSetCallback with this
 * component, then redraws.
 */
using DataStoreKeyword = ATag.DataStoreKeyword;
using DataStoreKeywordCount = ATag.DataStoreKeywordCount;
using ParticleSystemSubEmitterProperties = UnityEngine.ParticleSystemSubEmitterProperties;
using TMP_ColorGradient = TMPro.TMP_ColorGradient;
using TMP_Dropdown = TMPro.TMP_Dropdown;
using TMP_FontAsset = TMPro.TMP_FontAsset;
using TMP_InputField = TMPro.TMP_InputField;
using TMP_Text = TMPro.TMP_Text;
using TMP_VertexDataUpdateFlags = TMPro.TMP_VertexDataUpdateFlags;
using TMPro_FontAssetUtilities = TMPro.TMPro_FontAssetUtilities;



using UnityEngine;
using UnityEngine.UI;



using TMPro;
using UnityEngine.EventSystems;


using Ceras;
using Ceras.Formatters;





namespace ElveNo
{
	public class APlayerReminderClickable : MonoBehaviour, IPointerClickHandler
	{
		public PlayerReminderType ReminderType;
		public string RemID;

		public ReminderStatusCallback OnSetCallback;

		public GameObject ReminderContainerPanel;
		public GameObject IconSet;
		public GameObject IconActivated;

		public void RefreshUI(APlayer plr)
		{
			string reminderKey = plr.GetReminderKey(ReminderType, RemID);
			PlayerReminderStatus status = plr.GetReminderStatus(reminderKey);

			// Set and Activated each show the panel with their own icon; any other status hides
			// the whole panel and leaves the icons as they were.
			if(status == PlayerReminderStatus.PRS_Set){
				ReminderContainerPanel.SetActive(true);
				IconSet.SetActive(true);
				IconActivated.SetActive(false);
			}
			else if(status == PlayerReminderStatus.PRS_Activated){
				ReminderContainerPanel.SetActive(true);
				IconSet.SetActive(false);
				IconActivated.SetActive(true);
			}
			else{
				ReminderContainerPanel.SetActive(false);
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if(IsClickable == false){
				return;
			}

			if ((eventData.button == PointerEventData.InputButton.Left))
			{
				if (AInputHandler.GetHotkey(HotkeyType.SetReminder))
				{
					APlayer plr = AGame.Instance.GetVisualizedPlayer();

					string reminderKey = plr.GetReminderKey(ReminderType, RemID);
					PlayerReminderStatus status = plr.GetReminderStatus(reminderKey);
					// Any status other than None, Activated included, goes back to None, so a
					// click only ever sets or clears the reminder.
					if(status == PlayerReminderStatus.PRS_None){
						plr.SetReminderStatus(reminderKey, PlayerReminderStatus.PRS_Set);
					}
					else{
						plr.SetReminderStatus(reminderKey, PlayerReminderStatus.PRS_None);
					}
					if (OnSetCallback != null)
					{
						OnSetCallback(this);
					}
					RefreshUI(plr);
				}
			}
		}
		/// <summary>
		/// When false, every click is ignored before the mouse button or hotkey is checked.
		/// </summary>
		public bool IsClickable = true;
	}
}
