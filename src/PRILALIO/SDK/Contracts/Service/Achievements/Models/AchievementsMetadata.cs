/*
 * Describes one achievement: a name, keyed maps of titles and descriptions, an optional progress
 * range, a hidden flag, and raw image bytes for the achieved and unachieved states.
 */
using System;
using System.Collections.Generic;

namespace PRILALIO.SDK.Contracts.Service.Achievements.Models
{
	public class AchievementsMetadata
	{
		public string Name { get; set;}
		public Dictionary<string, string> Titles { get; set; }
		public Dictionary<string, string> Descriptions { get; set; }
		public int? ProgressMax { get; set; }
		public int? ProgressMin { get; set;}
		public bool Hidden { get; set;}
        public Byte[] AchievedImage { get; set;}
        public Byte[] UnachievedImage { get; set;}
	}
}
