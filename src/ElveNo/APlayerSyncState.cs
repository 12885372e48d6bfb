using System;
using System.Collections.Generic;

namespace ElveNo
{
    // Entire sync state for a player (all of the important parts of the player state that can change during gameplay)
    // This was to check for turn-by-turn sync errors in multiplayer games, but could be useful for other things
    [Serializable]
    public class APlayerSyncState
    {
        // player number
        public int PlayerNum = 0;

        // general gameplay state
        public string CurrentTech;
        /// <summary>
        /// All lists are sorted where their order is not fixed, so two players' snapshots can be
        /// compared entry by entry.
        /// </summary>
        public List<string> GameDataExtract = new List<string>();
        public List<string> Unlocks = new List<string>();
        public System.Random GameRand;
        public List<int>    SpecAges = new List<int>();
        public List<string> SpecNames = new List<string>();
        public List<string> PlayerMessages = new List<string>();
        public int NextFreeTransportRegionID = 1;
        public List<string> MovementTypeOverrides = new List<string>();
        public List<string> UpkeepKeys = new List<string>();
        public List<string> PendingEventCards = new List<string>();
        public List<int> PendingEventTurns = new List<int>();


        // constructor
        public APlayerSyncState()
        {
        }


        // constructor
        public APlayerSyncState(APlayerState st, AGameData gd)
        {
            // copy some key items
            PlayerNum = st.PlayerNum;

            // extract simple gamedata elements
            GameDataExtract.Clear();
            // Float and string data go into the same list, floats first, so the extract order
            // stays the same every turn.
            gd.ExtractFloatData(GameDataExtract, true);
            gd.ExtractStringData(GameDataExtract, true, true);

            // current general state
            CurrentTech = st.CurrentTech;
            // This assigns the player's own list, so the sort reorders st.Unlocks in place; the
            // same holds for MovementTypeOverrides and UpkeepKeys below.
            Unlocks = st.Unlocks;
            Unlocks.Sort();

            // SpecAges is not sorted while SpecNames is, so after the name sort the two lists no
            // longer line up by index.
            SpecAges = st.SpecAges;
            SpecNames = new List<string>(st.SpecNames);
            SpecNames.Sort();

            PlayerMessages = new List<string>(st.PlayerMessages);

            // for serialization compatibility, we have to do something about the new | delimiter
            // safer way would be to base64 encode the string, but this next hack is good enough
            // replace anything we find with a ?
            for(int mi = 0; mi < PlayerMessages.Count; mi++)
            {
                // The replace writes into this snapshot's own copy, so the player's messages
                // keep any '|'.
                string fixText = PlayerMessages[mi].Replace('|', '?');
                PlayerMessages[mi] = fixText;
            }

            // sort this since it's not in a sorted order
            PlayerMessages.Sort();


            // A plain int copy, not shared with the player state.
            NextFreeTransportRegionID = st.NextFreeTransportRegionID;
            MovementTypeOverrides = st.MovementTypeOverrides;
            MovementTypeOverrides.Sort();

            UpkeepKeys = st.UpkeepKeys;
            UpkeepKeys.Sort();

            // game random
            GameRand = AGame.Instance.GameRand;

            // extract pending event info
            PendingEventCards.Clear();
            // Cards and turns are added together, so index i in both lists describes the same
            // pending event.
            PendingEventTurns.Clear();

            // extract stuff
            foreach(APendingEventInfo eventInfo in st.PendingEvents)
            {
                PendingEventCards.Add(eventInfo.CardName);
                PendingEventTurns.Add(eventInfo.TurnNumber);
            }
        }
    }
}
