using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The resource bar of the visualized player.
	/// </summary>
	public class AResourcePanel2 : MonoBehaviour
	{
		public void Refresh()
		{
			throw new NotImplementedException("unwritten: AResourcePanel2.Refresh");
		}
	}
}
