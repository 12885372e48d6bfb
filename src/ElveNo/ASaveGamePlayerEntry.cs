using System;
using Ceras;

namespace ElveNo
{
    /// <summary>
    /// Save game player entry
    /// A save game contains a list of save players, which is not generally processed including when loading a game
    /// The purpose is only for creating a URL to the save or automatically triggering a save download
    /// For hotseat, the player entry contains a public URL at which the save can be found (encoded with info about the remainder of save chain
    /// that precedes this save - each individual save only contains a complete chain as of its creation and public URL at which other encoded saves can be retrieved)
    /// </summary>
    public struct ASaveGamePlayerEntry
    {
        /// <summary>
        /// The name shown for this player.
        /// </summary>
        public string PlayerName;
        /// <summary>
        /// Number of this player within the save.
        /// </summary>
        public int PlayerNum;
        
        /// <summary>
        /// The player's ID on the platform.
        /// </summary>
        public string PlatformID;

        /// <summary>
        /// The nature of this save game entry, whether it's directly speaking the current turn player or another player is not specified in saves in this
        /// entry. The nature of the current session loading this save determines the interpretation of this field.
        /// </summary>
        public bool IsCurrentTurn;

        
        /// <summary>
        /// Hotseat mode only
        /// The URL at which this player's current save is present in a complete encoded state
        /// The non-encoded value is HotseatGameManager.HOTSEATHOST_BASEURL + file name
        /// </summary>
        public string PublicSaveURL;

        /// <summary>
        /// Hotseat mode only
        /// The URL at which a json with additional information about the above save file (beyond the chaining info encoded) is present
        /// Each time the save is updated per below, this file also gets updated
        /// The non-encoded value is HotseatGameManager.HOTSEATHOST_BASEURL + INFOFILE_PREFIX + file name
        /// </summary>
        public string PublicSaveInfoURL;
        //As of when the peer made their move, each peer updates the save info json associated with the previous peer's save with:
        //1. the current saves of all other peers
        //2. the encoded chaining needed at the time of their move to get from No Saves (game start) up to the current save provided
        //At each turn change, the previous peer pushes its completed save, which results in an update to its info json and an immediate download
        //by the next peer to move. At the same time, the prior peer (below) will refresh the info json live for the player they became aware they were
        //awaiting second, to provide the latter player live feedback on when the first player completes their move

        /// <summary>
        /// The nation name of this player
        /// </summary>
        public string NationName;
    }
}
