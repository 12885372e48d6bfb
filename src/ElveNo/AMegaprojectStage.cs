using System;

namespace ElveNo
{
	/// <summary>
	/// One stage of a megaproject.
	/// </summary>
	[Serializable]
	public class AMegaprojectStage
	{
		public string StageID;
	}
}
