using System;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Holds one deck; the containers are children of the deck manager.
	/// </summary>
	public class ADeckContainer : MonoBehaviour
	{
		public ADeck Deck;
		public bool ShuffleAtGameStart;

		// The deck's XML (root ADeck), read when no deck is set
		public TextAsset DeckXML;

		/// <summary>
		/// Loads the deck (when only its XML is set) and registers it with the deck manager above.
		/// </summary>
		public void Awake()
		{
			if (Deck == null && DeckXML != null)
			{
				XmlSerializer serializer = new XmlSerializer(typeof(ADeck));
				using (var stream = AGame.GenerateStreamFromString(DeckXML.text))
				{
					Deck = serializer.Deserialize(stream) as ADeck;
				}
			}
			if (Deck == null)
			{
				ALogger.LogWarningFormat("Deck container {0} has no deck", gameObject.name);
				return;
			}
			ADeckManager manager = ADeckManager.Instance != null ? ADeckManager.Instance : GetComponentInParent<ADeckManager>();
			if (manager != null)
			{
				manager.RegisterDeck(Deck, true);
			}
		}

		public ADeck GetDeck()
		{
			return Deck;
		}

		public void SetDeck(ADeck deck)
		{
			Deck = deck;
		}
	}
}
