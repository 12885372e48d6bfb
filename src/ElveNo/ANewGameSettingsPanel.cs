/*
 * Drives the custom-game setup screen: it fills the map type, map size and player count dropdowns,
 * creates one player row per slot and keeps track of which colour and which nation each row holds.
 * Each colour entry and nation wrapper records the player using it, and every claim first releases
 * the player's previous holding so no player keeps two. Choosing a map type triggers a size
 * update, and a size update triggers a player count update, which adds or removes rows. Activate
 * resets everything on each opening. An external lobby source can push settings in through
 * RepopulateFromExternalSource, and local edits are sent back out through the callbacks in
 * ConfigUISettings.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;
using System.Linq;
using Ceras;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

namespace ElveNo {
	// New Game Setting Panel controls and functionality
	public class ANewGameSettingsPanel : MonoBehaviour {
		/// <summary>
		/// Parent that the content normally lives under. Activate moves ContentToReparent back here
		/// when no external parent is given.
		/// </summary>
		public GameObject ReparentAnchor;
		/// <summary>
		/// Root of the visible content. Activate moves it under a caller-supplied parent or back
		/// under ReparentAnchor. The game settings dialog is also created as its child.
		/// </summary>
		public GameObject ContentToReparent;
		public GameObject ContentSettingsAnchor;
		public GameObject ContentButtonAnchor;

		// Top
		[Header( "Buttons" )]
		public GameObject Title;
		public Button BackButton;
		public Button StartButton;
		public Button NationBuilderButton;
		public Button GameSettingsButton;
		/// <summary>
		/// Shown only while AGameSettingsManager reports rules that differ from the defaults.
		/// </summary>
		public GameObject GameRulesChangedIndicator;

		// General settings
		[Header( "Setting Dropdowns" )]
		public TMP_Dropdown PlayerCountDropdown;
		public TMP_Dropdown MapTypeDropdown;
		public TMP_Dropdown MapSizeDropdown;
		/// <summary>
		/// Free-text seed. Start parses it as an int, and text that is empty or not a number leaves
		/// the seed at -1, which means it is chosen later.
		/// </summary>
		public TMP_InputField MapSeedEntryPanel;

		// Player entries
		[Header( "Players List" )]
		public GameObject PlayersContainer;
		/// <summary>
		/// Instantiated once per player under PlayersContainer. It must carry an ACustomPlayerEntry
		/// for the row to be initialised.
		/// </summary>
		public GameObject PlayerEntryPrefab;

		// External Dependencies
		[Header( "External Dependencies" )]
		public ANationBuilderDialog NationBuilderDialog;
		public TextAsset StartingBonusXML;
		public TextAsset ColorProfilesXML;
		public GameObject GameSettingsPrefab;
		/// <summary>
		/// Created from GameSettingsPrefab in SafeSetup. It stays null when no prefab is assigned,
		/// and then the settings button is set up as unavailable.
		/// </summary>
		protected AGameSettingsDialog GameSettingsDialog;

		/// <summary>
		/// Static and shared: human label first, then one label per AI difficulty key, rebuilt on
		/// each setup and activation.
		/// </summary>
		static public List<string> PlayerTypes = new List<string>();
		static public List<string> AIOnlyTypes = new List<string>();
		static public List<string> PlayerCounts = new List<string>();
		/// <summary>
		/// Player-usable colour profiles. Each element's IndexAcrossAllColors equals its list
		/// position, and its CurrentPlayerUsing marks the owner, or null when the colour is free.
		/// </summary>
		static public List<APlayerColorEntry> PlayerColorEntries = new List<APlayerColorEntry>();

		public struct IDNamePair {
			public string ID;
			public string LocalizedName;
			public string Tooltip;
		}
		/// <summary>
		/// Keys are dropdown option indices 0..n-1, built in the same order as the options, so a
		/// dropdown value can index the dictionary directly.
		/// </summary>
		private Dictionary<int, IDNamePair> MapTypeDict = new Dictionary<int, IDNamePair>();
		private Dictionary<int, IDNamePair> MapSizeDict = new Dictionary<int, IDNamePair>();


		[HideInInspector]
		public List<APlayerSetupWrapper> NationSetups = new List<APlayerSetupWrapper>();
		/// <summary>
		/// The live player rows in creation order. List position c holds player number c+1 until
		/// Start sorts the list.
		/// </summary>
		protected List<APlayerConfigEntry> PlayerConfigsList = new List<APlayerConfigEntry>();

		// Settings
		private ANewGameConfigUISettings ConfigUISettings;
		/// <summary>
		/// Read at game start, together with ConfigUISettings.AllowCustomNations, to decide whether
		/// random nations may resolve to custom ones.
		/// </summary>
		static public bool Option_RandomUsesCustomNations = false;

		// Parameters
		private int ForceBiomeIndex = -1;
		static public int cDefaultMapWidthInHexes = 84;
		static public int cDefaultMapHeightInHexes = 54;
		static public int cDefaultMapMinWidthInHexes = 48;
		static public int cDefaultMapMaxWidthInHexes = 128;
		static public int cDefaultMapMinHeightInHexes = 48;
		static public int cDefaultMapMaxHeightInHexes = 128;
		/// <summary>
		/// Current size ID, dimensions, player cap and start position type.
		/// OnMapSizeSelectDropdownChanged updates its fields in place, and
		/// UpdatePlayerCountDropdown caps the player count to its MaxPlayers.
		/// </summary>
		private ABiomeDataMapSizeInfo SelectedMapSizeInfo = new ABiomeDataMapSizeInfo();
		static public int cDefaultNumberOfHumans = 1;
		static public int cDefaultNumberOfPlayers = 8;
		static public int cDefaultMinNumberOfPlayers = 2;
		/// <summary>
		/// Lowest player count offered by the dropdown. Option index i means MinNumberOfPlayers + i
		/// players. External population raises it to the number of humans.
		/// </summary>
		private int MinNumberOfPlayers = cDefaultMinNumberOfPlayers;
		static public int cDefaultAILevel = 2;
		/// <summary>
		/// Zero means no count chosen yet. UpdatePlayerCountDropdown then replaces it with the
		/// map's maximum.
		/// </summary>
		private int SelectedNumPlayers = 0;
		private string SelectedMapType = "";
		private bool IsSetup = false;
		/// <summary>
		/// True only during RepopulateFromExternalSource. While set, outgoing settings callbacks
		/// are suppressed and the dropdown refresh does not add or remove rows on its own, so data
		/// coming in is not echoed back out.
		/// </summary>
		private bool IsPopulatingExternally = false;
		/// <summary>
		/// Turned off during external population, so incoming colours cannot be taken from a human
		/// by ClaimColorProfile.
		/// </summary>
		bool AllowColorStealing = true;

		public enum PlayerCountChangeSource {
			PCCS_PlayerCount = 0,
			PCCS_MapType,
			PCCS_MapSize
		}

		/// <summary>
		/// Single live panel used by the static Activate, Deactivate and button helpers. SafeSetup
		/// sets it.
		/// </summary>
		static public ANewGameSettingsPanel Instance;
		/// <summary>
		/// Instance is reassigned on every call, but the one-time wiring below runs only on the
		/// first call.
		/// </summary>
		public void SafeSetup()
		{
			Instance = this;
			if( IsSetup ) return;
			IsSetup = true;

			APlayerConfigManager.Instance.SafeSetup();

			ClearListeners();
			String title_string = AStringTable.Instance.GetString( "UI-MainMenu-CustomGame" );
			if( Title != null ) { AUIHelpers.SetFirstChildTMPTextOrTextRecursively( Title.transform, title_string ); }

			// The dialog must exist before the settings button is wired, because the button's
			// availability argument tests GameSettingsDialog for null.
			if( GameSettingsPrefab != null ) {
				var gameSettingsDialog = UnityEngine.Object.Instantiate( GameSettingsPrefab, ContentToReparent.transform );
				gameSettingsDialog.SetActive( false );
				GameSettingsDialog = gameSettingsDialog.GetComponent<AGameSettingsDialog>();
			}
			if( GameRulesChangedIndicator != null ) {
				GameRulesChangedIndicator.SetActive( false );
			}


			AMainMenuPanel.SetupMainMenuButton( BackButton, OnCloseButtonClicked, true );
			AMainMenuPanel.SetupMainMenuButton( StartButton, OnStartGameButtonClicked, true );
			AMainMenuPanel.SetupMainMenuButton( NationBuilderButton, OnNationBuilderButtonClicked, true );
			AMainMenuPanel.SetupMainMenuButton( GameSettingsButton, OnGameSettingsButtonClicked, GameSettingsDialog != null, true );

			InitializePlayerTypesList();
			InitializePlayerColorEntries();
			InitializeMapTypeSettings();
			InitializeMapSizeSettings();
			InitializeNationSetups( true );
		}

		/// <summary>
		/// Builds the player type labels. Index 0 is always the human label, and the AI difficulty
		/// labels follow in the order the string table returns their keys. AIOnlyTypes holds the
		/// same labels without the human one.
		/// </summary>
		protected void InitializePlayerTypesList()
		{
			PlayerTypes.Clear();
			AIOnlyTypes.Clear();
			List<string> aiDifficultyStrings = AStringTable.Instance.GetAllStringKeys( "Game-AIName-Difficulty-ADL", "" );
			string humanTypeString = AStringTable.Instance.GetString( "UI-MainMenu-PlayerType-Human" );
			PlayerTypes.Add( humanTypeString );
			foreach( var s in aiDifficultyStrings ) {
				string typeString = AStringTable.Instance.GetString( s );
				PlayerTypes.Add( typeString );
				AIOnlyTypes.Add( typeString );
			}
		}
		/// <summary>
		/// Loads every colour profile from the XML asset and keeps all but the first and last as
		/// player colours. For example, 10 profiles in the XML give entries for profiles 1..8 with
		/// indices 0..7. Existing ownership is cleared before the list is rebuilt.
		/// </summary>
		protected void InitializePlayerColorEntries()
		{
			XmlSerializer serializer = new XmlSerializer( typeof( List<AHTMLColorProfile> ) );
			List<AHTMLColorProfile> allColorsList;
			using( Stream stream = AGame.GenerateStreamFromString( ColorProfilesXML.text ) ) {
				allColorsList = serializer.Deserialize( stream ) as List<AHTMLColorProfile>;
			}
			ClearColorProfiles();

			// Ignore the first non-player profile and the last profile
			PlayerColorEntries.Clear();
			for ( int c=1; c<(allColorsList.Count-1); ++c ) {
				AHTMLColorProfile htmlColors = allColorsList[c];
				var profileEntry = new APlayerColorEntry();
				profileEntry.IndexAcrossAllColors = PlayerColorEntries.Count;
				profileEntry.Profile = htmlColors.ToColorProfile();
				PlayerColorEntries.Add( profileEntry );
			}
		}
		/// <summary>
		/// Maps an HTML colour string back to a colour index by exact primary-colour equality.
		/// Null, empty, unparsable or unmatched input returns -1, which CreatePlayerEntry treats as
		/// "pick the next free colour".
		/// </summary>
		protected int FindMatchingColorEntry( string htmlColor )
		{
			if( !String.IsNullOrEmpty( htmlColor ) ) {
				Color color;
				if( ColorUtility.TryParseHtmlString( htmlColor, out color ) ) {
					foreach( var entry in PlayerColorEntries ) {
						if( entry.Profile.PrimaryColor == color ) {
							return entry.IndexAcrossAllColors;
						}
					}
				}
			}

			return -1;
		}

		/// <summary>
		/// Out-of-range indices, including -1 for "no colour", log a warning and fall back to white
		/// instead of throwing.
		/// </summary>
		public Color GetPrimaryColorFromProfileIndex( int indexInColorProfiles )
		{
			if( indexInColorProfiles >= 0 && indexInColorProfiles < PlayerColorEntries.Count ) {
				return PlayerColorEntries[indexInColorProfiles].Profile.PrimaryColor;
			}

			ALogger.LogWarning( string.Format( "NewGameSettings: Request for invalid color {0}", indexInColorProfiles ) );
			return Color.white;
		}
		/// <summary>
		/// Produces "#RRGGBBAA" for the entry's primary colour, the form FindMatchingColorEntry
		/// parses back. An out-of-range index gives an empty string.
		/// </summary>
		protected string GetColorProfileAsHTMLString( int indexInColorProfiles )
		{
			string htmlString = "";
			if(indexInColorProfiles >= 0 && indexInColorProfiles < PlayerColorEntries.Count) {
				Color color = PlayerColorEntries[indexInColorProfiles].Profile.PrimaryColor;
				htmlString = "#" + ColorUtility.ToHtmlStringRGBA( color );
			}
			return htmlString;
		}
		protected bool IsColorAvailable( int indexInColorProfiles )
		{
			if( indexInColorProfiles >= 0 && indexInColorProfiles < PlayerColorEntries.Count ) {
				return PlayerColorEntries[indexInColorProfiles].CurrentPlayerUsing == null;
			}
			return false;
		}
		/// <summary>
		/// Gives the colour at indexInColorProfiles to playerEntry and reports who was displaced
		/// and which colour that player received instead. An owner is removed only if stealing is
		/// allowed, or if both claimant and owner are AI. If the colour is still held by someone
		/// else afterwards and the claimant has no colour (-1), the claimant becomes the displaced
		/// player so it still receives some free colour. An out-of-range index changes nothing.
		/// </summary>
		protected void ClaimColorProfile( int indexInColorProfiles, APlayerConfigEntry playerEntry, out APlayerConfigEntry playerLosingThisColor, out int losingPlayersNewColorProfileIndex )
		{
			playerLosingThisColor = null;
			losingPlayersNewColorProfileIndex = -1; ;

			bool isAIPlayer = playerEntry.IsHuman == false;

			// Take over color from an AI player or end up taking from no one
			bool allowStealing = AllowColorStealing;
			// Inside an active hotseat lobby, AI players may not take a colour from a human. They
			// can still take one from another AI in the branch below.
			if( AHotseatLobbyManager.Instance != null && AHotseatLobbyManager.Instance.IsInActiveLobby() && isAIPlayer ) {
				allowStealing = false;
			}

			if( indexInColorProfiles >= 0 && indexInColorProfiles < PlayerColorEntries.Count ) {
				var entry = PlayerColorEntries[indexInColorProfiles];
				if( entry.CurrentPlayerUsing != null && entry.CurrentPlayerUsing != playerEntry ) {
					if( allowStealing ) {
						playerLosingThisColor = entry.CurrentPlayerUsing;
						entry.CurrentPlayerUsing = null;
					} else if( isAIPlayer && entry.CurrentPlayerUsing.IsHuman == false ) {
						playerLosingThisColor = entry.CurrentPlayerUsing;
						entry.CurrentPlayerUsing = null;
					}
				}

				if( entry.CurrentPlayerUsing == null ) {
					// Frees the claimant's previous colour first, so a player never holds two
					// entries.
					ReleaseColorProfile( playerEntry );
					entry.CurrentPlayerUsing = playerEntry;
					playerEntry.ColorProfileIndex = entry.IndexAcrossAllColors;
				} else {
					// Release failed for some reason
					if( playerEntry.ColorProfileIndex == -1 ) {
						playerLosingThisColor = playerEntry;
					}
				}
			}

			// Previous player lost color selection. Auto-set replacement.
			if( playerLosingThisColor != null ) {
				// The displaced player takes the lowest free index, or -1 when every colour is
				// held. The recursive claim targets a free entry, so it cannot displace anyone
				// further.
				losingPlayersNewColorProfileIndex = ClaimNextAvailableColorProfile( playerLosingThisColor );
			}
		}
		/// <summary>
		/// Linear scan from index 0, so the lowest free colour wins. Returns -1 when all are taken.
		/// </summary>
		public int GetNextAvailableColorProfileIndex()
		{
			for( int c=0;c<PlayerColorEntries.Count;++c ) {
				APlayerColorEntry entry = PlayerColorEntries[c];
				if( entry.CurrentPlayerUsing == null ) {
					return entry.IndexAcrossAllColors;
				}
			}
			return -1;
		}
		/// <summary>
		/// Claims through ClaimColorProfile so the player's old colour is released. The colour is
		/// free, so the displacement outputs are always empty and are dropped.
		/// </summary>
		protected int ClaimNextAvailableColorProfile( APlayerConfigEntry playerEntry )
		{
			for( int c = 0; c < PlayerColorEntries.Count; ++c ) {
				APlayerColorEntry entry = PlayerColorEntries[c];
				if( entry.CurrentPlayerUsing == null ) {
					APlayerConfigEntry discard;
					int discard2;
					ClaimColorProfile( c, playerEntry, out discard, out discard2 );
					return entry.IndexAcrossAllColors;
				}
			}
			return -1;
		}
		/// <summary>
		/// Only the first matching entry is freed, and the player's ColorProfileIndex is reset to
		/// -1 only when a match is found.
		/// </summary>
		protected void ReleaseColorProfile( APlayerConfigEntry playerEntry )
		{
			foreach( var entry in PlayerColorEntries ) {
				if( entry.CurrentPlayerUsing == playerEntry ) {
					playerEntry.ColorProfileIndex = -1;
					entry.CurrentPlayerUsing = null;
					return;
				}
			}
		}
		protected void ClearColorProfiles()
		{
			foreach( var entry in PlayerColorEntries ) {
				entry.CurrentPlayerUsing = null;
			}
		}

		/// <summary>
		/// Rebuilds the wrappers from the config manager's current list and numbers them by
		/// position. Online play lists every variant of a playable nation, while offline play
		/// limits it to the first variant. Existing players then re-claim their current setup,
		/// matched by object reference, so their wrappers are marked as used again.
		/// </summary>
		protected void InitializeNationSetups( bool allowCustomConfigs )
		{
			NationSetups.Clear();
			bool limitPlayablesToFirstVariant = true;
			if( ConfigUISettings != null && ConfigUISettings.IsOnline == true ) {
				limitPlayablesToFirstVariant = false;
			}
			var allSetups = APlayerConfigManager.Instance.GetPossibleNationSetups( null, true, limitPlayablesToFirstVariant );
			foreach( var setupState in allSetups ) {
				var setupWrapper = new APlayerSetupWrapper();
				setupWrapper.IndexAcrossAllPlayerSetups = NationSetups.Count;
				setupWrapper.NationSetup = setupState;
				NationSetups.Add( setupWrapper );
			}

			foreach( var pce in PlayerConfigsList ) {
				ClaimNationSetup( pce.NationSetup, pce );
			}
		}
		public void UpdateNationSetupsList()
		{
			// With no UI settings yet, custom nations default to allowed.
			bool allowCustomNations = (ConfigUISettings != null) ? ConfigUISettings.AllowCustomNations : true;
			InitializeNationSetups( allowCustomNations );
			UpdateAllNationDropdownsWithLegalList();
		}
		/// <summary>
		/// Claims every wrapper whose setup is this exact object. Each claim after the first
		/// releases the previous one, so the player ends up holding the last match.
		/// </summary>
		protected void ClaimNationSetup( APlayerSetupState nationSetup, APlayerConfigEntry claimingPlayer )
		{
			foreach( var wrapper in NationSetups ) {
				if( wrapper.NationSetup == nationSetup ) {
					ClaimNationSetup( claimingPlayer, wrapper );
				}
			}
		}
		/// <summary>
		/// Order matters here. The affected player is freed and its wrapper removed before the
		/// random re-claim, so the deleted setup cannot be picked again. The final rebuild then
		/// refreshes wrappers and every row's dropdown. Only the first player using the setup is
		/// handled.
		/// </summary>
		public void HandleDeletedNationSetup( APlayerSetupState nationSetup )
		{
			APlayerConfigEntry losingPlayer = null;
			foreach( var player in PlayerConfigsList ) {
				if( player.NationSetup == nationSetup ) {
					player.ConfigID = "";
					losingPlayer = player;
					break;
				}
			}
			if( losingPlayer != null ) {
				ReleaseNationSetup( losingPlayer );
			}

			APlayerSetupWrapper deletedWrapper = null;
			foreach( var wrapper in NationSetups ) {
				if( wrapper.NationSetup == nationSetup ) {
					deletedWrapper = wrapper;
					break;
				}
			}
			if( deletedWrapper != null ) {
				NationSetups.Remove( deletedWrapper );
			}

			if( losingPlayer != null ) {
				ClaimRandomNationSetup( losingPlayer );
			}
			UpdateNationSetupsList();
		}
		/// <summary>
		/// Succeeds only for a non-empty ID whose first matching wrapper is unclaimed. A taken ID
		/// returns false without searching further, which makes CreatePlayerEntry fall back to a
		/// random nation.
		/// </summary>
		protected bool ClaimNationSetupByConfigID( APlayerConfigEntry claimingPlayer, string configID )
		{
			bool result = false;
			if(!String.IsNullOrEmpty( configID ) ) {
				foreach( var wrapper in NationSetups ) {
					if( wrapper.NationSetup.ConfigID.Equals( configID ) ) {
						if( wrapper.CurrentPlayerUsing == null ) {
							result = ClaimNationSetup( claimingPlayer, wrapper );
						}
						break;
					}
				}
			}
			return result;
		}
		/// <summary>
		/// A candidate must be unclaimed, must not clash by nation or flag with the IDs other
		/// players already hold, and may be custom only when offline with custom nations allowed,
		/// or when no UI settings exist. Humans always take the candidate at cRandomNationIndex,
		/// while AI draw uniformly from the candidates after it. The upper bound of Random.Range
		/// for ints is exclusive, so every later candidate can be drawn.
		/// </summary>
		protected void ClaimRandomNationSetup( APlayerConfigEntry playerEntry )
		{
			// Find ones that aren't taken
			var claimedConfigIDs = new List<string>();
			foreach( var entry in PlayerConfigsList ) {
				if( !String.IsNullOrEmpty( entry.ConfigID ) ) {
					claimedConfigIDs.Add( entry.ConfigID );
				}
			}
			var availableWrappers = new List<APlayerSetupWrapper>();
			foreach( var wrapper in NationSetups ) {
				if( wrapper.CurrentPlayerUsing == null ) {
					if( !APlayerConfigManager.Instance.IsNationOrFlagAlreadyUsed( claimedConfigIDs, wrapper.NationSetup ) ) {
						if( ConfigUISettings == null || wrapper.NationSetup.IsCustomNation == false || 
							(ConfigUISettings.IsOnline == false && ConfigUISettings.AllowCustomNations) ) {
							availableWrappers.Add( wrapper );
						}
					}
				}
			}

			if( availableWrappers.Count > 0 ) {
				int chosenWrapperIndex = APlayerConfigManager.cRandomNationIndex;
				if( playerEntry.IsHuman == false ) {
					chosenWrapperIndex = UnityEngine.Random.Range( APlayerConfigManager.cRandomNationIndex+1, availableWrappers.Count );
				}
				APlayerSetupWrapper chosenWrapper = availableWrappers[chosenWrapperIndex];
				ClaimNationSetup( playerEntry, chosenWrapper );
			} else {
				ALogger.LogWarning( string.Format( "No available player setups to pick from for player {0}", playerEntry.Position ) );
				return;
			}
		}

		/// <summary>
		/// Fails on a null argument or an already claimed wrapper. The random-setting wrapper is
		/// never marked as used, so several players can hold it at once. The player's NationSetup
		/// and ConfigID are copied from the wrapper whether or not it is marked.
		/// </summary>
		protected bool ClaimNationSetup( APlayerConfigEntry claimingPlayer, APlayerSetupWrapper nationSetupWrapper )
		{
			bool result = false;
			if( claimingPlayer != null && nationSetupWrapper != null && nationSetupWrapper.CurrentPlayerUsing == null ) {
				ReleaseNationSetup( claimingPlayer );
				if( APlayerConfigManager.Instance.IsTheRandomSetting(nationSetupWrapper.NationSetup.ConfigID) == false ) {
					nationSetupWrapper.CurrentPlayerUsing = claimingPlayer;
				}
				claimingPlayer.NationSetup = nationSetupWrapper.NationSetup;
				claimingPlayer.ConfigID = nationSetupWrapper.NationSetup.ConfigID;
				result = true;
			}
			return result;
		}
		/// <summary>
		/// Clears the mark only if this player holds it. This keeps the shared random setting, or
		/// another player's claim on the same setup, intact.
		/// </summary>
		protected void ReleaseNationSetup( APlayerConfigEntry releasingPlayer )
		{
			if( releasingPlayer != null && releasingPlayer.NationSetup != null ) {
				foreach( var wrapper in NationSetups ) {
					if( wrapper.NationSetup == releasingPlayer.NationSetup ) {
						if( wrapper.CurrentPlayerUsing == releasingPlayer ) {
							wrapper.CurrentPlayerUsing = null;
						}
						break;
					}
				}
			}
		}

		/// <summary>
		/// Fills the map type dropdown from the biome set IDs. The default biome set is
		/// preselected, or the first ID when no default is given. A missing localisation, reported
		/// by a label starting with "BAD", shows the raw ID instead. The dropdown is set without
		/// notify so no biome load or callback fires during setup.
		/// </summary>
		protected void InitializeMapTypeSettings()
		{
			SelectedMapType = ABiomeManager.Instance.DefaultBiomeSetID;
			List<string> biomeIDs = ABiomeManager.Instance.GetAllBiomeSetIDs();
			List<string> strings = new List<string>();
			int dropdownIndex = 0;
			if( String.IsNullOrEmpty( SelectedMapType ) ) {
				SelectedMapType = biomeIDs[0];
			}
			MapTypeDict.Clear();
			for( int c=0;c<biomeIDs.Count;++c ) {
				string biomeID = biomeIDs[c];
				string strKey = "UI-MainMenu-MapType-" + biomeID;
				string typeString = AStringTable.Instance.GetString( strKey );
				string tooltip = AStringTable.Instance.GetString( strKey + "-Tooltip" );
				if( typeString.StartsWith( "BAD" ) ) {
					typeString = biomeID;
				}

				strings.Add( typeString );
				if( biomeID.Equals( SelectedMapType, StringComparison.InvariantCultureIgnoreCase ) ) {
					dropdownIndex = c;
				}
				MapTypeDict.Add( c, new IDNamePair() { ID = biomeID, LocalizedName = typeString, Tooltip = tooltip } );
			}

			MapTypeDropdown.ClearOptions();
			MapTypeDropdown.AddOptions( strings );
			MapTypeDropdown.SetValueWithoutNotify( dropdownIndex );
			MapTypeDropdown.onValueChanged.RemoveAllListeners();
			MapTypeDropdown.onValueChanged.AddListener( OnMapTypeChanged );

			// Tooltips for the open dropdown list are attached only when the list items are
			// created, through this callback.
			var dropdown = MapTypeDropdown.GetComponent<ATmproDropdown>();
			if( dropdown != null ) {
				dropdown.DropdownCreatedCallback = OnMapTypeDropdownCreated;
			}

			SetMapTypeCaptionTooltip( dropdownIndex );
		}

		/// <summary>
		/// Dropdown items are matched to MapTypeDict by position. Any extra items beyond the
		/// dictionary are left without a tooltip.
		/// </summary>
		protected void OnMapTypeDropdownCreated( List<GameObject> dropdownItems, string contextID)
		{
			for( int c = 0; c < dropdownItems.Count; ++c ) {
				if( c < MapTypeDict.Count ) {
					var tooltipComponent = dropdownItems[c].GetComponent<ATooltip>();
					if( tooltipComponent != null ) {
						tooltipComponent.RawText = MapTypeDict[c].Tooltip;
					}
				}
			}
		}
		protected void SetMapTypeCaptionTooltip( int dropdownIndex )
		{
			if( MapTypeDropdown != null && MapTypeDropdown.captionText != null ) {
				var tooltipComponent = MapTypeDropdown.captionText.GetComponent<ATooltip>();
				if( tooltipComponent != null ) {
					tooltipComponent.RawText = MapTypeDict[dropdownIndex].Tooltip;
				}
			}
		}

		/// <summary>
		/// Mirrors the map type setup for sizes, preselecting the biome manager's default size ID
		/// by case-insensitive match, or index 0 if none matches.
		/// </summary>
		protected void InitializeMapSizeSettings()
		{
			SelectedMapSizeInfo = ABiomeManager.Instance.GetDefaultMapSizeInfo();

			List<string> sizeIDs = ABiomeManager.Instance.GetAllMapSizeIDs();
			List<string> strings = new List<string>();
			int dropdownIndex = 0;
			MapSizeDict.Clear();
			for( int c = 0; c < sizeIDs.Count; ++c ) {
				string sizeID = sizeIDs[c];
				string strKey = "UI-MainMenu-MapSize-" + sizeID;
				string typeString = AStringTable.Instance.GetString( strKey );
				string tooltip = AStringTable.Instance.GetString( strKey + "-Tooltip" );

				strings.Add( typeString );
				if( sizeID.Equals( SelectedMapSizeInfo.SizeID, StringComparison.InvariantCultureIgnoreCase ) ) {
					dropdownIndex = c;
				}
				MapSizeDict.Add( c, new IDNamePair() { ID = sizeID, LocalizedName = typeString, Tooltip = tooltip } );
			}

			MapSizeDropdown.ClearOptions();
			MapSizeDropdown.AddOptions( strings );
			MapSizeDropdown.SetValueWithoutNotify( dropdownIndex );
			MapSizeDropdown.onValueChanged.RemoveAllListeners();
			MapSizeDropdown.onValueChanged.AddListener( OnMapSizeSelectDropdownChanged );

			var dropdown = MapSizeDropdown.GetComponent<ATmproDropdown>();
			if( dropdown != null ) {
				dropdown.DropdownCreatedCallback = OnMapSizeDropdownCreated;
			}
		}
		protected void OnMapSizeDropdownCreated( List<GameObject> dropdownItems, string contextID )
		{
			for( int c = 0; c < dropdownItems.Count; ++c ) {
				if( c < MapSizeDict.Count ) {
					var tooltipComponent = dropdownItems[c].GetComponent<ATooltip>();
					if( tooltipComponent != null ) {
						tooltipComponent.RawText = MapSizeDict[c].Tooltip;
					}
				}
			}
		}
		protected void SetMapSizeCaptionTooltip( int dropdownIndex )
		{
			if( MapSizeDropdown != null && MapSizeDropdown.captionText != null ) {
				var tooltipComponent = MapSizeDropdown.captionText.GetComponent<ATooltip>();
				if( tooltipComponent != null ) {
					tooltipComponent.RawText = MapSizeDict[dropdownIndex].Tooltip;
				}
			}
		}
		/// <summary>
		/// Refreshes the "rules changed" marker and the settings button tooltip from the active
		/// game settings. Without a settings manager nothing is updated.
		/// </summary>
		protected void UpdateGameSettingsButton()
		{
			if( AGameSettingsManager.Instance == null ) {
				ALogger.LogWarning( "AGameSettingsManager null." );
				return;
			}
			if( GameRulesChangedIndicator != null ) {
				GameRulesChangedIndicator.SetActive( AGameSettingsManager.Instance.HasNonDefaultRules() );
			}
			if( GameSettingsButton != null ) {
				var tooltipComponent = GameSettingsButton.GetComponent<ATooltip>();
				if( tooltipComponent != null ) {
					string desc = AGameSettingsManager.Instance.GetTextDescription();
					tooltipComponent.RawText = desc;
				}
			}
		}
		/// <summary>
		/// Rebuilds the count options from MinNumberOfPlayers to the map's MaxPlayers. For example,
		/// a minimum of 2 and a maximum of 8 give options "2".."8". An unset count of 0 becomes 8,
		/// found at option index 6, which OnPlayerCountChanged turns back into 6+2=8 players.
		/// </summary>
		protected void UpdatePlayerCountDropdown()
		{
			if( SelectedMapSizeInfo != null && PlayerCountDropdown != null ) {

				if( SelectedNumPlayers == 0 || SelectedNumPlayers > SelectedMapSizeInfo.MaxPlayers ) {
					SelectedNumPlayers = SelectedMapSizeInfo.MaxPlayers;
				}

				PlayerCounts.Clear();
				int dropIndex = 0;
				for( int c = MinNumberOfPlayers; c <= SelectedMapSizeInfo.MaxPlayers; ++c ) {
					if( c == SelectedNumPlayers ) {
						dropIndex = PlayerCounts.Count;
					}
					PlayerCounts.Add( "" + c );
				}

				PlayerCountDropdown.ClearOptions();
				PlayerCountDropdown.AddOptions( PlayerCounts );
				PlayerCountDropdown.onValueChanged.RemoveAllListeners();
				PlayerCountDropdown.onValueChanged.AddListener( OnPlayerCountChanged );
				// The listener is attached before this silent set, so the explicit call below is
				// the only notification.
				PlayerCountDropdown.SetValueWithoutNotify( dropIndex );
				PlayerCountDropdown.interactable = true;
				if( IsLobbyClient() ) {
					PlayerCountDropdown.interactable = false;
				}

				// External population creates its own rows afterwards, so rows are added or
				// trimmed here only for local changes.
				if( !IsPopulatingExternally ) {
					OnPlayerCountChanged( dropIndex );
				}
			}
		}
		/// <summary>
		/// Destroys every row at list position SelectedNumPlayers or later. For a map-size cut this
		/// uses whatever count is currently selected.
		/// </summary>
		protected void ReducePlayerCountToSelectedNum( PlayerCountChangeSource changeSource )
		{
			var entriesToDestroy = new List<APlayerConfigEntry>();
			for( int c = SelectedNumPlayers; c < PlayerConfigsList.Count; ++c ) {
				entriesToDestroy.Add( PlayerConfigsList[c] );
			}
			DestroyPlayerEntries( entriesToDestroy );
		}
		/// <summary>
		/// Appends rows until the list reaches SelectedNumPlayers. Only the first slot is human and
		/// carries the local network user name. Other slots get the localised "Player N" label with
		/// N = slot + 1.
		/// </summary>
		protected void IncreasePlayerCountToSelectedNum( PlayerCountChangeSource changeSource )
		{
			for( int c = PlayerConfigsList.Count; c < SelectedNumPlayers; ++c ) {
				bool isHuman = false;
				string playerName = string.Format( AStringTable.Instance.GetString( "UI-MainMenu-Player" ), c+1 );
				if( c < 1 ) {
					isHuman = true;
					if( c == 0 ) {
						playerName = ANetworkManager.GetLocalUserName();
					}
				}
				bool playerWasChanged;
				CreatePlayerEntry( out playerWasChanged, c+1, isHuman, playerName );
			}
		}

		/// <summary>
		/// Converts the option index back to a count, adds or trims rows, and refreshes every row's
		/// nation and colour choices. Outside external population it reports the AI count through
		/// the settings callback.
		/// </summary>
		protected void OnPlayerCountChanged( int dropdownIndex )
		{
			SelectedNumPlayers = dropdownIndex + MinNumberOfPlayers;

			if( SelectedNumPlayers < PlayerConfigsList.Count ) {
				ReducePlayerCountToSelectedNum( PlayerCountChangeSource.PCCS_PlayerCount );
			} else if( SelectedNumPlayers > PlayerConfigsList.Count ) {
				IncreasePlayerCountToSelectedNum( PlayerCountChangeSource.PCCS_PlayerCount );
			}

			// Update all dropdowns with new experience list
			UpdateAllNationDropdownsWithLegalList();
			UpdateAllColorDropdowns();

			// Callback
			if( ConfigUISettings != null && ConfigUISettings.SetGameSettingsCallback != null && !IsPopulatingExternally ) {
				var gameParams = new AUIGameParameters( "","",-1, CountPlayerEntries( countHumans:false ), null );
				ConfigUISettings.SetGameSettingsCallback.Invoke(gameParams);
			}
		}

		/// <summary>
		/// Frees the colour and nation before destroying the row, so other players' dropdowns can
		/// offer them again.
		/// </summary>
		protected void DestroyPlayerEntries( List<APlayerConfigEntry> entriesToDelete )
		{
			foreach( var entry in entriesToDelete ) {
				ReleaseColorProfile( entry );
				ReleaseNationSetup( entry );
				Destroy( entry.CustomPlayerEntry.gameObject );
				PlayerConfigsList.Remove( entry );
			}
		}

		/// <summary>
		/// Applies ConfigUISettings to the fixed controls. It assumes ConfigUISettings is set,
		/// which Activate does just before calling it. The nation builder is hidden online, and
		/// Start begins disabled when online.
		/// </summary>
		public void ConfigureUI()
		{
			BackButton.gameObject.SetActive( ConfigUISettings.ShowBackButton );
			NationBuilderButton.gameObject.SetActive( !ConfigUISettings.IsOnline );
			if( GameRulesChangedIndicator != null ) {
				GameRulesChangedIndicator.SetActive( false );
			}
			GameSettingsButton.interactable = true;
			PlayerCountDropdown.interactable = true;
			MapTypeDropdown.interactable = true;
			MapSizeDropdown.interactable = true;

			ConfigureMapSeedPanel( true );

			bool readyToStart = ConfigUISettings.IsOnline ? false : true;
			SetStartButtonVisibility( ConfigUISettings.ShowStartButton, readyToStart );
		}
		/// <summary>
		/// A player counts once: as human if countHumans is set, otherwise as AI if countAI is set.
		/// </summary>
		protected int CountPlayerEntries( bool countHumans=true, bool countAI=true )
		{
			int count = 0;
			foreach( var entry in PlayerConfigsList ) {
				if( countHumans && entry.IsHuman ) {
					++count;
				} else if( countAI && !entry.IsHuman ) {
					++count;
				}
			}
			return count;
		}
		public int CountPlayers(out int humanCount, out int aiCount)
		{
			humanCount = 0;
			aiCount = 0;
			foreach( var entry in PlayerConfigsList ) {
				if( entry.IsHuman ) {
					++humanCount;
				} else {
					++aiCount;
				}
			}
			return humanCount + aiCount;
		}

		/// <summary>
		/// True only in online mode with a lobby manager that reports this side as host.
		/// IsLobbyClient below is the same test for the client side.
		/// </summary>
		public bool IsLobbyHost()
		{
			if( ConfigUISettings != null && ConfigUISettings.IsOnline == true ) {
				if( AHotseatLobbyManager.Instance != null && AHotseatLobbyManager.Instance.IsHost() ) {
					return true;
				}
			}
			return false;
		}
		public bool IsLobbyClient()
		{
			if( ConfigUISettings != null && ConfigUISettings.IsOnline == true ) {
				if( AHotseatLobbyManager.Instance != null && AHotseatLobbyManager.Instance.IsClient() ) {
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Rebuilds the whole panel from the external source. All three UI callbacks must exist or
		/// nothing changes. Rows, colours and nations are cleared first. Callbacks and colour
		/// stealing are switched off while the source's game settings, map type, size and players
		/// are applied, then switched back on at the end.
		/// </summary>
		public void RepopulateFromExternalSource()
		{
			if( ConfigUISettings == null ) {
				ALogger.LogWarning( "Repopulating from external source but ConfigUISettings is null" );
				return;
			}
			if( ConfigUISettings.GetGameSettingsCallback == null ) {
				ALogger.LogWarning( "Repopulating from external source but GetGameSettingsCallback is null" );
				return;
			}
			if( ConfigUISettings.GetPlayerInfoCallback == null ) {
				ALogger.LogWarning( "Repopulating from external source but GetPlayerInfoCallback is null" );
				return;
			}

			ClearPlayerEntries( true, true );
			ClearColorProfiles();
			InitializeNationSetups( false );

			IsPopulatingExternally = true;
			AllowColorStealing = false;
			AUIGameParameters gameParameters = new AUIGameParameters( "","",-1,-1,null );
			ConfigUISettings.GetGameSettingsCallback( ref gameParameters );

			// The count dropdown cannot go below the number of humans, and never below 2. For
			// example, 3 humans and 2 AI give a minimum of 3 and an expected total of 5.
			MinNumberOfPlayers = gameParameters.NumHumans;
			if( MinNumberOfPlayers < 2 ) {
				MinNumberOfPlayers = 2;
			}
			int expectedPlayers = gameParameters.NumHumans + gameParameters.NumAIs;
			if( SelectedNumPlayers != expectedPlayers ) {
				SelectedNumPlayers = expectedPlayers;
			}
			UpdatePlayerCountDropdown();

			UpdateGameSettingsButton();

			ChangeToMapTypeByID( gameParameters.MapType );
			// The type change already re-applies the current size. This second call applies the
			// size sent by the source.
			ChangeToMapSizeByID( gameParameters.MapSize, true );

			bool allowMapSeedChanging = true;
			if( AHotseatLobbyManager.Instance != null && AHotseatLobbyManager.Instance.IsClient() ) {
				allowMapSeedChanging = false;
			}
			ConfigureMapSeedPanel( allowMapSeedChanging );

			if( PlayerEntryPrefab != null  ) {
				// Players are requested one-based. A slot whose info callback returns false gets
				// no row, so the list can end up shorter than expectedPlayers.
				for( int c = 1; c <= expectedPlayers; ++c ) {
					// Unique ID, is human, config ID, player name, ailevel, colorID, color HTML hex code, bonus name, can edit, population warnings
					ulong uniqueID;
					bool isHuman;
					string uniqueName;
					int aiLevel;
					string currentConfigID, currentColor, bonusName;
					bool canEdit;
					bool populationWarning;
					if( ConfigUISettings.GetPlayerInfoCallback( c, out uniqueID, out isHuman, out uniqueName, out aiLevel, out currentConfigID, out currentColor, out bonusName, out canEdit, out populationWarning ) ) {
						int colorIndex = -1;
						if( !String.IsNullOrEmpty( currentColor ) ) {
							colorIndex = FindMatchingColorEntry( currentColor );
						}
						if( populationWarning ) {
							ALogger.Log( string.Format( "Creating Player entry for player {0} {1}", c, uniqueName ) );
						}
						APlayerConfigEntry playerEntry = CreatePlayerEntry( out bool playerWasChanged, c, isHuman, uniqueName, aiLevel, currentConfigID, colorIndex, bonusName, canEdit, uniqueID );
						if( playerEntry == null ) {
							ALogger.LogWarning( string.Format( "Unable to create Player Entry for player {0}", c ) );
						} else if( playerWasChanged && ConfigUISettings != null && ConfigUISettings.SetPlayerInfoCallback != null ) {
							string colorProfileIndex = GetColorProfileAsHTMLString( playerEntry.ColorProfileIndex );
							ConfigUISettings.SetPlayerInfoCallback( playerEntry.ExternalID, isHuman, playerEntry.ConfigID, playerEntry.AILevel, colorProfileIndex, playerEntry.BonusName );
						}
					}
				}
				UpdateAllNationDropdownsWithLegalList();
				UpdateAllColorDropdowns();
			}
			IsPopulatingExternally = false;
			AllowColorStealing = true;
		}
		public void OnlinePlayerCountChanged()
		{
		}

		/// <summary>
		/// Collects entries first, because DestroyPlayerEntries removes them from
		/// PlayerConfigsList, which cannot change while it is being enumerated.
		/// </summary>
		private void ClearPlayerEntries( bool clearHumans, bool clearAI )
		{
			var entriesToDestroy = new List<APlayerConfigEntry>();
			foreach( var entry in PlayerConfigsList ) {
				if( entry.IsHuman && clearHumans ) {
					entriesToDestroy.Add( entry );
				} else if( !entry.IsHuman && clearAI ) {
					entriesToDestroy.Add( entry );
				}
			}
			DestroyPlayerEntries( entriesToDestroy );
		}
		/// <summary>
		/// Builds one player configuration and its UI row. The colour is claimed first, then the
		/// nation by ID, falling back to a random one. playerWasChanged is set when the colour or
		/// nation was chosen here rather than supplied, so callers know to report it. AI with no
		/// level get cDefaultAILevel. The config is added to PlayerConfigsList even if the prefab
		/// lacks an ACustomPlayerEntry.
		/// </summary>
		private APlayerConfigEntry CreatePlayerEntry( out bool playerWasChanged, int playerNum, bool isHuman, string playerName="", int aiLevel=-1, string configID="", int colorEntryIndex = -1, string bonusName=null, bool isEditable = true, ulong externalID=0 )
		{
			playerWasChanged = false;
			if( PlayerEntryPrefab == null || PlayersContainer == null ) {
				ALogger.LogWarning( "Attempt to create a new player but either the PlayerEntryPrefab or PlayersContainer is null" );
				return null;
			}
			if( !isHuman && aiLevel == -1 ) {
				aiLevel = cDefaultAILevel;
			}

			var config = new APlayerConfigEntry();
			config.IsEditable = isEditable;
			config.IsHuman = isHuman;
			config.IndexNum = playerNum;
			config.Position = CalcPlayerPosition( playerNum, isHuman );
			config.BonusName = bonusName;
			config.HumanName = playerName;
			config.AILevel = aiLevel;
			config.ExternalID = externalID;

			if( colorEntryIndex == -1 ) {
				colorEntryIndex = GetNextAvailableColorProfileIndex();
				playerWasChanged = true;
			}	
			APlayerConfigEntry playerWhoLostColor;
			int losingPlayersNewColorIndex;
			// With colorEntryIndex still -1 because no colour is free, this claim does nothing.
			ClaimColorProfile( colorEntryIndex, config, out playerWhoLostColor, out losingPlayersNewColorIndex );
			// A player that lost its colour to this new entry is told its replacement colour. Null
			// nation and bonus leave those fields unchanged on the receiving side.
			if( playerWhoLostColor != null ) {
				string profileString = GetColorProfileAsHTMLString( losingPlayersNewColorIndex );

				if( ConfigUISettings != null && ConfigUISettings.SetPlayerInfoCallback != null ) {
					ConfigUISettings.SetPlayerInfoCallback( playerWhoLostColor.ExternalID, playerWhoLostColor.IsHuman, null, -1, profileString, null );
				}
			}

			bool nationClaimed = false;
			if( !String.IsNullOrEmpty( configID ) ) {
				nationClaimed = ClaimNationSetupByConfigID( config, configID );
			}
			if( !nationClaimed ) {
				ClaimRandomNationSetup( config );
				playerWasChanged = true;
			}

			bool lockChanges = false;
			// Online rows are created locked.
			if( ConfigUISettings != null && ConfigUISettings.IsOnline == true ) {
				lockChanges = true;
			}

			var newEntry = Instantiate( PlayerEntryPrefab, PlayersContainer.transform ).GetComponent<ACustomPlayerEntry>();
			if( newEntry != null ) {
				newEntry.Initialize( config, lockChanges, IsPopulatingExternally );
			}
			PlayerConfigsList.Add( config );
			return config;
		}

		/// <summary>
		/// Also clears any typed seed, so every configuration starts with a random seed unless one
		/// is entered again.
		/// </summary>
		private void ConfigureMapSeedPanel( bool allowEditing )
		{
			if( MapSeedEntryPanel != null ) {
				MapSeedEntryPanel.text = ""; 
				MapSeedEntryPanel.interactable = allowEditing;
			}
		}
		/// <summary>
		/// Selects the type whose ID matches exactly and is case-sensitive, unlike the
		/// case-insensitive default match. It then runs the full type-change path, which also
		/// re-applies the map size. Unknown or empty IDs leave the dropdown unchanged.
		/// </summary>
		private void ChangeToMapTypeByID( string biomeID )
		{
			if( !string.IsNullOrEmpty( biomeID ) ) {
				int dropdownIndex = -1;
				foreach( var entryKey in MapTypeDict.Keys ) {
					if( MapTypeDict[entryKey].ID.Equals( biomeID ) ) {
						dropdownIndex = entryKey;
						break;
					}
				}
				if( dropdownIndex >= 0 ) {
					MapTypeDropdown.SetValueWithoutNotify( dropdownIndex );
					if( MapTypeDropdown.captionText != null ) {
						var tooltipComponent = MapTypeDropdown.captionText.GetComponent<ATooltip>();
						if( tooltipComponent != null ) {
							tooltipComponent.RawText = MapTypeDict[dropdownIndex].Tooltip;
						}
					}
					if( AHotseatLobbyManager.Instance != null && AHotseatLobbyManager.Instance.IsClient() ) {
						MapTypeDropdown.interactable = false;
					} else {
						MapTypeDropdown.interactable = true;
					}
					OnMapTypeChanged( dropdownIndex );
				}
			}
		}
		/// <summary>
		/// Lobby clients get a read-only dropdown. Passing false for invokeDropdownChanged only
		/// moves the visible selection, which is how an online size revert avoids re-entering the
		/// change handler.
		/// </summary>
		private void ChangeToMapSizeByID( string mapSizeID, bool invokeDropdownChanged)
		{
			if( !string.IsNullOrEmpty( mapSizeID ) ) {
				int dropdownIndex = -1;
				foreach( var entryKey in MapSizeDict.Keys ) {
					if( MapSizeDict[entryKey].ID.Equals( mapSizeID ) ) {
						dropdownIndex = entryKey;
						break;
					}
				}
				MapSizeDropdown.SetValueWithoutNotify( dropdownIndex );
				if( MapSizeDropdown.captionText != null ) {
					var tooltipComponent = MapSizeDropdown.captionText.GetComponent<ATooltip>();
					if( tooltipComponent != null ) {
						tooltipComponent.RawText = MapSizeDict[dropdownIndex].Tooltip;
					}
				}
				if( AHotseatLobbyManager.Instance != null && AHotseatLobbyManager.Instance.IsClient() ) {
					MapSizeDropdown.interactable = false;
				} else {
					MapSizeDropdown.interactable = true;
				}

				if( invokeDropdownChanged ) {
					OnMapSizeSelectDropdownChanged( dropdownIndex );
				}
			}
		}
		/// <summary>
		/// Loads the chosen biome set, reports the type outside external population, and then
		/// re-applies the current size ID. The size's dimensions and player cap are resolved
		/// against the newly selected type.
		/// </summary>
		private void OnMapTypeChanged( int dropdownIndex )
		{
			if( ForceBiomeIndex >= 0 ) {
				dropdownIndex = 0;
				MapTypeDropdown.GetComponent<Dropdown>().value = 0;
			}

			var biomeID = MapTypeDict[dropdownIndex].ID;
			SelectedMapType = biomeID;
			ABiomeManager.Instance.LoadBiomeSet( biomeID );

			if( ConfigUISettings != null && ConfigUISettings.SetGameSettingsCallback != null && !IsPopulatingExternally ) {
				var gameParams = new AUIGameParameters( SelectedMapType, "", -1,-1, null );
				ConfigUISettings.SetGameSettingsCallback.Invoke( gameParams );
			}

			SetMapTypeCaptionTooltip( dropdownIndex );

			ChangeToMapSizeByID( SelectedMapSizeInfo.SizeID, true );
		}
		/// <summary>
		/// Resolves width, height, player cap and start positions for the size under the current
		/// map type. If the new cap is below the number of humans, online play reverts to the
		/// previous size. Offline play trims rows instead. The count dropdown is then rebuilt,
		/// which may add or remove rows through OnPlayerCountChanged.
		/// </summary>
		private void OnMapSizeSelectDropdownChanged( int dropdownIndex )
		{
			var sizeID = MapSizeDict[dropdownIndex].ID;
			SetMapSizeCaptionTooltip( dropdownIndex );

			// Find the new size info for the new settings
			ABiomeDataMapSizeInfo newSizeInfo = ABiomeManager.Instance.GetDefaultMapSizeInfo();
			ABiomeManager.Instance.ResolveMapSizeInfo( SelectedMapType, sizeID, ref newSizeInfo );
			// No cause for concern if this is 0
			int currentNumberOfPlayers = CountPlayerEntries( countAI:false );
			if( newSizeInfo.MaxPlayers < currentNumberOfPlayers ) {
				if( ConfigUISettings != null && ConfigUISettings.IsOnline ) {
					// Revert the map size
					ChangeToMapSizeByID( SelectedMapSizeInfo.SizeID, false );
					return;
				}

				ReducePlayerCountToSelectedNum( PlayerCountChangeSource.PCCS_MapSize );
			}
			SelectedMapSizeInfo.SizeID = sizeID;
			SelectedMapSizeInfo.Width = newSizeInfo.Width;
			SelectedMapSizeInfo.Height = newSizeInfo.Height;
			SelectedMapSizeInfo.MaxPlayers = newSizeInfo.MaxPlayers;
			SelectedMapSizeInfo.StartPositionType = newSizeInfo.StartPositionType;

			UpdatePlayerCountDropdown();

			if( ConfigUISettings != null && ConfigUISettings.SetGameSettingsCallback != null && !IsPopulatingExternally ) {
				var gameParams = new AUIGameParameters( "", SelectedMapSizeInfo.SizeID, -1,-1, null );
				ConfigUISettings.SetGameSettingsCallback.Invoke( gameParams );
			}
		}

		/// <summary>
		/// The second argument lets the host and offline players edit, while a lobby client gets it
		/// false.
		/// </summary>
		protected void OnGameSettingsButtonClicked()
		{
			if( GameSettingsDialog != null ) {
				bool lockChanges = !IsLobbyClient(); // Host can still change in online unless Client
				GameSettingsDialog.OpenDialog( OnGameSettingsClosed, lockChanges );
			}
		}

		/// <summary>
		/// Only the lobby host forwards the edited rules. A client or offline player just refreshes
		/// the indicator.
		/// </summary>
		protected void OnGameSettingsClosed( List<AGameSetting> gameSettings)
		{
			UpdateGameSettingsButton();
			if( IsLobbyHost() ) {
				var gameParams = new AUIGameParameters( "", "", -1, -1, gameSettings );
				ConfigUISettings.SetGameSettingsCallback?.Invoke( gameParams );
			}
		}

		protected void OnNationBuilderButtonClicked()
		{
			if (NationBuilderDialog != null)
			{
				NationBuilderDialog.OpenDialog();
			}
		} 
		public void OnNationBuilderBackButtonClicked()
		{
			if( NationBuilderDialog != null ) {
				NationBuilderDialog.gameObject.SetActive( false );
			}
		}

		protected void OnCloseButtonClicked()
		{
			if( AMainMenuPanel.Instance != null ) {
				AMainMenuPanel.Instance.ReturnToMainMenu();
			}
		}

		/// <summary>
		/// Builds the map creation parameters from the current selections and hands them to
		/// CreateGameCallback, which Activate defaults to KickoffLaunch when a start button is
		/// shown.
		/// </summary>
		protected void OnStartGameButtonClicked()
		{
			AMapCreateParams mapCreateParams = new AMapCreateParams();
			mapCreateParams.SizeID = SelectedMapSizeInfo.SizeID;
			mapCreateParams.Width = SelectedMapSizeInfo.Width;
			mapCreateParams.Height = SelectedMapSizeInfo.Height;
			mapCreateParams.BiomeSetID = SelectedMapType;
			mapCreateParams.Seed = -1;
			if( MapSeedEntryPanel != null ) {
				int seedValue;
				if( int.TryParse( MapSeedEntryPanel.text, out seedValue ) ) {
					mapCreateParams.Seed = seedValue;
				}
			}

			// Sort the player configs so players are always in front of AI
			PlayerConfigsList.Sort( (APlayerConfigEntry p1, APlayerConfigEntry p2) =>
			{
				if( p1.IsHuman && p2.IsHuman ) {
					// Two humans are ordered by ascending IndexNum. For any other pair, an AI p1
					// is placed after p2.
					return p1.IndexNum > p2.IndexNum ? 1 : -1;
				} else {
					return !p1.IsHuman ? 1 : -1;
				}
			} );

			// Explicit nation IDs are collected before any random one is resolved, so the random
			// settings are processed with the IDs already taken.
			var chosenConfigIDs = new List<string>();
			foreach( var entry in PlayerConfigsList ) {
				if( APlayerConfigManager.Instance.IsTheRandomSetting( entry.ConfigID ) == false ) {
					chosenConfigIDs.Add( entry.ConfigID );
				}
			}

			// Record the setups of all the players
			bool includeCustomNations= (ConfigUISettings.AllowCustomNations && Option_RandomUsesCustomNations);
			foreach( var entry in PlayerConfigsList ) {
				APlayerSetupState setupState = new APlayerSetupState();
				APlayerConfigManager.Instance.ProcessRandomSettings( entry, chosenConfigIDs, includeCustomNations );
				APlayerConfigManager.Instance.SetupFromPlayerConfig( setupState, entry.ConfigID );
				setupState.StartupBonuses.Clear();
				setupState.StartupBonuses.Add( entry.BonusName );

				if( entry.IsHuman ) {
					setupState.PlayerName = entry.HumanName;
					setupState.PlayerType = APlayerType.PT_Human;
				} else {
					setupState.PlayerType = APlayerType.PT_AI;
					setupState.AIDifficulty = entry.AILevel;
				}

				// Player colour indices skip the first profile in the XML, so index 0 here becomes
				// profile 1.
				setupState.ColorProfileIndex = (entry.ColorProfileIndex+1); // Factor in the non-player color
				mapCreateParams.PlayerSetup.Add( setupState );
			}

			mapCreateParams.GameSettings = new List<AGameSetting>();
			AGameSettingsManager.CloneActiveGameSettings( ref mapCreateParams.GameSettings );

			// cached for autotest relaunch
			mapCreateParams.DumpToLog();
			// A positive test cycle limit marks the run as a test, forces an unset seed to 0, and
			// stores the parameters for relaunch.
			if( AApplicationState.Instance.MapTestCycleLimit > 0 ) {
				mapCreateParams.TestMode = true;
				if( mapCreateParams.Seed == -1 ) {
					// In automated tests don't want to need to activate any kind of map settings testing
					mapCreateParams.Seed = 0;
				}
				AApplicationState.Instance.MapTestParams = mapCreateParams;
			} else if( mapCreateParams.Seed == -1 ) {
				// An empty or invalid seed is drawn here, from the engine's draws before AGame.Start reseeds them with 0.
				mapCreateParams.Seed = UnityEngine.Random.Range( 0, int.MaxValue );
			}

			ConfigUISettings.CreateGameCallback( mapCreateParams );
		}

		/// <summary>
		/// Position is the one-based player number itself, whether the player is human or AI.
		/// </summary>
		public int CalcPlayerPosition( int playerIndexOneBased, bool isHuman )
		{
			return playerIndexOneBased;
		}
		/// <summary>
		/// Matches on the one-based IndexNum. If the human/AI type differs, the entry is returned
		/// only when adjustIfNeeded is set, with a warning. Otherwise the search goes on and may
		/// return null.
		/// </summary>
		public APlayerConfigEntry FindPlayerEntryByIndex( int playerIndexOneBased, bool isHuman, bool adjustIfNeeded )
		{
			for( int c = 0; c < PlayerConfigsList.Count; ++c ) {
				var entry = PlayerConfigsList[c];
				if( entry.IndexNum == playerIndexOneBased ) {
					if( entry.IsHuman == isHuman ) {
						return entry;
					} else if( adjustIfNeeded ) {
						ALogger.LogWarning( string.Format( "NewGameSettings: Player {0} human={1} but expecting human={2}...", playerIndexOneBased, entry.IsHuman, isHuman ) );
						return entry;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// After the claim, all colour dropdowns refresh. Then the displaced player, if any, is
		/// reported with its new colour, and the claimant is reported with the requested colour
		/// unless the claimant was itself the one reassigned.
		/// </summary>
		public void ChangeEntryColor( APlayerConfigEntry playerEntry, int indexAcrossAllPossibleColors )
		{
			APlayerConfigEntry playerWhoLostColor;
			int losingPlayersNewColorIndex;
			ClaimColorProfile( indexAcrossAllPossibleColors, playerEntry, out playerWhoLostColor, out losingPlayersNewColorIndex );
			UpdateAllColorDropdowns();
			if( ConfigUISettings.SetPlayerInfoCallback != null ) {
				if( playerWhoLostColor != null ) {
					string profileString = GetColorProfileAsHTMLString( losingPlayersNewColorIndex );
					ConfigUISettings.SetPlayerInfoCallback( playerWhoLostColor.ExternalID, playerEntry.IsHuman, null, -1, profileString, null );
				}
				if( playerWhoLostColor != playerEntry ) {
					string profileString = GetColorProfileAsHTMLString( indexAcrossAllPossibleColors );
					ConfigUISettings.SetPlayerInfoCallback( playerEntry.ExternalID, playerEntry.IsHuman, null, -1, profileString, null );
				}
			}
		}
		/// <summary>
		/// Nation changes take effect only when the requested setup is free. On success the row's
		/// bonus follows the nation, every dropdown drops the newly taken setup, and the ID is
		/// reported.
		/// </summary>
		public void ChangeEntryByNationName( APlayerConfigEntry playerEntry, string configID )
		{
			// Is not lost (Because should not claim nation if that's true)
			if( ClaimNationSetupByConfigID( playerEntry, configID ) ) {
				// Auto set the bonus if custom
				playerEntry.CustomPlayerEntry.UpdateBonusToMatchNation();
				UpdateAllNationDropdownsWithLegalList();

				if( ConfigUISettings.SetPlayerInfoCallback != null ) {
					ConfigUISettings.SetPlayerInfoCallback( playerEntry.ExternalID, playerEntry.IsHuman, playerEntry.NationSetup.ConfigID, -1, null, null );
				}
			}
		}
		/// <summary>
		/// An AI level of -1 turns the entry into a human, and any other level makes it AI. The row
		/// name is updated to match the new type.
		/// </summary>
		public void ChangeEntryByAILevel( APlayerConfigEntry playerEntry, int ailevel )
		{
			playerEntry.AILevel = ailevel;
			// Human opens the UI as AI...
			playerEntry.IsHuman = (playerEntry.AILevel == -1);
			playerEntry.CustomPlayerEntry.UpdatePlayerNameAccordingToPlayerType( IsPopulatingExternally );

			if( ConfigUISettings.SetPlayerInfoCallback != null ) {
				ConfigUISettings.SetPlayerInfoCallback( playerEntry.ExternalID, playerEntry.IsHuman, null, playerEntry.AILevel, null, null );
			}
		}
		/// <summary>
		/// Invalid bonus indices are ignored entirely, so neither the entry nor the external source
		/// changes.
		/// </summary>
		public void ChangeEntryByBonusIndex( APlayerConfigEntry playerEntry, int bonusIndex )
		{
			string bonusName;
			if( ACustomPlayerEntry.ValidateNationBonusIndex( bonusIndex, out bonusName ) ) {
				playerEntry.BonusName = bonusName;
				playerEntry.CustomPlayerEntry.UpdateBonusByIndex( bonusIndex );
				if( ConfigUISettings.SetPlayerInfoCallback != null ) {
					ConfigUISettings.SetPlayerInfoCallback( playerEntry.ExternalID, playerEntry.IsHuman, null, -1, null, bonusName );
				}
			}
		}

		// Humans only...
		public void ChangeEntryName( APlayerConfigEntry playerEntry, string newName )
		{
			if( playerEntry == null ) {
				ALogger.LogWarning( "Null player entry" );
				return;
			}
			// Because we receive a name update callback...
			playerEntry.HumanName = newName;
		}

		/// <summary>
		/// Every row receives the same list of unclaimed setups.
		/// </summary>
		private void UpdateAllNationDropdownsWithLegalList()
		{
			var availableSetups = new List<APlayerSetupState>();
			foreach( var wrapper in NationSetups ) {
				if( wrapper.CurrentPlayerUsing == null ) {
					availableSetups.Add( wrapper.NationSetup );
				}
			}
			foreach( var entry in PlayerConfigsList ) {
				entry.CustomPlayerEntry.UpdateNationDropdowns( availableSetups );
			}
		}
		/// <summary>
		/// Unlike nations, every colour is passed, taken or not. Ownership stays visible through
		/// each entry's CurrentPlayerUsing.
		/// </summary>
		private void UpdateAllColorDropdowns()
		{
			var availableColors = new List<APlayerColorEntry>();
			for( int c = 0; c < PlayerColorEntries.Count; ++c ) {
				var entry = PlayerColorEntries[c];
				availableColors.Add( entry );
			}
			foreach( var entry in PlayerConfigsList ) {
				entry.CustomPlayerEntry.UpdateColorDropdown( availableColors );
			}
		}
		private void ClearListeners()
		{
			BackButton.onClick.RemoveAllListeners();
			StartButton.onClick.RemoveAllListeners();
			NationBuilderButton.onClick.RemoveAllListeners();
		}
		protected void KickoffLaunch( AMapCreateParams gameParameters )
		{
			AMainMenuPanel.Instance.OnLaunchGameButtonClicked( gameParameters );
		}
		// Static centralization functions
		static public void Activate( ANewGameConfigUISettings configUISettings )
		{
			if( Instance != null ) {
				ASoundManager.Instance.PlayCustomizedSoundEvent( "DialogOpen", "CustomGame", 0.0f, false );
				// With a custom parent the panel's own object is hidden and only its content is
				// shown there, stretched to fill the parent.
				if( configUISettings.ParentForContentPanel != null ) {
					Instance.gameObject.SetActive( false );
					Instance.ContentToReparent.transform.SetParent( configUISettings.ParentForContentPanel.transform, false );
					RectTransform rt = Instance.ContentToReparent.GetComponent<RectTransform>();
					rt.offsetMin = new Vector2(0,0);
					rt.offsetMax = new Vector2( 0,0 );
				} else {
					if( Instance.ContentToReparent.transform.parent != Instance.ReparentAnchor.transform ) {
						Instance.ContentToReparent.transform.SetParent( Instance.ReparentAnchor.transform, false );
						RectTransform rt = Instance.ContentToReparent.GetComponent<RectTransform>();
						rt.offsetMin = new Vector2( 0, 0 );
						// The negative top offset keeps the content 96 units below its anchor's
						// top edge.
						rt.offsetMax = new Vector2( 0, -96 );
					}
					Instance.gameObject.SetActive( true );
				}
				
				Instance.ConfigUISettings = configUISettings;
				Instance.ConfigureUI();

				AGameSettingsManager.Instance.ResetActiveGameSettingsToDefaults();
				Instance.UpdateGameSettingsButton();

				Instance.InitializePlayerTypesList();
				Instance.InitializePlayerColorEntries();
				Instance.InitializeMapTypeSettings();
				Instance.InitializeMapSizeSettings();
				Instance.ClearPlayerEntries( true, true );
				Instance.InitializeNationSetups( configUISettings.AllowCustomNations );

				// Resetting the count to 0 makes the dropdown refresh start from the map's maximum
				// player count.
				Instance.SelectedNumPlayers = 0;
				Instance.MinNumberOfPlayers = cDefaultMinNumberOfPlayers;
				if( Instance.ConfigUISettings.AutoPopulatePlayers ) {
					Instance.UpdatePlayerCountDropdown();
					if( Instance.ConfigUISettings.IsOnline ) {
						Instance.OnlinePlayerCountChanged();
					}
				}

				if( Instance.ConfigUISettings.CreateGameCallback == null && Instance.ConfigUISettings.ShowStartButton ) {
					Instance.ConfigUISettings.CreateGameCallback = Instance.KickoffLaunch;
				}
			}
		}
		/// <summary>
		/// The close sound plays only if the panel was actually visible. It is hidden either way.
		/// </summary>
		static public void Deactivate()
		{
			if( Instance != null ) {

				if (Instance.gameObject.activeSelf)
				{
					ASoundManager.Instance.PlayCustomizedSoundEvent( "DialogClose", "CustomGame", 0.0f, false );
				}
	
				Instance.gameObject.SetActive( false );
			}
		}
		/// <summary>
		/// Visibility and interactability are set separately, so a visible Start button can stay
		/// disabled, as it does online.
		/// </summary>
		static public void SetStartButtonVisibility( bool isVisible, bool isEnabled )
		{
			if( Instance != null && Instance.StartButton != null ) {
				Instance.StartButton.gameObject.SetActive( isVisible );
				Instance.StartButton.interactable = isEnabled;
			}
		}
		static public void UpdateOnlineHumanPlayers()
		{
			if( Instance != null && Instance.isActiveAndEnabled ) {
				var gameSettings = Instance;
				if( ANetworkManager.CheckIsOnline() && gameSettings.ConfigUISettings != null ) {
					if( gameSettings.ConfigUISettings.AutoPopulatePlayers ) {
					}
				}
			}
		}

	}
}
