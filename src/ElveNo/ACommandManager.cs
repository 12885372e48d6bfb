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

		public void Awake()
		{
			Instance = this;
		}

		public void SetCommandLocked(bool locked)
		{
			LocalCommandLocked = locked;
		}

		public bool HasAnyQueuedOrPendingCommands(bool logCommands = false, bool ignoreQueued = false)
		{
			throw new NotImplementedException("unwritten: ACommandManager.HasAnyQueuedOrPendingCommands");
		}

		public int GetQueuedOrPendingCommandCount(GameObject forObject)
		{
			throw new NotImplementedException("unwritten: ACommandManager.GetQueuedOrPendingCommandCount");
		}

		public int GetQueuedCommandCount(GameObject forObject)
		{
			throw new NotImplementedException("unwritten: ACommandManager.GetQueuedCommandCount");
		}

		public void ExecuteCommands(bool forceOverride)
		{
			throw new NotImplementedException("unwritten: ACommandManager.ExecuteCommands");
		}

		public void DebugLogCommands(List<ACommand> commands)
		{
			throw new NotImplementedException("unwritten: ACommandManager.DebugLogCommands");
		}

		public void CommandPlayCard(AEntity source, ACard card)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandPlayCard");
		}

		public void CommandPlayCardOption(AEntity source, ACard card, int choiceIndex, int playerNum, GameObject target, int contextID)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandPlayCardOption");
		}

		public void CommandMoveTo(List<AEntity> entities, ALocation toLoc, bool useAudio, bool useFoggyPath, bool autoStopInUnmappedTile, bool allowUnstopping, bool useMovementMomentum, int playerNum)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandMoveTo");
		}

		public void CommandMoveToPath(List<AEntityCharacter> entities, List<ALocation> path, bool useAudio, bool useFoggyPath, bool autoStopInUnmappedTile, bool allowUnstopping, int playerNum, bool useMovementMomentum)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandMoveToPath");
		}

		public void CommandHelpTopic(APlayer player, string helpCommand, string helpTopic, string helpDesc, bool showAlert = true)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandHelpTopic");
		}

		public void CommandCreateReligion(AReligionInfo religion, ATileCoord cityCoord, bool fromAI = true)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandCreateReligion");
		}

		public void CommandCancelCreateReligion()
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandCancelCreateReligion");
		}

		public void CommandSetCityLink(ACity city, ACity linkCity)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandSetCityLink");
		}

		public void CommandReleaseRegionAsVassal(ACity city)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandReleaseRegionAsVassal");
		}

		public void CommandDestroyVassal(ACity city)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandDestroyVassal");
		}

		public void CommandRushProduction(AEntityInfo entityInfo, ACity city)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandRushProduction");
		}

		public void CommandClearImportExportGood(ACity city, int tradeEntryIndex)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandClearImportExportGood");
		}

		public void CommandPlayerMessage(APlayerMessage message, bool isResponse)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandPlayerMessage");
		}

		public void CommandSocialFabricPoints(Dictionary<string, int> pointsSpent)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandSocialFabricPoints");
		}

		public void CommandClearCurrentTech(int playerNum)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandClearCurrentTech");
		}

		public void CommandUseCulture(GameObject target, string powerID)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandUseCulture");
		}

		public void CommandUndo()
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandUndo");
		}

		public void CommandRenameCity(AEntityTile cityTile, string newName)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandRenameCity");
		}

		public void CommandAdjustWorkerCount(ACity city, string workerCode, int deltaWorkerCount)
		{
			throw new NotImplementedException("unwritten: ACommandManager.CommandAdjustWorkerCount");
		}
	}
}
