using System;
using System.Xml.Serialization;

namespace ElveNo
{
	/// <summary>
	/// Root node of the goods XML.
	/// </summary>
	[XmlRoot("Goods")]
	public class AGoodsInfoWrapper
	{
		[XmlElement("Good")]
		public AGoodsInfoLoader[] Entries;
	}
}
