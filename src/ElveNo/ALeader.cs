using System;

namespace ElveNo
{
	/// <summary>
	/// A leader known to the game (AGame.Leaders).
	/// </summary>
	[Serializable]
	public class ALeader
	{
	}
}
