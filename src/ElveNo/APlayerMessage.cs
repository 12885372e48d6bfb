using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A message from one player to another (greeting, gift, choice and its response...), with
	/// "key:value" params.
	/// </summary>
	[Serializable]
	public class APlayerMessage
	{
		// Param holding the ID of the card whose choices the message offers
		public static string cParamMessageCardChoice = "CardChoice";
		// Card tag param naming the choice that counts as declining
		public static string cCardTagParamMarkChoiceAsDecline = "MarkChoiceAsDecline";

		public int FromPlayer = -1;
		public int ToPlayer = -1;
		public PlayerMessageType MessageType;
		public List<string> Params = new List<string>();

		// Param holding the index of the choice picked (in a response)
		public static string cParamMessageChoiceIndex = "ChoiceIndex";

		/// <summary>
		/// The answer to a choice message: which choice of the card was picked.
		/// </summary>
		public static APlayerMessage CreateResponseMessage(int fromPlayer, int toPlayer, string cardID, int choiceIndex)
		{
			APlayerMessage msg = new APlayerMessage();
			msg.FromPlayer = fromPlayer;
			msg.ToPlayer = toPlayer;
			msg.MessageType = PlayerMessageType.PMT_ChoiceResponse;
			msg.Params.Add(cParamMessageCardChoice + ":" + cardID);
			msg.Params.Add(cParamMessageChoiceIndex + ":" + choiceIndex.ToString(System.Globalization.CultureInfo.InvariantCulture));
			return msg;
		}

		/// <summary>
		/// The value of the "key:value" param, or null.
		/// </summary>
		public string GetParam(string key)
		{
			string prefix = key + ":";
			foreach (string p in Params)
			{
				if (p.StartsWith(prefix, StringComparison.Ordinal))
				{
					return p.Substring(prefix.Length);
				}
			}
			return null;
		}

		public ACard GetChoiceCard(out string cardID)
		{
			cardID = GetParam(cParamMessageCardChoice);
			if (string.IsNullOrEmpty(cardID))
			{
				return null;
			}
			return ADeckManager.Instance.FindCardAuto(cardID, DeckZone.DZ_Definition);
		}

		/// <summary>
		/// Title "UI-PlayerMessage-&lt;type&gt;-Title" with the sender's nation, and as second title
		/// the sender's nation in the sender's colour.
		/// </summary>
		public string GetTitleText(out string titleText2, out Color titleColor)
		{
			APlayer sender = AGame.Instance.GetPlayer(FromPlayer);
			string senderName = (sender != null) ? sender.GetNationName(true) : "";
			titleText2 = senderName;
			titleColor = (sender != null) ? sender.GetPlayerColor(false) : Color.white;
			string format = AStringTable.Instance.GetString("UI-PlayerMessage-" + MessageType.ToString() + "-Title");
			return string.Format(format, senderName);
		}

		/// <summary>
		/// Body "UI-PlayerMessage-&lt;type&gt;-Body" with the sender's nation and the card's title;
		/// for a response, the effects text names the choice picked.
		/// </summary>
		public string GetBodyText(out string effectsText)
		{
			effectsText = "";
			APlayer sender = AGame.Instance.GetPlayer(FromPlayer);
			string senderName = (sender != null) ? sender.GetNationName(true) : "";
			string cardID;
			ACard card = GetChoiceCard(out cardID);
			string cardTitle = (card != null) ? card.GetCardTitle() : "";
			if (card != null && MessageType == PlayerMessageType.PMT_ChoiceResponse)
			{
				int choiceIndex;
				if (int.TryParse(GetParam(cParamMessageChoiceIndex), System.Globalization.NumberStyles.Integer, System.Globalization.CultureInfo.InvariantCulture, out choiceIndex))
				{
					effectsText = card.GetChoiceTitle(choiceIndex);
				}
			}
			string format = AStringTable.Instance.GetString("UI-PlayerMessage-" + MessageType.ToString() + "-Body");
			return string.Format(format, senderName, cardTitle);
		}
	}
}
