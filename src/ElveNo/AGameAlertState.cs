/*
 * Plain serializable record of one game alert's fields, stored in saves in place of the live
 * alert.
 */
using System;

namespace ElveNo
{
	/// <summary>
	/// Save form of AGameAlert.
	/// </summary>
	[Serializable]
	public class AGameAlertState
	{
		public AGameAlertSeverity Severity;
		public AGameAlertType AlertType;
		public ATileCoord TargetCoord;
		public bool AllowCancelWhenRequired;
		public bool IsPersistent;
		public int PlayerNum;
		public int SourcePlayerNum;
		public int TargetParam;
		public string TargetCardID;
		public string TargetEntityID;
		public string TargetStringParam;
	}
}
