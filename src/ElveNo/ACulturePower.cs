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

		public string GetDisplayName()
		{
			throw new NotImplementedException("unwritten: ACulturePower.GetDisplayName");
		}

		public string GetTooltip(ACulturePowerManager powerManager, APlayer forPlayer, GameObject targetObj, ToolTipFormat format)
		{
			throw new NotImplementedException("unwritten: ACulturePower.GetTooltip");
		}

		public bool GetSourceInfo(out Sprite sourceIcon, out string sourceTooltip)
		{
			throw new NotImplementedException("unwritten: ACulturePower.GetSourceInfo");
		}

		public List<AResourceEntry> GetCosts(APlayer forPlayer)
		{
			throw new NotImplementedException("unwritten: ACulturePower.GetCosts");
		}
	}
}
