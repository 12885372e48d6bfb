/*
 * Turns a good's loaded definition into ready-to-use form: consume entries written as "key:value"
 * become a dictionary of integers, and the tags become a tag set. GetConsumeValuesAsText formats
 * what consuming a given amount yields. It uses either the base values or, with bonuses included,
 * the values AGoodsManager computes for a player.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ElveNo
{
	/// <summary>
	/// Runtime definition of a good, built from its AGoodsInfoLoader.
	/// </summary>
	public class AGoodsInfo
	{
		public string ID;
		public string Chain;
		public float TradeValue;

		// Consumption value per game data key
		public Dictionary<string, int> ConsumeVal = new Dictionary<string, int>();

		public ATagDict Tags = new ATagDict();

		public AGoodsInfo(AGoodsInfoLoader loader)
		{
			ID = loader.ID;
			Chain = loader.Chain;
			TradeValue = loader.TradeValue;
			if (loader.ConsumeValues != null)
			{
				foreach (string entry in loader.ConsumeValues)
				{
					// "Food:3" stores Food = 3. "Food", "Food:x" and "Food:1:2" are logged and
					// skipped. A later entry with the same key overwrites an earlier one, and the
					// invariant culture keeps parsing independent of the system locale.
					List<string> split = AGame.Split(entry, ':');
					int val;
					if (split.Count != 2 || !int.TryParse(split[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out val))
					{
						ALogger.LogWarningFormat("AGoodsInfo {0}: malformed consume value {1}", ID, entry);
						continue;
					}
					ConsumeVal[split[0]] = val;
				}
			}
			if (loader.Tags != null)
			{
				Tags.AddTags(loader.Tags);
			}
		}

		public float GetTradeValue()
		{
			return TradeValue;
		}

		public string GetConsumeValuesAsText(APlayer forPlayer, bool includeBonuses, float totalAmount)
		{
			// What consuming totalAmount of the good gives, e.g. "Food 4, Happiness 2"
			AResourceManifest consume = new AResourceManifest();
			if (includeBonuses)
			{
				AGoodsManager.GetGoodsConsumeValue(this, forPlayer, consume);
			}
			else
			{
				foreach (KeyValuePair<string, int> entry in ConsumeVal)
				{
					consume.AddEntry(new AResourceEntry(entry.Key, entry.Value));
				}
			}
			List<string> parts = new List<string>();
			foreach (AResourceEntry entry in consume.Contents)
			{
				// Each count is scaled by totalAmount and shown with up to two decimals. For
				// example, a count of 3 with totalAmount 1.5 gives "Food 4.5".
				parts.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1:0.##}", entry.ID, entry.Count * totalAmount));
			}
			return string.Join(", ", parts);
		}
	}
}
