using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Every player action goes through here as a command: queued, then executed (and sent to the
	/// other side in an online game).
	/// </summary>
	public class ACommandManager : MonoBehaviour
	{
		public static ACommandManager Instance = null;

		// Commands issued and waiting to run
		public List<ACommand> PendingCommands = new List<ACommand>();
		// Commands that wait on an earlier one (e.g. moves along a path)
		public List<ACommand> QueuedCommands = new List<ACommand>();

		// While locked, the local player cannot issue commands (online play)
		public bool LocalCommandLocked = false;
		// Network order of commands: the last command run and the one that may run next
		public int LastExecutedCommandID;
		public int ExecutableCommandID;

		public void Awake()
		{
			Instance = this;
		}

		public void SetCommandLocked(bool locked)
		{
			LocalCommandLocked = locked;
		}

		// Set while ExecuteCommands runs, so a command that pumps commands itself doesn't re-enter
		protected bool IsExecuting = false;

		public bool HasAnyQueuedOrPendingCommands(bool logCommands = false, bool ignoreQueued = false)
		{
			bool hasAny = PendingCommands.Count > 0 || (!ignoreQueued && QueuedCommands.Count > 0);
			if (hasAny && logCommands)
			{
				DebugLogCommands(PendingCommands);
				if (!ignoreQueued)
				{
					DebugLogCommands(QueuedCommands);
				}
			}
			return hasAny;
		}

		public int GetQueuedOrPendingCommandCount(GameObject forObject)
		{
			return CountCommands(PendingCommands, forObject) + CountCommands(QueuedCommands, forObject);
		}

		public int GetQueuedCommandCount(GameObject forObject)
		{
			return CountCommands(QueuedCommands, forObject);
		}

		protected int CountCommands(List<ACommand> commands, GameObject forObject)
		{
			int count = 0;
			foreach (ACommand cmd in commands)
			{
				if (cmd.Target == forObject)
				{
					count++;
				}
			}
			return count;
		}

		/// <summary>
		/// Runs every pending command, then moves the first queued command up to pending (it runs on
		/// the next call). While the local commands are locked, only a forced call runs them, but
		/// for the ones the host has ordered.
		/// </summary>
		public void ExecuteCommands(bool forceOverride)
		{
			if (IsExecuting)
			{
				return;
			}
			IsExecuting = true;
			try
			{
				while (PendingCommands.Count > 0)
				{
					ACommand cmd = PendingCommands[0];
					// Locked, only the commands the host has ordered run (other players' turns)
					if (LocalCommandLocked && !forceOverride && cmd.CommandID <= 0)
					{
						return;
					}
					PendingCommands.RemoveAt(0);
					ExecuteCommand(cmd);
				}

				if (QueuedCommands.Count > 0 && (!LocalCommandLocked || forceOverride || QueuedCommands[0].CommandID > 0))
				{
					PendingCommands.Add(QueuedCommands[0]);
					QueuedCommands.RemoveAt(0);
				}
			}
			finally
			{
				IsExecuting = false;
			}
		}

		protected void ExecuteCommand(ACommand cmd)
		{
			APlayer plr = AGame.Instance.GetPlayer(cmd.PlayerNum);
			AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(plr);
			bool capture = undoMan != null && cmd.Undoable && cmd.Type != CommandType.CT_Undo;
			if (capture)
			{
				undoMan.BeginCapture(cmd.Type);
				if (!string.IsNullOrEmpty(cmd.Context))
				{
					undoMan.SetCommandContext(cmd.Context, false);
				}
				undoMan.AdjustPendingCommandCount(1);
			}

			try
			{
				if (cmd.Run != null)
				{
					cmd.Run();
				}
			}
			finally
			{
				if (capture)
				{
					undoMan.AdjustPendingCommandCount(-1, cmd.IsTerminal);
				}
			}

			if (undoMan != null && cmd.ClearsUndo)
			{
				undoMan.Clear();
			}

			if (cmd.CommandID > LastExecutedCommandID)
			{
				LastExecutedCommandID = cmd.CommandID;
			}

			if (cmd.Target != null)
			{
				ACommandExecutor executor = cmd.Target.GetComponent<ACommandExecutor>();
				if (executor != null)
				{
					foreach (ICommandListener listener in new List<ICommandListener>(executor.Listeners))
					{
						listener.CommandExecuted(cmd);
					}
				}
			}

			AGame.Instance.PostCommandCleanup();
			// The watching player's panels show what the command changed
			if (plr != null && plr.IsVisualized() && AUIManager.Instance != null)
			{
				AUIManager.Instance.RefreshAllPanels();
			}
		}

		public void DebugLogCommands(List<ACommand> commands)
		{
			foreach (ACommand cmd in commands)
			{
				ALogger.LogWarning("   command: " + cmd.ToString());
			}
		}

		/// <summary>
		/// Adds a command to run at the next ExecuteCommands (or after the queued ones when queued).
		/// Commands of the local human player are refused while the local commands are locked.
		/// </summary>
		protected ACommand IssueCommand(CommandType type, int playerNum, GameObject target, string context, Action run, bool queued = false)
		{
			APlayer plr = AGame.Instance.GetPlayer(playerNum);
			// A command the host ordered runs whatever the local lock
			if (NetworkCommandID <= 0 && LocalCommandLocked && plr != null && plr.PlayerType == APlayerType.PT_Human)
			{
				ALogger.LogWarning(string.Format("Command {0} of player {1} refused: commands are locked", type, playerNum));
				return null;
			}

			ACommand cmd = new ACommand();
			cmd.Type = type;
			cmd.PlayerNum = playerNum;
			cmd.Target = target;
			cmd.Context = context;
			cmd.Run = run;
			cmd.CommandID = NetworkCommandID;
			if (queued)
			{
				QueuedCommands.Add(cmd);
			}
			else
			{
				PendingCommands.Add(cmd);
			}
			return cmd;
		}

		// Online: the ID of the host-ordered command being issued from its network form (0 otherwise)
		protected int NetworkCommandID = 0;
		// ... and the player who made it
		protected int NetworkPlayerNum = -1;

		/// <summary>
		/// The player a command of "the player on screen" is made by: on the machine that made it,
		/// the one on screen; elsewhere, the one the host's order names.
		/// </summary>
		protected APlayer GetCommandPlayer()
		{
			if (NetworkCommandID > 0)
			{
				return AGame.Instance.GetPlayer(NetworkPlayerNum);
			}
			return AGame.Instance.GetVisualizedPlayer();
		}

		/// <summary>
		/// A card as the zone of its deck (named by its ID) it lies in, and its ID; the receiving
		/// machine finds the same card in its copy of the player's deck.
		/// </summary>
		protected static string NetCard(ACard card, int playerNum)
		{
			if (card == null)
			{
				return "";
			}
			ADeck deck = card.GetDeck(playerNum);
			DeckZone zone = DeckZone.DZ_Definition;
			if (deck != null && deck.Current.Contains(card))
			{
				zone = DeckZone.DZ_Current;
			}
			else if (deck != null && deck.History.Contains(card))
			{
				zone = DeckZone.DZ_History;
			}
			return NetInt((int)zone) + "|" + card.ID;
		}

		protected static ACard FindNetCard(string cardRef, int playerNum)
		{
			string[] parts = (cardRef ?? "").Split(new[] { '|' }, 2);
			if (parts.Length != 2)
			{
				return null;
			}
			string deckName, rest;
			ACard.SplitID(parts[1], out deckName, out rest);
			ADeck deck = ADeckManager.Instance.GetDeckAuto(deckName, playerNum);
			return (deck != null) ? deck.FindFirstCardByName(parts[1], (DeckZone)int.Parse(parts[0], System.Globalization.CultureInfo.InvariantCulture)) : null;
		}

		/// <summary>
		/// A command's target object: an entity by its ID, a player by number.
		/// </summary>
		protected static string NetTarget(GameObject target)
		{
			if (target == null)
			{
				return "";
			}
			APlayer plr = target.GetComponent<APlayer>();
			if (plr != null)
			{
				return "P" + NetInt(plr.PlayerNum);
			}
			AEntity ent = target.GetComponent<AEntity>();
			return (ent != null) ? "E" + NetID(ent) : "";
		}

		protected static GameObject FindNetTarget(string targetRef)
		{
			if (string.IsNullOrEmpty(targetRef))
			{
				return null;
			}
			if (targetRef[0] == 'P')
			{
				APlayer plr = AGame.Instance.GetPlayer(int.Parse(targetRef.Substring(1), System.Globalization.CultureInfo.InvariantCulture));
				return (plr != null) ? plr.gameObject : null;
			}
			AEntity ent = FindNetEntity<AEntity>(targetRef.Substring(1));
			return (ent != null) ? ent.gameObject : null;
		}

		/// <summary>
		/// Online, a player's command is not run where it is made: it goes to the host, which
		/// orders it (its command ID) and runs it, and every client runs it in that order. True when
		/// the command has been handed to the network this way; false offline and while the
		/// ordered command is being issued here.
		/// </summary>
		protected bool RelayCommand(CommandType type, int playerNum, params string[] args)
		{
			if (NetworkCommandID > 0 || !ANetworkManager.CheckIsOnline())
			{
				return false;
			}
			APlayer plr = AGame.Instance.GetPlayer(playerNum);
			if (LocalCommandLocked && plr != null && plr.PlayerType == APlayerType.PT_Human)
			{
				ALogger.LogWarning(string.Format("Command {0} of player {1} refused: commands are locked", type, playerNum));
				return true;
			}
			ANetworkManager.Instance.SendGameCommand(type, playerNum, args);
			return true;
		}

		protected static string NetID(AEntity ent)
		{
			return (ent != null) ? ent.GetUniqueID() : "";
		}

		protected static string NetID(ACity city)
		{
			return (city != null) ? NetID(city.GetTile()) : "";
		}

		protected static string NetInt(int value)
		{
			return value.ToString(System.Globalization.CultureInfo.InvariantCulture);
		}

		protected static string NetBool(bool value)
		{
			return value ? "1" : "0";
		}

		protected static T FindNetEntity<T>(string uniqueID) where T : Component
		{
			if (string.IsNullOrEmpty(uniqueID))
			{
				return null;
			}
			AEntity ent = AGame.Instance.FindEntityByID(uniqueID);
			return (ent != null) ? ent.GetComponent<T>() : null;
		}

		/// <summary>
		/// Issues a command the host has ordered, from the arguments it was made with. False when
		/// they name nothing in this game (the games differ) or the command type is not relayed.
		/// </summary>
		public bool IssueNetworkCommand(int commandID, CommandType type, int playerNum, string[] args)
		{
			NetworkCommandID = commandID;
			NetworkPlayerNum = playerNum;
			try
			{
				return IssueFromNetArgs(type, args);
			}
			catch (Exception exc) when (exc is IndexOutOfRangeException || exc is FormatException)
			{
				ALogger.LogWarning(string.Format("Network command {0} {1} is malformed: {2}", commandID, type, exc.Message));
				return false;
			}
			finally
			{
				NetworkCommandID = 0;
				NetworkPlayerNum = -1;
			}
		}

		protected bool IssueFromNetArgs(CommandType type, string[] a)
		{
			ACity city = (a.Length > 0) ? FindNetEntity<ACity>(a[0]) : null;
			ACard card;
			switch (type)
			{
				case CommandType.CT_PlayCard:
					AEntity source = FindNetEntity<AEntity>(a[0]);
					card = FindNetCard(a[1], NetworkPlayerNum);
					if (card == null || (source == null && a[0] != ""))
					{
						break;
					}
					CommandPlayCard(source, card, FindNetTarget(a[2]));
					return true;
				case CommandType.CT_PlayCardOption:
					AEntity optionSource = FindNetEntity<AEntity>(a[0]);
					card = FindNetCard(a[1], NetworkPlayerNum);
					if (card == null || (optionSource == null && a[0] != ""))
					{
						break;
					}
					CommandPlayCardOption(optionSource, card, int.Parse(a[2], System.Globalization.CultureInfo.InvariantCulture), NetworkPlayerNum,
						FindNetTarget(a[3]), int.Parse(a[4], System.Globalization.CultureInfo.InvariantCulture));
					return true;
				case CommandType.CT_SendPlayerAction:
					card = FindNetCard(a[0], NetworkPlayerNum);
					if (card == null)
					{
						break;
					}
					CommandSendPlayerAction(NetworkPlayerNum, card, int.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture));
					return true;
				case CommandType.CT_SetCurrentTech:
					card = FindNetCard(a[0], NetworkPlayerNum);
					if (card == null && a[0] != "")
					{
						break;
					}
					CommandSetCurrentTech(NetworkPlayerNum, card);
					return true;
				case CommandType.CT_UseCulture:
					CommandUseCulture(FindNetTarget(a[0]), a[1]);
					return true;
				case CommandType.CT_MegaprojectAttemptStage:
					CommandMegaprojectAttemptStage(NetworkPlayerNum, a[0], a[1]);
					return true;
				case CommandType.CT_SelectDomainSpecialization:
					CommandSelectDomainSpecialization(a[0]);
					return true;
				case CommandType.CT_DomainSpecializationReward:
					card = FindNetCard(a[1], NetworkPlayerNum);
					if (card == null)
					{
						break;
					}
					CommandDomainSpecializationReward(a[0], card);
					return true;
				case CommandType.CT_CancelCreateReligion:
					CommandCancelCreateReligion();
					return true;
				case CommandType.CT_PlayerMessage:
					APlayerMessage message = new APlayerMessage();
					message.FromPlayer = NetworkPlayerNum;
					message.ToPlayer = int.Parse(a[0], System.Globalization.CultureInfo.InvariantCulture);
					message.MessageType = (PlayerMessageType)int.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture);
					for (int i = 3; i < a.Length; ++i)
					{
						message.Params.Add(a[i]);
					}
					CommandPlayerMessage(message, a[2] == "1");
					return true;
				case CommandType.CT_SocialFabricPoints:
					Dictionary<string, int> points = new Dictionary<string, int>();
					for (int i = 0; i + 1 < a.Length; i += 2)
					{
						points[a[i]] = int.Parse(a[i + 1], System.Globalization.CultureInfo.InvariantCulture);
					}
					CommandSocialFabricPoints(points);
					return true;
				case CommandType.CT_Rename:
					AEntityTile tile = FindNetEntity<AEntityTile>(a[0]);
					if (tile == null)
					{
						break;
					}
					CommandRenameCity(tile, a[1]);
					return true;
				case CommandType.CT_SetProduction:
					if (city == null)
					{
						break;
					}
					CommandSetProduction(city, a[1], int.Parse(a[2], System.Globalization.CultureInfo.InvariantCulture));
					return true;
				case CommandType.CT_AdjustWorkerCount:
					if (city == null)
					{
						break;
					}
					CommandAdjustWorkerCount(city, a[1], int.Parse(a[2], System.Globalization.CultureInfo.InvariantCulture));
					return true;
				case CommandType.CT_SetCityLink:
					if (city == null)
					{
						break;
					}
					CommandSetCityLink(city, FindNetEntity<ACity>(a[1]));
					return true;
				case CommandType.CT_ImportExport:
					if (city == null)
					{
						break;
					}
					int tradeIndex = int.Parse(a[1], System.Globalization.CultureInfo.InvariantCulture);
					if (a.Length > 2)
					{
						CommandSetImportExportGood(city, tradeIndex, a[2]);
					}
					else
					{
						CommandClearImportExportGood(city, tradeIndex);
					}
					return true;
				case CommandType.CT_RushProduction:
					AEntityInfo info = AEntityInfoManager.Instance.Get(a[1]);
					if (city == null || info == null)
					{
						break;
					}
					CommandRushProduction(info, city);
					return true;
				case CommandType.CT_ReleaseRegion:
					if (city == null)
					{
						break;
					}
					CommandReleaseRegionAsVassal(city);
					return true;
				case CommandType.CT_DestroyVassal:
					if (city == null)
					{
						break;
					}
					CommandDestroyVassal(city);
					return true;
				case CommandType.CT_ClearCurrentTech:
					CommandClearCurrentTech(int.Parse(a[0], System.Globalization.CultureInfo.InvariantCulture));
					return true;
				case CommandType.CT_MoveTo:
					// player, path flag, five move flags, then the locations, "|", then the units
					int playerNum = int.Parse(a[0], System.Globalization.CultureInfo.InvariantCulture);
					bool isPath = a[1] == "1";
					bool[] flags = new bool[5];
					for (int i = 0; i < flags.Length; ++i)
					{
						flags[i] = a[2 + i] == "1";
					}
					List<ALocation> locs = new List<ALocation>();
					int n = 7;
					for (; n < a.Length && a[n] != "|"; ++n)
					{
						ALocation loc = AMapController.Instance.GetLocation(new ATileCoord(a[n]));
						if (loc == null)
						{
							return false;
						}
						locs.Add(loc);
					}
					List<AEntityCharacter> units = new List<AEntityCharacter>();
					for (++n; n < a.Length; ++n)
					{
						AEntityCharacter unit = FindNetEntity<AEntityCharacter>(a[n]);
						if (unit == null)
						{
							return false;
						}
						units.Add(unit);
					}
					if (locs.Count == 0 || units.Count == 0)
					{
						break;
					}
					if (isPath)
					{
						CommandMoveToPath(units, locs, flags[0], flags[1], flags[2], flags[3], playerNum, flags[4]);
					}
					else
					{
						CommandMoveTo(new List<AEntity>(units), locs[0], flags[0], flags[1], flags[2], flags[3], flags[4], playerNum);
					}
					return true;
			}
			ALogger.LogWarning(string.Format("Network command {0} names nothing in this game: {1}", type, string.Join(",", a)));
			return false;
		}

		/// <summary>
		/// The network form of a move: see IssueFromNetArgs.
		/// </summary>
		protected bool RelayMove(int playerNum, bool isPath, IEnumerable<AEntity> units, List<ALocation> locs, bool useAudio, bool useFoggyPath, bool autoStopInUnmappedTile, bool allowUnstopping, bool useMovementMomentum)
		{
			if (NetworkCommandID > 0 || !ANetworkManager.CheckIsOnline())
			{
				return false;
			}
			List<string> args = new List<string> { NetInt(playerNum), NetBool(isPath), NetBool(useAudio), NetBool(useFoggyPath), NetBool(autoStopInUnmappedTile), NetBool(allowUnstopping), NetBool(useMovementMomentum) };
			foreach (ALocation loc in locs)
			{
				if (loc != null)
				{
					args.Add(loc.TileCoord.ToString());
				}
			}
			args.Add("|");
			foreach (AEntity unit in units)
			{
				if (unit != null)
				{
					args.Add(NetID(unit));
				}
			}
			return RelayCommand(CommandType.CT_MoveTo, playerNum, args.ToArray());
		}

		protected int GetEntityPlayerNum(AEntity ent)
		{
			if (ent != null)
			{
				return ent.PlayerNum;
			}
			if (NetworkCommandID > 0)
			{
				return NetworkPlayerNum;
			}
			return AGame.Instance.GetVisualizedPlayerNum();
		}

		public void CommandPlayCard(AEntity source, ACard card, GameObject externalTargetObj = null)
		{
			if (RelayCommand(CommandType.CT_PlayCard, GetEntityPlayerNum(source), NetID(source), NetCard(card, GetEntityPlayerNum(source)), NetTarget(externalTargetObj)))
			{
				return;
			}
			GameObject target = (source != null) ? source.gameObject : null;
			IssueCommand(CommandType.CT_PlayCard, GetEntityPlayerNum(source), target, card.ID, () =>
			{
				card.Play(source, externalTargetObj);
			});
		}

		public void CommandPlayCardOption(AEntity source, ACard card, int choiceIndex, int playerNum, GameObject target, int contextID)
		{
			if (RelayCommand(CommandType.CT_PlayCardOption, playerNum, NetID(source), NetCard(card, playerNum), NetInt(choiceIndex), NetTarget(target), NetInt(contextID)))
			{
				return;
			}
			ACommand cmd = IssueCommand(CommandType.CT_PlayCardOption, playerNum, target, card.ID, () =>
			{
				card.OptionChoice(choiceIndex, source);
				// A choice that answers a player message settles that message's alert
				if (contextID >= 0)
				{
					AAlertManager.Instance.ClearMatchingAlertTypeByParam(AGameAlertType.GAT_PlayerMessage, contextID, playerNum, default(ATileCoord));
				}
			});
			// The answer is seen by the player who sent the message
			if (cmd != null && contextID >= 0)
			{
				cmd.Undoable = false;
				cmd.ClearsUndo = true;
			}
		}

		public void CommandMoveTo(List<AEntity> entities, ALocation toLoc, bool useAudio, bool useFoggyPath, bool autoStopInUnmappedTile, bool allowUnstopping, bool useMovementMomentum, int playerNum)
		{
			if (RelayMove(playerNum, false, entities, new List<ALocation> { toLoc }, useAudio, useFoggyPath, autoStopInUnmappedTile, allowUnstopping, useMovementMomentum))
			{
				return;
			}
			List<AEntityCharacter> units = new List<AEntityCharacter>();
			foreach (AEntity ent in entities)
			{
				AEntityCharacter unit = (ent != null) ? ent.GetComponent<AEntityCharacter>() : null;
				if (unit != null)
				{
					units.Add(unit);
				}
			}
			IssueMove(units, toLoc, useAudio, useFoggyPath, autoStopInUnmappedTile, allowUnstopping, useMovementMomentum, playerNum, false, true);
		}

		/// <summary>
		/// One move per step of the path: the first runs at the next execution, the others wait in
		/// the queue. All steps share one undo step, closed by the last.
		/// </summary>
		public void CommandMoveToPath(List<AEntityCharacter> entities, List<ALocation> path, bool useAudio, bool useFoggyPath, bool autoStopInUnmappedTile, bool allowUnstopping, int playerNum, bool useMovementMomentum)
		{
			if (entities == null || entities.Count == 0 || path == null)
			{
				return;
			}
			if (RelayMove(playerNum, true, entities.ConvertAll(e => (AEntity)e), path, useAudio, useFoggyPath, autoStopInUnmappedTile, allowUnstopping, useMovementMomentum))
			{
				return;
			}
			List<ALocation> steps = new List<ALocation>(path);
			if (steps.Count > 0 && steps[0] == entities[0].CurrentLoc)
			{
				steps.RemoveAt(0);
			}
			List<AEntityCharacter> units = new List<AEntityCharacter>(entities);
			for (int i = 0; i < steps.Count; ++i)
			{
				IssueMove(units, steps[i], useAudio, useFoggyPath, autoStopInUnmappedTile, allowUnstopping, useMovementMomentum, playerNum, i > 0, i == steps.Count - 1);
			}
		}

		protected void IssueMove(List<AEntityCharacter> units, ALocation toLoc, bool useAudio, bool useFoggyPath, bool autoStopInUnmappedTile, bool allowUnstopping, bool useMovementMomentum, int playerNum, bool queued, bool isTerminal)
		{
			if (units.Count == 0 || toLoc == null)
			{
				return;
			}
			ACommand cmd = IssueCommand(CommandType.CT_MoveTo, playerNum, units[0].gameObject, null, () =>
			{
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(AGame.Instance.GetPlayer(playerNum));
				if (undoMan != null)
				{
					undoMan.CaptureUnitList(units);
				}
				// A move onto hostile units or a hostile city is an attack: the combat decides
				// who moves.
				if (ACombatManager.CheckMoveForCombat(units, toLoc))
				{
					return;
				}
				foreach (AEntityCharacter unit in units)
				{
					if (unit == null)
					{
						continue;
					}
					MoveResult moveResult;
					unit.MoveTo(toLoc, useAudio, useFoggyPath, autoStopInUnmappedTile, allowUnstopping, useMovementMomentum, out moveResult, false);
				}
			}, queued);
			if (cmd != null)
			{
				cmd.IsTerminal = isTerminal;
			}
		}

		public void CommandHelpTopic(APlayer player, string helpCommand, string helpTopic, string helpDesc, bool showAlert = true)
		{
			ACommand cmd = IssueCommand(CommandType.CT_HelpTopic, player.PlayerNum, player.gameObject, helpTopic, () =>
			{
				if (helpCommand == APlayer.cHelpTopicCommandAdd)
				{
					player.AddHelpTopic(helpTopic, helpDesc);
					if (showAlert)
					{
						AAlertManager.Instance.CreateGameAlert(AGameAlertSeverity.GAS_Normal, AGameAlertType.GAT_HelpTopic, player.PlayerNum, true, true, helpTopic);
					}
				}
				else if (helpCommand == APlayer.cHelpTopicCommandMark)
				{
					player.MarkHelpTopicAsRead(helpTopic);
				}
				else
				{
					ALogger.LogWarning("CommandHelpTopic: unknown help command " + helpCommand);
				}
			});
			// Help bookkeeping is no game action
			if (cmd != null)
			{
				cmd.Undoable = false;
			}
		}

		public void CommandCreateReligion(AReligionInfo religion, ATileCoord cityCoord, bool fromAI = true)
		{
			AEntityTile tile = AMapController.Instance.GetTile(cityCoord);
			ACity city = (tile != null) ? tile.GetComponent<ACity>() : null;
			int playerNum = (city != null) ? city.PlayerNum : AGame.Instance.GetVisualizedPlayerNum();
			GameObject target = (city != null) ? city.gameObject : null;
			ACommand cmd = IssueCommand(CommandType.CT_CreateReligion, playerNum, target, religion != null ? religion.ID : null, () =>
			{
				string failureText;
				if (!AGame.Instance.FoundReligion(religion, city, AGame.Instance.GetPlayer(playerNum), out failureText))
				{
					ReportRefusal(playerNum, failureText);
					return;
				}
				PendingReligionCity = null;
			});
			// Every player sees the new religion
			if (cmd != null)
			{
				cmd.Undoable = false;
				cmd.ClearsUndo = true;
			}
		}

		// Region waiting for its religion to be named in the create dialog
		public ACity PendingReligionCity = null;

		/// <summary>
		/// A command refused by the rules: logged, and shown to the player on screen.
		/// </summary>
		public string LastRefusalText = "";

		protected void ReportRefusal(int playerNum, string failureText)
		{
			LastRefusalText = failureText;
			ALogger.LogWarning(string.Format("Command of player {0} refused: {1}", playerNum, failureText));
			APlayer plr = AGame.Instance.GetPlayer(playerNum);
			if (plr != null && plr.PlayerType == APlayerType.PT_Human && plr.IsVisualized())
			{
				AUIHelpers.OpenMessageDialog(failureText);
			}
		}

		public void CommandCancelCreateReligion()
		{
			APlayer plr = GetCommandPlayer();
			if (RelayCommand(CommandType.CT_CancelCreateReligion, plr.PlayerNum))
			{
				return;
			}
			ACommand cmd = IssueCommand(CommandType.CT_CancelCreateReligion, plr.PlayerNum, plr.gameObject, null, () =>
			{
				PendingReligionCity = null;
				// The founding is withdrawn as its undo does: the power's play and its cost
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(plr);
				if (undoMan != null && undoMan.GetUndoCommandType() == CommandType.CT_UseCulture)
				{
					undoMan.Undo();
				}
			});
			if (cmd != null)
			{
				cmd.Undoable = false;
			}
		}

		public void CommandSetCityLink(ACity city, ACity linkCity)
		{
			if (RelayCommand(CommandType.CT_SetCityLink, city.PlayerNum, NetID(city), NetID(linkCity)))
			{
				return;
			}
			IssueCommand(CommandType.CT_SetCityLink, city.PlayerNum, city.gameObject, null, () =>
			{
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(city.GetPlayer());
				if (undoMan != null)
				{
					undoMan.CaptureUndoStateGameData(city.GetComponent<AGameData>());
				}
				AGameData gd = city.GetComponent<AGameData>();
				if (linkCity == null)
				{
					gd.SetBaseValue(ACity.cLinkedCity, "");
				}
				else if (linkCity.PlayerNum == city.PlayerNum && linkCity != city)
				{
					gd.SetBaseValue(ACity.cLinkedCity, linkCity.GetTile().GetUniqueID());
				}
				else
				{
					ReportRefusal(city.PlayerNum, AStringTable.Instance.GetString("UI-City-InvalidLink"));
				}
			});
		}

		public void CommandReleaseRegionAsVassal(ACity city)
		{
			if (RelayCommand(CommandType.CT_ReleaseRegion, city.PlayerNum, NetID(city)))
			{
				return;
			}
			ACommand cmd = IssueCommand(CommandType.CT_ReleaseRegion, city.PlayerNum, city.gameObject, null, () =>
			{
				APlayer plr = city.GetPlayer();
				if (plr == null || !plr.CanReleaseRegions() || city.IsVassal() || city.IsOutpost())
				{
					ReportRefusal(city.PlayerNum, AStringTable.Instance.GetString("UI-Vassal-CannotRelease"));
					return;
				}
				city.SetVassal(true);
				plr.ComputeCityCount();
				plr.ComputeTotalPopulation(true);
			});
			if (cmd != null)
			{
				cmd.Undoable = false;
				cmd.ClearsUndo = true;
			}
		}

		public void CommandDestroyVassal(ACity city)
		{
			if (RelayCommand(CommandType.CT_DestroyVassal, city.PlayerNum, NetID(city)))
			{
				return;
			}
			ACommand cmd = IssueCommand(CommandType.CT_DestroyVassal, city.PlayerNum, city.gameObject, null, () =>
			{
				string failureText;
				if (!city.CheckCanDestroyVassal(out failureText))
				{
					ReportRefusal(city.PlayerNum, AStringTable.Instance.GetString(failureText));
					return;
				}
				APlayer plr = city.GetPlayer();
				float nextCost;
				AResourceEntry penalty = city.GetDestroyVassalPenalty(out nextCost);
				plr.GetComponent<AGameData>().AdjustBaseValue(penalty.ID, -penalty.Count, true);
				// The region is taken back under direct rule
				city.SetVassal(false);
				plr.ComputeCityCount();
				plr.ComputeTotalPopulation(true);
			});
			if (cmd != null)
			{
				cmd.Undoable = false;
				cmd.ClearsUndo = true;
			}
		}

		public void CommandRushProduction(AEntityInfo entityInfo, ACity city)
		{
			if (RelayCommand(CommandType.CT_RushProduction, city.PlayerNum, NetID(city), entityInfo.ID))
			{
				return;
			}
			IssueCommand(CommandType.CT_RushProduction, city.PlayerNum, city.gameObject, entityInfo.ID, () =>
			{
				APlayer plr = city.GetPlayer();
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(plr);
				if (undoMan != null)
				{
					undoMan.CaptureUndoStateGameData(plr);
					undoMan.CaptureUndoStateGameData(city.GetComponent<AGameData>());
				}
				string failureText;
				if (!plr.RushProduction(entityInfo, city, out failureText))
				{
					ReportRefusal(city.PlayerNum, failureText);
				}
			});
		}

		public void CommandClearImportExportGood(ACity city, int tradeEntryIndex)
		{
			// A slot with no good has nothing to clear, nor a reason to end the undo history
			ATradeEntry entry = city.GetTradeEntry(tradeEntryIndex);
			if (entry == null || string.IsNullOrEmpty(entry.GoodsType))
			{
				return;
			}
			if (RelayCommand(CommandType.CT_ImportExport, city.PlayerNum, NetID(city), NetInt(tradeEntryIndex)))
			{
				return;
			}
			ACommand cmd = IssueCommand(CommandType.CT_ImportExport, city.PlayerNum, city.gameObject, null, () =>
			{
				city.ClearTradeEntry(tradeEntryIndex);
			});
			// The trade entries are no game data the undo captures, nor an earlier step's undo
			if (cmd != null)
			{
				cmd.Undoable = false;
				cmd.ClearsUndo = true;
			}
		}

		public void CommandSetImportExportGood(ACity city, int tradeEntryIndex, string goodsType)
		{
			if (RelayCommand(CommandType.CT_ImportExport, city.PlayerNum, NetID(city), NetInt(tradeEntryIndex), goodsType ?? ""))
			{
				return;
			}
			ACommand cmd = IssueCommand(CommandType.CT_ImportExport, city.PlayerNum, city.gameObject, goodsType, () =>
			{
				string failureText;
				if (!city.SetTradeEntry(tradeEntryIndex, goodsType, out failureText))
				{
					ReportRefusal(city.PlayerNum, failureText);
				}
			});
			if (cmd != null)
			{
				cmd.Undoable = false;
				cmd.ClearsUndo = true;
			}
		}

		public void CommandMegaprojectAttemptStage(int playerNum, string projectID, string stageID)
		{
			if (RelayCommand(CommandType.CT_MegaprojectAttemptStage, playerNum, projectID, stageID))
			{
				return;
			}
			APlayer plr = AGame.Instance.GetPlayer(playerNum);
			ACommand cmd = IssueCommand(CommandType.CT_MegaprojectAttemptStage, playerNum, plr.gameObject, stageID, () =>
			{
				string failureText;
				if (!plr.AttemptMegaprojectStage(projectID, stageID, out failureText))
				{
					ReportRefusal(playerNum, failureText);
				}
			});
			// The other players are told of the stage
			if (cmd != null)
			{
				cmd.Undoable = false;
				cmd.ClearsUndo = true;
			}
		}

		public void CommandSetProduction(ACity city, string entityID, int socketIndex)
		{
			if (RelayCommand(CommandType.CT_SetProduction, city.PlayerNum, NetID(city), entityID, NetInt(socketIndex)))
			{
				return;
			}
			ACommand cmd = IssueCommand(CommandType.CT_SetProduction, city.PlayerNum, city.gameObject, entityID, () =>
			{
				city.InitProductionQueue();
				city.PrimaryProductionQueue.AddToProductionQueue(entityID, socketIndex);
			});
			// The production queue is no game data the undo captures
			if (cmd != null)
			{
				cmd.Undoable = false;
			}
		}

		/// <summary>
		/// A diplomatic action card of a player played against another player (war, peace,
		/// treaties). Refused when the card cannot be played.
		/// </summary>
		public void CommandSendPlayerAction(int playerNum, ACard card, int targetPlayerNum)
		{
			if (RelayCommand(CommandType.CT_SendPlayerAction, playerNum, NetCard(card, playerNum), NetInt(targetPlayerNum)))
			{
				return;
			}
			APlayer plr = AGame.Instance.GetPlayer(playerNum);
			APlayer target = AGame.Instance.GetPlayer(targetPlayerNum);
			ACommand cmd = IssueCommand(CommandType.CT_SendPlayerAction, playerNum, target.gameObject, card.ID, () =>
			{
				if (card.CanPlay(null, false, target.gameObject, false, plr) != CanPlayResult.CPR_CanPlay)
				{
					ReportRefusal(playerNum, AStringTable.Instance.GetString("UI-Diplomacy-ActionRefused"));
					return;
				}
				card.Play(null, target.gameObject, plr);
			});
			// The other player has seen it
			if (cmd != null)
			{
				cmd.Undoable = false;
				cmd.ClearsUndo = true;
			}
		}

		public void CommandSetCurrentTech(int playerNum, ACard tech)
		{
			if (RelayCommand(CommandType.CT_SetCurrentTech, playerNum, NetCard(tech, playerNum)))
			{
				return;
			}
			APlayer plr = AGame.Instance.GetPlayer(playerNum);
			IssueCommand(CommandType.CT_SetCurrentTech, playerNum, plr.gameObject, tech != null ? tech.ID : null, () =>
			{
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(plr);
				if (undoMan != null)
				{
					undoMan.CaptureUndoPlayerState(playerNum);
				}
				string failureText;
				if (!plr.SetCurrentTech(tech, out failureText))
				{
					ReportRefusal(playerNum, failureText);
				}
			});
		}

		public void CommandPlayerMessage(APlayerMessage message, bool isResponse)
		{
			List<string> messageArgs = new List<string> { NetInt(message.ToPlayer), NetInt((int)message.MessageType), NetBool(isResponse) };
			messageArgs.AddRange(message.Params);
			if (RelayCommand(CommandType.CT_PlayerMessage, message.FromPlayer, messageArgs.ToArray()))
			{
				return;
			}
			APlayer toPlayer = AGame.Instance.GetPlayer(message.ToPlayer);
			if (toPlayer == null)
			{
				ALogger.LogWarning(string.Format("CommandPlayerMessage: no player {0} to send to", message.ToPlayer));
				return;
			}
			ACommand cmd = IssueCommand(CommandType.CT_PlayerMessage, message.FromPlayer, toPlayer.gameObject, null, () =>
			{
				toPlayer.ReceivePlayerMessage(message, isResponse);
			});
			// The other player has seen it: no taking back
			if (cmd != null)
			{
				cmd.Undoable = false;
				cmd.ClearsUndo = true;
			}
		}

		public void CommandSocialFabricPoints(Dictionary<string, int> pointsSpent)
		{
			APlayer plr = GetCommandPlayer();
			Dictionary<string, int> points = new Dictionary<string, int>(pointsSpent);
			List<string> pointArgs = new List<string>();
			foreach (KeyValuePair<string, int> entry in points)
			{
				pointArgs.Add(entry.Key);
				pointArgs.Add(NetInt(entry.Value));
			}
			if (RelayCommand(CommandType.CT_SocialFabricPoints, plr.PlayerNum, pointArgs.ToArray()))
			{
				return;
			}
			IssueCommand(CommandType.CT_SocialFabricPoints, plr.PlayerNum, plr.gameObject, null, () =>
			{
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(plr);
				if (undoMan != null)
				{
					undoMan.CaptureUndoStateGameData(plr);
				}
				// The points spent are the player's wildcard points: refused when short
				int total = 0;
				foreach (int spent in points.Values)
				{
					total += spent;
				}
				AGameData gd = plr.GetComponent<AGameData>();
				if (total > gd.GetFloatValueAsInt(APlayer.cResSocialFabricWildcardPoints))
				{
					ReportRefusal(plr.PlayerNum, AStringTable.Instance.GetString("UI-SocialFabric-NotEnoughPoints"));
					return;
				}
				gd.AdjustBaseValue(APlayer.cResSocialFabricWildcardPoints, -total, true);
				foreach (KeyValuePair<string, int> entry in points)
				{
					if (entry.Value != 0)
					{
						plr.AdjustSocialFabricValue(entry.Key, entry.Value);
					}
				}
				// The wildcard alert is dealt with once no points are left to spend
				if (gd.GetFloatValueAsInt(APlayer.cResSocialFabricWildcardPoints) <= 0)
				{
					AAlertManager.Instance.ClearMatchingAlertType(AGameAlertType.GAT_SocialFabricWildcard, plr.PlayerNum);
				}
			});
		}

		public void CommandClearCurrentTech(int playerNum)
		{
			if (RelayCommand(CommandType.CT_ClearCurrentTech, playerNum, NetInt(playerNum)))
			{
				return;
			}
			APlayer plr = AGame.Instance.GetPlayer(playerNum);
			IssueCommand(CommandType.CT_ClearCurrentTech, playerNum, plr.gameObject, null, () =>
			{
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(plr);
				if (undoMan != null)
				{
					undoMan.CaptureUndoPlayerState(playerNum);
				}
				plr.ClearCurrentTech();
			});
		}

		/// <summary>
		/// The player on screen uses a culture power on the target (none for an immediate power);
		/// the player's data (costs, cooldown) and the target's (a target location as a location) are
		/// captured for undo first.
		/// </summary>
		public void CommandUseCulture(GameObject target, string powerID)
		{
			APlayer plr = GetCommandPlayer();
			if (RelayCommand(CommandType.CT_UseCulture, plr.PlayerNum, NetTarget(target), powerID ?? ""))
			{
				return;
			}
			ACommand cmd = null;
			cmd = IssueCommand(CommandType.CT_UseCulture, plr.PlayerNum, (target != null) ? target : plr.gameObject, powerID, () =>
			{
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(plr);
				if (undoMan != null)
				{
					undoMan.CaptureUndoStateGameData(plr);
					AGameData targetData = (target != null) ? target.GetComponent<AGameData>() : null;
					ALocation targetLoc = (target != null) ? target.GetComponent<ALocation>() : null;
					if (targetLoc != null)
					{
						undoMan.CaptureUndoLocation(targetLoc);
					}
					else if (targetData != null)
					{
						undoMan.CaptureUndoStateGameData(targetData);
					}
				}
				// A refused power changes nothing: its captures are dropped and it takes no step
				if (!plr.GetComponent<ACulturePowerManager>().UsePower(powerID, plr, target) && undoMan != null)
				{
					undoMan.ClearUndoState(undoMan.CurrentUndoIndex);
					cmd.IsTerminal = false;
				}
			});
		}

		/// <summary>
		/// The player on screen chooses a national spirit (or government): a spirit no player has
		/// chosen before gives its first-pick bonus, and the choice is counted for the game.
		/// </summary>
		public void CommandSelectDomainSpecialization(string domainSpec)
		{
			APlayer plr = GetCommandPlayer();
			if (RelayCommand(CommandType.CT_SelectDomainSpecialization, plr.PlayerNum, domainSpec))
			{
				return;
			}
			IssueCommand(CommandType.CT_SelectDomainSpecialization, plr.PlayerNum, plr.gameObject, domainSpec, () =>
			{
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(plr);
				if (undoMan != null)
				{
					undoMan.CaptureUndoStateGameData(plr);
					undoMan.CaptureUndoStateGameData(AGame.Instance.GetComponent<AGameData>());
				}
				ADomainManager domains = plr.GetComponent<ADomainManager>();
				domains.SelectDomainSpecialization(domainSpec, false, domains.ShouldGiveFirstPickReward(domainSpec));
				AGame.Instance.AdjustDomainSelectionCount(domainSpec, 1);
				plr.GenerateDomainSpecializationAlerts();
			});
		}

		/// <summary>
		/// The player on screen buys a reward of a spirit for its cost and plays it; refused when
		/// already bought or short of the cost.
		/// </summary>
		public void CommandDomainSpecializationReward(string domainSpec, ACard reward)
		{
			APlayer plr = GetCommandPlayer();
			if (RelayCommand(CommandType.CT_DomainSpecializationReward, plr.PlayerNum, domainSpec, NetCard(reward, plr.PlayerNum)))
			{
				return;
			}
			ACommand cmd = IssueCommand(CommandType.CT_DomainSpecializationReward, plr.PlayerNum, plr.gameObject, reward.ID, () =>
			{
				if (!plr.GetComponent<ADomainManager>().ApplyDomainSpecializationReward(domainSpec, reward))
				{
					ReportRefusal(plr.PlayerNum, AStringTable.Instance.GetString("UI-DomainReward-Refused"));
				}
			});
			// The reward card is played: its effects are not taken back
			if (cmd != null)
			{
				cmd.Undoable = false;
				cmd.ClearsUndo = true;
			}
		}

		public void CommandUndo()
		{
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(plr);
			if (undoMan == null)
			{
				return;
			}
			// With the religion dialog open, the undo withdraws the founding as its Cancel does
			AReligionCreateDialog religionDialog = AUIManager.Instance.ReligionCreateDialog.GetComponent<AReligionCreateDialog>();
			if (religionDialog.IsDialogOpen())
			{
				religionDialog.CloseDialog();
				return;
			}
			// Whatever this player still had waiting is dropped: it was issued after the state undone
			PendingCommands.RemoveAll(c => c.PlayerNum == plr.PlayerNum);
			QueuedCommands.RemoveAll(c => c.PlayerNum == plr.PlayerNum);
			IssueCommand(CommandType.CT_Undo, plr.PlayerNum, plr.gameObject, null, () =>
			{
				undoMan.Undo();
			});
		}

		public void CommandRenameCity(AEntityTile cityTile, string newName)
		{
			if (RelayCommand(CommandType.CT_Rename, cityTile.PlayerNum, NetID(cityTile), newName ?? ""))
			{
				return;
			}
			IssueCommand(CommandType.CT_Rename, cityTile.PlayerNum, cityTile.gameObject, newName, () =>
			{
				if (string.IsNullOrEmpty(newName))
				{
					return;
				}
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(cityTile.GetPlayer());
				if (undoMan != null)
				{
					undoMan.CaptureUndoStateGameData(cityTile.GetComponent<AGameData>());
				}
				cityTile.GetComponent<AGameData>().SetBaseValue(AEntity.cEntityName, newName);
				ACity city = cityTile.GetComponent<ACity>();
				if (city != null)
				{
					city.UpdateFrame();
				}
			});
		}

		/// <summary>
		/// Moves workers of a region onto (delta &gt; 0) or off (delta &lt; 0) the tiles of a worker code,
		/// one at a time. Refused when no worker is free or every slot of that code is full (or,
		/// taking off, none is worked).
		/// </summary>
		public void CommandAdjustWorkerCount(ACity city, string workerCode, int deltaWorkerCount)
		{
			if (RelayCommand(CommandType.CT_AdjustWorkerCount, city.PlayerNum, NetID(city), workerCode, NetInt(deltaWorkerCount)))
			{
				return;
			}
			IssueCommand(CommandType.CT_AdjustWorkerCount, city.PlayerNum, city.gameObject, workerCode, () =>
			{
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(city.GetPlayer());
				if (undoMan != null)
				{
					undoMan.CaptureUndoStateGameData(city.GetComponent<AGameData>());
					// The tiles' slots the workers go onto or leave are part of their tiles' state
					foreach (AEntityTile tile in city.GetTilesWithWorkerCode(workerCode))
					{
						undoMan.CaptureUndoStateGameData(tile.GetComponent<AGameData>());
					}
				}
				string failureText;
				if (!city.AdjustWorkerCount(workerCode, deltaWorkerCount, out failureText))
				{
					ReportRefusal(city.PlayerNum, failureText);
				}
			});
		}
	}
}
