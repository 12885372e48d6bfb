using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// Blittable copy of a location's coord and world position, for the terrain jobs.
	/// </summary>
	public struct ANativeLocation
	{
		public ATileCoord TileCoord;
		public Vector3 WorldPosition;

		public ANativeLocation(ATileCoord tileCoord, Vector3 worldPosition)
		{
			TileCoord = tileCoord;
			WorldPosition = worldPosition;
		}
	}
}
