using System;
using System.Xml.Serialization;

namespace ElveNo
{
	/// <summary>
	/// An army as the AI sees it: owner, strength, size and centre. The centre is saved in its text
	/// form (Capture before saving, Apply after loading).
	/// </summary>
	[Serializable]
	public class ADataViewArmy
	{
		public int PlayerNum;
		public float ArmyStrength;
		public float EntityCount;
		public string ArmyCenterPosAsString;

		[NonSerialized][XmlIgnore]
		public ATileCoord ArmyCenterPos;

		public ATileCoord GetTileCoord()
		{
			return ArmyCenterPos;
		}

		public void Capture()
		{
			ArmyCenterPosAsString = ArmyCenterPos.ToString();
		}

		public void Apply()
		{
			ArmyCenterPos = new ATileCoord(ArmyCenterPosAsString);
		}
	}
}
