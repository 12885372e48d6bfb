using System.Collections.Generic;
using UnityEngine;

namespace ElveNo {
    /// <summary>
    /// Snapshot of a deck's zones and flags, stored by name.
    /// </summary>
    public class ADeckState
    {
        public List<ACard> Current = new List<ACard>();
        public List<ACard> History = new List<ACard>();

        //one reason i did not store the entire deck, because it may randomize them each turn
        public List<ACard> Definition = new List<ACard>();
        public bool ReshuffleWhenEmpty;
        public bool MaintainOrderWhenShuffled;
        public bool DebugDeck;

        public string DeckName;
    }

}
