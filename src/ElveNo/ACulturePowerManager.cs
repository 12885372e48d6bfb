using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A player's culture powers (on the player object): the definitions loaded from XML and the
	/// effect functions that carry them out.
	/// </summary>
	public class ACulturePowerManager : MonoBehaviour
	{
		// Power params
		public static string cExpirationAge = "ExpirationAge";
		public static string cPowerParamShowHelpAlert = "ShowHelpAlert";
		public static string cParamTargetingPrefab = "TargetingPrefab";
		public static string cTargetImmediate = "TargetImmediate";

		// XML files, each a list of culture powers
		public List<TextAsset> CulturePowerXMLs = new List<TextAsset>();

		protected Dictionary<string, ACulturePower> CulturePowers = new Dictionary<string, ACulturePower>();

		/// <summary>
		/// Replaces the loaded powers with the ones in CulturePowerXMLs.
		/// </summary>
		public void LoadXMLs()
		{
			CulturePowers.Clear();
			XmlSerializer serializer = new XmlSerializer(typeof(List<ACulturePower>));
			foreach (TextAsset xml in CulturePowerXMLs)
			{
				if (xml == null)
				{
					continue;
				}
				List<ACulturePower> powers;
				using (StringReader reader = new StringReader(xml.text))
				{
					powers = serializer.Deserialize(reader) as List<ACulturePower>;
				}
				if (powers == null)
				{
					continue;
				}
				foreach (ACulturePower power in powers)
				{
					if (CulturePowers.ContainsKey(power.ID))
					{
						ALogger.LogWarningFormat("Duplicate culture power {0} in {1}", power.ID, xml.name);
						continue;
					}
					power.ParamHelper.ParseParams(power.Params, true);
					CulturePowers.Add(power.ID, power);
				}
			}
		}

		public ACulturePower GetCulturePower(string powerID)
		{
			ACulturePower power;
			if (powerID != null && CulturePowers.TryGetValue(powerID, out power))
			{
				return power;
			}
			return null;
		}

		public void SetupEffectFuncs()
		{
			throw new NotImplementedException("unwritten: ACulturePowerManager.SetupEffectFuncs");
		}

		public void GetUnlockedCulturePowers(List<string> powerList, string forDomain, CulturePowerType typeFilter, CulturePowerType typeFilter2)
		{
			throw new NotImplementedException("unwritten: ACulturePowerManager.GetUnlockedCulturePowers");
		}

		public void GetUsablePowers(List<string> powerList, string forDomain, APlayer forPlayer, string withParam, CulturePowerType typeFilter, CulturePowerType typeFilter2)
		{
			throw new NotImplementedException("unwritten: ACulturePowerManager.GetUsablePowers");
		}

		public bool GetCostsForCulturePower(string powerID, APlayer forPlayer, out List<AResourceEntry> costs)
		{
			throw new NotImplementedException("unwritten: ACulturePowerManager.GetCostsForCulturePower");
		}

		public Sprite GetIconForPower(string powerID)
		{
			throw new NotImplementedException("unwritten: ACulturePowerManager.GetIconForPower");
		}
	}
}
