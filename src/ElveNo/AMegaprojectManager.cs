using System;
using System.Collections.Generic;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Holds the megaproject definitions.
	/// </summary>
	public class AMegaprojectManager : MonoBehaviour
	{
		public static AMegaprojectManager Instance = null;

		// Player string game data naming the megaproject a player is building
		public static string cActiveMegaproject = "ActiveMegaproject";
		// Root of the per-project player game data keys ("<root><project>-<stage>-STATE", "<root><project>-NEXTATTEMPT")
		public static string cProjectStageRoot = "Megaproject-";

		public List<AMegaprojectInfo> Projects = new List<AMegaprojectInfo>();

		// The megaproject definitions (Data/Megaprojects.xml)
		public TextAsset MegaprojectsXML;

		public void Awake()
		{
			Instance = this;
		}

		public void Start()
		{
			LoadProjects();
		}

		public void LoadProjects()
		{
			if (MegaprojectsXML == null)
			{
				return;
			}
			System.Xml.Serialization.XmlSerializer xs = new System.Xml.Serialization.XmlSerializer(typeof(List<AMegaprojectInfo>));
			using (System.IO.Stream stream = AGame.GenerateStreamFromString(MegaprojectsXML.text))
			{
				Projects = (List<AMegaprojectInfo>)xs.Deserialize(stream);
			}
		}

		public AMegaprojectInfo GetInfo(string projectID)
		{
			foreach (AMegaprojectInfo info in Projects)
			{
				if (info.ID == projectID)
				{
					return info;
				}
			}
			return null;
		}

		public string GetStageDisplayName(string projectID, string stageID)
		{
			// A stage is named by its card; a project without a named stage by the project's string
			ACard stageCard = ADeckManager.Instance.FindCardAuto(stageID);
			if (stageCard != null)
			{
				return stageCard.GetCardTitle();
			}
			return AStringTable.Instance.GetString("Game-Megaproject-" + projectID);
		}
	}
}
