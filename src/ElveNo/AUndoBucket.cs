using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Everything one undoable command changed, captured before the change (AUndoManager keeps
	/// one bucket per undo step).
	/// </summary>
	public class AUndoBucket
	{
		protected CommandType CaptureCommandType;
		protected string CaptureCommandContext;

		public CommandType GetCommandType()
		{
			return CaptureCommandType;
		}

		public void SetCaptureCommandType(CommandType commandType)
		{
			CaptureCommandType = commandType;
		}

		public string GetCommandContext()
		{
			return CaptureCommandContext;
		}

		public void SetCaptureCommandContext(string commandContext, bool warnOnOverride)
		{
			if(warnOnOverride && !string.IsNullOrEmpty(CaptureCommandContext) && CaptureCommandContext != commandContext)
			{
				ALogger.LogWarning(string.Format("Undo: command context {0} replaced by {1}", CaptureCommandContext, commandContext));
			}
			CaptureCommandContext = commandContext;
		}

		public bool IsEmpty()
		{
			throw new NotImplementedException("unwritten: AUndoBucket.IsEmpty");
		}

		public bool HasPositionState(string id)
		{
			throw new NotImplementedException("unwritten: AUndoBucket.HasPositionState");
		}

		public void CapturePosition(string id, AEntity entity, int debugLevel)
		{
			throw new NotImplementedException("unwritten: AUndoBucket.CapturePosition");
		}

		public bool HasGameDataState(string id)
		{
			throw new NotImplementedException("unwritten: AUndoBucket.HasGameDataState");
		}

		public void CaptureGameData(string id, AGameData gameData, int debugLevel)
		{
			throw new NotImplementedException("unwritten: AUndoBucket.CaptureGameData");
		}

		public void CaptureTileState(string id, AEntityTile tile)
		{
			throw new NotImplementedException("unwritten: AUndoBucket.CaptureTileState");
		}

		public bool HasLocationState(string id)
		{
			throw new NotImplementedException("unwritten: AUndoBucket.HasLocationState");
		}

		public void CaptureLocation(string id, ALocation location)
		{
			throw new NotImplementedException("unwritten: AUndoBucket.CaptureLocation");
		}

		public void CaptureEntityCreate(AEntity entity)
		{
			throw new NotImplementedException("unwritten: AUndoBucket.CaptureEntityCreate");
		}

		public void CaptureEntityDestroy(AEntity entity)
		{
			throw new NotImplementedException("unwritten: AUndoBucket.CaptureEntityDestroy");
		}

		public void CaptureDeckState(ADeck deck, int deckPlayer)
		{
			throw new NotImplementedException("unwritten: AUndoBucket.CaptureDeckState");
		}

		public void CapturePlayerState(int playerNum)
		{
			throw new NotImplementedException("unwritten: AUndoBucket.CapturePlayerState");
		}

		public void CaptureGameAlert(AGameAlert alert)
		{
			throw new NotImplementedException("unwritten: AUndoBucket.CaptureGameAlert");
		}

		public void CaptureGameLogState()
		{
			throw new NotImplementedException("unwritten: AUndoBucket.CaptureGameLogState");
		}

		public List<AEntity> GetPositionStateEntities()
		{
			throw new NotImplementedException("unwritten: AUndoBucket.GetPositionStateEntities");
		}

		public List<AEntity> GetCreatedEntities()
		{
			throw new NotImplementedException("unwritten: AUndoBucket.GetCreatedEntities");
		}

		public string DumpDebug()
		{
			throw new NotImplementedException("unwritten: AUndoBucket.DumpDebug");
		}

		public void Apply(AUndoManager undoManager)
		{
			throw new NotImplementedException("unwritten: AUndoBucket.Apply");
		}

		public void Clear()
		{
			throw new NotImplementedException("unwritten: AUndoBucket.Clear");
		}
	}
}
