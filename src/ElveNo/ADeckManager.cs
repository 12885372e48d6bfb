using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using System.IO.Compression;
using System.Globalization;

namespace ElveNo { 
    /// <summary>
    /// Holds the shared deck definitions by name; per-player decks are copied out to each player by
    /// CreatePlayerDecks.
    /// </summary>
    public class ADeckManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so it is null for anything that runs before this component wakes.
        /// </summary>
        public static ADeckManager Instance;

        protected Dictionary<string, ADeck> Decks = new Dictionary<string, ADeck>();

        private void Awake()
        {
            Instance = this;
        }

        /// <summary>
        /// Each deck is validated and post-serialized even when addDuringRegistration is false;
        /// only the dictionary add is skipped. A duplicate name returns before either step.
        /// </summary>
        public void RegisterDeck(ADeck d, bool addDuringRegistration)
        {
            if(addDuringRegistration && Decks.ContainsKey(d.DeckName))
            {
                ALogger.LogWarningFormat("RegisterDeck - could not register deck with duplicate name {0}", d.DeckName);
                return;
            }

            //validate them before registering them.
            d.Validate();
            d.PostSerialize();

            if (addDuringRegistration) {    
                Decks.Add(d.DeckName, d);
            }
        }

        /// <summary>
        /// Tries the deck named by the text before the first '-', then, for names such as
        /// AC-GA-V1-XXXX, the deck named by the first two parts, e.g. "AC-GA".
        /// </summary>
        public ACard FindCardAuto(string fullCardName, DeckZone deckZone= DeckZone.DZ_Definition)
        {
            List<string> splitCardName = AGame.Split(fullCardName, '-');
            if(splitCardName.Count < 1) {
                //could not find the deck to check in.
                return null;
            }

            // The first lookup stays silent because a miss there is expected when the deck name
            // itself holds a dash.
            bool allowSilent = true;

            ACard c = FindCardFromDeck(splitCardName[0], fullCardName, deckZone, allowSilent);

            //sometimes we have decks/cards like AC-GA-V1-XXXX when the user has selected a deck named AC-GA, this is for those cases where we're checking for that.
            if(c == null)
            {
                // The fallback runs only when the first part names no deck at all; if that deck
                // exists and just lacks the card, null is returned.
                if(splitCardName.Count >= 3 && GetDeck(splitCardName[0],true)==null )
                {
                    string newName = string.Format("{0}-{1}", splitCardName[0], splitCardName[1]);
                    // The fallback logs on failure, since by now neither deck guess matched.
                    c = FindCardFromDeck(newName, fullCardName, deckZone, false);
                }
            }

            return c;
        }

        public ACard FindCardFromDeck(string deckName, string cardName, DeckZone deckZone, bool allowSilentFailure=false)
        {
            ADeck d = GetDeck(deckName, allowSilentFailure);
            if (d == null)
            {
                return null;
            }
            return d.FindFirstCardByName(cardName, deckZone);
        }

        /// <summary>
        /// Resolves a name to the shared deck, or to the given player's copy if the deck is
        /// per-player. playerNum -1 is refused here, though GetDeckByPlayer would read it as the
        /// current player.
        /// </summary>
        public ADeck GetDeckAuto(string deckName, int playerNum)
        {
            if (Decks.ContainsKey(deckName))
            {
                if (Decks[deckName].PerPlayer)
                {
                    //peron definition. requires a valid player number. . if no player num is given throw an error
                    if(playerNum == -1)
                    {
                        ALogger.LogWarningFormat("Cannot get generic version of per-player deck {0} from player {1}!", deckName, playerNum);
                        return null;
                    }

                    return GetDeckByPlayer(deckName, false, playerNum);
                }

                return Decks[deckName];
            }

            ALogger.LogWarningFormat("GetDeck {0}, could not find deck matching name!", deckName);
            return null;
        }

        /// <summary>
        /// Refuses per-player decks unless allowSilentFailure is set, in which case the shared
        /// definition is returned as it is.
        /// </summary>
        public ADeck GetDeck(string deckName, bool allowSilentFailure=false)
        {
            if (Decks.ContainsKey(deckName))
            {
                if (Decks[deckName].PerPlayer && !allowSilentFailure)
                {
                    //peron definition. cant get one of these
                    ALogger.LogWarningFormat("Cannot get generic version of per-player deck {0}!", deckName);
                    return null;
                }

                return Decks[deckName];
            }

            if (!allowSilentFailure)
            {
                ALogger.LogWarningFormat("GetDeck {0}, could not find deck matching name!", deckName);
            }
            return null;
        }

        /// <summary>
        /// playerNum -1 means the current player. The player's own deck list is searched, not this
        /// manager's dictionary.
        /// </summary>
        public ADeck GetDeckByPlayer(string deckName, bool allowSilentFailure = false, int playerNum=-1)
        {
            if(playerNum == -1)
            {
                playerNum = AGame.Instance.GetCurrentPlayerNum();
            }

            APlayer player = AGame.Instance.GetPlayer(playerNum);
            ADeck d = player.GetDeck(deckName);

            if(d != null)
            {
                return d;
            }


            if (!allowSilentFailure)
            {
                ALogger.LogWarningFormat("GetDeck {0}, could not find deck matching name!", deckName);
            }
            return null;
        }

        /// <summary>
        /// A passive card is played once more with the extra flags before it is taken from the zone
        /// list. With no affected entity it is removed without that step.
        /// </summary>
        public void RemoveCard(ACard targetCard, ADeck fromDeck, DeckZone deckZone, AEntity affectedEntity)
        {
            //need to make sure CX_Passive cards are properly removed
            if(targetCard.ExecutionType == CardEffectExecutionType.CX_Passive)
            {
                if(affectedEntity == null)
                {
                    ALogger.LogWarningFormat("Card {0} being removed is CX_Passive but has no affected entity", targetCard.ID);
                }
                else
                {
                    APlayer player = affectedEntity.GetPlayer();
                    targetCard.PlayPassive(affectedEntity, player,true,false);
                }

            }
            List<ACard> fromList = fromDeck.GetCardListByZone(deckZone);
            // Removes only the first matching reference; absent cards are ignored.
            fromList.Remove(targetCard);
        }

        /// <summary>
        /// Players are looked up by deck name; entities only when targetParam names the attachment
        /// deck; locations always give null.
        /// </summary>
        public ADeck GetTargetDeck(GameObject targetObj, string targetParam)
        {
            ALocation l = targetObj.GetComponent<ALocation>();
            AEntity e = targetObj.GetComponent<AEntity>();
            APlayer p = targetObj.GetComponent<APlayer>();

            ADeck d = null;

            //if this is for a location, entity, or player and the card wants to draw from a deck, then draw from that deck.
            if (l != null)
            {
                ALogger.LogWarningFormat("DeckManager::GetTargetDeck targeting a location, which no longer have decks");
            }
            else if (e != null && targetParam.Equals(AEntity.cAttachmentDeck))
            {
                d = e.Attachments;
            }
            else if (p != null)
            {
                d = p.GetDeck(targetParam);
            }
            else
            {
                ALogger.LogWarningFormat("GetTargetDeck can only target entity (attachment), has target {0} {1}", targetObj, targetParam);
            }

            return d;
        }

        public List<ADeck> GetTargetDecks(string targetText, AEntity effectExecutor, ACard fromCard, int targetLimit, string deckName, GameObject externalTargetObj, APlayer currPlayerOverride)
        {
            List<ADeck> found = new List<ADeck>();
            // Each target adds an entry, so the list can hold nulls for targets with no matching
            // deck.
            ACardTargetInfo target = ACardEffect.SplitTargetInfo(targetText, effectExecutor, null, targetLimit, externalTargetObj: externalTargetObj, currPlayerOverride: currPlayerOverride);

            foreach (GameObject targetObj in target.Targets)
            {
                //figure out what deck we're getting from
                ADeck targetDeck = Instance.GetTargetDeck(targetObj, deckName);
                found.Add(targetDeck);
            }

            return found;
        }

        /// <summary>
        /// Entities take the card as an attachment whatever targetParam is; locations go through
        /// GetTargetDeck, which returns null for them, so this branch returns false.
        /// </summary>
        public bool AddCardCopy(ACard cardToCopy, GameObject targetObj, string targetParam)
        {
            AEntity e = targetObj.GetComponent<AEntity>();
            if(e != null)
            {
                e.AddAttachment(cardToCopy);
                return true;
            }

            ALocation l = targetObj.GetComponent<ALocation>();
            if(l != null)
            {
                ADeck d = GetTargetDeck(targetObj, targetParam);
                if (d == null)
                {
                    return false;
                }

                d.AddCardCopy(cardToCopy, DeckZone.DZ_Current);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores references to the live managed decks, not copies, so later changes to those decks
        /// show in the captured list.
        /// </summary>
        public void Capture(List<ADeck> deckStates)
        {
            //do a capture of the current state of decks if they arent already there.

            deckStates.Clear();
            
            foreach(ADeck d in Decks.Values)
            {
                deckStates.Add(d);
            }

            
        }

        /// <summary>
        /// Matches on exact, case-sensitive deck name; the first match among the children wins.
        /// </summary>
        public ADeckContainer GetDeckContainer(string deckName)
        {
            Transform deckParent = this.transform;
            int childCount = deckParent.childCount;
            for (int i = 0; i < childCount; i++)
            {
                GameObject deckObject = deckParent.GetChild(i).gameObject;
                ADeckContainer dc = deckObject.GetComponent<ADeckContainer>(); 

                //this can happen if the prefab is broken
                if (dc == null)
                {
                    continue;
                }

                string name = dc.GetDeck().DeckName;
                if (string.Compare(deckName, name) == 0)
                    return dc;
            }

            return null;
        }

        /// <summary>
        /// Maps deck name to container object; on duplicates the first child is kept and later ones
        /// are logged.
        /// </summary>
        public Dictionary<string, GameObject> GetDeckMapping()
        {
            Dictionary<string, GameObject> map = new Dictionary<string, GameObject>();
            Transform deckParent = this.transform;
            int childCount = deckParent.childCount;
            for (int i = 0; i < childCount; i++)
            {
                GameObject deckObject = deckParent.GetChild(i).gameObject;

                ADeckContainer dc = deckObject.GetComponent<ADeckContainer>();

                //this can happen if the prefab is broken
                if(dc == null)
                {
                    continue;
                }

                string name = dc.GetDeck().DeckName;
                if (map.ContainsKey(name))
                {
                    //happens with a broken prefab that gets included. 
                    ALogger.LogWarningFormat("Could not add deck {0} on {1}. Duplicate Deck name", name, deckObject.name);
                }
                else
                {
                    map.Add(name, deckObject);
                }
            }

            return map;
        }


        public void Apply(ADeck deckState, ADeckContainer dc, bool addDuringRegistration)
        {
            //need to restore the decks to the saved state, like pot (current/history) and for current decks for quests (current only i think)

            RegisterDeck(deckState, addDuringRegistration);

            //apply the deck state to the deck container. to update registration etc
            dc.SetDeck(deckState);
        }

        /// <summary>
        /// Rebuilds the registry from saved states. A state with no container is skipped, so its
        /// deck is not registered at all.
        /// </summary>
        public void Apply(List<ADeck> deckStates)
        {
            //get a deck mapping of which GOs
            Dictionary<string, GameObject> deckMapping = GetDeckMapping();

            //first clear all managed decks.
            Decks.Clear();

            foreach (ADeck deckState in deckStates)
            {
                if (!deckMapping.ContainsKey(deckState.DeckName))
                {
                    //we have a deck to apply state to that does not have a deck object to map to!
                    ALogger.LogWarningFormat("Deck manager could not find container for deck {0} when applying state!", deckState.DeckName);
                    continue;
                }


                //get the deck container related to the deck state
                GameObject dcObj = deckMapping[deckState.DeckName];
                ADeckContainer dc = dcObj.GetComponent<ADeckContainer>();

                Apply(deckState, dc, true);
            }

            //this will log decks being restored whose state was not found.

            foreach (string deckName in deckMapping.Keys)
            {
                bool foundDeckState = false;
                foreach (ADeck deckState in deckStates)
                {
                    if (deckState.DeckName.Equals(deckName))
                    {
                        foundDeckState = true;
                        break;
                    }
                }

                if (!foundDeckState)
                {
                    ALogger.LogWarningFormat("Managed deck {0} has no saved state to apply from", deckName);
                }
            }
        }

        //a substring of the target card used
        public List<ACard> FindPossibleCards(string cardPartialName)
        {
            //given a card name, go through all the decks and find the cards most like it using a string comparison function


            Dictionary<ACard, float> scoredCards = new Dictionary<ACard, float>(); //probably a more efficient way to do this, but would have to be in ADeck


            foreach (ADeck d in Decks.Values)
            {
                foreach(ACard c in d.Definition)
                {
                    float score = AGame.GetStringSimilarity(cardPartialName, c.ID);
                    if (score > 0)
                    {
                        // Add throws if the same card object sits in two decks, since the key
                        // would repeat.
                        scoredCards.Add(c, score);
                    }
                }
            }

            List<ACard> matchedCards = new List<ACard>();
            if (scoredCards.Keys.Count == 0)
            {
                return matchedCards;
            }

            //find the three closest
            int maxToFind = 3;
            for(int i = 0; i < maxToFind; i++)
            {
                float highestScore = float.MinValue;
                ACard matchingCard = null;
                foreach(ACard card in  scoredCards.Keys)
                {
                    float score = scoredCards[card];
                    if(score > highestScore)
                    {
                        highestScore = score;
                        matchingCard = card;
                    }
                }

                matchedCards.Add(matchingCard);
                scoredCards.Remove(matchingCard);

                if(scoredCards.Keys.Count == 0)
                {
                    break;
                }
            }

            return matchedCards;
        }

        public List<ACard> FindUniversalCards(string cardPartialName)
        {   
            return FindCards(cardPartialName, DeckZone.DZ_Definition,true);
        }

        public List<ACard> FindCards(string cardPartialName, DeckZone dz, bool useDeckManager)
        {
            List<ACard> foundCards = new List<ACard>();

            if (useDeckManager)
            {
                foreach (ADeck d in Decks.Values)
                {
                    foundCards.AddRange(d.FindCards(cardPartialName, dz));
                }
            }


            return foundCards;
        }

        public List<ADeck> GetAllManagedDecks()
        {
            List<ADeck> allDecks = new List<ADeck>();

            foreach (ADeck d in Decks.Values)
            {
                allDecks.Add(d);
            }

            return allDecks;
        }

        /// <summary>
        /// Pass a player to give only that player copies; otherwise every real player gets one of
        /// each per-player deck.
        /// </summary>
        public void CreatePlayerDecks(APlayer filterPlayer = null)
        {
            foreach (ADeck deck in Decks.Values)
            {
                //player decks - add them to all players
                if (deck.PerPlayer)
                {
                    foreach (APlayer player in AGame.Instance.Players)
                    {
                        //this is to remove the unused players from the logger
                        if (!player.IsReal())
                        {
                            continue;
                        }

                        //if the player is defined, only add it to the player who owns it. used for looting from defeated players, etc
                        if (filterPlayer != null)
                        {
                            if (player != filterPlayer)
                            {
                                continue;
                            }
                        }

                        player.AddDeck(deck);
                    }
                }
            }
        }

        /// <summary>
        /// An exact case-insensitive match wins at once. Otherwise a single substring match is
        /// returned; zero or several give null, with the candidate names left in possibleDecks.
        /// </summary>
        public ADeck FindPlayerDeckFromSubstring(APlayer plr, string deckSubstring, List<string> possibleDecks)
        {
            ADeck found = null;
            possibleDecks.Clear();

            string loweredName = deckSubstring.ToLower(CultureInfo.InvariantCulture);
            foreach (ADeck d in plr.Decks)
            {
                string foundLower = d.DeckName.ToLower(CultureInfo.InvariantCulture);
                if (foundLower.CompareTo(loweredName) == 0)
                {
                    possibleDecks.Clear();
                    return d;
                }

                if (foundLower.Contains(loweredName))
                {
                    possibleDecks.Add(d.DeckName);
                    found = d;
                }
            }

            if (possibleDecks.Count == 1)
            {
                return found;
            }

            //more than one possible, cant decide which one to use! 
            return null;
        }
    }
}
