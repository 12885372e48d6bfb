/*
 * Turns a runtime good into its serializable form, flattening each consume entry into a
 * "key:value" string written with invariant culture and copying the good's tags into a plain list.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml.Serialization;

namespace ElveNo
{
	/// <summary>
	/// XML and save form of a good: consume values as "key:value" strings, tags, trade value and chain.
	/// </summary>
	[Serializable]
	public class AGoodsInfoLoader
	{
		public string ID;
		public string Chain;
		public float TradeValue;

		[XmlArrayItem(ElementName = "ConsumeValue")]
		public List<string> ConsumeValues = new List<string>();

		[XmlArrayItem(ElementName = "Tag")]
		public List<string> Tags = new List<string>();

		public static AGoodsInfoLoader CreateFromGoodsInfo(AGoodsInfo goodsInfo)
		{
			AGoodsInfoLoader loader = new AGoodsInfoLoader();
			loader.ID = goodsInfo.ID;
			loader.Chain = goodsInfo.Chain;
			loader.TradeValue = goodsInfo.TradeValue;
			// A key k with value 3 becomes "k:3"; invariant culture keeps the number's text the
			// same under any locale.
			foreach (KeyValuePair<string, int> kvp in goodsInfo.ConsumeVal)
			{
				loader.ConsumeValues.Add(kvp.Key + ":" + kvp.Value.ToString(CultureInfo.InvariantCulture));
			}
			// The tags are copied into the loader's own list, so changing that list later does not
			// touch the good's tags.
			loader.Tags.AddRange(goodsInfo.Tags.Tags);
			return loader;
		}
	}
}
