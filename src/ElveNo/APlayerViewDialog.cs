/*
 * Shows one player to the visualized player: the viewed player's name, their relationship with its
 * stored value, and only the diplomatic buttons that relationship allows. ShowPlayer must come
 * first, because it stores the player number that Refresh and every click read, and it wires each
 * button to its card. A click looks up the card by ID and sends it through the command manager as
 * an action from the visualized player against the viewed one.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace ElveNo
{
	/// <summary>
	/// The diplomacy view of one player.
	/// </summary>
	public class APlayerViewDialog : ADialogBase
	{
		public GameObject NameText;
		public GameObject RelationshipText;
		public GameObject DeclareWarButton;
		public GameObject MakePeaceButton;
		public GameObject OpenBordersButton;
		public GameObject CancelTreatyButton;

		// The diplomatic action cards the buttons play against the viewed player
		public static string cDeclareWarCard = "PLAYERACTIONS-DIPLO_DECLAREWAR";
		public static string cMakePeaceCard = "PLAYERACTIONS-DIPLO_MAKEPEACE";
		public static string cOpenBordersCard = "PLAYERACTIONS-DIPLO_OPENBORDERS";

		/// <summary>
		/// -1 until ShowPlayer sets it.
		/// </summary>
		protected int ViewedPlayerNum = -1;

		public void ShowPlayer(int playerNum)
		{
			ViewedPlayerNum = playerNum;
			SetupButton(DeclareWarButton, cDeclareWarCard);
			SetupButton(MakePeaceButton, cMakePeaceCard);
			SetupButton(OpenBordersButton, cOpenBordersCard);
			SetupButton(CancelTreatyButton, APlayer.cCancelTreatyAction);
			Refresh();
		}

		public void Refresh()
		{
			APlayer viewed = AGame.Instance.GetPlayer(ViewedPlayerNum);
			APlayer viewer = AGame.Instance.GetVisualizedPlayer();
			if (viewed == null || viewer == null)
			{
				return;
			}
			AUIHelpers.SetUIText(NameText, viewed.GetDisplayName());
			DiplomaticRelationship dr = viewer.GetDiplomaticRelationship(ViewedPlayerNum);
			// The label is the string-table entry for "UI-Diplomacy-" plus the enum name, then the
			// relationship value rounded to a whole number, so DR_War with 12.6 shows that entry
			// followed by "(13)".
			AUIHelpers.SetUIText(RelationshipText, string.Format("{0} ({1:0})", AStringTable.Instance.GetString("UI-Diplomacy-" + dr), viewer.GetRelationshipValue(ViewedPlayerNum)));
			if (DeclareWarButton != null)
			{
				// War can be declared from any state except war and self. Peace can be made only
				// at war, open borders offered only from none or peace, and the treaty cancelled
				// only under open borders.
				DeclareWarButton.SetActive(dr != DiplomaticRelationship.DR_War && dr != DiplomaticRelationship.DR_Self);
			}
			if (MakePeaceButton != null)
			{
				MakePeaceButton.SetActive(dr == DiplomaticRelationship.DR_War);
			}
			if (OpenBordersButton != null)
			{
				OpenBordersButton.SetActive(dr == DiplomaticRelationship.DR_None || dr == DiplomaticRelationship.DR_Peace);
			}
			if (CancelTreatyButton != null)
			{
				CancelTreatyButton.SetActive(dr == DiplomaticRelationship.DR_OpenBorders);
			}
		}

		protected void SetupButton(GameObject buttonObj, string cardID)
		{
			if (buttonObj == null)
			{
				return;
			}
			Button button = buttonObj.GetComponent<Button>();
			// Clearing first keeps a repeated ShowPlayer from stacking handlers, so one click
			// sends one card.
			button.onClick.RemoveAllListeners();
			button.onClick.AddListener(() => PlayDiplomaticAction(cardID));
		}

		/// <summary>
		/// Plays a diplomatic action card of the player on screen against the viewed player.
		/// </summary>
		public void PlayDiplomaticAction(string cardID)
		{
			APlayer viewer = AGame.Instance.GetVisualizedPlayer();
			APlayer viewed = AGame.Instance.GetPlayer(ViewedPlayerNum);
			ACard card = ADeckManager.Instance.FindCardAuto(cardID);
			if (viewer == null || viewed == null || card == null)
			{
				return;
			}
			ACommandManager.Instance.CommandSendPlayerAction(viewer.PlayerNum, card, viewed.PlayerNum);
		}
	}
}
