/// Game - the main game manager for one game session

using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;


namespace ElveNo
{
	public partial class AGame : MonoBehaviour
	{
		/// <summary>
		/// Create a splinter player that can be used to replace eliminated local or AI players
		/// </summary>
		public APlayer CreateNewSplinterPlayer( APlayer fromPlayer, bool findExisting )
		{
			// With findExisting set, an earlier splinter of the same nation is reused before a new
			// one is made. The match must be a real player that is not eliminated, is not
			// fromPlayer itself and answers IsSplinterPlayer for fromPlayer's number. The first
			// such player in Players order wins. Otherwise, or when findExisting is false, the
			// method falls through and builds a new AI player.
			if( findExisting )
			{
				foreach( APlayer p in Players )
				{
					// most common case: reusing splinter player for nation that has lost cities
					if( !p.IsEliminated && p.PlayerNum != fromPlayer.PlayerNum  
						&& p.IsReal() && p.IsSplinterPlayer( fromPlayer.PlayerNum ) )
						{
							return p;
						}
				}
			}

			APlayerSetupState ss = new APlayerSetupState();
			// The splinter's difficulty is chosen this way: an AI source passes on its own
			// difficulty. A human source takes the highest AI difficulty in the game, if
			// GetHighestPlayerDifficulty finds one. If it finds none, the default difficulty
			// stays.
			AIDifficultyLevel diff = Instance.GetDefaultPlayerDifficulty();
			if( fromPlayer.PlayerType == APlayerType.PT_AI )
			{
				diff = fromPlayer.GetComponent<APlayerAI>().GetDifficulty();
			}
			else
			{
				// human player, check for AI players to see what they are doing
				AIDifficultyLevel highestDiff;
				if( Instance.GetHighestPlayerDifficulty( out highestDiff ) )
				{
					diff = highestDiff;
				}
			}

			ss.IsSplinterNation = true; // tag it as a "splinter" player (copy of the original)
			ss.AIDifficulty = (int)diff;
			ss.PlayerType = APlayerType.PT_AI;
			ss.Personality = APlayerAI.GetRandomPersonality( Instance.GameRand ).ToString();
			// The nation, config and both name collections are shared with the source, so the
			// splinter uses the same city and town name tables as the player it splits from.
			ss.NationName = fromPlayer.SetupState.NationName;
			ss.ConfigID = fromPlayer.SetupState.ConfigID;
			ss.CityNameCollection = fromPlayer.SetupState.CityNameCollection;
			ss.TownNameCollection = fromPlayer.SetupState.TownNameCollection;
			ss.PlayerName = fromPlayer.SetupState.SplinterPlayerName;
			// The fallback name is the fixed prefix plus the source's ConfigID. For a ConfigID of
			// "X" it gives "SPLINTER_NAME X".
			if( string.IsNullOrEmpty( ss.PlayerName ) )
			{
				ss.PlayerName = "SPLINTER_NAME " + fromPlayer.SetupState.ConfigID; // mark this for localization
			}
			ss.Flag = fromPlayer.SetupState.Flag + "_SPLINTER"; // modified version of old flag

			APlayer newPlayer = CreatePlayer( APlayerType.PT_AI, ss, false ); // don't add core starting units
			AGameData newStorage = newPlayer.GetComponent<AGameData>();

			// COPY VARIABLES - should be portable between game sessions
			AGameData oldStorage = fromPlayer.GetComponent<AGameData>();
			// The copy happens before any splinter-specific value is written. The flag, splinter
			// tag and origin set further down must stay after it, or the copy would replace them.
			newStorage.CopyFrom( oldStorage ); // replace one we just created with copy from original storage
			// Resources are zeroed after the copy, so the splinter starts with none whatever the
			// source held.
			newPlayer.ZeroAllResources();
			newPlayer.CopyCommonStateFrom( fromPlayer );

			// NOTE: this doesn't remove fog of war on tiles, just means the Player knows the capital/scores
			newPlayer.SetDiscoveredPlayer( fromPlayer.PlayerNum, true ); // transfer old memory (hmm not used AFAIK)
			// Discovery is set in both directions, so each of the two players knows the other from
			// the start.
			fromPlayer.SetDiscoveredPlayer( newPlayer.PlayerNum, true ); // transfer old memory
			newPlayer.GetComponent<APlayerAI>().SetDifficulty( diff );
			newStorage.SetBaseValue( APlayer.cPlayerFlag, ss.Flag );
			ADeckManager.Instance.CreatePlayerDecks( newPlayer ); // refresh tag deck references - this is assumed by notifications in setbasevalue/underlyingvalue
			newStorage.SetBaseValueAsBool( APlayer.cIsSplinterPlayer, true );
			// The origin stores the source's PlayerNum. With the splinter tag set just above, this
			// is what marks the new player as a copy of fromPlayer.
			newStorage.SetBaseValue( APlayer.cSplinterPlayerOrigin, fromPlayer.PlayerNum, true );

			AGoodsManager.Instance.ResetGoodsCaches(); // clear for garbage collection
			ATelemetryManager.Instance.OnPlayerCreated( newPlayer );

			return newPlayer;
		}


		public void LoadGameValues()
		{
			// superceded by easier to manage system of hard coding into resources.assets
			foreach( APlayer p in Players )
			{
				// Each player loads its own values before the overrides are applied, as the
				// existing comment requires; the two calls must not be swapped.
				p.LoadGameValues();
				p.OverrideGameDataValues( ADevConfig.GameValueOverrides ); // for XML game value overriding via /config/devconfig.xml - must be done after base values loaded
			}
		}


		public bool GetAsFloatOrGameValue( string rawText, bool includeVariance, out float floatVal )
		{
			// This overload and the three game-value getters below resolve against CurrPlayer. The
			// same text or value name can give a different result depending on whose turn it is.
			return CurrPlayer.GetAsFloatOrGameValue( rawText, includeVariance, out floatVal );
		}


		public bool GetAsFloatOrGameValue( string rawText, bool includeVariance, AEntity effectExecutor, out float floatVal )
		{
			return CurrPlayer.GetAsFloatOrGameValue( rawText, includeVariance, effectExecutor, out floatVal );
		}


		public float GetGameValue( string gameValName, bool includeVariance )
		{
			return CurrPlayer.GetGameValue( gameValName, includeVariance );
		}


		public float GetGameValueMax( string gameValName )
		{
			return CurrPlayer.GetGameValueMax( gameValName );
		}


		// game entity buffer

		public void ClearEntityBuffer( string bufferName )
		{
			// Clearing empties the list but keeps its key. An unknown name does nothing.
			if( EntityBuffer.ContainsKey( bufferName ) )
			{
				EntityBuffer [bufferName].Clear();
			}
		}


		// some special code to add to buffer only if the entity passes a filter card (also play)
		public bool AddToEntityBufferWithFilter( string bufferName, AEntity e, string filterCard,
			GameObject externalTargetObj, APlayer currPlayerOverride )
		{
			// With no filter card the entity is always added. A filter card that cannot be found
			// logs a warning and adds nothing. A found card adds the entity only when CanPlay
			// returns 0. The return value reports that decision, and it is true even if the entity
			// was already in the buffer.
			bool addToBuffer = true;

			if( !string.IsNullOrEmpty(filterCard) )
			{
				addToBuffer = false;
				// we need to do a lookup and check play on filter card
				ACard fc = ADeckManager.Instance.FindCardAuto( filterCard, DeckZone.DZ_Definition ); // finds a card if the root is legit
				if( fc == null )
				{
					ALogger.LogWarning(
						"EntityBufferFilterCard " + filterCard + " could not resolve to valid card!" );
				}
				else if( fc.CanPlay( e, false, externalTargetObj, false, currPlayerOverride ) == 0 )
				{
					addToBuffer = true;
				}
			}

			if( addToBuffer )
			{
				AddToEntityBuffer( bufferName, e );
			}

			return addToBuffer;
		}


		public void AddToEntityBuffer( string bufferName, AEntity e )
		{
			// A name equal to the requirement-target key only logs a warning; the entity is still
			// added under that key.
			if( bufferName.Equals( ACardRequirement.cEntityBufferReqTarget ) )
			{
				ALogger.LogWarning( "Game: EntityBuffer key not unique " + bufferName );
			}

			if( !EntityBuffer.ContainsKey( bufferName ) )
			{
				// A buffer list is created on first use, so callers need no setup before adding.
				EntityBuffer [bufferName] = new List<AEntity>();
			}

			List<AEntity> entities = EntityBuffer [bufferName];
			// Duplicates are skipped, so each entity appears at most once per buffer; Contains is
			// a linear scan.
			if( !entities.Contains( e ) )
			{
				entities.Add( e );
			}
		}


		public List<AEntity> GetEntityBuffer( string bufferName )
		{
			// A new list is always returned: empty for an unknown name, otherwise a copy. Callers
			// can change it without touching the stored buffer.
			List<AEntity> retList = new List<AEntity>();

			if( EntityBuffer.ContainsKey( bufferName ) )
			{
				retList.AddRange( EntityBuffer [bufferName] );
			}

			return retList;
		}


		// player and color things
		public Color GetPlayerColor( int playerIndex, bool dimmed = false )
		{
			// Here playerIndex is a position in Players, not a PlayerNum. In range, it is mapped
			// to that player's color profile. Out of range, the number is used directly as a
			// profile index, which is how fake neutral numbers reach the neutral color below.
			if( playerIndex >= 0 && playerIndex < Players.Count ) // valid local player
			{
				int colorProfileIndex = Players [playerIndex].GetColorProfileIndex();
				return GetPrimaryColorByIndex( colorProfileIndex, dimmed );
			}
			else
			{
				return GetPrimaryColorByIndex( playerIndex, dimmed );
			}
		}


		public Color GetPlayerSecondaryColor( int playerIndex, bool dimmed = false )
		{
			if( playerIndex >= 0 && playerIndex < Players.Count ) // valid local player
			{
				int colorProfileIndex = Players [playerIndex].GetColorProfileIndex();
				return GetSecondaryColorByIndex( colorProfileIndex, dimmed );
			}
			else
			{
				return GetSecondaryColorByIndex( playerIndex, dimmed );
			}
		}


		protected Color GetPrimaryColorByIndex( int colorProfileIndex, bool dimmed = false )
		{
			// A fake neutral number is redirected to the last profile, so the XML must list the
			// neutral profile last.
			if( IsFakeNeutralPlayer( colorProfileIndex ) )
			{
				colorProfileIndex = ColorProfiles.Count - 1; // neutral is last index
			}

			Color c = Color.black;

			// An index at or past the profile count falls back to black instead of failing.
			if( colorProfileIndex < ColorProfiles.Count )
			{
				c = ColorProfiles [colorProfileIndex].PrimaryColor;
			}

			if( dimmed )
			{
				float t = 0.75f;
				// A lerp of 0.75 toward black keeps a quarter of each channel: a primary of (1,
				// 0.8, 0) becomes (0.25, 0.2, 0). Alpha stays 1, because black's alpha is also 1.
				c = Color.Lerp( c, Color.black, t );
			}

			return c;
		}


		protected Color GetSecondaryColorByIndex( int colorProfileIndex, bool dimmed = false )
		{
			if( IsFakeNeutralPlayer( colorProfileIndex ) )
			{
				colorProfileIndex = ColorProfiles.Count - 1; // neutral is last index
			}

			Color c = Color.black;

			if( colorProfileIndex < ColorProfiles.Count )
			{
				c = ColorProfiles [colorProfileIndex].SecondaryColor;
			}

			if( dimmed )
			{
				float t = 0.75f;
				c = Color.Lerp( c, Color.black, t );
			}

			return c;
		}


		protected void LoadColorProfile()
		{
			// Profiles are appended in XML order, so a profile's position in the file is its color
			// profile index. A second call would append a second set after the first.
			XmlSerializer colorSerializer = new XmlSerializer( typeof(List<AHTMLColorProfile>) );
			List<AHTMLColorProfile> profiles;
			using( var stream = GenerateStreamFromString( ColorProfileXML.text ) )
			{
				profiles = colorSerializer.Deserialize( stream ) as List<AHTMLColorProfile>;
			}

			foreach( AHTMLColorProfile profile in profiles )
			{
				AColorProfile cp = profile.ToColorProfile();
				ColorProfiles.Add( cp );
			}
		}


		protected void CreateNameTables()
		{
			XmlSerializer serializer = new XmlSerializer( typeof(List<AEntityNameTableState>) );
			List<AEntityNameTableState> nameTableStates;
			using( var stream = GenerateStreamFromString( NamesXML.text ) )
			{
				// Every deserialized table is registered under its own ID by AddNameTable.
				// GetRandomName and GetNameTables later look tables up by that ID.
				nameTableStates = serializer.Deserialize( stream ) as List<AEntityNameTableState>;
			}

			int count = 0;
			while( count < nameTableStates.Count )
			{
				AddNameTable( nameTableStates [count] );
				count++;
			}
		}


		protected void AddNameTable( AEntityNameTableState fromState )
		{
			AEntityNameTable nt = new AEntityNameTable();
			nt.Init( fromState.ID, fromState.TableType, fromState.Names );
			NameTables.Add( fromState.ID, nt );
		}


		public string GetRandomName( string nt )
		{
			// An unknown table logs a warning and returns null instead of a name; callers must
			// handle null.
			if( !NameTables.ContainsKey( nt ) )
			{
				ALogger.LogWarningFormat( "GetRandomName, table {0} does not exist!", nt );
				return null;
			}

			return NameTables [nt].ChooseName( GameRand );
		}


		public List<string> GetNameTables( NameTableType ntt1, NameTableType ntt2 = NameTableType.NTT_None )
		{
			List<string> ret = new List<string>();

			foreach( string key in NameTables.Keys )
			{
				AEntityNameTable nt = NameTables [key];
				// A table is added if it matches either type. Leaving ntt2 at NTT_None restricts
				// the result to ntt1.
				if( nt.TableType == ntt1 )
				{
					ret.Add( key );
				}
				else if( ntt2 != NameTableType.NTT_None && nt.TableType == ntt2 )
				{
					ret.Add( key );
				}
			}

			return ret;
		}


		public string GetRandomNonPlayerNameTable()
		{
			List<string> nameTables = GetNameTables( NameTableType.NTT_City, NameTableType.NTT_Town );
			if( nameTables.Count == 0 )
			{
				return "NO_VALID_TABLE"; // if there is a problem with the XML files, hopefully someone notices this
			}

			// The search starts at a random table and walks forward with wraparound. With 4 tables
			// and a start of 2 it checks 2, 3, 0, 1. It returns the first table that no player
			// uses as a city or town collection. If every table is taken, it returns an empty
			// string.
			int randNameTableId = AMath.GetRandomRangeInt( Instance.GameRand, 0, nameTables.Count );

			for( int i = 0; i < nameTables.Count; ++i )
			{
				int nameTableIndex = ( randNameTableId + i ) % nameTables.Count;
				string ntName = nameTables [nameTableIndex];
				bool nameTableAlreadyUsed = false;
				foreach( APlayer plr in Players )
				{
					if( plr.SetupState.CityNameCollection == ntName || plr.SetupState.TownNameCollection == ntName )
					{
						nameTableAlreadyUsed = true;
						break;
					}
				}

				if( !nameTableAlreadyUsed )
				{
					return ntName;
				}
			}

			return "";
		}


		// switch current player by number (index+1 in split mode)
		public void SwitchCurrentPlayer( int playerNum, bool cameraFocus = false, bool rebuildVisuals = false )
		{
			// Players are matched by PlayerNum. The local flag is false when the target is already
			// the visualized player, and it is passed as SetCurrentPlayer's third argument. If no
			// player matches, the loop ends and a warning is logged.
			foreach( APlayer plr in Players )
			{
				if( plr.PlayerNum == playerNum )
				{
					bool updateVisuals = true;
					if( plr.PlayerNum == GetVisualizedPlayerNum() )
					{
						updateVisuals = false;
					}

					SetCurrentPlayer( plr, rebuildVisuals, updateVisuals );
					if( cameraFocus )
					{
						// The camera moves to the player's first city only when the player has no
						// units, or is an AI being watched with DebugViewAIPlayers.
						if( !plr.HasAnyUnits() || ( plr.PlayerType == APlayerType.PT_AI && DebugViewAIPlayers ) )
						{
							LookAtPlayerCity( playerNum );
						}
					}

					if( plr.IsVisualized() )
					{
						AUIManager.Instance.OnTurnBegin( plr );
						AMinimapPanel.Instance.RequestFullUpdate();
					}

					ADestroyOnTurnEndManager.Instance.OnCurrentPlayerChanged();
					return;
				}
			}
			ALogger.LogWarningFormat( "Could not find player {0}", playerNum );
		}


		// common function for setting current player when turn changes
		public void SetCurrentPlayer( APlayer plr, bool updateVisuals = true, bool forceRebuild = false )
		{
			// LastVisualizedPlayer tracks whose view the map shows. It is set on the first call
			// and on every switch to a human. On a switch to an AI it becomes the outgoing player
			// only if that player was a human without auto-skip, or an AI while debug viewing or
			// an emergency stop is active. Otherwise it keeps its earlier value.
			bool alreadyVisualized = true;
			if( CurrPlayer == null )
			{
				alreadyVisualized = false;
				LastVisualizedPlayer = plr;
			}
			else if( plr.PlayerType == APlayerType.PT_Human )
			{
				LastVisualizedPlayer = plr;
			}
			else
			{
				if( CurrPlayer.PlayerType == APlayerType.PT_Human && !AutoSkipHumanTurns )
				{
					LastVisualizedPlayer = CurrPlayer;
				}
				else if( CurrPlayer.PlayerType == APlayerType.PT_AI && ( DebugViewAIPlayers || IsEmergencyStopped ) )
				{
					LastVisualizedPlayer = CurrPlayer;
				}
			}

			CurrPlayer = plr;

			if( forceRebuild )
			{
				alreadyVisualized = false;
			}

			// With the view frozen, CurrPlayer still changes, but the cache reset, visual rebuild
			// and UI refresh are all skipped.
			if( ViewFrozen )
			{
				return;
			}

			plr.ResetCityCache(); // clear out old cache now as this has been seen to throw errors and nulls are bad

			if( updateVisuals )
			{
				List<ALocation> sortedLocations;
				// Locations are rebuilt only when nothing was visualized before, when forceRebuild
				// is set, or when the new current player differs from the one whose view is kept.
				if( !alreadyVisualized || CurrPlayer != LastVisualizedPlayer )
				{
					sortedLocations = GetAllLocations(); // copies from main list
					List<ACity> cities = plr.GetAllCities();

					// Locations are sorted by squared distance from the player's first city, or
					// from the origin when the player has no city, so nearer locations rebuild
					// first. Squared distances keep the same order as real distances: 9 and 4 put
					// the second location first.
					Vector3 sortCenter;
					if( cities.Count > 0 )
					{
						sortCenter = cities [0].transform.position;
					}
					else
					{
						sortCenter = Vector3.zero;
					}

					sortedLocations.Sort( delegate( ALocation a, ALocation b )
					{
						Vector3 diff = a.transform.position - sortCenter;
						float distsqr = diff.sqrMagnitude;
						Vector3 diff2 = b.transform.position - sortCenter;
						float distsqr2 = diff2.sqrMagnitude;
						if( distsqr < distsqr2 )
						{
							return -1;
						}
						else if( distsqr > distsqr2 )
						{
							return 1;
						}
						else
						{
							return 0;
						}
					} );

					foreach( ALocation loc in sortedLocations )
					{
						loc.RebuildVisuals( false );
						loc.ShowDataOverlay( false );
					}
				}
			}

			if( plr.IsVisualized() )
			{
				AUIManager.Instance.RefreshAllPanels( UIRefreshType.cUIRefreshAll );
				AMapOverlayManager.Instance.SetVisualizedPlayer( plr );
			}

		}


		public APlayer GetPlayer( string playerNumAsText )
		{
			int playerNum = -1;
			// Text that is not an integer, such as "abc", logs a warning and yields null.
			if( !int.TryParse( playerNumAsText, out playerNum ) )
			{
				ALogger.LogWarningFormat( "GetPlayer - could not parse string {0}", playerNumAsText );
				return null;
			}

			return GetPlayer( playerNum );
		}


		public APlayer GetPlayer( int playerNum )
		{
			if( Players == null )
			{
				return null;
			}

			foreach( APlayer p in Players )
			{
				// Null entries are logged and skipped, so one bad slot does not stop the search.
				if( p == null )
				{
					ALogger.LogWarning( "Null Player in Players list" );
				}
				else if( p.PlayerNum == playerNum )
				{
					return p;
				}
			}

			// Asking for -1, the "no player" value that GetCurrentPlayerNum returns, or for a fake
			// neutral number, gives null without a warning. Any other miss is logged.
			if( playerNum != -1 )
			{
				if( IsFakeNeutralPlayer( playerNum ) ) // not a valid player but check avoids extra logging
				{
					return null;
				}

				ALogger.LogWarning( string.Format( "invalid player {0}, returning null", playerNum ) );
			}

			return null;
		}


		public int GetRealPlayerCount( bool includeEliminatedPlayers = true )
		{
			int count = 0;
			foreach( APlayer p in Players )
			{
				if( p.IsReal() )
				{
					// When eliminated players are excluded, only real players still in the game
					// are counted.
					if( includeEliminatedPlayers || !p.GetIsEliminated() )
					{
						count++;
					}
				}
			}

			return count;
		}


		public int GetCurrentPlayerNum()
		{
			if( CurrPlayer == null )
			{
				return -1;
			}

			return CurrPlayer.PlayerNum;
		}


		// this method is called from map controller after the main map loading process is complete
		public void OnMapCreated()
		{
			// this will initialize input controlled by actual player units for hotseat mode
			APlayer plr = GetPlayer( 1 ); // always color 1
				// Player 1 is made current with a visual update before any settings are applied,
				// so the camera and UI start on that player.
				SetCurrentPlayer( plr, true, false );
			LookAtPlayerCity( 1 ); // always yellow
			AInputHandler.Instance.AllowWorldWrap = true; // allow tiles to shift left (player 3) and right (player 5)
			
			if( AMapController.Instance.MapParams.GameSettings != null )
			{
				// The order of steps matters: setting cards, then the settings manager, then the
				// turn limit read from the values they set, then AI difficulty and free units, and
				// last each real player's startup bonus cards.
				ApplyGameSettingCards( AMapController.Instance.MapParams.GameSettings ); // apply some base before other cards

				if( AGameSettingsManager.Instance != null ) // new settings system
				{
					AGameSettingsManager.Instance.Apply( AMapController.Instance.MapParams.GameSettings );
				}
			}

			// The turn limit comes from the game values the settings have set
			SafeInitTurnCountLimit( true );

			ApplyAIDifficulty(); // apply after (some) game settings are applied

			foreach( APlayer player in Players )
			{
				if( player.PlayerType == APlayerType.PT_Human )
				{
					// The minimap filter is set for every human before the real-player check, so
					// it is not skipped for players who get no startup cards.
					AUIManager.Instance.MinimapPanel.GetComponent<AMinimapPanel>().SetInitialFilterSettings( player );
				}

				// run all startup cards (after game settings applied)
				if( !player.IsReal() )
				{
					continue;
				}

				List<ACard> bonusCards = player.GetStartupBonusCards();
				foreach( ACard c in bonusCards )
				{
					c.Play( null, null, player );
				}
			}

			AUIManager.Instance.MinimapPanel.GetComponent<AMinimapPanel>().SetActive( true );

			// tell the world we're about to start
			ASoundManager.Instance.PlaySoundForEvent( ASoundManager.cFXMapCreateComplete, 0.1f );
		}

		protected void ApplyAIDifficulty()
		{
			foreach( var player in Players )
			{
				if( player.PlayerType == APlayerType.PT_AI )
				{
					// Difficulty comes from the setup state's stored integer. Free units are
					// created for that level at the player's safe spawn location.
					var safeSpawnLoc = player.GetSafeSpawnLocation();
					var diffLevel = (AIDifficultyLevel)player.SetupState.AIDifficulty;
					player.GetComponent<APlayerAI>().SetDifficulty( diffLevel );
					player.GetComponent<APlayerAI>().CreateFreeUnits( diffLevel, safeSpawnLoc );
				}
			}
		}

		protected void ApplyGameSettingCards( List<AGameSetting> gameSettings )
		{
			AEntity ownerEnt = null; // auto-assigned to Game if not found
			foreach( AGameSetting gs in gameSettings )
			{
				// Only settings that name a card are applied here; any other kind is ignored.
				if( string.IsNullOrEmpty( gs.CardID ) )
				{
					continue; // not interested in non-card settings yet
				}

				ACard card = ADeckManager.Instance.FindCardFromDeck( gs.DeckID, gs.CardID, DeckZone.DZ_Definition, false );
				if( card == null )
				{
					ALogger.LogWarning( "Unable to find valid Game Setting card: " + gs.DeckID + " " + gs.CardID );
					continue;
				}

				// A choice card receives the setting value parsed as an integer option. An
				// all-effects card is played only when the value parses as true. Unparsable values
				// and other execution types are ignored without a warning.
				if( card.ExecutionType == CardEffectExecutionType.CX_Choice )
				{
					int val;
					if( int.TryParse( gs.SettingValue, out val ) )
					{
						card.OptionChoice( val, ownerEnt );
					}
				}
				else if( card.ExecutionType == CardEffectExecutionType.CX_All )
				{
					bool result;
					if( bool.TryParse( gs.SettingValue, out result ) )
					{
						if( result )
						{
							card.Play( ownerEnt );
						}
					}
				}
			}
		}

		public void LookAtPlayerCity( int playerNum )
		{
			APlayer plr = GetPlayer( playerNum );
			if( plr == null )
			{
				ALogger.LogWarning( string.Format( "LookAtPlayerCity - Player {0} is invalid!", playerNum ) );
				return;
			}

			List<ACity> cities = plr.GetAllCities();
			if( cities.Count > 0 && cities [0] != null )
			{
				// The camera targets the location of the player's first city. A location below the
				// grid line height is reported with a warning but still used.
				ALocation loc = cities [0].GetComponent<AEntity>().CurrentLoc;
				if( loc.transform.position.y < AMapController.Instance.GridLineHeight )
				{
					ALogger.LogWarningFormat( "City Loc {0} to look at is under terrain", loc.ToString() );
				}

				AInputHandler.Instance.CameraLookAt( loc );
			}
			else
			{
				ALogger.LogWarningFormat( "Player {0} has no valid cities to look at", playerNum );
			}
		}


		public void DoDebugValidation()
		{
			// This check only logs. For each tile a city controls, it confirms that the tile
			// exists and that the tile's city center points back to that same city.
			List<ACity> cities = CurrPlayer.GetAllCities();
			foreach( ACity city in cities )
			{
				if( city == null )
				{
					continue;
				}

				List<ATileCoord> controlledLocs = city.GetControlledLocations();
				foreach( ATileCoord controlledLoc in controlledLocs )
				{
					AEntityTile tile = AMapController.Instance.GetMapTile( controlledLoc );
					if( tile == null )
					{
						ALogger.LogWarningFormat( "Tile {0} is controlled by city {1} but has no AEntityTile!", controlledLoc.ToString(),
							city.gameObject.name );
					}
					else if( tile.CityCenter == null )
					{
						ALogger.LogWarningFormat(
							"Tile {0} is controlled by city {1} but has city center NULL", controlledLoc.ToString(),
							city.gameObject.name );
					}
					else if( tile.CityCenter.GetComponent<ACity>() != city )
					{
						ALogger.LogWarningFormat(
							"Tile {0} is controlled by city {1} but has city center {2}", controlledLoc.ToString(),
							city.gameObject.name, tile.CityCenter.gameObject.name );
					}
				}
			}
		}


		public AEntity GetNextIdleEntity( AEntity currentEnt )
		{
			AEntityCharacter ec = null;
			if( currentEnt != null )
			{
				ec = currentEnt.GetComponent<AEntityCharacter>();
			}

			// Without a character, the search covers normal units first, then air units. A
			// character searches its own layer first, then the other one. A non-character entity
			// is not passed on, so the search then starts with no current army.
			if( ec == null )
			{
				return GetNextIdleEntityByLayer( ec, cUnitLayerNormal, cUnitLayerAir );
			}
			else
			{
				int otherLayer = cUnitLayerAir;
				if( ec.UnitLayer == cUnitLayerAir )
				{
					otherLayer = cUnitLayerNormal;
				}

				AEntity result = GetNextIdleEntityByLayer( currentEnt, ec.UnitLayer, otherLayer );
				return result;
			}
		}

		public AEntity GetNextIdleEntityByLayer( AEntity currentEnt, int unitLayer1, int unitLayer2 )
		{
			if( CurrPlayer == null )
			{
				return null;
			}

			// remove bogus current ent
			if( currentEnt != null && currentEnt.PlayerNum != AGame.Instance.GetCurrentPlayerNum() )
			{
				currentEnt = null;
			}

			AEntity currentArmyRep = null;
			if( currentEnt != null )
			{
				// The army representative at the entity's location is looked up on the entity's
				// own unit layer. A non-character entity uses all layers.
				int unitLayer = cUnitLayerAll;
				AEntityCharacter ec;  // the passed in ent may be a character
				if( currentEnt.TryGetComponent( out ec ) )
				{
					unitLayer = ec.UnitLayer;
				}

				currentArmyRep = currentEnt.CurrentLoc.GetArmyRep( unitLayer );
			}

			// first find all possible entities
			List<AEntity> allArmyReps = AObjectPoolManager.EntityListPool.Get();
			// The list comes from a pool and is returned on both exit paths; it must not be kept
			// after this method ends.
			int startIndex = FindAndAddArmyEntitiesByPlayer( allArmyReps, CurrPlayer.PlayerNum, unitLayer1, AEntity.cTagCheckIdle,
				unitLayer2, currentArmyRep );
			if( allArmyReps.Count == 0 )
			{
				AObjectPoolManager.EntityListPool.Return( allArmyReps );
				return null;
			}

			AEntity idleEnt = GetNextIdleEntity( startIndex, currentArmyRep, allArmyReps );
			AObjectPoolManager.EntityListPool.Return( allArmyReps );
			return idleEnt;
		}

		private AEntity GetNextIdleEntity( int startIndex, AEntity currentArmyRep, List<AEntity> allArmyReps )
		{
			if( allArmyReps.Count == 0 )
			{
				ALogger.LogWarningFormat( "GetNextIdleEntity {0} could not find itself in entity list!", currentArmyRep );
				return null;
			}

			// find next army rep that is idle
			int repIndex = startIndex + 1;
			int loopCount = 0;
			while( repIndex != startIndex )
			{
				if( repIndex >= allArmyReps.Count ) // wrap
				{
					repIndex = 0;
				}

				AEntity army = allArmyReps [repIndex];
				if( army == null ) // skip nulls in case of errors
				{
					repIndex++;
					loopCount++;
					if( loopCount >= allArmyReps.Count )
					{
						break;
					}
					continue;
				}

				if( army.IsArmyIdle() )
				{
					return army;
				}

				repIndex++;
				loopCount++;
				if( loopCount >= allArmyReps.Count ) // safety catch for middle final check - may be out of date/null
				{
					break;
				}
			}

			// No army reps need processing
			return null;
		}


		public int GetXPLevel( AGameData gdStorage, string xpKey )
		{
			float currentXP = gdStorage.GetFloatValue( xpKey );
			// The threshold table is stored under the XP key plus "-Table"; for "UnitXP" that is
			// "UnitXP-Table".
			string tableKey = string.Format( "{0}-Table", xpKey );
			List<float> xpThreshTable = gdStorage.GetFloatList( tableKey );

			// Levels start at 1, so the first range in the table is level 1.
			return FindFloatIndexInRange( currentXP, xpThreshTable ) + 1; // 1 is min xp level for units
		}


		public float GetNextXPLevelThreshold( AGameData gdStorage, string xpKey )
		{
			float currentXP = gdStorage.GetFloatValue( xpKey );
			string tableKey = string.Format( "{0}-Table", xpKey );
			List<float> xpThreshTable = gdStorage.GetFloatList( tableKey );
			if( xpThreshTable.Count == 0 )
			{
				return -1;
			}

			// The method returns the next table entry above the current range, or -1 for an empty
			// table or the last range. With 4 thresholds and index 1 it returns entry 2; with
			// index 3 it returns -1.
			int levelIndex = FindFloatIndexInRange( currentXP, xpThreshTable );
			if( levelIndex >= (xpThreshTable.Count - 1) )
			{
				return -1;
			}

			return xpThreshTable [levelIndex + 1];
		}


		public void AddPendingDead( AEntity doomedEntity )
		{
			// Queued entities are handled by ProcessPendingDead, which EvalPendingCombat runs
			// after resolving every combat.
			PendingDead.Add( doomedEntity );
		}


		public void PrepPendingCombat( List<AEntityCharacter> attackers, ALocation attackFromLoc, ALocation targetLoc,
			bool attackerAdvance, bool isAirAttack )
		{
			APendingCombatInfo info = new APendingCombatInfo();
			info.TargetLocation = targetLoc;
			info.AttackFromLocation = attackFromLoc;
			info.CombatArmy.Clear();
			// The attackers are copied into the info's own list, so later changes to the caller's
			// list do not affect the queued combat.
			info.CombatArmy.AddRange( attackers );
			info.AttackerAdvanceAfterCombat = attackerAdvance;
			info.IsAirAttack = isAirAttack;
			PendingCombats.Add( info );
			// The queue is evaluated at once, so every combat queued so far resolves during this
			// call.
			EvalPendingCombat();
		}


		public bool HasAnyPendingCombats()
		{
			if( PendingCombats.Count == 0 )
			{
				return false;
			}

			return true;
		}


		private void EvalPendingCombat()
		{
			for( int i = 0; i < PendingCombats.Count; ++i )
			{
				APendingCombatInfo info = PendingCombats [i];
				ALocation targetLoc = info.TargetLocation;
				ALocation attackFromLoc = info.AttackFromLocation;
				List<AEntityCharacter> attackers = info.CombatArmy;
				// Real combats pass a simulation count of 0 and no simulation object. The queue is
				// cleared only after all of them run, and dead entities are processed last.
				DoPendingCombatInternal( attackFromLoc, targetLoc, attackers, info.AttackerAdvanceAfterCombat, info.IsAirAttack, 0,
					null );
			}

			PendingCombats.Clear();
			ProcessPendingDead();
		}


		public ACombatSimulation RunCombatSimulation( ALocation attackFromLoc, ALocation targetLoc,
			List<AEntityCharacter> attackerArmy, int simulationCount )
		{
			if( simulationCount < 1 )
			{
				simulationCount = 1;
			}

			// Game data notifications are switched off during the simulation and switched back on
			// at both returns. An early exit added here must restore them too.
			AllowGameDataNotifications = false; // off for speed reasons
			ACombatSimulation simulation = new ACombatSimulation();

			// need a temporary list to avoid changing original list
			TempCombatSimUseArmy.Clear();
			// The shared temporary list keeps the caller's army untouched while
			// DetermineAttackingArmyUnits filters it and picks the location to attack from.
			TempCombatSimUseArmy.AddRange( attackerArmy );
			bool isAirAttack;
			ALocation useLoc;
			ACombatManager.DetermineAttackingArmyUnits( TempCombatSimUseArmy, targetLoc, false, out isAirAttack, out useLoc );
			// relatively cheap operation to determine
			if( TempCombatSimUseArmy.Count == 0 )
			{
				AllowGameDataNotifications = true;
				return simulation; // no need to rebuild some info
			}

			DoPendingCombatInternal( useLoc, targetLoc, TempCombatSimUseArmy, false, false, simulationCount, simulation );
			AllowGameDataNotifications = true;
			return simulation;
		}


		public ACombatSimulation GetOrUpdateCachedCombatSimulation( ALocation attackFromLoc, ALocation targetLoc,
			List<AEntityCharacter> attackerArmy, int combatSimIterations )
		{
			string unitListKey = AEntityCharacter.GetUnitListKey( attackerArmy );
			// won't work with wounds, but we don't cache wounded armies!
			ACombatSimulation simulation = targetLoc.GetCachedCombatSimulation( unitListKey );
			if( simulation == null )
			{
				simulation = RunCombatSimulation( attackFromLoc, targetLoc, attackerArmy, combatSimIterations );
				targetLoc.SetCachedCombatSimulation( unitListKey, simulation );
			}

			return simulation;
		}


		public void ClearPendingCombatsAt( ALocation battleLoc, int fromAttackingPlayer )
		{
			bool foundTarget = true;
			while( foundTarget )
			{
				int foundAttack = -1;
				for( int i = 0; i < PendingCombats.Count; ++i )
				{
					// A combat matches on its target location and on the PlayerNum of its first
					// attacker. The scan restarts after each removal until no match is left, so
					// every matching combat is removed.
					if( PendingCombats [i].TargetLocation == battleLoc && PendingCombats [i].CombatArmy [0].PlayerNum == fromAttackingPlayer )
					{
						foundAttack = i;
						break;
					}
				}

				if( foundAttack == -1 )
				{
					foundTarget = false;
					break;
				}

				PendingCombats.RemoveAt( foundAttack );
			}
		}
	}


}
