using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A small view rendered by a camera inside a panel (the city panel's view of the city).
	/// </summary>
	public class AInsetCameraView : MonoBehaviour
	{
		public void Setup(Camera sourceCamera, GameObject target, bool matchSourceCamera, bool interactive)
		{
			throw new NotImplementedException("unwritten: AInsetCameraView.Setup");
		}

		public void Close()
		{
			throw new NotImplementedException("unwritten: AInsetCameraView.Close");
		}
	}
}
