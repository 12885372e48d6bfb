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

		public static APlayerMessage CreateResponseMessage(int fromPlayer, int toPlayer, string cardID, int choiceIndex)
		{
			throw new NotImplementedException("unwritten: APlayerMessage.CreateResponseMessage");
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

		public string GetTitleText(out string titleText2, out Color titleColor)
		{
			throw new NotImplementedException("unwritten: APlayerMessage.GetTitleText");
		}

		public string GetBodyText(out string effectsText)
		{
			throw new NotImplementedException("unwritten: APlayerMessage.GetBodyText");
		}
	}
}
