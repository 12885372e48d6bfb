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
		/// the next call). While the local commands are locked, only a forced call runs them.
		/// </summary>
		public void ExecuteCommands(bool forceOverride)
		{
			if (IsExecuting)
			{
				return;
			}
			if (LocalCommandLocked && !forceOverride)
			{
				return;
			}

			IsExecuting = true;
			try
			{
				while (PendingCommands.Count > 0)
				{
					ACommand cmd = PendingCommands[0];
					PendingCommands.RemoveAt(0);
					ExecuteCommand(cmd);
				}

				if (QueuedCommands.Count > 0)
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
			if (LocalCommandLocked && plr != null && plr.PlayerType == APlayerType.PT_Human)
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

		protected int GetEntityPlayerNum(AEntity ent)
		{
			if (ent != null)
			{
				return ent.PlayerNum;
			}
			return AGame.Instance.GetVisualizedPlayerNum();
		}

		public void CommandPlayCard(AEntity source, ACard card)
		{
			GameObject target = (source != null) ? source.gameObject : null;
			IssueCommand(CommandType.CT_PlayCard, GetEntityPlayerNum(source), target, card.ID, () =>
			{
				card.Play(source);
			});
		}

		public void CommandPlayCardOption(AEntity source, ACard card, int choiceIndex, int playerNum, GameObject target, int contextID)
		{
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
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			ACommand cmd = IssueCommand(CommandType.CT_CancelCreateReligion, plr.PlayerNum, plr.gameObject, null, () =>
			{
				PendingReligionCity = null;
			});
			if (cmd != null)
			{
				cmd.Undoable = false;
			}
		}

		public void CommandSetCityLink(ACity city, ACity linkCity)
		{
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
			ACommand cmd = IssueCommand(CommandType.CT_DestroyVassal, city.PlayerNum, city.gameObject, null, () =>
			{
				string failureText;
				if (!city.CheckCanDestroyVassal(out failureText))
				{
					ReportRefusal(city.PlayerNum, failureText);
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
			IssueCommand(CommandType.CT_ImportExport, city.PlayerNum, city.gameObject, null, () =>
			{
				city.ClearTradeEntry(tradeEntryIndex);
			});
		}

		public void CommandSetImportExportGood(ACity city, int tradeEntryIndex, string goodsType)
		{
			IssueCommand(CommandType.CT_ImportExport, city.PlayerNum, city.gameObject, goodsType, () =>
			{
				string failureText;
				if (!city.SetTradeEntry(tradeEntryIndex, goodsType, out failureText))
				{
					ReportRefusal(city.PlayerNum, failureText);
				}
			});
		}

		public void CommandMegaprojectAttemptStage(int playerNum, string projectID, string stageID)
		{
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
			IssueCommand(CommandType.CT_SetProduction, city.PlayerNum, city.gameObject, entityID, () =>
			{
				city.InitProductionQueue();
				city.PrimaryProductionQueue.AddToProductionQueue(entityID, socketIndex);
			});
		}

		/// <summary>
		/// A diplomatic action card of a player played against another player (war, peace,
		/// treaties). Refused when the card cannot be played.
		/// </summary>
		public void CommandSendPlayerAction(int playerNum, ACard card, int targetPlayerNum)
		{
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
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			Dictionary<string, int> points = new Dictionary<string, int>(pointsSpent);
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
			});
		}

		public void CommandClearCurrentTech(int playerNum)
		{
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
		/// the player's data (costs, cooldown) and the target's are captured for undo first.
		/// </summary>
		public void CommandUseCulture(GameObject target, string powerID)
		{
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			IssueCommand(CommandType.CT_UseCulture, plr.PlayerNum, (target != null) ? target : plr.gameObject, powerID, () =>
			{
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(plr);
				if (undoMan != null)
				{
					undoMan.CaptureUndoStateGameData(plr);
					AGameData targetData = (target != null) ? target.GetComponent<AGameData>() : null;
					if (targetData != null)
					{
						undoMan.CaptureUndoStateGameData(targetData);
					}
				}
				plr.GetComponent<ACulturePowerManager>().UsePower(powerID, plr, target);
			});
		}

		public void CommandUndo()
		{
			APlayer plr = AGame.Instance.GetVisualizedPlayer();
			AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(plr);
			if (undoMan == null)
			{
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
			IssueCommand(CommandType.CT_Rename, cityTile.PlayerNum, cityTile.gameObject, newName, () =>
			{
				if (string.IsNullOrEmpty(newName))
				{
					return;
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
			IssueCommand(CommandType.CT_AdjustWorkerCount, city.PlayerNum, city.gameObject, workerCode, () =>
			{
				AUndoManager undoMan = AUndoManager.GetUndoManagerForPlayer(city.GetPlayer());
				if (undoMan != null)
				{
					undoMan.CaptureUndoStateGameData(city.GetComponent<AGameData>());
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
