using System;
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Loads the leaders from XML.
	/// </summary>
	public class ALeaderManager : MonoBehaviour
	{
		// The leaders file (a scene setting); none means no leaders
		public TextAsset LeadersXML;
		// Leader IDs, in file order
		public List<string> LeaderIDs = new List<string>();

		/// <summary>
		/// Reads the leader IDs: &lt;Leaders&gt;&lt;Leader ID="..."/&gt;...&lt;/Leaders&gt;.
		/// </summary>
		public void LoadXML()
		{
			LeaderIDs.Clear();
			if (LeadersXML == null || string.IsNullOrEmpty(LeadersXML.text))
			{
				return;
			}
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(LeadersXML.text);
			foreach (XmlNode node in doc.SelectNodes("/Leaders/Leader"))
			{
				XmlAttribute idAttr = node.Attributes["ID"];
				if (idAttr != null && !string.IsNullOrEmpty(idAttr.Value))
				{
					LeaderIDs.Add(idAttr.Value);
				}
			}
		}
	}
}
