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

		public void Awake()
		{
			Instance = this;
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
			throw new NotImplementedException("unwritten: AMegaprojectManager.GetStageDisplayName");
		}
	}
}
