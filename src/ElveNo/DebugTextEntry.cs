using UnityEngine;

namespace ElveNo
{
	/// <summary>
	/// A debug text drawn at a world position until its expiration time (0 = no expiration).
	/// </summary>
	public class DebugTextEntry
	{
		public Vector3 WorldPos;
		public string Text;
		public float ExpirationTime;
	}
}
