using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A named deck of cards with its zones: Definition (every card the deck holds), Current (still
	/// to draw) and History (drawn). Saved as itself (see ADeckManager.Capture).
	/// </summary>
	[Serializable]
	public class ADeck
	{
		public string DeckName;

		public List<ACard> Current = new List<ACard>();
		public List<ACard> History = new List<ACard>();
		public List<ACard> Definition = new List<ACard>();

		public bool ReshuffleWhenEmpty;
		public bool MaintainOrderWhenShuffled;
		public bool DebugDeck;

		// Each player gets an own copy of this deck
		public bool PerPlayer;

		public string CardBackSpriteName;

		/// <summary>
		/// The deck container among the children of managerObj holding the deck named deckName.
		/// </summary>
		public static ADeckContainer GetDeckContainer(string deckName, GameObject managerObj)
		{
			if (managerObj == null)
			{
				return null;
			}
			Transform deckParent = managerObj.transform;
			int childCount = deckParent.childCount;
			for (int i = 0; i < childCount; i++)
			{
				ADeckContainer dc = deckParent.GetChild(i).gameObject.GetComponent<ADeckContainer>();
				if (dc == null || dc.GetDeck() == null)
				{
					continue;
				}
				if (string.Compare(deckName, dc.GetDeck().DeckName) == 0)
				{
					return dc;
				}
			}
			return null;
		}

		#region Zones

		/// <summary>
		/// The list of a zone; DZ_AnyNormal gives a new list of Current then History.
		/// </summary>
		public List<ACard> GetCardListByZone(DeckZone zone, bool warnIfInvalid = true)
		{
			switch (zone)
			{
				case DeckZone.DZ_Current:
					return Current;
				case DeckZone.DZ_History:
					return History;
				case DeckZone.DZ_Definition:
					return Definition;
				case DeckZone.DZ_AnyNormal:
					List<ACard> retval = new List<ACard>(Current);
					retval.AddRange(History);
					return retval;
			}
			if (warnIfInvalid)
			{
				ALogger.LogWarningFormat("GetCardListByZone {0}: unknown zone {1}", DeckName, zone);
			}
			return null;
		}

		public ACard FindFirstCardByName(string cardName, DeckZone zone)
		{
			List<ACard> cards = GetCardListByZone(zone);
			if (cards == null)
			{
				return null;
			}
			foreach (ACard c in cards)
			{
				if (c != null && c.ID == cardName)
				{
					return c;
				}
			}
			return null;
		}

		public IEnumerable<ACard> FindCards(string cardName, DeckZone zone)
		{
			List<ACard> found = new List<ACard>();
			List<ACard> cards = GetCardListByZone(zone);
			if (cards != null)
			{
				foreach (ACard c in cards)
				{
					if (c != null && c.ID == cardName)
					{
						found.Add(c);
					}
				}
			}
			return found;
		}

		public IEnumerable<ACard> FindAllByTag(string tag, DeckZone zone)
		{
			List<ACard> found = new List<ACard>();
			List<ACard> cards = GetCardListByZone(zone);
			if (cards != null)
			{
				foreach (ACard c in cards)
				{
					if (c != null && c.HasTag(tag))
					{
						found.Add(c);
					}
				}
			}
			return found;
		}

		/// <summary>
		/// Adds the number of cards per layer in the zone to layerCounts.
		/// </summary>
		public void GetLayerCounts(Dictionary<int, int> layerCounts, DeckZone zone)
		{
			List<ACard> cards = GetCardListByZone(zone);
			if (cards == null)
			{
				return;
			}
			foreach (ACard c in cards)
			{
				int count;
				layerCounts.TryGetValue(c.Layer, out count);
				layerCounts[c.Layer] = count + 1;
			}
		}

		public IEnumerable<ACard> GetCardsInLayer(DeckZone zone, int layer)
		{
			List<ACard> found = new List<ACard>();
			List<ACard> cards = GetCardListByZone(zone);
			if (cards != null)
			{
				foreach (ACard c in cards)
				{
					if (c.Layer == layer)
					{
						found.Add(c);
					}
				}
			}
			return found;
		}

		public void AddCardCopy(ACard card, DeckZone zone)
		{
			List<ACard> cards = GetCardListByZone(zone);
			if (cards == null || zone == DeckZone.DZ_AnyNormal)
			{
				ALogger.LogWarningFormat("AddCardCopy {0}: cannot add to zone {1}", DeckName, zone);
				return;
			}
			cards.Add(new ACard(card));
		}

		#endregion

		#region Drawing

		public void ResetShuffle()
		{
			throw new NotImplementedException("unwritten: ADeck.ResetShuffle");
		}

		public ACard Draw(APlayer forPlayer)
		{
			throw new NotImplementedException("unwritten: ADeck.Draw");
		}

		public ACard DrawFiltered(string filter, APlayer forPlayer)
		{
			throw new NotImplementedException("unwritten: ADeck.DrawFiltered");
		}

		#endregion

		#region Setup

		public void Validate()
		{
			throw new NotImplementedException("unwritten: ADeck.Validate");
		}

		public void PostSerialize()
		{
			throw new NotImplementedException("unwritten: ADeck.PostSerialize");
		}

		public void GenerateImports()
		{
			throw new NotImplementedException("unwritten: ADeck.GenerateImports");
		}

		public Sprite LoadCardBackSprite(out bool needsPortraitOrientation)
		{
			throw new NotImplementedException("unwritten: ADeck.LoadCardBackSprite");
		}

		#endregion
	}
}
