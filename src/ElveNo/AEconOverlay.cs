using System;
using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// The economy overlay shown over one location; the active prefab and offsets are shared.
	/// </summary>
	public class AEconOverlay : MonoBehaviour
	{
		public static GameObject ActiveEconPrefab;
		public static Vector3 EconLocOffset2D;
		public static Vector3 EconLocOffset3D;

		public static void SetOption_ShowOverlayIn2D(bool in2D)
		{
			throw new NotImplementedException("unwritten: AEconOverlay.SetOption_ShowOverlayIn2D");
		}
	}
}
