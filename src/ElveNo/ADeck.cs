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
			// Current gets Count copies of every definition card; History starts over
			Current.Clear();
			History.Clear();
			foreach (ACard def in Definition)
			{
				for (int i = 0; i < Math.Max(1, def.Count); i++)
				{
					Current.Add(new ACard(def));
				}
			}
			if (!MaintainOrderWhenShuffled)
			{
				ACard.ShuffleList(Current, AGame.Instance.GameRand);
			}
		}

		public ACard Draw(APlayer forPlayer)
		{
			return DrawFiltered("", forPlayer);
		}

		public ACard DrawFiltered(string filter, APlayer forPlayer)
		{
			// The first card of Current that has the filter tag (any card for an empty filter) and
			// whose prerequisites the player meets goes to History and is returned.
			for (int pass = 0; pass < 2; pass++)
			{
				for (int i = 0; i < Current.Count; i++)
				{
					ACard c = Current[i];
					if (!string.IsNullOrEmpty(filter) && !c.HasTag(filter))
					{
						continue;
					}
					if (forPlayer != null && c.Prereqs.Count > 0 && c.CanPlay(null, true, null, true, forPlayer, true, true) == CanPlayResult.CPR_NoValidChoices)
					{
						continue;
					}
					Current.RemoveAt(i);
					History.Add(c);
					return c;
				}
				// Nothing left to draw: a deck that reshuffles when empty tries once more
				if (pass == 0 && ReshuffleWhenEmpty && Definition.Count > 0)
				{
					ResetShuffle();
					continue;
				}
				break;
			}
			return null;
		}

		#endregion

		#region Setup

		public void Validate()
		{
			if (string.IsNullOrEmpty(DeckName))
			{
				ALogger.LogWarning("Deck without a name!");
			}
			HashSet<string> ids = new HashSet<string>();
			foreach (ACard c in Definition)
			{
				if (string.IsNullOrEmpty(c.ID))
				{
					ALogger.LogWarningFormat("Deck {0} has a card without an ID", DeckName);
					continue;
				}
				if (!ids.Add(c.ID))
				{
					ALogger.LogWarningFormat("Deck {0} defines card {1} twice", DeckName, c.ID);
				}
				if (c.ExecutionType == CardEffectExecutionType.CX_Choice && c.Choices.Count == 0)
				{
					ALogger.LogWarningFormat("Deck {0}: choice card {1} has no choices", DeckName, c.ID);
				}
			}
		}

		public void PostSerialize()
		{
			// Rebuilds what the serializer leaves out: tag lookups and effect payload wrappers
			foreach (List<ACard> zone in new List<ACard>[] { Definition, Current, History })
			{
				if (zone == null)
				{
					continue;
				}
				foreach (ACard c in zone)
				{
					if (c.CardTags == null)
					{
						c.CardTags = new ATagDict();
					}
					c.CardTags.UpdateTags();
					foreach (ACardChoice choice in c.Choices)
					{
						foreach (ACardEffect eff in choice.Effects)
						{
							eff.PayloadWrapper = new AStringWrapper(eff.Payload);
						}
					}
				}
			}
		}

		public void GenerateImports()
		{
			// A card naming another in Import takes that card's choices, prerequisites and linked
			// cards where it has none of its own, and the tags it lacks.
			foreach (ACard c in Definition)
			{
				if (string.IsNullOrEmpty(c.Import))
				{
					continue;
				}
				ACard source = FindFirstCardByName(c.Import, DeckZone.DZ_Definition);
				if (source == null)
				{
					source = ACard.FindFromText(c.Import);
				}
				if (source == null || source == c)
				{
					ALogger.LogWarningFormat("Deck {0}: card {1} imports unknown card {2}", DeckName, c.ID, c.Import);
					continue;
				}
				if (c.Choices.Count == 0)
				{
					foreach (ACardChoice choice in source.Choices)
					{
						c.Choices.Add(new ACardChoice(choice));
					}
				}
				if (c.Prereqs.Count == 0)
				{
					c.Prereqs.AddRange(source.Prereqs);
				}
				if (c.LinkedCards.Count == 0)
				{
					c.LinkedCards.AddRange(source.LinkedCards);
				}
				if (string.IsNullOrEmpty(c.Subtype))
				{
					c.Subtype = source.Subtype;
				}
				foreach (string tag in source.CardTags.Tags)
				{
					if (!c.CardTags.HasTag(tag))
					{
						c.CardTags.AddTag(tag);
					}
				}
				// Imported once
				c.Import = null;
			}
		}

		public Sprite LoadCardBackSprite(out bool needsPortraitOrientation)
		{
			needsPortraitOrientation = false;
			if (string.IsNullOrEmpty(CardBackSpriteName))
			{
				return null;
			}
			return Resources.Load<Sprite>("Cards/Backs/" + CardBackSpriteName);
		}

		#endregion
	}
}
