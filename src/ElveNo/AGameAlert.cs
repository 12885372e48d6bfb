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

		// The marker shown on the map for alerts with danger effects (see OnBecomeCurrent)
		[NonSerialized]
		public GameObject WorldAlertObj;

		/// <summary>
		/// What the alert's button does: brings up what the alert asks the player to deal with.
		/// </summary>
		public void DoTheThing(bool fromAlertButton = false, bool fromPriorityCheck = false)
		{
			APlayer plr = AGame.Instance.GetPlayer(PlayerNum);
			switch (AlertType)
			{
				case AGameAlertType.GAT_NoTechSelected:
					AUIManager.Instance.ShowResearchDialog(plr);
					return;
				case AGameAlertType.GAT_SocialFabricWildcard:
					AUIManager.Instance.ShowSocialFabricDialog();
					return;
				case AGameAlertType.GAT_SpecializationAvailable:
					AUIManager.Instance.ShowNationalSpiritSelector(TargetParam);
					return;
				case AGameAlertType.GAT_GovernmentAvailable:
					AUIManager.Instance.DoShowDialogEffect("DialogPanelBrowser", null);
					return;
				case AGameAlertType.GAT_HelpTopic:
					AUIManager.Instance.ShowHelpTopic(TargetCardID, fromAlertButton);
					AAlertManager.Instance.ClearAlert(this);
					return;
				case AGameAlertType.GAT_PlayerMessage:
				case AGameAlertType.GAT_DataAlert:
				case AGameAlertType.GAT_PlayerEliminated:
				case AGameAlertType.GAT_MegaprojectProgress:
				case AGameAlertType.GAT_OtherPlayerDiploChange:
				case AGameAlertType.GAT_TechNotify:
				case AGameAlertType.GAT_LeadingAge:
					// Alerts that show a message: the same as when they pop up
					if (!fromPriorityCheck)
					{
						AUIManager.Instance.ShowPriorityAlert(this);
					}
					return;
			}

			// Alerts about a place or a unit: select it, or look at it
			if (TargetEntity != null)
			{
				AEntityTile tile = TargetEntity.GetComponent<AEntityTile>();
				if (tile != null && tile.GetComponent<ACity>() != null)
				{
					AInputHandler.Instance.DoCitySelection(tile, ACityPanelTabMode.CPTM_Build);
					return;
				}
				ASelectable selectable = TargetEntity.GetComponent<ASelectable>();
				if (selectable != null)
				{
					AInputHandler.Instance.SetSelection(selectable, false, fromAlertButton);
					return;
				}
			}
			ALocation loc = AMapController.Instance.GetLocation(TargetCoord);
			if (loc != null)
			{
				AInputHandler.Instance.CameraLookAt(loc, AInputHandler.Instance.GetDefaultCameraInterpolationTime());
			}
		}

		/// <summary>
		/// The alert goes away (dealt with, or cancelled): its map marker goes with it.
		/// </summary>
		public void OnAlertClear(bool wasCancelled)
		{
			if (WorldAlertObj != null)
			{
				UnityEngine.Object.Destroy(WorldAlertObj);
				WorldAlertObj = null;
			}
		}

		/// <summary>
		/// The alert is now up for its player: alerts of a danger get a marker on the map, and the
		/// alert panel of the player on screen is refreshed.
		/// </summary>
		public void OnBecomeCurrent()
		{
			if (WorldAlertObj == null && AAlertManager.Instance.HasDangerFX(AlertType) && AAlertManager.Instance.AlertWorldPrefab != null)
			{
				ALocation loc = AMapController.Instance.GetLocation(TargetCoord);
				if (loc != null)
				{
					WorldAlertObj = UnityEngine.Object.Instantiate(AAlertManager.Instance.AlertWorldPrefab, loc.transform.position, Quaternion.identity);
					AWorldAlert worldAlert = WorldAlertObj.GetComponent<AWorldAlert>();
					if (worldAlert != null)
					{
						worldAlert.LinkedAlert = this;
					}
				}
			}
			if (AGame.Instance.IsVisualizedPlayer(PlayerNum) && AUIManager.Instance != null)
			{
				AUIManager.Instance.RefreshAlertPanel();
			}
		}

		/// <summary>
		/// Text of the alert's tooltip: "UI-Alert-&lt;type&gt;-Tooltip" from the string table, with
		/// the target's name, the other player's nation and the card title filled in.
		/// </summary>
		public string GetTooltipText()
		{
			string format = AStringTable.Instance.GetString("UI-Alert-" + AlertType.ToString() + "-Tooltip");
			string targetName = (TargetEntity != null) ? TargetEntity.GetDisplayName() : "";
			APlayer source = AGame.Instance.GetPlayer(SourcePlayerNum);
			string sourceName = (source != null) ? source.GetNationName(true) : "";
			string cardTitle = "";
			if (!string.IsNullOrEmpty(TargetCardID))
			{
				ACard card = ADeckManager.Instance.FindCardAuto(TargetCardID, DeckZone.DZ_Definition);
				cardTitle = (card != null) ? card.GetCardTitle() : TargetCardID;
			}
			return string.Format(format, targetName, sourceName, cardTitle);
		}

		/// <summary>
		/// Message telling that another player's relationship to this one changed: the source
		/// player's nation and the new relationship (held in TargetParam).
		/// </summary>
		public static string GetOtherPlayerDiploMessageText(AGameAlert alert)
		{
			APlayer source = AGame.Instance.GetPlayer(alert.SourcePlayerNum);
			string sourceName = (source != null) ? source.GetNationName(true) : "";
			DiplomaticRelationship dr = (DiplomaticRelationship)alert.TargetParam;
			string relName = AStringTable.Instance.GetString("Game-DiplomaticRelationship-" + dr.ToString());
			string format = AStringTable.Instance.GetString("UI-Alert-OtherPlayerDiploChange-Message");
			return string.Format(format, sourceName, relName);
		}
	}
}
