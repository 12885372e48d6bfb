using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A culture power a player can use (from the culture power XML); its params are read through
	/// ParamHelper.
	/// </summary>
	[Serializable]
	public class ACulturePower
	{
		public string ID;
		public string Domain;
		public string IconName;
		public string Cost;
		public int Cooldown;

		public CulturePowerType PowerType;
		public CultureEffectType EffectType;

		[XmlArrayItem(ElementName = "Param")]
		public List<string> Params = new List<string>();

		[XmlArrayItem(ElementName = "Tag")]
		public List<string> Tags = new List<string>();

		[XmlIgnore]
		public AParamHelper ParamHelper = new AParamHelper();

		// Param naming the card or thing that granted the power
		public static string cParamSource = "Source";

		public string GetDisplayName()
		{
			return AStringTable.Instance.GetString(string.Format("Game-Culture-{0}-DisplayName", ID));
		}

		public string GetTooltip(ACulturePowerManager powerManager, APlayer forPlayer, GameObject targetObj, ToolTipFormat format)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine(GetDisplayName());
			sb.Append(AStringTable.Instance.GetString(string.Format("Game-Culture-{0}-Tooltip", ID)));
			return sb.ToString();
		}

		public bool GetSourceInfo(out Sprite sourceIcon, out string sourceTooltip)
		{
			// A power granted by something else names its source in the "Source" param
			sourceIcon = null;
			sourceTooltip = "";
			string source = ParamHelper.GetStringParam(cParamSource);
			if (string.IsNullOrEmpty(source))
			{
				return false;
			}
			sourceIcon = AGame.LoadIcon(source);
			sourceTooltip = AStringTable.Instance.GetString(source + "-CardTitle");
			return true;
		}

		public List<AResourceEntry> GetCosts(APlayer forPlayer)
		{
			// Cost holds "Key,Amount" pairs separated by '|'
			List<AResourceEntry> costs = new List<AResourceEntry>();
			if (string.IsNullOrEmpty(Cost))
			{
				return costs;
			}
			foreach (string entry in Cost.Split('|'))
			{
				string key, amountText;
				AGame.Split(entry, ',', out key, out amountText);
				float amount;
				if (string.IsNullOrEmpty(key) || !float.TryParse(amountText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out amount))
				{
					ALogger.LogWarningFormat("Culture power {0}: bad cost {1}", ID, entry);
					continue;
				}
				costs.Add(new AResourceEntry(key.Trim(), amount));
			}
			return costs;
		}
	}
}
