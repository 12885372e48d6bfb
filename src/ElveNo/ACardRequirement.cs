using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A requirement of a card choice or a card prerequisite (from the deck XML). Holds no targets,
	/// so copies of a card share their requirement instances.
	/// </summary>
	[Serializable]
	public class ACardRequirement
	{
		// Entity buffer that requirements with AddToEntityBuffer fill with their matching targets
		public static string cEntityBufferReqTarget = "ReqTarget";

		public CardRequirementType ReqType;
		public string Req;
		public string Target;
		public string Target2;

		// Counts as a cost (paid when the choice is played)
		public bool IsCost;

		public bool AddToEntityBuffer;
		public string EntityBufferFilterCard;
		public bool OnlyCheckForExecution;
		public bool SkipUntargetedEvaluation;

		// Tooltip display
		public bool Hidden;
		public bool HideIfMet;
		public bool HideIfUnmet;
		public bool ShowAsPercentage;
		public bool SwapTooltipArguments;
		public bool UseAltFormat;
		public bool UseBooleanFormat;
		public bool UseCustomFormat;
		public bool UsePlainFormat;
		public string CustomFormatKey;
		public string TooltipHint;

		public AResourceEntry GetCost(AEntity effectExecutor, APlayer player, GameObject externalTargetObj)
		{
			throw new NotImplementedException("unwritten: ACardRequirement.GetCost");
		}
	}
}
