using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace ElveNo
{
	/// <summary>
	/// Definition of a megaproject: its stages in order.
	/// </summary>
	[Serializable]
	public class AMegaprojectInfo
	{
		public string ID;

		[XmlArrayItem(ElementName = "Stage")]
		public List<AMegaprojectStage> Stages = new List<AMegaprojectStage>();
	}
}
