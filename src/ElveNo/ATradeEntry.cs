using System;

namespace ElveNo
{
	/// <summary>
	/// One trade slot of a city: the good, and whether it is imported or exported.
	/// </summary>
	[Serializable]
	public class ATradeEntry
	{
		public bool Active;
		public bool Import;
		public string GoodsType;
	}
}
