using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo { 
    /// <summary>
    /// One candidate source for a weighted draw: only entries at the highest priority are
    /// considered, then chosen by weight.
    /// </summary>
    public class AMultiDeckEntry
    {
        public ADeck Deck;
        public float Weight;
        public int Priority;

    }

    public class AMultiDeck
    {
        /// <summary>
        /// Suffixes joined to SourceKey to build the AGameData keys read for each source.
        /// </summary>
        public static string cDeckDisable = "DeckDisable";
        public static string cDeckWeight = "DeckWeight";
        public static string cDeckPriority = "DeckPriority";
        public static string cDeckName = "DeckName";

        protected string SourceKey;
        protected List<AMultiDeckEntry> Decks = new List<AMultiDeckEntry>();

        /// <summary>
        /// Adds one entry from the object's AGameData. An empty deck name, an empty Current zone or
        /// the disable flag adds nothing. Weight defaults to 1, and priority is whatever
        /// GetFloatValueAsInt gives for the key.
        /// </summary>
        public void PopulateSource(GameObject srcObj, ADeck defaultDeck = null)
        {
            AGameData d = srcObj.GetComponent<AGameData>();
            if(d == null)
            {
                return;
            }

            ADeck deck = defaultDeck;
            if (deck == null)
            {
                //first get the deck
                string deckNameKey = string.Format("{0}{1}", SourceKey, cDeckName);
                string deckName = d.GetStringValue(deckNameKey);
                if(String.IsNullOrEmpty(deckName))
                {
                    //this lets us place multideck containers on the terrain of the location, and then just empty them when we want to not use them.
                    return;
                }
                // GetDeck returns null for unknown or per-player names, which then add nothing.
                deck = ADeckManager.Instance.GetDeck(deckName);
                if (deck == null)
                    return;
            }

            if (deck.Current.Count == 0)
                return;

            string checkKeyForDeckDisable = string.Format("{0}{1}", SourceKey, cDeckDisable);
            if (d.GetFloatValueAsBool(checkKeyForDeckDisable))
                return;


            //see if we ahve a weight
            string checkKeyForDeckWeight = string.Format("{0}{1}", SourceKey, cDeckWeight);
            float deckWeight = d.GetFloatValue(checkKeyForDeckWeight,1.0f);

            //see if we ahve a priority
            string checkKeyForDeckPriority = string.Format("{0}{1}", SourceKey, cDeckPriority);
            int deckPriority = d.GetFloatValueAsInt(checkKeyForDeckPriority);

            AMultiDeckEntry newDeck = new AMultiDeckEntry();
            newDeck.Deck = deck;
            newDeck.Weight = deckWeight;
            newDeck.Priority = deckPriority;

            Decks.Add(newDeck);
        }

        /// <summary>
        /// SourceKey must be set first because PopulateSource builds its keys from it; only the
        /// location gets the default deck.
        /// </summary>
        public void Populate(ALocation popLoc, string deckSourceKey, ADeck defaultDeck)
        {
            SourceKey = deckSourceKey;
            PopulateSource(popLoc.gameObject, defaultDeck);

            //then take a look at all the entities, populate from those. 
            foreach(AEntity entity in popLoc.Entities)
            {
                if (!entity.IsEliminated())
                {
                    PopulateSource(entity.gameObject);
                }
            }
        }

        /// <summary>
        /// PickDeck returns null when no entry qualifies, so callers must ensure at least one
        /// positive-weight entry exists.
        /// </summary>
        public ACard Draw(APlayer activePlayer)
        {
            ADeck deckToDrawFrom = PickDeck();
            return deckToDrawFrom.Draw(activePlayer);
        }

        public int GetHighestPriority()
        {
            // With no entries this stays int.MinValue.
            int highestPriority = int.MinValue;
            foreach (AMultiDeckEntry deck in Decks)
            {
                if(deck.Priority > highestPriority)
                {
                    highestPriority = deck.Priority;
                }
            }
            return highestPriority;
        }

        public ADeck PickDeck()
        {
            //lets implement a simple weighted selection method so that we take the total weights, then draw a random number between 0 and that number and see which ones match.
            //this does not accurately reflect drop rate 

            List<ADeck> possibleDecks = new List<ADeck>();
            List<float> possibleWeights = new List<float>();

            //get the highest priority first, then filter out everything that is lower.
            int maxPriority = GetHighestPriority();

            float totalWeight = 0;

            // Lower-priority entries drop out whatever their weight, e.g. priorities 2,2,1 leave
            // only the two priority-2 entries.
            foreach (AMultiDeckEntry deckEntry in Decks)
            {
                if(deckEntry.Priority < maxPriority)
                {
                    continue;
                }

                if(deckEntry.Weight <= 0.0)
                {
                    ALogger.LogWarningFormat("AMultiDeck.PickDeck - weight is {0} but must be positive!", deckEntry.Weight);
                    continue;
                }

                possibleDecks.Add(deckEntry.Deck);
                possibleWeights.Add(deckEntry.Weight);

                totalWeight += deckEntry.Weight;
            }

            if (possibleDecks.Count == 0)
            {
                return null;
            }

            if(possibleDecks.Count == 1)
            {
                return possibleDecks[0];
            }

            // Weights 1 and 3 give total 4: values below 1 pick the first deck, 1 up to 4 the
            // second, so 25% and 75%.
            float randomWeight = AMath.GetRandomRange(AGame.Instance.GameRand, 0, 1.0f) * totalWeight;

            float runningWeight = 0;
            //the random number is a value between 0 and the total weight of all decks. . . the [0-r1] are for the first deck , (r1-r2] for 2nd etc
            for (int i = 0; i < possibleDecks.Count; i++)
            {
                runningWeight += possibleWeights[i];
                if (randomWeight < runningWeight)
                {
                    return possibleDecks[i];
                }
            }


            ALogger.LogWarningFormat("AMultiDeck.PickDeck - got to end of random loop without finding a deck! {0} possible", possibleDecks.Count);

            return null;
        }

        public int GetSourceCount()
        {
            return Decks.Count;
        }

        public List<ADeck> GetAllDecks()
        {
            
            List<ADeck> deckList= new List<ADeck>();

            foreach(AMultiDeckEntry entry in Decks)
            {
                deckList.Add(entry.Deck);
            }

            return deckList;
        }
    }
}
