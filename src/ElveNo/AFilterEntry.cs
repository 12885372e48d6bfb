using System;

namespace ElveNo
{
	/// <summary>
	/// A filter on a card effect (XML element "FilterEntry").
	/// </summary>
	[Serializable]
	public class AFilterEntry
	{
		public CardEffectFilter Filter;
		public string FilterParam;
	}
}
