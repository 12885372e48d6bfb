using System;
using System.IO;
using System.Collections.Generic;
using UnityEngine;
using Ceras;
using TMPro;

namespace ElveNo
{
	/// <summary>
	/// One seat in a shared-turn cloud game, tracking who holds it, its settings and lobby state.
	/// </summary>
	public class AHotseatPlayer
	{
		public ulong ConnID;
		/// <summary>
		/// Can be unset for AI players, for whom no info files can be made.
		/// </summary>
		public ulong SteamID;							// Sometimes we can't make the hotseat info files for a given steam ID because we don't have their info. Specifically, AI players
		public GameObject StatusDisplay;

		// May need to refresh this as people come and go; currently this only changes when we reset the status display
		public bool IsActivelyConnected;

		public bool IsEditable = true;						// Someone could connect as a given host but change control to local AI.
																// We may need this for the older cloud saves that handled swapping, but the current game doesn't have it.
		public bool IsHuman = true;							// Ditto

		public bool IsHost;									// We remember who we last saw in this spot. If they come back we allow them to resume as the host.

		/// <summary>
		/// AILevel 0 means no AI; 1 to 5 are difficulty levels.
		/// </summary>
		public int AILevel = 1;								// 0 = none, 1-5 leveled
		public string ConfigID = "";						// Used to customize non-player civs

		// Player customization
		public string HTMLColor = AHotseatLobbyManager.cUnspecifiedColorAsString;
		public string BonusName = "";						// Which bonus they're choosing, if any; map setup can disable some early
		
		// Downloaded data
		public bool HaveDownloadedInfo;
		public bool HaveDownloadedSave;

		// Turn timing assist
		public bool IsGoodToGo;					// When this player is ready, anyone else who's also ready is unlocked. Always false in lobbies.

		// Graceful exit
		public bool ReadyToExit;				// When everyone's ready to exit, the lobby goes away and everyone should be back at the hotseat list screen

		// Hosting a save game
		public ASaveGamePlayerEntry Entry;
	}

	public class AHotseatGameInfo
	{
		/// <summary>
		/// Matching local and cloud copies share this ID.
		/// </summary>
		public string GameID;											// Save game filename used to sync local and cloud.
		public AHotseatGameProcessingState ProcessingState;				// None = we're not idle; Saving = we are currently uploading a new save

		// Local player is all we know
		public ACloudStorageEntry MyCloudSave;
		public ACloudStorageEntry MyCloudInfo;

		// Nullable if we don't have it yet. Our latest known save time
		public DateTime? MyLastSaveTime;

		// All we know
		public ASaveGameInfo SaveGameInfo;

		public string SaveGameToLoad;

		// Hosts list --
		public List<AHotseatPlayer> PlayersList = new List<AHotseatPlayer>();

		public string LastModDate;
		public string ActivePlayerName;
		public int ActivePlayerNum;
		public int TurnNumber;

		/// <summary>
		/// Used to match replies to requests for this game.
		/// </summary>
		public int RequestID;

		// Local use only -
		public UnityEngine.GameObject HotseatGameEntry;

		// Info text is usually the SteamDetails
		public string InfoText;

		// This is based on a nonexistent save and selecting as a host, or waiting for your turn
		public bool IsReadyForMeToPlay;

		// File needs to be cleaned up, IS NOT being used in the system, etc
		public bool IsInvalid;

		// Pre-save, always needs to be local
		public Color UseColor = Color.white;

		/// <summary>
		/// Holds the upload waiting to be sent; see ProcessingState for whether one is in progress.
		/// </summary>
		public ACloudSavePair PendingUpload;

		// DEBUG
		public Dictionary<string, ADebugSaveInfoData> DebugSaveInfosList = new Dictionary<string, ADebugSaveInfoData>();
	}
}
