using System;
using System.Collections.Generic;

namespace ElveNo
{
	/// <summary>
	/// One infopedia topic, loaded from the infopedia XML: its ID and category, related topics, and
	/// the tech or achievement that unlocks it.
	/// </summary>
	[Serializable]
	public class AInfopediaDataEntry
	{
		public string TopicID;
		public AInfopediaTopicType TopicType;

		/// <summary>
		/// Content codes of related topics.
		/// </summary>
		public List<string> RelatedContent;

		/// <summary>
		/// Comma-separated tech IDs; the topic is hidden until one is researched. Empty for none.
		/// </summary>
		public string TechLock;

		/// <summary>
		/// Achievement ID; the topic is hidden until it is completed. Empty for none.
		/// </summary>
		public string AchievementLock;

		public bool UseSpecialText;
	}
}
