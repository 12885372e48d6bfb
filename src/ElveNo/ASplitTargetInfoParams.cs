using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Parameters of ACardEffect.SplitTargetInfo: an effect's target settings plus the call context.
	/// </summary>
	public class ASplitTargetInfoParams
	{
		public string RawTarget;
		public string ExtraTargetParam;
		public AEntity ActionExecutor;
		public ACard FromCard;
		public int TargetLimit = -1;
		public int RandomSeed;
		public bool TooltipOnly;
		public GameObject ExternalTarget;
		public APlayer CurrentPlayerOverride;
	}
}
