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

		/// <summary>
		/// Resources paths of the overlay drawn flat on the map (2D) and standing over it (3D).
		/// </summary>
		public static string cEconOverlayPrefab2D = "Prefabs/UI/EconOverlay2D";
		public static string cEconOverlayPrefab3D = "Prefabs/UI/EconOverlay3D";

		/// <summary>
		/// Chooses the prefab new economy overlays are made from.
		/// </summary>
		public static void SetOption_ShowOverlayIn2D(bool in2D)
		{
			ActiveEconPrefab = Resources.Load<GameObject>(in2D ? cEconOverlayPrefab2D : cEconOverlayPrefab3D);
		}
	}
}
