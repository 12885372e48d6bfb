using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A turn alert for one player (required action, notice or popup); saved as AGameAlertState.
	/// </summary>
	public class AGameAlert
	{
		public AGameAlertSeverity Severity;
		public AGameAlertType AlertType;
		public int PlayerNum;
		public int SourcePlayerNum;
		public ATileCoord TargetCoord;
		public AEntity TargetEntity;
		public int TargetParam;
		public string TargetCardID;
		public string TargetStringParam;
		public bool AllowCancelWhenRequired;
		public bool IsPersistent;

		public void Capture(AGameAlertState state)
		{
			state.Severity = Severity;
			state.AlertType = AlertType;
			state.TargetCoord = TargetCoord;
			state.AllowCancelWhenRequired = AllowCancelWhenRequired;
			state.IsPersistent = IsPersistent;
			state.PlayerNum = PlayerNum;
			state.SourcePlayerNum = SourcePlayerNum;
			state.TargetParam = TargetParam;
			state.TargetCardID = TargetCardID;
			state.TargetEntityID = TargetEntity != null ? TargetEntity.GetUniqueID() : null;
			state.TargetStringParam = TargetStringParam;
		}

		public void Apply(AGameAlertState state, bool isCurrent)
		{
			Severity = state.Severity;
			AlertType = state.AlertType;
			TargetCoord = state.TargetCoord;
			AllowCancelWhenRequired = state.AllowCancelWhenRequired;
			IsPersistent = state.IsPersistent;
			PlayerNum = state.PlayerNum;
			SourcePlayerNum = state.SourcePlayerNum;
			TargetParam = state.TargetParam;
			TargetCardID = state.TargetCardID;
			TargetEntity = string.IsNullOrEmpty(state.TargetEntityID) ? null : AGame.Instance.FindEntityByID(state.TargetEntityID);
			TargetStringParam = state.TargetStringParam;
		}

		/// <summary>
		/// Same alert: same type, player, severity and targets.
		/// </summary>
		public bool IsEqual(AGameAlert other)
		{
			if(other == null)
			{
				return false;
			}
			return AlertType == other.AlertType &&
				PlayerNum == other.PlayerNum &&
				Severity == other.Severity &&
				SourcePlayerNum == other.SourcePlayerNum &&
				TargetCoord.Equals(other.TargetCoord) &&
				TargetEntity == other.TargetEntity &&
				TargetParam == other.TargetParam &&
				TargetCardID == other.TargetCardID &&
				TargetStringParam == other.TargetStringParam;
		}

		public void DoTheThing(bool fromAlertButton = false, bool fromPriorityCheck = false)
		{
			throw new NotImplementedException("unwritten: AGameAlert.DoTheThing");
		}

		public void OnAlertClear(bool wasCancelled)
		{
			throw new NotImplementedException("unwritten: AGameAlert.OnAlertClear");
		}

		public void OnBecomeCurrent()
		{
			throw new NotImplementedException("unwritten: AGameAlert.OnBecomeCurrent");
		}

		public string GetTooltipText()
		{
			throw new NotImplementedException("unwritten: AGameAlert.GetTooltipText");
		}

		public static string GetOtherPlayerDiploMessageText(AGameAlert alert)
		{
			throw new NotImplementedException("unwritten: AGameAlert.GetOtherPlayerDiploMessageText");
		}
	}
}
