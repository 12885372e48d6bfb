using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Loads the leaders from XML.
	/// </summary>
	public class ALeaderManager : MonoBehaviour
	{
		public void LoadXML()
		{
			throw new NotImplementedException("unwritten: ALeaderManager.LoadXML");
		}
	}
}
