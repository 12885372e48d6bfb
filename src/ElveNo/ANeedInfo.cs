using System;

namespace ElveNo
{
	/// <summary>
	/// A population need from the needs XML (a List of them is the root).
	/// </summary>
	[Serializable]
	public class ANeedInfo
	{
		public string ID;
		public string GameDataKey;
	}
}
